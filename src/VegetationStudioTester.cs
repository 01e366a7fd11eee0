/*
 * Drives a daily grow cycle for Vegetation Studio Pro items whose prefab carries a
 * GrowingVegetationItem. Start builds one VegetationGrowPhase record per such item, runs a first
 * update and subscribes to TimeController's time changes. Each update rescales every tracked item
 * along its current phase, tints it by the fraction of the year elapsed, and advances it to the
 * next phase once the phase's length has passed. It then refreshes the vegetation system once. The
 * records are the state carried between updates.
 */
using System.Collections.Generic;
using UnityEngine;
using AwesomeTechnologies.VegetationSystem;
using AwesomeTechnologies.Vegetation.PersistentStorage;
using System;
using AwesomeTechnologies.VegetationSystem.Biomes;


public class VegetationStudioTester : MonoBehaviour
{

    VegetationSystemPro _vegetationSystemPro;
    PersistentVegetationStorage _persistentVegetationStorage;
    bool _isTimeToUpdate;
    DateTime _lastDateTimeUpdateOccured;
     
     
    /// <summary>
    /// Tracks one vegetation item's place in its grow cycle: the phase it is in and the game date
    /// that phase began, which together give the days elapsed.
    /// </summary>
    class VegetationGrowPhase
    {
        public AwesomeTechnologies.VegetationSystem.VegetationItemInfoPro VegetationItemInfoPro { get; set; }
        public GrowingVegetationItemSet GrowingVegetationItemSet { get; set; }
        public GrowingVegetationItem GrowingVegetationItem { get; set; }
        public GrowingVegetationItemSet.GrowPhase CurrentPhase { get; set; }
        public DateTime DateTimeOfPhaseAppear { get; set; }
    }

    List<VegetationGrowPhase> _growingVegetationPhases;

    void Start()
    {
        _vegetationSystemPro = FindObjectOfType<VegetationSystemPro>();
        _persistentVegetationStorage = FindObjectOfType<PersistentVegetationStorage>();

        _growingVegetationPhases = new List<VegetationGrowPhase>();
        foreach (VegetationPackagePro vegitationPackagePro in _vegetationSystemPro.VegetationPackageProList)
        {
            foreach (VegetationItemInfoPro vegetationItemInfoPro in vegitationPackagePro.VegetationInfoList )
            {
                var growingVegetationItem = vegetationItemInfoPro.VegetationPrefab.GetComponent<GrowingVegetationItem>();
                if (growingVegetationItem != null)
                {
                    VegetationGrowPhase vegetationGrowPhase = new VegetationGrowPhase();
                    vegetationGrowPhase.VegetationItemInfoPro = vegetationItemInfoPro;
                    vegetationGrowPhase.GrowingVegetationItem = growingVegetationItem;
                    vegetationGrowPhase.GrowingVegetationItemSet = growingVegetationItem.GrowingVegetationItemSet;
                    vegetationGrowPhase.CurrentPhase = growingVegetationItem.GrowingVegetationItemSet.GetPhase(vegetationGrowPhase.GrowingVegetationItem)??null;
                    vegetationGrowPhase.DateTimeOfPhaseAppear = TimeController.Instance.CurrentDate;
                    // Items whose set finds no phase for their prefab are only logged and never
                    // tracked, so they neither grow nor change colour.
                    if (vegetationGrowPhase.CurrentPhase != null)
                    {
                        _growingVegetationPhases.Add(vegetationGrowPhase);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Every VegetationItemSet must have atleast one phase which is same as prefab object in vegetation studio");
                    }
                }
            }
        }

        UpdateCycleOfLife();

        TimeController.Instance.OnTimeChanged += OnTimeChanged;
    }

    void OnTimeChanged(TimeSpan deltaTimeSpan)
    {
        // Updates run at most once per calendar day, because the check compares day of year and
        // year with the date of the last update. Several small time steps within one day trigger
        // nothing, while a jump of exactly one year still counts because the years differ.
        _isTimeToUpdate = TimeController.Instance.CurrentDate.DayOfYear != _lastDateTimeUpdateOccured.DayOfYear || TimeController.Instance.CurrentDate.Year != _lastDateTimeUpdateOccured.Year;
        if (_isTimeToUpdate)
        {
            UpdateCycleOfLife();
        }
    }

