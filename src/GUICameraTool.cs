/*
 * Provides a tool for storing camera viewpoints and flying back to them. Each point is the
 * camera's position and Euler angles, and all points are saved together in PlayerPrefs under
 * "CameraTool". Points are separated by "|" and their six numbers by ":". Enabling the component
 * reloads the list. Moving to a point disables the normal camera controller and enables a free-fly
 * camera. m_iPointID is -1 when no point is current.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class GUICameraTool : MonoBehaviour
{
    [SerializeField] private Text m_uiPointID;

    private int m_iPointID = -1;
    private List<ViewPoint> m_Points = new List<ViewPoint>();

    private class ViewPoint
    {
        public Vector3 m_vPos;
        public Vector3 m_vAng;

        public ViewPoint(Vector3 vPos, Vector3 vAng)
        {
            m_vPos = vPos;
            m_vAng = vAng;
        }

        /// <summary>
        /// Expects six ":"-separated numbers with "." decimals, position x, y, z then angles x, y,
        /// z, parsed with the invariant culture.
        /// </summary>
        public ViewPoint(string sData)
        {
            string[] parsed = sData.Split(':');
            m_vPos = new Vector3(float.Parse(parsed[0], CultureInfo.InvariantCulture.NumberFormat),
                float.Parse(parsed[1], CultureInfo.InvariantCulture.NumberFormat),
                float.Parse(parsed[2], CultureInfo.InvariantCulture.NumberFormat));
            m_vAng = new Vector3(float.Parse(parsed[3], CultureInfo.InvariantCulture.NumberFormat),
                float.Parse(parsed[4], CultureInfo.InvariantCulture.NumberFormat),
                float.Parse(parsed[5], CultureInfo.InvariantCulture.NumberFormat));
        }

        public override string ToString()
        {
            // Floats are concatenated in the current culture, which may use ",", so commas become
            // "." to match the invariant parsing in the string constructor.
            return (m_vPos.x + ":" + m_vPos.y + ":" + m_vPos.z + ":" +
                    m_vAng.x + ":" + m_vAng.y + ":" + m_vAng.z).Replace(",", ".");
        }
    }

    private void OnEnable()
    {
        Load();
        Refresh();
    }

    public void Refresh()
    {
        m_uiPointID.text = m_iPointID >= 0 ? "" + m_iPointID : "-";
    }

    public void CreatePointFromCamera()
    {
        m_Points.Add(new ViewPoint(CameraController.Instance.transform.position,
            CameraController.Instance.transform.eulerAngles));
        m_iPointID = m_Points.Count - 1;
        Refresh();
        Save();
    }

    public void DeleteCurrentPoint()
    {
        if (m_iPointID == -1) return;
        if (m_Points.Count == 0) return;
        m_Points.RemoveAt(m_iPointID);
        if (m_Points.Count == 0)
        {
            m_iPointID = -1;
            Refresh();
            Save();
            return;
        }

        // After any deletion the first remaining point becomes current, whichever point was
        // removed.
        m_iPointID = 0;
        Refresh();
        MoveToCurrent();
        Save();
    }

    public void MoveToNextPoint()
    {
        m_iPointID++;
        // Coming from -1 with points stored, the index becomes 0; past the last point it wraps
        // back to 0.
        if (m_Points.Count == 0)
        {
            m_iPointID = -1;
        }
        else if (m_iPointID >= m_Points.Count)
        {
            m_iPointID = 0;
        }

        Refresh();
        MoveToCurrent();
    }

    public void MoveToPreviousPoint()
    {
        m_iPointID--;
        // With 3 points, stepping back from 0 gives 2. With no points it gives -1, and
        // MoveToCurrent then does nothing.
        if (m_iPointID < 0)
        {
            m_iPointID = m_Points.Count - 1;
        }

        Refresh();
        MoveToCurrent();
    }

    private void MoveToCurrent()
    {
        if (m_Points.Count == 0) return;
        // The camera controller is switched off so it does not move the camera away from the
        // restored viewpoint.
        CameraController.Instance.enabled = false;
        CameraController.Instance.GetComponent<FreeFlyCamera>().enabled = true;
        CameraController.Instance.transform.position = m_Points[m_iPointID].m_vPos;
        CameraController.Instance.transform.eulerAngles = m_Points[m_iPointID].m_vAng;
    }

    private void Save()
    {
        string data = "";
        for (int i = 0; i < m_Points.Count; i++)
        {
            data += m_Points[i].ToString();
            if (i < m_Points.Count - 1) data += "|";
        }

        PlayerPrefs.SetString("CameraTool", data);
    }

    private void Load()
    {
        m_Points.Clear();
        if (!PlayerPrefs.HasKey("CameraTool"))
        {
            return;
        }

        string data = PlayerPrefs.GetString("CameraTool");
        if (data == "")
        {
            return;
        }

        string[] parsed;
        if (data.Contains("|"))
        {
            parsed = data.Split('|');
        }
        else
        {
            parsed = new[] {data};
        }

        foreach (string p in parsed)
        {
            m_Points.Add(new ViewPoint(p));
        }
    }
}
