/*
 * Builds the global Version object in Awake from a JSON text asset and a beta key string, so that
 * other components can read it from their Start methods.
 */
using System;
using UnityEngine;

public class ScenePreparator : MonoBehaviour
{
    [SerializeField] private TextAsset _dataFile;

    [Header("Version")]
    [SerializeField] private Version.VersionID _currentVersionID = Version.VersionID.Steam;

    [Header("Beta Versions")]
    [SerializeField] private BetaVersions[] _betaVersions;

    [Serializable]
    public struct BetaVersions
    {
        public string FromKey;
        public string ToKey;
    }

    [Serializable]
    public struct VersionKey
    {
        public Version.VersionID VersionID;
        public string NameOfKey;
    }

    [SerializeField] private VersionKey[] _versionKeys;
    [SerializeField] private string _versionNumber;

    private void Awake()
    {
        string data = _dataFile.text;
        Debug.Log("Loaded version data: " + data);

        Version.VersionData versionData = JsonUtility.FromJson<Version.VersionData>(data);
        string fullBetaVersionString = "";

        // The first key whose VersionID equals the current ID wins, and the string stays empty if
        // none match. For a key named "b" and version number "12", the string becomes "b12".
        foreach (var item in _versionKeys)
        {
            if (_currentVersionID == item.VersionID)
            {
                fullBetaVersionString = item.NameOfKey + _versionNumber;
                break;
            }
        }

        Version.Instance = new Version(versionData, fullBetaVersionString, _currentVersionID);
    }
}
