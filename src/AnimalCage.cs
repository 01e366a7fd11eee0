/*
 * Holds a caged animal's stats until the animal is let out. The stats are filled in one of three
 * ways. RandomizeChicken sets defaults at Start for a fresh cage. SetWithChicken copies them from
 * a live animal. ReadAdditionaInfoFromSave restores them from a save string. The last two set
 * _setupByPlayer so the defaults are not applied over them. While caged, TimeHasChanged advances
 * hunger, fatness and life expectancy through static AIHealth and AIAnimal2_0 calculations, and
 * Release spawns the animal, hands every stat back and destroys the cage, either by interaction or
 * when life expectancy runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimalCage : Item, ITimeHasChangedListener
{
    //This is actual animal object to be used. With AI, etc.
    [Tooltip("This is actual animal object to be used. With AI, etc.")]
    [SerializeField]
    GameObject m_SpawnPrefab;
    [SerializeField]
    private Transform m_tSpawnPoint;
    [SerializeField]
    private LivestockTradeItem m_LivestockTradeItem;
    [Header("Animal Color")]
    [SerializeField]
    List<Texture> _colorTextures = new List<Texture>();
    [Header("")]
    [SerializeField]
    string _nameOfAnimalForInfo;
    [SerializeField]
    List<SkinnedMeshRenderer> _skinnedMeshRenderers = new List<SkinnedMeshRenderer>();
    /// <summary>
    /// True once stats were copied from a live animal or read from a save; RandomizeChicken then
    /// keeps them instead of resetting them.
    /// </summary>
    bool _setupByPlayer;
    /// <summary>
    /// Index into _colorTextures; it is the first value in the save record and is passed to the
    /// released animal.
    /// </summary>
    int _colorOfChicken;
    /// <summary>
    /// Field separator for the save string; GiveAdditionalInfoSave also ends the record with it, so
    /// splitting leaves an empty last element.
    /// </summary>
    const string _cageSlice = "<CageSlice>";
    float _fatness;
    float _hunger;
    bool _sick;
    float _currentLifeExp;
    float _maxHunger;
    float _pointOfBeingStuffed;
    /// <summary>
    /// Set at the end of Start; GiveAdditionalInfoSave uses it to fill defaults when a cage is
    /// saved before its Start has run.
    /// </summary>
    bool _startDone;
    //NEW! Pregnant
    bool _isPregnant;
    float _pregnantTime;
    float _recoveryTimePreg;

    public string GetNameOfAnimalForInfo
    {
        get
        {
            return _nameOfAnimalForInfo;
        }
    }
    public GameObject SpawnPrefab
    {
        get
        {
            return m_SpawnPrefab;
        }
    }
    public float GetFatness
    {
        get
        {
            return _fatness;
        }
    }
    public float GetHunger
    {
        get
        {
            return _hunger;
        }
    }
    public bool GetSick
    {
        get
        {
            return _sick;
        }
    }
    public float GetCurrentLifeExp
    {
        get
        {
            return _currentLifeExp;
        }
    }
    public float GetMaxHunger
    {
        get
        {
            return _maxHunger;
        }
    }
    public bool IsPregnant
    {
        get
        {
            return _isPregnant;
        }
    }
    public float RecoveryTimePreg
    {
        get
        {
            return _recoveryTimePreg;
        }
    }
    public LivestockTradeItem LivestockTradeItem
    {
        get
        {
            return m_LivestockTradeItem;
        }
    }
    public float GetRecoveryTimePregInverted
    {
        get
        {
            // Zero once _recoveryTimePreg is 1 or more, as on a fresh cage where it is 1.1; below
            // that, the remainder is scaled, e.g. 0.5 gives 0.5 / 9.24e-07 / 86400, about 6.26.
            return Mathf.Clamp01(1f -_recoveryTimePreg) / 9.24e-07f / 86400f;
        }
    }
    public float GetPregnantTimeInverted
    {
        get
        {
            // Same shape with a different divisor: _pregnantTime 0 gives 1 / 1.4e-06 / 86400,
            // about 8.27, and 1 or more gives 0.
            return Mathf.Clamp01(1f - _pregnantTime) / 1.4e-06f / 86400f;
        }
    }
    #region Mono
    protected override void Start()
    {
        base.Start();
        // From here on TimeController calls TimeHasChanged on this cage; OnDestroy unsubscribes
        // it.
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
        RandomizeChicken();
        _startDone = true;
    }
    #endregion
    #region Randomization
    void RandomizeChicken()
    {
        bool randomizeSickness = !_setupByPlayer;

        // Fresh cages start lean and healthy; cages filled from an animal or a save keep their
        // values.
        if (randomizeSickness)
        {
            _fatness = 0f;
            _sick = false;
        }
        // Runs on every path, so _maxHunger and _pointOfBeingStuffed come from the prefab even for
        // filled cages; it must run before _hunger is set to _maxHunger below.
        SetupStatsFromPrefab();

        if (!_setupByPlayer)
        {
            _hunger = _maxHunger;
            _isPregnant = false;
            _pregnantTime = 0f;
            // Above 1, so GetRecoveryTimePregInverted reports zero for a new animal.
            _recoveryTimePreg = 1.1f;

            AIAnimal2_0 ai = SpawnPrefab.GetComponent<AIAnimal2_0>();
            // SpawnPrefab must carry AIAnimal2_0; a fresh animal starts at its maximum life
            // expectancy.
            _currentLifeExp = ai.GetMaxLifeExpectency;
        }
        int chickenColorsCount = _colorTextures.Count;
        if (chickenColorsCount != 0 && !_setupByPlayer)
        {
            if (m_LivestockTradeItem.ForceColorVariant == -1)
            {
                // -1 means no forced variant; the integer Range excludes its upper bound, so with
                // 3 textures the result is 0, 1 or 2.
                _colorOfChicken = UnityEngine.Random.Range(0, chickenColorsCount);
                SetTextureForChicken(_colorOfChicken);
            }
            else
            {
                _colorOfChicken = m_LivestockTradeItem.ForceColorVariant;
                SetTextureForChicken(m_LivestockTradeItem.ForceColorVariant);
            }
        }
    }    
    public override void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Release", null, base.gameObject, Release));
        base.GetInteractions(list);
    }
    #endregion
    #region Releasing animal
    public void Release()
    {
        // Assigning the prefab's name drops the "(Clone)" suffix Unity adds.
        GameObject chicken = GameObject.Instantiate(m_SpawnPrefab);
        chicken.name = m_SpawnPrefab.name;
        if (m_tSpawnPoint)
        {
            chicken.transform.position = m_tSpawnPoint.position;
            chicken.transform.rotation = m_tSpawnPoint.rotation;
        }
        else
        {
            // Without a spawn point the animal appears 0.03 units above the cage.
            chicken.transform.position = this.transform.position + Vector3.up * 0.03f;
            chicken.transform.rotation = this.transform.rotation;
        }

        chicken.transform.SetParent(DynamicsHolder.Instance.transform, true);

    
        // The prefab must have AIAnimal2_0 and AIHealth; every cached stat is copied onto them.
        AIAnimal2_0 ai = chicken.GetComponent<AIAnimal2_0>();
        
        AIHealth health = chicken.GetComponent<AIHealth>();
        ai.SetColorOfAnimal(_colorOfChicken);
        health.SetFatness = _fatness;
        health.SetHunger = _hunger;
        ai.SetCurrentLifeExpcetancy = _currentLifeExp;
        ai.SetSick = _sick;
        ai.SetIsPregnant = _isPregnant;
        ai.SetPregnantTime = _pregnantTime;
        ai.SetRecoveryTimePreg = _recoveryTimePreg;
        ai.SetReleasedFromCage = true;

        // Runs on every release, including one triggered by life expectancy in TimeHasChanged.
        QuestManager.Instance.OnPlayerGotNewAnimal(m_SpawnPrefab);

        if (GUIManager.Instance)
        {
            GUIAnimalTrader animalTrader = GUIManager.Instance.AnimalTrader;
            if (animalTrader)
            {
                // Tells the trader GUI, when one exists, that this cage is going away before it is
                // destroyed.
                animalTrader.OnAnimalCageDestroyed(this);
            }
        }
        Destroy(base.gameObject);
    }
    #endregion
    #region Set Away
    public void SetWithChicken(AIChickenV2 ai)
    {
        // The texture is applied at once from the live animal's color; SetupStatsFromPrefab
        // afterwards reads limits from this cage's SpawnPrefab, not from ai.
        _colorOfChicken = ai.GetRandomColor;
        AIHealth health = ai.GetComponent<AIHealth>();
        SetTextureForChicken(_colorOfChicken);
        _fatness = health.GetFatness;
        _hunger = health.GetHunger;
        _sick = ai.GetSick;
        _currentLifeExp = ai.GetCurrentLifeExpectancy;
        //Pregnant
        _isPregnant = ai.GetIsPregnant;
        _pregnantTime = ai.GetPregnantTime;
        _recoveryTimePreg = ai.GetRecoveryTimePreg;

        SetupStatsFromPrefab();
        // Keeps Start's RandomizeChicken from overwriting the copied stats.
        _setupByPlayer = true;
    }
    #endregion
    #region Get / Set Stats
    void SetupStatsFromPrefab()
    {
        
        // Limits are read from the prefab asset's AIHealth, not from a live instance.
        AIHealth health = SpawnPrefab.GetComponent<AIHealth>();
        _maxHunger = health.MaxHunger;
        _pointOfBeingStuffed = health.PointOfBeingStuffed;
    }
    #endregion
    #region Color
    /// <summary>
    /// index must be a valid position in _colorTextures; the edited array is assigned back because
    /// Renderer.materials returns a copy of the array.
    /// </summary>
    public void SetTextureForChicken(int index)
    {
        foreach (SkinnedMeshRenderer s in _skinnedMeshRenderers)
        {
            Material[] materials = s.materials;
            foreach (Material mat in materials)
            {
                mat.SetTexture("_MainTex", _colorTextures[index]);
            }
            s.materials = materials;
        }
    }
    #endregion
#region Time Has changed
    public void TimeHasChanged(DateTime currentDateTime)
    {
        // Game-time delta from TimeController, converted to seconds for the static calculations.
        TimeSpan frameDeltaTime = TimeController.Instance.DeltaTimeSpan;

        float deltaTimeSeconds = (float)frameDeltaTime.TotalSeconds;

        //Update hunger - just calculate without needing the frame update
        _hunger = AIHealth.CalculateHunger(_hunger, deltaTimeSeconds, _maxHunger, true);
        //Update fatness - just calculate without needing the frame update
        _fatness = AIHealth.CalculateFatness(_fatness, deltaTimeSeconds, _hunger, _maxHunger, _pointOfBeingStuffed);
        //Update current LifeExp - just calculate without needing the frame update
        _currentLifeExp = AIAnimal2_0.UpdateCurrentLifeExpBody(_currentLifeExp, deltaTimeSeconds);
        // Running out of life expectancy releases the animal; Release destroys the cage, whose
        // OnDestroy then unsubscribes it.
        if (_currentLifeExp <= 0f)
        {
            Release();
        }
    }
#endregion
#region Rest
    public override void OnDestroy()
    {
        base.OnDestroy();
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }
    public override string GiveAdditionalInfoSave()
    {
        string baseString = base.GiveAdditionalInfoSave();
        if (!_startDone)
        {
            // Saving before Start fills default stats first so the record holds real values; Start
            // still calls RandomizeChicken when it runs.
            RandomizeChicken();
        }
        // Ten values in fixed order, each followed by the separator; ReadAdditionaInfoFromSave
        // reads them back by position.
        return baseString + _colorOfChicken.ToString() + _cageSlice +
            _fatness.ToString() + _cageSlice +
            _hunger.ToString() + _cageSlice +
            _sick.ToString() + _cageSlice +
            _currentLifeExp.ToString() + _cageSlice +
            _maxHunger.ToString() + _cageSlice +
            _pointOfBeingStuffed.ToString() + _cageSlice +
            _isPregnant.ToString() + _cageSlice +
            _pregnantTime + _cageSlice +
            _recoveryTimePreg + _cageSlice;
    }
    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        if (!string.IsNullOrEmpty(info))
        {
            // A current record splits into 11 parts, ten values plus the empty tail; a record
            // without the pregnancy fields has seven values and splits into 8.
            string[] splittedInfo = info.Split(new string[] { _cageSlice }, StringSplitOptions.None); 
            _colorOfChicken = Utils.GetInt(splittedInfo[0]);
            SetTextureForChicken(_colorOfChicken);
            _fatness = Utils.GetFloat(splittedInfo[1]);
            _hunger = Utils.GetFloat(splittedInfo[2]);
            _sick = bool.Parse(splittedInfo[3]);
            _currentLifeExp = Utils.GetFloat(splittedInfo[4]);
            _maxHunger = Utils.GetFloat(splittedInfo[5]);
            _pointOfBeingStuffed = Utils.GetFloat(splittedInfo[6]);
           
            //If one of pregnant variables are in save. Add all. This version is newer than one without pregnancy
            if (splittedInfo.Length >= 9)
            {
                // With the empty tail, a ten-value record passes the check, so indices 7 to 9 all
                // exist.
                _isPregnant = bool.Parse(splittedInfo[7]);
                _pregnantTime = Utils.GetFloat(splittedInfo[8]);
                _recoveryTimePreg = Utils.GetFloat(splittedInfo[9]);
            }
            // Keeps Start from replacing the loaded values; an empty info leaves the cage to be
            // randomized.
            _setupByPlayer = true;
        }
        // Always null; everything read is stored in fields.
        return null;
    }
#endregion
}
