/*
 * Shows an on-screen panel of toggles for a list of objects, half-size textures, terrains and the
 * weather object. OnGUI only writes the requested flags, and Update compares them with the current
 * state and applies the changes. Awake must run first, because it sizes the flag array and finds
 * the terrains and the local light. When the weather object is hidden, a child light takes over
 * the values of its sun so the scene stays lit.
 */
using UnityEngine;


public class ObjectToggler : MonoBehaviour
{
    [SerializeField] GameObject[] m_Objects;

    [SerializeField] Transform m_tTerrainParent;
    [SerializeField] GameObject m_WeatherMaker;
    bool m_bShowTerrain = true;
    bool m_bShowWM = true;
    /// <summary>
    /// These hold the last applied terrain and weather states, so Update acts only once per change
    /// of the matching toggles.
    /// </summary>
    bool m_bTerrainShown = true;
    bool m_bWMShown = true;


    /// <summary>
    /// Holds one flag per entry of m_Objects at the same index; all flags start true and the GUI
    /// toggles overwrite them.
    /// </summary>
    bool[] m_bActive;
    bool m_bHalfSizeTex;

    Terrain[] m_Terrains;
    Light m_SunCopy;
    
    public static ObjectToggler Instance;

    // Use this for initialization
    void Awake()
    {
        Instance = this;
        m_bActive = new bool[m_Objects.Length];
        for (int i = 0; i < m_Objects.Length; i++)
        {
            m_bActive[i] = true;
        }
        // Deactivate terrains with its tree prototypes (collectible trees)
        if (m_tTerrainParent)
        {
            m_Terrains = m_tTerrainParent.GetComponentsInChildren<Terrain>(true);
        }

        // The first Light under this object serves as the sun copy and is kept off while the
        // weather object is shown.
        m_SunCopy = transform.GetComponentInChildren<Light>();
        m_SunCopy.enabled = false;
    }

    private void OnGUI()
    {
        int h = 30;
        int l = 10;

        // Rows stack upward from the bottom edge, with one row per object plus space for four
        // more. With 3 objects and h = 30, y starts at Screen.height - 210.
        int y = Screen.height - h * m_Objects.Length - h * 4;
        for (int i = 0; i < m_Objects.Length; i++)
        {
            m_bActive[i] = GUI.Toggle(new Rect(l, y, 400, h), m_bActive[i], m_Objects[i].name);
            y += h;
        }

        m_bHalfSizeTex = GUI.Toggle(new Rect(l, y, 400, h), m_bHalfSizeTex, "Half size textures");
        y += h;

        m_bShowTerrain = GUI.Toggle(new Rect(l, y, 400, h), m_bShowTerrain, "Show terrain");
        y += h;

        m_bShowWM = GUI.Toggle(new Rect(l, y, 400, h), m_bShowWM, "Show Weathermaker");
    }

    // Update is called once per frame
    void Update()
    {

        for (int i = 0; i < m_Objects.Length; i++)
        {
            // The comparison is with activeSelf, so an object switched elsewhere is set back to
            // its toggle's value on the next frame.
            if (m_bActive[i] != m_Objects[i].activeSelf)
            {
                m_Objects[i].SetActive(m_bActive[i]);
                Debug.Log(m_Objects[i].name + " to " + m_bActive[i].ToString());
            }
        }

        // Optimization
        if (m_bHalfSizeTex && QualitySettings.masterTextureLimit != 1)
        {
            // A limit of 1 skips the top mip level, which halves texture resolution. When
            // unchecked, the limit is reset only if it is exactly 1, so other values set elsewhere
            // are left alone.
            QualitySettings.masterTextureLimit = 1;           
        }
        else if(!m_bHalfSizeTex && QualitySettings.masterTextureLimit == 1)
        {
            QualitySettings.masterTextureLimit = 0;
        }

        // Activate\deactivate terrains with its tree prototypes (collectible trees)
        if (m_bShowTerrain != m_bTerrainShown)
        {
            m_bTerrainShown = m_bShowTerrain;
            // Terrains are only found when a terrain parent is set, so the list may be missing.
            if (m_Terrains != null)
            {
                foreach (Terrain t in m_Terrains)
                {
                    t.enabled = m_bTerrainShown;
                }
            }
        }

        // Display Weathermaker
        if (m_bShowWM != m_bWMShown)
        {
            m_bWMShown = m_bShowWM;

            if (m_bShowWM)
            {
                m_SunCopy.enabled = false;
                m_WeatherMaker.SetActive(true);
            }
            else
            {
                // The sun is found by name under the weather object, and its rotation, color and
                // intensity are copied before the object is deactivated.
                Light sun = Utils.FindTransform(m_WeatherMaker.transform, "Sun").GetComponent<Light>();
                m_SunCopy.transform.rotation = sun.transform.rotation;
                m_SunCopy.color = sun.color;
                m_SunCopy.intensity = sun.intensity;
                m_WeatherMaker.SetActive(false);
                m_SunCopy.enabled = true;
            }

        }
    }
}
