/*
 * Base for character conditions shown as icons in the GUI. Start subscribes to time changes, and
 * while active each change adds the elapsed seconds to TimeActive. OnStarted and OnEnded switch
 * the active flag and the icon, and SetStop blocks ending. The save record is name, active flag
 * and seconds joined by colons; subclasses append their own fields after them.
 */
using System;
using UnityEngine;

public class CharacterState : MonoBehaviour, ITimeHasChangedListener
{
    [SerializeField] private bool _positive = true;
    [SerializeField] private Sprite m_Icon;
    private bool _stop;
    public bool GetPositive { get => _positive; }
    public bool SetStop { set => _stop = value; }

    private bool m_bActive;
    private float m_fTimeActive;
    
    public virtual void Start()
    {
        TimeController.Instance.SubscribeTimeHasChangedListener(this);
    }

    public virtual void TimeHasChanged(DateTime date)
    {
        TimeSpan tsSpan = TimeController.Instance.DeltaTimeSpan;
        if (IsActive)
        {
            // Active time is never reset, so it adds up across separate activations.
            m_fTimeActive += (float)tsSpan.TotalSeconds;
        }
        
    }

    public virtual void OnStarted()
    {
        if (IsActive)
        {
            return;
        }
        m_bActive = true;
        GUICharacterStates.Instance.SetVisible(this,true);
    }

    public virtual void OnEnded()
    {
        // While the stop flag is set, the state cannot end.
        if (!IsActive || _stop)
        {
            return;
        }
        m_bActive = false;
        GUICharacterStates.Instance.SetVisible(this, false);
    }

    public virtual void OnLoaded()
    {
        GUICharacterStates.Instance.SetVisible(this, IsActive);
    }

    public virtual string GetSaveData()
    {
        // Example record: "Apathy:1:3600". SetupFromData reads indices 1 and 2, so index 0 is this
        // name.
        return "" + name + ":" + (IsActive ? "1" : "0") + ":" + m_fTimeActive;
    }

    public virtual void SetupFromData(string[] data)
    {
        // Only the fields are restored here; OnLoaded then syncs the GUI icon.
        m_bActive = (data[1] == "1");
        m_fTimeActive = Utils.GetFloat(data[2]);
    }

    public virtual string GetInfo()
    {
        return "";
    }

    public Sprite Icon
    {

        get
        {
            return m_Icon;
        }
    }

    public float TimeActive
    {

        get
        {
            return m_fTimeActive;
        }
    }
    public bool IsActive
    {

        get
        {
            return m_bActive;
        }
    }
}
