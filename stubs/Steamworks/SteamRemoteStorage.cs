// Stand-in for the Steamworks.NET package: SteamRemoteStorage, the cloud kept as files in a local folder under persistentDataPath.
using System;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		/// <summary>
		/// Fixed at 100 MiB here, while Steam reports the quota configured for the app.
		/// </summary>
		const ulong QuotaBytes = 100UL * 1024 * 1024;

		static string Folder
		{
			get
			{
				string folder = Path.Combine(UnityEngine.Application.persistentDataPath, "SteamCloud");
				Directory.CreateDirectory(folder);
				return folder;
			}
		}

		// Indexed in name order, so an index stays on the same file until files are added or deleted.
		static string[] Files()
		{
			return Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		static string FullPath(string pchFile) { return Path.Combine(Folder, pchFile); }

		/// <summary>
		/// Always true here, while Steam reports whether Steam Cloud is enabled for the app.
		/// </summary>
		public static bool IsCloudEnabledForApp() { SteamAPI.TestIfAvailable(); return true; }

		/// <summary>
		/// Always true here, while Steam reports whether the user has turned Steam Cloud on for the
		/// account.
		/// </summary>
		public static bool IsCloudEnabledForAccount() { SteamAPI.TestIfAvailable(); return true; }

		public static bool GetQuota(out ulong pnTotalBytes, out ulong puAvailableBytes)
		{
			SteamAPI.TestIfAvailable();
			ulong used = (ulong)Files().Sum(n => new FileInfo(FullPath(n)).Length);
			pnTotalBytes = QuotaBytes;
			puAvailableBytes = used < QuotaBytes ? QuotaBytes - used : 0;
			return true;
		}

		public static int GetFileCount()
		{
			SteamAPI.TestIfAvailable();
			return Files().Length;
		}

		public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
		{
			SteamAPI.TestIfAvailable();
			string[] files = Files();
			if (iFile < 0 || iFile >= files.Length)
			{
				pnFileSizeInBytes = 0;
				return "";
			}
			pnFileSizeInBytes = (int)new FileInfo(FullPath(files[iFile])).Length;
			return files[iFile];
		}

		public static int GetFileSize(string pchFile)
		{
			SteamAPI.TestIfAvailable();
			string path = FullPath(pchFile);
			return File.Exists(path) ? (int)new FileInfo(path).Length : 0;
		}

		public static bool FilePersisted(string pchFile)
		{
			SteamAPI.TestIfAvailable();
			return File.Exists(FullPath(pchFile));
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			SteamAPI.TestIfAvailable();
			if (string.IsNullOrEmpty(pchFile) || pvData == null || cubData < 0 || cubData > pvData.Length)
				return false;
			using (FileStream stream = new FileStream(FullPath(pchFile), FileMode.Create))
				stream.Write(pvData, 0, cubData);
			return true;
		}

		// Returns the number of bytes read.
		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			SteamAPI.TestIfAvailable();
			string path = FullPath(pchFile);
			if (!File.Exists(path))
				return 0;
			byte[] bytes = File.ReadAllBytes(path);
			int count = Math.Min(Math.Min(bytes.Length, cubDataToRead), pvData.Length);
			Array.Copy(bytes, pvData, count);
			return count;
		}

		public static bool FileDelete(string pchFile)
		{
			SteamAPI.TestIfAvailable();
			string path = FullPath(pchFile);
			if (!File.Exists(path))
				return false;
			File.Delete(path);
			return true;
		}
	}
}
