using UnityEngine;
using System;
using Steamworks;

/// <summary>
/// Persistent owner of Steamworks init and per-frame callbacks. Its shutdown is coordinated with
/// SteamCloud.
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	protected static SteamManager s_instance;
	protected static SteamManager Instance
	{
		get {
			// Reading Instance with no manager creates one, and its Awake then tries to
			// initialize.
			if (s_instance == null)
			{
				return new GameObject("SteamManager").AddComponent<SteamManager>();
			}
			else
			{
				return s_instance;
			}
		}
	}

	/// <summary>
	/// Set only when an initialized manager is destroyed. SteamCloud reads it to decide who shuts
	/// down.
	/// </summary>
	public static bool WasDestroyed;

	/// <summary>
	/// Set only after Init succeeds. SteamCloud polls it to begin syncing.
	/// </summary>
	public static bool s_EverInitialized { get; protected set; }

	protected bool m_bInitialized = false;
	public static bool Initialized
	{
		get { return Instance.m_bInitialized; }
	}
	
	protected SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
	
	/// <summary>
	/// Native code calls this hook, so under AOT it needs this attribute.
	/// </summary>
	[AOT.MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
	protected static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText)
	{
		Debug.LogWarning(pchDebugText);
	}

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	static void InitOnPlayMode()
	{
		// With domain reload disabled, statics survive between play sessions and are reset here.
		s_EverInitialized = false;
		s_instance = null;
		WasDestroyed = SteamCloud.WasDestroyed = false;
	}
	
	protected virtual void Awake()
	{
		// Only one instance of SteamManager at a time!
		if (s_instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		s_instance = this;

		if (s_EverInitialized)
		{
			// This is almost always an error.
			// The most common case where this happens is when SteamManager gets destroyed because of Application.Quit(),
			// and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
			// You should never call Steamworks functions in OnDestroy, always prefer OnDisable if possible.
			throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
		}

		// We want our SteamManager Instance to persist across scenes.
		DontDestroyOnLoad(gameObject);

		if (!Packsize.Test())
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test())
		{
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

        // If RestartAppIfNecessary returns true, we should abort immediately.
        try
        {
            if (SteamAPI.RestartAppIfNecessary(new AppId_t(0u)))
            {
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        { // We catch this exception here, as it will be the first occurrence of it.
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
            Application.Quit();
            return;
        }

        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        // Valve's documentation for this is located here:
        // https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

            // this may happen if Steam manager was created on "Steam end something" event (this situation is considered error while can happen
            // upon Application.Quit() as well, current Unity implementation for example).
            return;
        }

        // This is set only on success, so a failed Init does not block a later manager from trying
        // again.
        s_EverInitialized = true;
    }

    // This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
    protected virtual void OnEnable()
	{
		if (s_instance == null)
		{
			s_instance = this;
		}

		if (!m_bInitialized)
		{
			return;
		}

		// The delegate is kept in a field so it is not garbage collected while native code holds
		// it.
		if (m_SteamAPIWarningMessageHook == null)
		{
			// Set up our callback to receive warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to receive warnings.
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	protected virtual void OnDestroy()
	{
		// A duplicate destroyed in Awake returns here without touching shared state.
		if (s_instance != this)
		{
			return;
		}



		s_instance = null;

		if (!m_bInitialized)
		{
			return;
		}

		// If SteamCloud is still alive, it shuts down in its own OnDestroy after its last
		// remote-storage calls.
		if (SteamCloud.WasDestroyed)
		{
            SteamAPI.Shutdown();
		}

        WasDestroyed = true;

		Debug.Log("Steam Manager Destroy");
	}

	protected virtual void Update()
	{
		if (!m_bInitialized)
		{
			return;
		}

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}
}
