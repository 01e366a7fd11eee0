/*
 * Holds the game's translated strings in two parallel static lists of IDs and texts. They are
 * loaded from text assets under Resources for the current locale, plus one file shared by all
 * locales. SetLanguage saves the locale in PlayerPrefs, clears the lists, reloads every file and
 * then tells the registered listeners to refresh. Get loads a language on first use, choosing the
 * saved one first, then Polish if the system language is Polish, and English otherwise. It finds
 * IDs with a linear scan that returns the first match.
 */
using UnityEngine;
using System.Collections.Generic;

//##################################################################################
public class LocalizedTexts
//##################################################################################
{
	public static string			ms_sLocale							= "EN";
	
	/// <summary>
	/// Index i in both lists refers to the same entry. Duplicate IDs are all kept, and lookups
	/// return the one loaded earliest, so earlier files in SetLanguage take precedence.
	/// </summary>
	static List<string>				ms_StringIDs						= new List<string>();
	static List<string>				ms_Strings							= new List<string>();

	/// <summary>
	/// Listeners are called in registration order, and one registered twice is called twice.
	/// </summary>
	static List<IReloadLanguageListener>		_listeners				= new List<IReloadLanguageListener>();

	//#################################################################
	public static void RegisterListener(IReloadLanguageListener reloadLanguageListener)
	//#################################################################
	{
		_listeners.Add(reloadLanguageListener);
	}

	//#################################################################
	public static void UnregisterListener(IReloadLanguageListener reloadLanguageListener)
	//#################################################################
	{
		_listeners.Remove(reloadLanguageListener);
	}

	//#################################################################
	public static void SetLanguage(string sLocale)
	//#################################################################
	{
		ms_sLocale						= sLocale;

		PlayerPrefs.SetString("Language", sLocale);
		Debug.Log("Locale set to: " + sLocale);

		Clear();
		Load("Texts");
		Load("Tutorials");
		Load("Items");
		Load("DreamHints");
		Load("Quests");
		Load("NPC");
		Load("DLC_1");
		Load("DLC_2");
		LoadCommon("Common");

		// Listeners run only after all files are loaded, so any Get call they make sees the
		// complete new language.
		foreach (IReloadLanguageListener reloadLanguageListener in (_listeners))
		{
			reloadLanguageListener.ReloadLanguage();
		}
	}

	//#################################################################
	public static void Load(string sFilename)
	//#################################################################
	{
		Debug.Log("Loading texts file: " + ms_sLocale + "/" + sFilename);
		TextParser			parser = new TextParser();
		// For example, locale "PL" and file "Items" load "Data/Localized/PL/Items".
		TextAsset			textAsset = (TextAsset)Resources.Load("Data/Localized/" + ms_sLocale + "/"  + sFilename);
		parser.LoadFromBuffer(textAsset.text);

		// Tokens are read as triples: the ID, "=", then the text. The "=" token is skipped without
		// being checked.
		while (parser.Next() == true)
		{
			ms_StringIDs.Add(parser.GetToken());
			parser.Next();//WE KNOW THAT NEXT IS "="
			ms_Strings.Add(parser.GetToken());
		}
	}

	//#################################################################
	public static void LoadCommon(string sFilename)
	//#################################################################
	{
		Debug.Log("Loading texts file: " + sFilename);
		TextParser			parser = new TextParser();
		// The common file has no locale folder, so its entries are the same for every language.
		TextAsset			textAsset = (TextAsset)Resources.Load("Data/Localized/" + sFilename);
		parser.LoadFromBuffer(textAsset.text);

		while (parser.Next() == true)
		{
			ms_StringIDs.Add(parser.GetToken());
			parser.Next();//WE KNOW THAT NEXT IS "="
			ms_Strings.Add(parser.GetToken());
		}
	}

	//#################################################################
	static void Clear()
	//#################################################################
	{
		ms_StringIDs.Clear();
		ms_Strings.Clear();
	}

	//#################################################################
	public static bool Has(string sStringID)
	//#################################################################
	{
		for (int i = 0; i < ms_StringIDs.Count; i++)
		{
			if (sStringID.Equals(ms_StringIDs[i]) == true)
			{
				return true;
			}
		}

		return false;
	}

	//#################################################################
	public static int GetCount(string sTextToContain)
	//#################################################################
	{
		int				iCount = 0;
		for (int i = 0; i < ms_StringIDs.Count; i++)
		{
			// Counts IDs that contain the given text anywhere, for example every ID that shares a
			// prefix.
			if (ms_StringIDs[i].Contains(sTextToContain) == true)
			{
				iCount++;
			}
		}

		return iCount;
	}

	//#################################################################
	public static string	Get(string sStringID)
	//#################################################################
	{
		//DEFAULT LANGUAGE
		if (ms_StringIDs.Count == 0)
		{
			if (PlayerPrefs.HasKey("Language") == true)
			{
				SetLanguage(PlayerPrefs.GetString("Language"));
			}
			else if (Application.systemLanguage == SystemLanguage.English)
			{
				SetLanguage("EN");
			}
			else if (Application.systemLanguage == SystemLanguage.Polish)
			{
				SetLanguage("PL");
			}
			else
			{
				SetLanguage("EN");
			}
		}

		for (int i = 0; i < ms_StringIDs.Count; i++)
		{
			if (sStringID.Equals(ms_StringIDs[i]) == true)
			{
				return ms_Strings[i];
			}
		}

		// A missing ID comes back wrapped in question marks, for example "?Menu_Start?".
		return "?" + sStringID + "?";
	}

	//#################################################################
	public static string	NameOfKey(KeyCode kc)
	//#################################################################
	{
		if (kc == KeyCode.None)
		{
			return "??";
		}

		// For example, KeyCode.Space looks up "Key_Space". Without a translation, the enum name
		// itself is returned.
		if (Has("Key_" + kc) == true)
		{
			return Get("Key_" + kc);
		}
		else
		{
			return "" + kc;
		}
	}
}