    void UpdateCycleOfLife()
    {
        _lastDateTimeUpdateOccured = TimeController.Instance.CurrentDate;
        foreach (VegetationGrowPhase vegetationGrowPhase in _growingVegetationPhases)
        {
            VegetationItemInfoPro vegetationItemInfoPro = vegetationGrowPhase.VegetationItemInfoPro;
            GrowingVegetationItem growingVegetationItem = vegetationGrowPhase.GrowingVegetationItem;
            GrowingVegetationItemSet growingVegetationItemSet = vegetationGrowPhase.GrowingVegetationItemSet;
            // For example, a phase lasting 10 days with ScaleFactorFrom 0.2 and ScaleFactorTo 1,
            // checked 5 days in, gives lerpForGrow 0.5 and a size factor of 0.6. InverseLerp
            // clamps, so past the phase end the factor stays at ScaleFactorTo.
            int daysPassed = (TimeController.Instance.CurrentDate - vegetationGrowPhase.DateTimeOfPhaseAppear).Days;
            float lerpForGrow = Mathf.InverseLerp(0f, vegetationGrowPhase.CurrentPhase.LastsForDays, daysPassed); //from 0 to 1
            float currentSizeFactor = Mathf.Lerp(vegetationGrowPhase.CurrentPhase.ScaleFactorFrom, vegetationGrowPhase.CurrentPhase.ScaleFactorTo, lerpForGrow); //lerp size From - size To

            vegetationItemInfoPro.ScaleMultiplier = Vector3.one * currentSizeFactor; //set scalemult
                                                                                       //colors
           
            float dayOfYearInPercentage = 0;
            if (DateTime.IsLeapYear(TimeController.Instance.CurrentDate.Year))
            {
                dayOfYearInPercentage = TimeController.Instance.CurrentDate.DayOfYear / 366f;
            }
            else
            {
                dayOfYearInPercentage = TimeController.Instance.CurrentDate.DayOfYear / 365f;
            }
            // Entries 1 and 2 are both written with the same colour, so the list needs at least
            // three entries; shorter lists keep their colours unchanged.
            if (vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList.Count > 2)
            {
                vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[1].ColorValue = vegetationGrowPhase.GrowingVegetationItemSet.HealthyColor.Evaluate(dayOfYearInPercentage); //set colors
                vegetationItemInfoPro.ShaderControllerSettings.ControlerPropertyList[2].ColorValue = vegetationGrowPhase.GrowingVegetationItemSet.HealthyColor.Evaluate(dayOfYearInPercentage); //set colors
            }

            // The phase advances only after scaling, so on the day it ends the item is shown at
            // its full ScaleFactorTo. At most one phase is stepped per update, and with no next
            // phase the item stays in its last phase at the end size.
            if ((TimeController.Instance.CurrentDate - vegetationGrowPhase.DateTimeOfPhaseAppear).Days >= vegetationGrowPhase.CurrentPhase.LastsForDays)
            {
                GrowingVegetationItemSet.GrowPhase nextPhase = vegetationGrowPhase.GrowingVegetationItemSet.GetNextPhase(vegetationGrowPhase.CurrentPhase);
                if (nextPhase != null)
                {
                    vegetationGrowPhase.CurrentPhase = nextPhase;
                    // Swapping the prefab makes the item show the next phase's model, and
                    // resetting the start date restarts the growth interpolation from zero.
                    vegetationGrowPhase.VegetationItemInfoPro.VegetationPrefab = vegetationGrowPhase.CurrentPhase.GrowingVegetationItem.gameObject;
                    vegetationGrowPhase.DateTimeOfPhaseAppear = TimeController.Instance.CurrentDate;
                }
            }
        }
        // One refresh after the loop applies every changed scale, colour and prefab together.
        _vegetationSystemPro.RefreshVegetationSystem();

    }

    void SetTimeToUpdateTrue()
    {
        _isTimeToUpdate = true;
    }

    string _whatHappended = "";
     
    void ChangeObjects()
    {
        
    }

    void ResetWhatHappenedString()
    {
        _whatHappended = "";
    }
}
