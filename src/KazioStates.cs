using System.Collections;
using UnityEngine;

/// <summary>
/// Manager class for all types of CharacterStates. 
/// So far, one of KazioStates is added to the Player Prefab, so it's easy to acces the data, but be careful of his placement in the hierarchy
/// </summary>
public class KazioStates : MonoBehaviour
{
    public static KazioStates Instance { set; get; }

    private CharacterState[] _characterStates;
    CustomModeManager _customModeManager;

    private void Awake()
    {
        // Last Awake wins; only one instance is expected in a scene.
        Instance = this;
        _characterStates = GetComponentsInChildren<CharacterState>(true);
    }

    private void Start()
    {
        _customModeManager = CustomModeManager.Instance;
    }
    private void Update()
    {
        // Immortality clears negative states on every frame rather than blocking them once.
        if (_customModeManager.GetImmortality)
        {
            ResetAllNegative();

        }
    }

    public T GetKazioStateByType<T>() where T : CharacterState
    {
        System.Type searchedType = typeof(T);
        foreach (CharacterState characterState in _characterStates)
        {
            // Matches the exact type only; subclasses of T are not found, and the result is null
            // when nothing matches.
            if (characterState.GetType() == searchedType)
            {
                return characterState as T;
            }
        }
        return default(T);
    }

    public void ResetAllNegative()
    {
        foreach (CharacterState characterState in _characterStates)
        {
            if (!characterState.GetPositive && characterState.IsActive)
                characterState.OnEnded();
        }
    }

    public void ResetAll()
    {
        foreach (CharacterState characterState in _characterStates)
        {
            characterState.OnEnded();
        }
    }

    public void StopAll(bool b)
    {
        foreach (CharacterState characterState in _characterStates)
        {
            characterState.SetStop = b;
        }
    }

    /// <summary>
    /// Looks states up by GameObject name, the same key the save format uses.
    /// </summary>
    public string GetStateInfo(string sStateName)
    {
        foreach (CharacterState cs in _characterStates)
        {
            if (cs.name == sStateName)
            {
                return cs.GetInfo();
            }
        }
        return "";
    }


    public string GetSaveData()
    {
        string sRes = "";

        // Components have to be fetched anew every time (not from lists), otherwise components that have been (de)activated will not be checked
        CharacterState[] csa = GetComponentsInChildren<CharacterState>(true);
        foreach (CharacterState cs in csa)
        {
            sRes += cs.GetSaveData() + "|";
        }
        // Strips the trailing separator; throws if there are no states, because Length - 1 is then
        // -1.
        sRes = sRes.Substring(0, sRes.Length - 1);

        return sRes;
    }


    public void SetupFromData(string sData)
    {
        CharacterState[] csa = GetComponentsInChildren<CharacterState>(true);
        string[] sa = sData.Split('|');
        foreach (string s in sa)
        {
            // Each entry is "name:fields..."; the whole split array, name included, is passed to
            // the state.
            string[] sa2 = s.Split(':');
            foreach (CharacterState cs in csa)
            {
                if (cs.name == sa2[0])
                {
                    cs.SetupFromData(sa2);
                    cs.OnLoaded();
                }
            }
        }

        // States stay stopped until the delayed coroutine re-enables them three frames later.
        StartCoroutine(EnableAllDelayed());
    }

    // Needed to filter out possible triggers during loading
    private IEnumerator EnableAllDelayed()
    {
        for (int i = 0; i < 3; ++i)
            yield return 0;
        StopAll(false);
    }
}
