using System;
using UnityEngine;


/// <summary>
/// This is a class which will collect all interactions to use it in each class which will collect it to a lists of possible interactions
/// </summary>
public class Interaction
{
    #region Members

    private string _name;
    private Action _action;
    private Type _activity;
    private GameObject _interactionTarget;
    #endregion

    #region Constructors

    /// <summary>
    /// Starts an activity with no callback, so Action stays null.
    /// </summary>
    public Interaction(string name, Type activity, GameObject interactionTarget)
    {
        _name = name;
        _activity = activity;
        _interactionTarget = interactionTarget;
        _action = null;
    }
    /// <summary>
    /// Sets both an activity type and a callback, so the caller can use either one.
    /// </summary>
    public Interaction(string name, Type activity, GameObject interactionTarget, Action action)
    {
        _name = name;
        _activity = activity;
        _interactionTarget = interactionTarget;
        _action = action;
    }

    /// <summary>
    /// Callback only. ActivityType is null, so callers have to run Action instead of starting an
    /// activity.
    /// </summary>
    public Interaction(string name, GameObject interactionTarget, Action action)
    {
        _name = name;
        _activity = null;
        _interactionTarget = interactionTarget;
        _action = action;
    }

    #endregion

    #region Properties

    public string Name => _name;

    /// <summary>
    /// Write-only, so the display name can be changed after construction without touching any other
    /// field.
    /// </summary>
    public string SetName { set => _name = value; }

    public Type ActivityType => _activity;

    public GameObject InteractionTarget => _interactionTarget;

    public Action Action => _action;

    #endregion
}
