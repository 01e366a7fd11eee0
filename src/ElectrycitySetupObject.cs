/*
 * Base for buildable electrical objects that appear first as holograms and become real once built.
 * Awake records the original materials of every collected renderer, in order, and makes the
 * colliders triggers. Start swaps all materials to the hologram one, hides the renderers unless
 * built and finds the plot area. Activate and Deactivate show or hide the hologram before
 * building, Build charges the recipe and restores the original materials, and Destroy returns to
 * the hologram state. A built flag read from a save, or the start-repaired setting, leads to a
 * Build that charges no materials.
 */
using System.Collections.Generic;

using System;
using UnityEngine;

public class ElectrycitySetupObject : MonoBehaviour, IInteractive, ITimeHasChangedListener, ISaveObject
{
    [SerializeField] private List<BuildingRecipie.Recipe> _reqMaterials;
    public IList<BuildingRecipie.Recipe> GetReqMaterials { get => _reqMaterials.AsReadOnly(); }

    private List<Renderer> _renderers = new List<Renderer>();
    /// <summary>
    /// Flattened list of all renderers' materials in renderer order;
    /// ChangeMaterialInAllRenderersToOldMaterial reads it back by offset.
    /// </summary>
    private List<Material> _oldMaterials = new List<Material>();
    private Collider[] _collders;

    private List<Interaction> _build;
    protected PlotAreaManager _plotAreaManager;
    protected PlotArea _plotArea;
    protected TimeController _timeController;
    protected bool _built = false;
    public bool Built { get => _built; }
    private bool _activated = false;
    protected bool _turnedOn = false;
    public bool GetTurnedOn => _turnedOn;

    private bool _delayedBuildSetupFromSave = false;
    protected bool _debugMode = false;
    [SerializeField, TextArea(20, 20)] private string _debugLog = "";

    [SerializeField] protected bool _quest = false;
    public bool StartingRepaired { set => _startRepaired = value; }
    public bool Quest { set => _quest = value; }
    [SerializeField] protected bool _startRepaired;
    public PlotArea GetPlotArea
    {
        get
        {
            return _plotArea;
        }
    }

    protected virtual void Awake()
    {
        _renderers = Utils.GetComponentsOfTypeInParentAndChildren<Renderer>(transform);
        _collders = GetComponents<Collider>();
        foreach (var item in _collders)
        {
            item.isTrigger = true;
        }

        gameObject.layer = 0; // default

        // The materials are captured here, before Start replaces them with the hologram material.
        foreach (var item in _renderers)
        {
            _oldMaterials.AddRange(item.materials);
        }

        if(_debugMode)
        {
            _debugLog += "Awake\n";
        }
    }

    protected virtual void Start()
    {
        foreach (var item in _renderers)
        {
            Material[] mats = new Material[item.materials.Length];
            for (int i = 0; i < mats.Length; i++)
            {
                mats[i] = SaveFileManager.Instance.LoadAssetsFromResource.GetMaterialFromOther("Holo_Electricity");
            }

            item.materials = mats;
        }

        _timeController = TimeController.Instance;
        _timeController.SubscribeTimeHasChangedListener(this);

        if(_startRepaired)
        {
            // Delayed by 0.1 seconds, so the build runs after this Start has found the plot area.
            Invoke(nameof(DelayStartRepairedSetup), 0.1f);
        }
        if (!_built)
        {
            EnableAllRenderers(false);
            // Layer 0 is restored here; layer 10 is set on activation and on build.
            gameObject.layer = 0; // default
        }

        _plotAreaManager = PlotAreaManager.Instance;
        _plotArea = _plotAreaManager.CheckForAreaAt(transform.position);

        if (_debugMode)
        {
            _debugLog += "Start\n";
        }
    }

    private void DelayStartRepairedSetup()
    {
        if (_debugMode)
        {
            _debugLog += $"Build delayed setup \n";
        }
        Build(false);
        gameObject.layer = 10; // op build set
        EnableAllRenderers(true);
    }

    protected virtual void Update()
    {
        // Consumed once: the build from a save runs here in the frame loop rather than during
        // loading, and it charges no materials.
        if(_delayedBuildSetupFromSave)
        {
            _delayedBuildSetupFromSave = false;
            Build(false);
            EnableAllRenderers(true);
            gameObject.layer = 10;
        }
    }

