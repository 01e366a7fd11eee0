// Stand-in for the Steamworks.NET package: start-up and shutdown of the Steam client, its checks and the app id.
using System;
using System.Text;

namespace Steamworks
{
	public struct AppId_t : IEquatable<AppId_t>
	{
		public uint m_AppId;

		public AppId_t(uint value) { m_AppId = value; }

		public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
		public override bool Equals(object obj) { return obj is AppId_t other && Equals(other); }
		public override int GetHashCode() { return m_AppId.GetHashCode(); }
		public override string ToString() { return m_AppId.ToString(); }
	}

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public static class SteamAPI
	{
		internal static bool IsInitialized { get; private set; }

		// The stand-in client is always running and signed in.
		public static bool Init()
		{
			IsInitialized = true;
			return true;
		}

		// Started from the store's client already: never asks for a restart.
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }

		// No callbacks are ever queued by the stand-in.
		public static void RunCallbacks() { }

		public static void Shutdown() { IsInitialized = false; }

		// The interfaces refuse calls until Init, as the package does.
		internal static void TestIfAvailable()
		{
			if (!IsInitialized)
				throw new InvalidOperationException("Steamworks is not initialized.");
		}
	}

	public static class Packsize
	{
		public static bool Test() { return true; }
	}

	public static class DllCheck
	{
		public static bool Test() { return true; }
	}

	public static class SteamClient
	{
		internal static SteamAPIWarningMessageHook_t WarningMessageHook;

		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
		{
			SteamAPI.TestIfAvailable();
			WarningMessageHook = pFunction;
		}
	}
}
