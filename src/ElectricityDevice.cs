/*
 * Base for powered devices tied to a switch. Objects listed for after-build stay hidden until
 * Build, which shows them, lets the subclass sync with its switch and asks a built switch to
 * recolor its cable. TurnOn and TurnOff only set the on flag here, and Destroy turns the device
 * off before tearing down.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElectricityDevice : ElectrycitySetupObject
{
    [SerializeField] private List<GameObject> _goToActivateAfterBuild = new List<GameObject>();

    protected ElectricitySwitch _switchToSynchro;
    public ElectricitySwitch SetSwitch { set => _switchToSynchro = value; }

    protected override void Awake()
    {
        base.Awake();
        if(!_built)
        {
            foreach (var item in _goToActivateAfterBuild)
            {
                item.SetActive(false);
            }
        }
    }

    public override void Build(bool checkMat = true)
    {
        base.Build(checkMat);
        foreach (var item in _goToActivateAfterBuild)
        {
            item.SetActive(true);
        }
        SyncWithSwitch();

        if (_switchToSynchro != null && _switchToSynchro.Built)
        {
            _switchToSynchro.SyncColorOfLineWithMe(this);
        }
    }

    public virtual void TurnOn() 
    {
        _turnedOn = true;
    }

    public virtual void TurnOff()
    {
        _turnedOn = false;
    }

    public override void Destroy()
    {
        TurnOff();
        base.Destroy();
    }

    protected virtual void SyncWithSwitch() { }

}
