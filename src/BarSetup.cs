/*
 * Switches the bar's scene dressing: which building-phase group and fence are shown, whether the
 * lighting group is active and lit, and the paint modes of a listed set of paintables. A static
 * Instance points at this component from Awake until it is destroyed. Awake marks the lighting
 * objects and all child paintables so they are skipped by their own saving. The listed paintables'
 * modes are written by GetPaintableData and restored by SetupFromData.
 */
using UnityEngine;

public class BarSetup : MonoBehaviour
{
    [SerializeField]
    Transform[] m_PhaseParents;

    [SerializeField]
    Transform m_tLightingParent;
    [SerializeField]
    Transform m_FenceParent;

    [SerializeField]
    Paintable[] m_Paintables;

    public static BarSetup Instance;

    void Awake()
    {
        Instance = this;

        // Passing true includes inactive children.
        foreach (var so in m_tLightingParent.GetComponentsInChildren<ElectrycitySetupObject>(true))
        {
            so.IgnoreSave = true;
        }

        foreach (var p in GetComponentsInChildren<Paintable>(true))
        {
            p.IgnoreSave = true;
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void Show( bool b)
    {
        gameObject.SetActive(b);
    }

    public void SetBuildingPhase(int iPhaseID)
    {
        for (int i = 0; i < m_PhaseParents.Length; i++)
        {
            // Phase IDs are 1-based: ID 2 shows only m_PhaseParents[1], and ID 0 hides them all.
            // The fence is shown for any positive ID and is never hidden here.
            m_PhaseParents[i].gameObject.SetActive(i == iPhaseID - 1);
        }

        if (iPhaseID > 0)
            m_FenceParent.gameObject.SetActive(true);
    }

    public void SetLightingActive(bool b)
    {
        m_tLightingParent.gameObject.SetActive(b);
    }

    public void SetLightsOn(bool b)
    {
        // Without includeInactive, lights under inactive objects are not switched.
        BarLight[] barLights = m_tLightingParent.GetComponentsInChildren<BarLight>();
        foreach (var item in barLights)
        {
            item.Set(b);
        }
    }

    public void OnPaintApplied(Paintable p)
    {
        BarManager.Instance.OnPaintApplied();
    }

    public string GetPaintableData()
    {
        string sRet = "";

        for (int i = 0; i < m_Paintables.Length; i++)
        {
            // For example, two paintables in modes 1 and 3 give 1:3.
            sRet += (int)m_Paintables[i].CurrentMode + ":";
        }

        return sRet.Substring(0, sRet.Length-1);
    }

    public void SetupFromData( string sData)
    {
        // Data without a colon is ignored. Extra values are ignored, and paintables past the saved
        // values keep their mode.
        if (sData.Contains(":"))
        {
            string[] split = sData.Split(':');
            for (int i = 0; i < m_Paintables.Length; i++)
            {
                if( i < split.Length)
                {
                    Paintable.PaintMode pm = (Paintable.PaintMode)int.Parse(split[i]);
                    m_Paintables[i].ForcePaintMode(pm);
                }
            }
        }
    }
}
