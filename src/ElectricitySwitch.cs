/*
 * Powers a list of devices and draws a hologram cable from this object to each one. Start builds
 * the cables once and registers itself with every device; the cables show only while the unbuilt
 * switch is activated. Once built, it offers one toggle interaction. Turning on powers each built
 * device only if the plot area has electricity or the switch is a quest object. A saved on state
 * is applied on the next Update after loading.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ElectricitySwitch : ElectrycitySetupObject
{ 
    [SerializeField] private List<ElectricityDevice> _devices = new List<ElectricityDevice>();
    /// <summary>
    /// Maps each device to its cable so Build and SyncColorOfLineWithMe can recolor it.
    /// </summary>
    private Dictionary<ElectricityDevice, LineRenderer> _devAndLine = new Dictionary<ElectricityDevice, LineRenderer>();
    [SerializeField] private AudioClip _switchSound;
    private List<Interaction> _listOfInteractionsON = new List<Interaction>();
    private List<Interaction> _listOfInteractionsOFF = new List<Interaction>();

    private bool _setupSwtichOn = false;

    private Transform _cableParent = null;
    private List<GameObject> _lineGOs = new List<GameObject>();
    private bool _cablesGenerated = false;

    protected override void Awake()
    {
        base.Awake();
        _listOfInteractionsON.Add(new Interaction("TurnON", gameObject, TurnON));
        _listOfInteractionsOFF.Add(new Interaction("TurnOFF", gameObject, TurnOFF));
    }

    protected override void Start()
    {
        base.Start();
        GenerateCables();
        foreach (var item in _devices)
        {
            item.SetSwitch = this;
        }
    }

    protected override void Update()
    {
        base.Update();

        if(_setupSwtichOn)
        {
            _setupSwtichOn = false;
            TurnON();
        }
    }

    public override void GetInteractions(List<Interaction> list)
    {
        // A built switch offers only the action that flips its current state; an unbuilt one falls
        // back to the build interaction.
        if (_built)
        {
            if (_turnedOn)
            {
                list.AddRange(_listOfInteractionsOFF);
            }
            else
            {
                list.AddRange(_listOfInteractionsON);
            }
        }
        else
        {
            base.GetInteractions(list);
        }


    }

    public override void Activate()
    {
        base.Activate();
        ActivateLines(true);
    }

    public override void Deactivate()
    {
        base.Deactivate();
        ActivateLines(false);
    }

    public override void Build(bool checkMat = true)
    {
        base.Build(checkMat);
        GenerateCables();

        foreach (var item in _devices)
        {
            if (item.Built)
            {
                // Devices built before the switch get the established cable color here; ones built
                // later get it through SyncColorOfLineWithMe.
                _devAndLine[item].material = SaveFileManager.Instance.LoadAssetsFromResource.GetMaterialFromOther("Holo_Electricity_Established");
            }
        }
    }

    public void SyncColorOfLineWithMe(ElectricityDevice dev)
    {
        // Throws for a device without a cable, since this lookup needs a key added in
        // GenerateSingleCable.
        _devAndLine[dev].material = SaveFileManager.Instance.LoadAssetsFromResource.GetMaterialFromOther("Holo_Electricity_Established");
    }


    private void TurnON()
    {
        _turnedOn = true;
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(_switchSound, 1f);

        foreach (var item in _devices)
        {
            if(item.Built)
            {
                // If the plot refuses power, the player hears why, with the unlock check made
                // before the late-payment cutoff. With no plot area and no quest flag, nothing
                // happens.
                if ((_plotArea != null && _plotArea.IsElectricityAvailable()) || _quest)
                {
                    item.TurnOn();
                }
                else if (_plotArea != null && !_plotArea.ElectricityUnlocked)
                {
                    Player.Instance.SpeakAbility.Speak("Permissions_CantElectifyHere");
                }
                else if (_plotArea != null && _plotArea.GetCutOffDueLatePayments)
                {
                    Player.Instance.SpeakAbility.Speak("Permissions_ElectifyCutHere");
                }
            }
        }
    }
    private void TurnOFF()
    {
        _turnedOn = false;
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(_switchSound, 1f);

        foreach (var item in _devices)
        {
            if (item.Built)
            {
                item.TurnOff();
            }
        }
    }

    private void GenerateCables()
    {
        // Start and Build both call this, so the flag keeps it to one set of cables.
        if (_cablesGenerated)
        {
            return;
        }
        
        _cableParent = new GameObject("Cable parent").transform;
        _cableParent.parent = transform;
        _cableParent.localPosition = Vector3.zero;
        _cableParent.localRotation = Quaternion.identity;

        foreach (var item in _devices)
        {
            GenerateSingleCable(item.transform);
        }

        ActivateLines(false);

        _cablesGenerated = true;
    }

    private void ActivateLines(bool b)
    {
        foreach (var item in _lineGOs)
        {
            item.SetActive(b);
        }
    }

    private void GenerateSingleCable(Transform target)
    {
        GameObject newLine = new GameObject("Line");
        newLine.transform.parent = _cableParent;
        newLine.transform.localPosition = Vector3.zero;
        newLine.transform.rotation = Quaternion.identity;           // in case rotation setting rotation of parrent does not propagate
        _lineGOs.Add(newLine);

        LineRenderer lr = newLine.AddComponent<LineRenderer>();

        // The ends are world positions captured now, so moving the switch or a device later leaves
        // the line where it was.
        lr.SetPosition(0, transform.position);
        lr.SetPosition(1, target.position);
        lr.startWidth = 0.015f;
        lr.endWidth = 0.015f;

        lr.material = SaveFileManager.Instance.LoadAssetsFromResource.GetMaterialFromOther("Holo_Electricity");
        lr.receiveShadows = false;
        lr.shadowCastingMode = ShadowCastingMode.Off;

        // A device listed twice makes Add throw, since dictionary keys must be unique.
        _devAndLine.Add(target.GetComponent<ElectricityDevice>(), lr);
    }

    public override string GiveAdditionalInfoSave()
    {
        string q = base.GiveAdditionalInfoSave();
        // Produces built|on, for example True|False for a built switch that is off.
        q += "|" + _turnedOn.ToString();
        return q;
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        base.ReadAdditionaInfoFromSave(info);

        bool turnedOn = bool.Parse(info.Split('|')[1]);
        if(turnedOn)
        {
            // Only a saved on state is acted on; off is already the default.
            _setupSwtichOn = true;
        }

        return null;
    }

}
