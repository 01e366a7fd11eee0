/*
 * Holds the build identity (key string, flag set and distribution) and checks whether the key
 * falls inside any configured beta range. CheckCurrentWithBetaVersion turns the current key and
 * each range's bounds into six numbers with VersionStringIntArray. IsKeyInRange then compares them
 * slot by slot, after EqualizeNumberOfDigits pads each slot's three numbers to the same width.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Version
{
    public static Version Instance;
    public string CurrentAsString
    {
        get
        {
            return this._key;
        }
    }

    Version.VersionData _versionData;

    VersionID _current = VersionID.Steam;
    string _key = "";

    public Version(VersionData v, string key, VersionID currentID)
    {
       _versionData = v;
       _key = key;
        // With the developer console on, the key gets a trailing letter; VersionStringIntArray
        // keeps only digits in each segment, so the parsed numbers stay the same.
        if (v.EnableDevConsole)
        {
            _key += "b";
        }
        _current = currentID;
    }

    public bool IsDemo()
    {
        return _current == VersionID.SteamDemo;
    }

    public bool IsEarlyAccess()
    {
        return false;
    }

    public bool IsUniversal()
    {
        return _current == VersionID.Universal;
    }

    public VersionData GetVersionData { get { return _versionData; } }

    public class VersionData
    {
        public bool IsBetaVerion;
        public bool isBuild = true;
        public bool EnableDevConsole = true;
        public bool EnableAchievements;
        public bool EnableFreeRoam = true;
        public bool EnableSavegame = true;
        public bool EnableBuildingSystem = true;
        public bool EnableWife = true;
        public bool DemoDayLimit;
        public bool FullVersionDisclaimer;
        public bool EnableFreeRoamStartingItems;
        public bool LockShops;
        public bool LockRandomLoot;
        public bool LockJunkyards;
        public bool LockKitchen, LockSlaughter, LockDistillery, LockFights, LockQuests, LockLandmines;
        public bool ShowHelpInPauseMenu = true;
        public bool EnableBugReporting = true;
        public ScenePreparator.BetaVersions[] BetaVersions;
    }

    public enum VersionID
    {
        SteamDemo,
        Steam,
        Universal,
    }

    public bool CheckCurrentWithBetaVersion()
    {
        int[] currInt = VersionStringIntArray(this._key);
        // Returns true at the first range that contains the key; an empty range list gives false.
        for (int i = 0; i < this._versionData.BetaVersions.Length; i++)
        {
            var beta = this._versionData.BetaVersions[i];
            int[] fromInt = VersionStringIntArray(beta.FromKey);
            int[] toInt = VersionStringIntArray(beta.ToKey);
            if (this.IsKeyInRange(currInt, fromInt, toInt))
            {
                return true;
            }
        }
        return false;
    }
    bool IsKeyInRange(int[] curr, int[] from, int[] to)
    {
        // Each slot must lie within its own bounds independently, which is not a lexicographic
        // comparison. For example, 1.9 is outside the range 1.5 to 2.0 because 9 is not between 5
        // and 0.
        for (int i = 0; i < curr.Length; i++)
        {
            int c = curr[i];
            int f = from[i];
            int t = to[i];
            int maxN = c.ToString().Length;
            if (f.ToString().Length > maxN)
            {
                maxN = f.ToString().Length;
            }
            if (t.ToString().Length > maxN)
            {
                maxN = t.ToString().Length;
            }
            // Right-padding makes shorter numbers compare like leading decimal digits. With
            // current 5, from 12 and to 20, the width is 2, so current becomes 50 and falls
            // outside 12 to 20.
            c = this.EqualizeNumberOfDigits(c, maxN);
            f = this.EqualizeNumberOfDigits(f, maxN);
            t = this.EqualizeNumberOfDigits(t, maxN);
            if (!(c >= f && c <= t))
            {
                return false;
            }

        }
        return true;
    }
    int EqualizeNumberOfDigits(int intoNumber, int numberOfDigits)
    {
        int currLen = intoNumber.ToString().Length;
        int retInt = intoNumber;
        // Appends zeros until the width is reached, so 7 at width 3 becomes 700; numbers already
        // that wide are returned unchanged.
        for (int i = currLen; i < numberOfDigits; i++)
        {
            retInt *= 10;
        }
        return retInt;
    }
    int[] VersionStringIntArray(string key)
    {
        int intSize = 6;
        int[] retInt = new int[intSize];

        // Segments holding no digit at all are dropped first, walking backwards so removals do not
        // shift unvisited indices. For example, "v1.2.beta.10" yields 1, 2, 10, 0, 0, 0.
        List<string> parseKey = key.Split('.').ToList();
        for (int i = parseKey.Count - 1; i >= 0; i--)
        {
            int counter = 0;
            string curr = parseKey[i];
            for (int ii = 0; ii < curr.Length; ii++)
            {
                if (char.IsNumber(curr[ii]))
                {
                    counter++;
                }
            }
            if (counter == 0)
            {
                parseKey.RemoveAt(i);
            }
        }
        // Exactly six slots are filled: missing segments become 0 and segments past the sixth are
        // ignored, so keys of different lengths still compare slot by slot.
        for (int i = intSize - 1; i >= 0; i--)
        {
            if (i >= parseKey.Count)
            {
                retInt[i] = 0;
            }
            else
            {
                // Non-digit characters inside a kept segment are discarded, so "3b" is read as 3.
                string onlyNumberKey = ""; //filter
                string strKey = parseKey[i];
                for (int ii = 0; ii < strKey.Length; ii++)
                {
                    char currC = strKey[ii];
                    if (char.IsNumber(currC))
                    {
                        onlyNumberKey += currC.ToString();
                    }
                }
                if (string.IsNullOrEmpty(onlyNumberKey))
                {
                    retInt[i] = 0;
                }
                else
                {
                    retInt[i] = Utils.GetInt(onlyNumberKey);
                }
            }
        }
        return retInt;
    }
}
