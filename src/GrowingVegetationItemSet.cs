/*
 * An asset for one kind of plant. It holds healthy and dry colour gradients across the year and an
 * ordered list of growth phases. Each phase links a vegetation object to a scale range and a
 * duration in days. Phases are looked up by position or by their vegetation object, and
 * GetNextPhase steps through the list in order, so the list order is the growth order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains all not prefabs of vegetation item. Created for one type of tree.
/// </summary>
[CreateAssetMenu(fileName = "GrowingVegetationItemSet", menuName = "Growing Vegetation Item Set")]
public class GrowingVegetationItemSet : ScriptableObject
{
    [SerializeField]
    Gradient _healthyColorThroughoutYear;
    [SerializeField]
    Gradient _dryColorThroughoutYear;

    [SerializeField]
    List<GrowPhase> _growPhases = new List<GrowPhase>();

    public Gradient HealthyColor { get { return _healthyColorThroughoutYear; } }
    public Gradient DryColor { get { return _dryColorThroughoutYear; } }

    /// <summary>
    /// Returns GrowPhase by id.
    /// </summary>
    /// <param name="phase">Id of growPhase.</param>
    public GrowPhase GetPhase(int phase)
    {
        // phase must be a valid index: an out-of-range index throws from the List indexer before
        // the null check. The null branch covers only an empty entry.
        if(_growPhases[phase] != null)
        {
            return _growPhases[phase];
        }

        Debug.Log("Phase of number: " + phase + " not defined, null returned");
        return null;
    }

    public GrowPhase GetPhase(GrowingVegetationItem growingVegetationItem)
    {
        // A linear search that returns the first phase whose vegetation object matches, or null
        // after logging.
        for (int i = 0; i < _growPhases.Count; i++)
        {
            if(_growPhases[i].GrowingVegetationItem == growingVegetationItem)
            {
                return _growPhases[i];
            }
        }

        Debug.Log(growingVegetationItem.name + "not found in any phase in " + name);
        return null;
    }

    public GrowPhase GetNextPhase(GrowPhase growPhase)
    {
        int phaseId = -1;

        for (int i = 0; i < _growPhases.Count; i++)
        {
            // Phases are matched by reference, since GrowPhase defines no equality of its own.
            if(growPhase == _growPhases[i])
            {
                phaseId = i;
                break;
            }
        }

        // Example: with three phases, passing the phase at index 1 returns index 2. Passing the
        // last phase, or one not in the list, returns null.
        if (phaseId != -1 && phaseId < _growPhases.Count - 1)
            return _growPhases[phaseId + 1];
        else
            return null;
    }

    [System.Serializable]
    public class MonthSettings
    {
        [SerializeField]
        Color _leavesTsintColor = Color.white;
        [SerializeField]
        Color _dryColosr = Color.white;
        [SerializeField]
        float _maskClipValue = 0.4f;

        /// <summary>
        /// Only the mask clip value is readable from outside; the two colours are stored but not
        /// exposed by this class.
        /// </summary>
        public float MaskClipValue { get { return _maskClipValue; } }
    }


    /// <summary>
    /// Describes phases of plant grow.
    /// </summary>
    [System.Serializable]
    public class GrowPhase
    {
        [SerializeField]
        GrowingVegetationItem _growingVegetationItem;
        /// <summary>
        /// Defaults give a phase a scale running from 1 to 1.5 over 365 days.
        /// </summary>
        [SerializeField]
        float _scaleFactorFrom = 1f;
        [SerializeField]
        float _scaleFactorTo = 1.5f;
        [SerializeField]
        int _lastsForDays = 365;

        public GrowPhase()
        {

        }
        public GrowPhase(GrowingVegetationItem growingVegetationItem, float scaleFactorFrom, float scaleFactorTo, int lastsForDays)
        {
            _growingVegetationItem = growingVegetationItem;
            _scaleFactorFrom = scaleFactorFrom;
            _scaleFactorTo = scaleFactorTo;
            _lastsForDays = lastsForDays;
        }

        public GrowingVegetationItem GrowingVegetationItem { get { return _growingVegetationItem; } }
        public float ScaleFactorFrom { get { return _scaleFactorFrom; } }
        public float ScaleFactorTo { get { return _scaleFactorTo; } }
        /// <summary>
        /// For how many days this growth phase will last.
        /// </summary>
        public int LastsForDays { get { return _lastsForDays; } }
    }
}
