/*
 * Reports which of three DLCs are available, keeping the result in one bool per DLC that
 * IsDLCAvailable reads. Awake publishes the component as the static Instance, fills the bools
 * through Init and keeps the object alive across scene loads. In the editor the bools ticked in
 * the inspector are used as they are. In a build, all three are forced to false when the Steam
 * manager object is inactive; otherwise each is asked of Steam by its app ID.
 */
using Steamworks;
using UnityEngine;

public class DLCManager : MonoBehaviour {
    public static DLCManager Instance;

    public enum DLCID
    {
        None = 0,
        DLC_1_PimpMyCottage = 1,
        DLC_2_SpreadTheBread = 2,
        /// <summary>
        /// Has no explicit value, so it follows the previous member and is 3; _MAX is then 4.
        /// </summary>
        DLC_3_Booze_Bites_Bets,
        _MAX
    }

    [Header("Fake in-editor DLC availability")]
    [SerializeField] bool m_bDLC_PimpMyCottage;
    [SerializeField] bool m_bDLC_SpreadTheBread;
    [SerializeField] bool m_bDLC_BoozeBitesBets;

    [Header("DLC app IDs")]
    [SerializeField] int m_iDLCAppID_PimpMyCottage;
    [SerializeField] int m_iDLCAppID_SpreadTheBread;
    [SerializeField] int m_iDLCAppID_BoozeBitesBets;

    [Header("Steam, GOG, Epic, etc.")]
    [SerializeField] SteamManager m_SteamManager;



    void Awake()
    {
        //Note: SteamManager still needs to be present in hte scene. It's singleton instance will use it
        Instance = this;
        Init();
        DontDestroyOnLoad(gameObject);
    }

    public bool IsDLCAvailable(DLCID id)
    {
        switch (id)
        {
            case DLCID.DLC_1_PimpMyCottage:
                return m_bDLC_PimpMyCottage;
            case DLCID.DLC_2_SpreadTheBread:
                return m_bDLC_SpreadTheBread;
            case DLCID.DLC_3_Booze_Bites_Bets:
                return m_bDLC_BoozeBitesBets;
            default:
                // None, _MAX and any other value report as unavailable.
                return false;
        }
    }

    void Init()
    {
        if(Application.isEditor == true)
            return;//NOTE: In editor we use the SerializedValues above to fake DLC availability

        if(m_SteamManager.gameObject.activeSelf == false)
        {
            //Turn off DLCs because the app will be running without steam
            m_bDLC_PimpMyCottage = m_bDLC_SpreadTheBread = m_bDLC_BoozeBitesBets = false;
            Debug.Log("All DLCs disabled");
            return;
        }

        //Handle DLCs
        m_bDLC_PimpMyCottage = SteamApps.BIsDlcInstalled(new AppId_t((uint)m_iDLCAppID_PimpMyCottage));
        m_bDLC_SpreadTheBread = SteamApps.BIsDlcInstalled(new AppId_t((uint)m_iDLCAppID_SpreadTheBread));
        m_bDLC_BoozeBitesBets = SteamApps.BIsDlcInstalled(new AppId_t((uint)m_iDLCAppID_BoozeBitesBets));
        Debug.Log("DLC Pimp my cottage: " + m_bDLC_PimpMyCottage);
        Debug.Log("DLC Spread the bread: " + m_bDLC_SpreadTheBread);
        Debug.Log("DLC Booze bites bets: " + m_bDLC_BoozeBitesBets);
    }
}
