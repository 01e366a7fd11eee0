/*
 * Lights a lamp according to its mode, swapping renderer materials between on and off sets and
 * enabling its Light components. SyncWithSwitch decides between on and off; it is called after
 * Build and from Update at random intervals of 30 to 99 frames. While the first light is enabled,
 * each time change adds electricity usage to the lamp's plot area.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class ElectricityLamp : ElectricityDevice
{
    [System.Serializable]
    public struct MaterialOnOff
    {
        public Material[] On;
        public Material[] Off;
        public Renderer Rend;
    }

    [SerializeField] private LightMode _lightMode;
    public enum LightMode
    {
        normal,
        fotocell,
        alwaysON,
        /// <summary>
        /// Custom mode is not handled in SyncWithSwitch, so nothing there changes the lamp's state.
        /// </summary>
        custom
    }

    public List<MaterialOnOff> _materialsOnOff = new List<MaterialOnOff>();
    [SerializeField] private List<Light> _lightSources;

    private int _randomFrame = 1;

    protected override void Awake()
    {
        base.Awake();
        _randomFrame = UnityEngine.Random.Range(30, 100);
    }

    public override void TurnOn()
    {
        base.TurnOn();

        // Materials are swapped only once the lamp is built; the lights themselves are switched
        // either way.
        if (_built)
        {
            foreach (var item in _materialsOnOff)
            {
                item.Rend.materials = item.On;
            }
        }
        
        if(!AchievementsManager.Instance.CheckAchievementLocal(AchievementNames.AndThereWasLight))
        {
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.AndThereWasLight);
        }

        EnableAllLights(true);
    }

    public override void TurnOff()
    {
        base.TurnOff();
        if (_built)
        {
            foreach (var item in _materialsOnOff)
            {
                item.Rend.materials = item.Off;
            }
        }

        EnableAllLights(false);
    }

    protected override void Start()
    {
        base.Start();
        // Every lamp starts dark until its first sync.
        TurnOff();
    }

    protected override void Update()
    {
        base.Update();
        if(Time.frameCount % _randomFrame == 0)
        {
            SyncWithSwitch();
            // Rolling a new interval, 30 to 99 since the integer maximum is exclusive, keeps lamps
            // from all polling on the same frames.
            _randomFrame = UnityEngine.Random.Range(30, 100);
        }
    }


    protected override void SyncWithSwitch()
    {
        base.SyncWithSwitch();

        if(!_built)
        {
            return;
        }

        if (_lightMode == LightMode.normal)
        {
            // Normal mode expects a switch assigned through SetSwitch. The lamp lights when that
            // switch is on and power is available; a quest lamp, or one outside any plot area,
            // counts as powered.
            if (_switchToSynchro.GetTurnedOn &&   (_quest || _plotArea == null || _plotArea.IsElectricityAvailable()))
            {
                TurnOn();
            }
            else
            {
                TurnOff();
            }
        }
        else if(_lightMode == LightMode.fotocell)
        {
            if (AnimalsManager.Instance.IsNight)
            {
                TurnOn();
            }
            else
            {
                TurnOff();
            }
        }
        else if(_lightMode == LightMode.alwaysON)
        {
            TurnOn();
        }
    }

    public override void TimeHasChanged(DateTime currentDateTime)
    {
        base.TimeHasChanged(currentDateTime);
 
        if (!_built || !_lightSources[0].enabled)
        {
            return;
        }

        if (_plotArea != null)
        {
            TimeSpan timeSpan = TimeController.Instance.DeltaTimeSpan;
            float nuberOfSeconds = (float)timeSpan.TotalSeconds;
            // For example, a time step of one hour, which is 3600 seconds, adds 0.36.
            _plotArea.ElectricityUsed += nuberOfSeconds / 10000;
        }
    }

    public override void Build(bool checkMat = true)
    {
        base.Build(checkMat);
        SyncWithSwitch();
    }

    private void EnableAllLights(bool b)
    {
        foreach (var item in _lightSources)
        {
            item.enabled = b;
        }
    }
}