    public virtual void Deactivate()
    {
        // Only an unbuilt object that is currently activated can be hidden; built objects stay
        // visible.
        if(!_activated || _built)
        {
            return;
        }
        _activated = false;
        EnableAllRenderers(false);
        gameObject.layer = 0; // default
    }

    public virtual void Activate()
    {
        // Showing the hologram is skipped once built or already shown.
        if (_activated || _built)
        {
            return;
        }
        _activated = true;
        EnableAllRenderers(true);
        gameObject.layer = 10; // op build set
    }

    public virtual void GetInteractions(List<Interaction> list)
    {
        // Unbuilt objects offer only the build interactions.
        if (!_built) 
        {
            list.AddRange(_build);
        }
    }

    public virtual void Build(bool checkMat = true)
    {
        // Checks every recipe before removing anything, so a missing material stops the build with
        // nothing taken.
        if (checkMat)
        {
            // check requirements
            foreach (BuildingRecipie.Recipe r in _reqMaterials)
            {
                if (!Player.Instance.Inventory.HasItem(r.ItemData, r.number))
                {
                    Player.Instance.SpeakAbility.Speak("MissingMaterial_" + r.ItemData.Name);
                    return;
                }
            }

            // remove requirements
            foreach (BuildingRecipie.Recipe r in _reqMaterials)
            {
                Player.Instance.Inventory.RemoveItem(r.ItemData, r.number);
            }

            // spawn Smoke FX
            GameObject go = Instantiate(SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("DestroyFX", "Other"));
            go.transform.position = transform.position;
            // The effect prefab is expected to hold a particle system on its first child and an
            // audio source on its second.
            go.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
            go.transform.GetChild(1).GetComponent<AudioSource>().Play();
        }

        ChangeMaterialInAllRenderersToOldMaterial();

        _built = true;

        // Raised on every successful build, including those from saves and from the start-repaired
        // setup.
        BuildingAdministrator.Instance.OnElectricitySetup?.Invoke(gameObject);

        BuildingManager parent = GetComponentInParent<BuildingManager>();
        if (parent != null)
        {
            parent.BroadcastMessage("RefreshMaterials", SendMessageOptions.DontRequireReceiver);
        }

        if (_debugMode)
        {
            _debugLog += "Build\n";
        }
    }

    public virtual void Destroy()
    {
        _built = false;

        foreach (var item in _renderers)
        {
            Material[] mats = new Material[item.materials.Length];
            for (int i = 0; i < mats.Length; i++)
            {
                mats[i] = SaveFileManager.Instance.LoadAssetsFromResource.GetMaterialFromOther("Holo_Electricity");
            }

            item.materials = mats;
        }

        // With _built now false, Deactivate hides the renderers if the object had been activated.
        Deactivate();
    }


    protected void EnableAllRenderers(bool b)
    {
        foreach (var item in _renderers)
        {
            item.enabled = b;
        }
    }

    protected void ChangeMaterialInAllRenderersToOldMaterial()
    {
        int offset = 0;
        for (int i = 0; i < _renderers.Count; i++)
        {
            // For renderers with 2 and 3 materials, the first gets entries 0 to 1 and the second
            // gets 2 to 4; this needs material counts unchanged since Awake.
            int n = _renderers[i].materials.Length;
            Material[] mats = new Material[n];
            for (int j = 0; j < n; j++)
            {
                mats[j] = _oldMaterials[offset + j];
            }
            _renderers[i].materials = mats;
            offset += n;
        }
    }

    public virtual void TimeHasChanged(DateTime currentDateTime) { }

    protected virtual void OnDestroy()
    {
        // Balances the subscription made in Start.
        TimeController.Instance.UnsubscribeTimeHasChangedListener(this);
    }

    public string GiveCustomName()
    {
        return null;
    }

    public void SendRequestID()
    {
        SaveFileManager.Instance.GiveSaveID(this);
    }

    public virtual string GiveAdditionalInfoSave()
    {
        // Saved as True or False; subclasses append their fields after a | separator.
        string s = $"{_built}";
        return s;
    }

    public virtual string[] ReadAdditionaInfoFromSave(string info)
    {
        // Only a built state triggers work, and that work is deferred to the next Update.
        bool wasBuilt = bool.Parse(info.Split('|')[0]);
        if (wasBuilt)
        {
            _delayedBuildSetupFromSave = true;
        }
        return null;
    }

    public string GetCategoryOfObjectDataBase()
    {
        return null;
    }

    public int SaveID { get; set; }

    public bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    public void PostLoad()
    {
    }
}
