/*
 * Hides individual Vegetation Studio instances by placing a VegetationItemMask object at each
 * position, parented under this helper. Each mask is also recorded in m_InfoMasks so that
 * SaveInformation can write it out. LoadInformation recreates the masks through AddMask, which
 * records them again. PostLoad has no work to do.
 */
using AwesomeTechnologies.Vegetation;
using AwesomeTechnologies.Vegetation.Masks;
using AwesomeTechnologies.VegetationSystem;
using System.Collections.Generic;
using UnityEngine;

public class VegeStudioHelper : MonoBehaviour, ISaveManager
{
    /// <summary>
    /// The data needed to rebuild one mask: the item id, the vegetation type and the world
    /// position.
    /// </summary>
    public class InfoMask
    {
        public string m_sItemID;
        public VegetationType m_VegType;
        public Vector3 m_vPos;

        public InfoMask(string sItemID, VegetationType vegType, Vector3 vPos)
        {
            m_sItemID = sItemID;
            m_VegType = vegType;
            m_vPos = vPos;
        }
    }

    public static VegeStudioHelper Instance;

    private List<InfoMask> m_InfoMasks = new List<InfoMask>();

    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

    private void Awake()
    {
        Instance = this;
    }

    public void AddMask(VegetationItemInstanceInfo vsInfo)
    {
        AddMask(vsInfo.VegetationItemID, vsInfo.VegetationType, vsInfo.Position);
    }

    public void AddMask(string sItemID, VegetationType vegType, Vector3 vPos)
    {
        // The object initializer sets the world position before the mask component is added and
        // configured.
        GameObject newMask
            = new GameObject("VegetationItemMask - " + sItemID)
        {
            transform = { position = vPos }
        };

        VegetationItemMask vtm = newMask.AddComponent<VegetationItemMask>();

        vtm.SetVegetationItemInstanceInfo(vPos, vegType, sItemID);

        // worldPositionStays true keeps the mask at vPos after it is reparented.
        newMask.transform.SetParent(transform, true);

        m_InfoMasks.Add(new InfoMask(sItemID, vegType, vPos));
    }

    /// <summary>
    /// Each mask is written as "id:type:x:y:z", with masks separated by "|"; for example,
    /// "InfoMasks&gt;a:1:2:0:5|b:1:7:0:3&lt;InfoMasks".
    /// </summary>
    public string SaveInformation()
    {
        string sInfo = "";

        string sInfoMasks = "InfoMasks>";
        for (int i = 0; i < m_InfoMasks.Count; i++)
        {
            sInfoMasks += m_InfoMasks[i].m_sItemID + ":";
            sInfoMasks += (int)m_InfoMasks[i].m_VegType + ":";
            sInfoMasks += m_InfoMasks[i].m_vPos.x + ":" + m_InfoMasks[i].m_vPos.y + ":" + m_InfoMasks[i].m_vPos.z;

            if (i < m_InfoMasks.Count - 1)
            {
                sInfoMasks += "|";
            }
        }

        sInfoMasks += "<InfoMasks";

        sInfo += sInfoMasks;

        return sInfo;
    }

    public void LoadInformation(string info)
    {
        if (info.Contains("InfoMasks>"))
        {
            int indexOfStartMasks = info.IndexOf("InfoMasks>");
            int indexOfEndMasks = info.IndexOf("<InfoMasks");
            string subStringMasks = info.Substring(indexOfStartMasks, indexOfEndMasks - indexOfStartMasks).Replace("InfoMasks>", "");

            if (subStringMasks.Length > 0)
            {
                string[] sMasks;

                // A section without "|" holds a single mask and is taken whole.
                if (subStringMasks.Contains("|"))
                {
                    sMasks = subStringMasks.Split(new char[] { '|' });
                }
                else
                {
                    sMasks = new string[1];
                    sMasks[0] = subStringMasks;
                }

                Debug.Log("Loading " + sMasks.Length + " info masks");

                for (int i = 0; i < sMasks.Length; i++)
                {
                    // Fields are read by position: id, type as an integer, then x, y and z.
                    string[] components = sMasks[i].Split(new char[] { ':' });

                    string sItemID = components[0];
                    VegetationType vegType = (VegetationType)int.Parse(components[1]);
                    Vector3 vPos = new Vector3(Utils.GetFloat(components[2]), Utils.GetFloat(components[3]), Utils.GetFloat(components[4]));

                    // Rebuilds the mask and records it again, so a later save writes it out.
                    AddMask(sItemID, vegType, vPos);
                }
            }
        }
    }

    public void PostLoad()
    {
    }
}
