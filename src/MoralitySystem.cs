/*
 * Keeps the player's morality score between -100 and 100 and derives from it an age at which the
 * player counts as old. OnAction finds the first configured MoralityAction of the given type. If
 * that action is limited to once a day and is already in today's list, it is skipped; otherwise
 * its influence is applied through OnInfluence. OnInfluence clamps the score, marks non-positive
 * changes as bad deeds with a sound, and recomputes the old-age threshold. OnNewTimePeriod rewards
 * a period with no bad deeds and then clears the daily state. Most operations do nothing while the
 * inventory reports morality as not visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Manages the Morality Level of the main character ( -100 to 100 )
/// </summary>
public class MoralitySystem : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake with no check for another instance.
    /// </summary>
    public static MoralitySystem Instance;

    [Header("Starting level of player's morality")]
    [SerializeField]private int m_iMoralityLevel = 0;

    [Header("All things player can do that are judged")]
    [SerializeField] MoralityAction[] m_AllActions = null;

    [Header("Positive sfx")]
    [SerializeField] AudioClip m_acPositive = null;

    [Header("Negative sfx")]
    [SerializeField] AudioClip m_acNegative = null;

    [Header("BeingOld( Morality ) function")]
    [SerializeField] AnimationCurve m_cOldAge = null;

    bool m_bBadActionCommited = false;
    AudioSource m_AS = null;
    bool m_bDayStarted = false;

    /// <summary>
    /// Action types applied since the last period reset. Repeatable actions can appear more than
    /// once, and the list is only consulted for once-a-day actions.
    /// </summary>
    List<MoralityActionType> m_CommitedToday = new List<MoralityActionType>();

    #region PROPERTIES

    public bool BadActionCommited
    {
        get { return m_bBadActionCommited; }
        set { m_bBadActionCommited = value; }
    }

    public List<MoralityActionType> CommitedToday
    {
        get { return m_CommitedToday; }
    }

    public bool DayStarted
    {
        set { m_bDayStarted = value; }
    }

    #endregion

    #region UNITY_CALLS

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        m_AS = GetComponent<Player>().SpeakAbility.GetAudioSource();
    }

    #endregion

    public void OnAction(MoralityActionType type)
    {
        if ( IsDisabled() )
        {
            return;
        }

        // Only the first entry with a matching type is used. The method returns after it even when
        // that entry is skipped as already done today.
        foreach( MoralityAction action in m_AllActions )
        {
            if ( action.m_iType == type )
            {
                if ( action.m_bOnceADayOnly && WasDoneToday( type ) )
                {
                    //already done
                } 
                else
                {
                    Debug.Log("Morality changed by " + type + " (" + action.m_iInfluence + ")");
                    m_CommitedToday.Add( type );
                    OnInfluence( action.m_iInfluence );
                }
                return;
            }
        }

        Debug.LogError("Morality action '" + type.ToString() + "' is not on the list!");
    }

    public void ForceChange( int iChange )
    {
        OnInfluence( iChange );
    }

    void OnInfluence( int iInf )
    {
        if ( IsDisabled() )
        {
            return;
        }

        // For example, level 95 with +10 gives 100, and level -80 with -30 gives -100.
        m_iMoralityLevel = Mathf.Clamp( m_iMoralityLevel + iInf, -100, 100 );

        // A zero influence also counts as a bad deed and plays the negative sound.
        if ( iInf <= 0 )
        {
            m_AS.PlayOneShot( m_acNegative );
            m_bBadActionCommited = true;
        }

        RefreshOldAge();

    }
    
    void OnNewTimePeriod()
    {
        if (IsDisabled())
        {
            return;
        }

        // The first period after DayStarted is set false only re-arms the flag. Today's list and
        // the bad-deed flag survive that call.
        if (!m_bDayStarted)
        {
            m_bDayStarted = true;
            return;
        }

        if (!m_bBadActionCommited)
        {
            // The reward goes through OnAction, so it needs its own entry in m_AllActions. It is
            // added to today's list just before the list is cleared.
            OnAction(MoralityActionType.NoEvilDeedsAllDayLong);
        }

        m_bBadActionCommited = false;
        m_CommitedToday.Clear();
    }

    /// <summary>
    /// Stays 100 until RefreshOldAge evaluates the curve.
    /// </summary>
    int m_iOldAge = 100;
    void RefreshOldAge()
    {
        if ( IsDisabled() )
        {
            return;
        }

        if (NPCDelayedBuffer.Instance != null)
        {
            // The curve input is the mean of morality and average relations; for example, morality
            // 40 with relations 20 evaluates at 30. The result is truncated to an int.
            m_iOldAge = (int)(m_cOldAge.Evaluate(0.5f * (m_iMoralityLevel + NPCDelayedBuffer.Instance.GetAverageRelations())));
        }
    }

    bool WasDoneToday( MoralityActionType type )
    {
        return m_CommitedToday.Contains( type );
    }

    public int GetMoralityLevel()
    {
        return m_iMoralityLevel;
    }

    /// <summary>
    /// Writes the level directly, with no clamping and no old-age refresh.
    /// </summary>
    public int SetMoralityLevel
    {
        set
        {
            m_iMoralityLevel = value;
        }
    }

    public float GetMoralityLevelNorm()
    {
        // Falls back to 0.5 for relations when no buffer exists. For example, level 50 gives 0.5 ×
        // (0.5 + 0.5) = 0.5.
        return 0.5f * (m_iMoralityLevel / 100.0f + (NPCDelayedBuffer.Instance != null ? NPCDelayedBuffer.Instance.GetAverageRelationsNorm() : 0.5f));
    }

    public bool IsOldAge( int iAge )
    {
        if ( IsDisabled() )
        {
            return false;
        }

        // While disabled, IsOldAge returns false for any age.
        return iAge >= m_iOldAge;
    }

    bool IsDisabled()
    {
        return !GUIManager.Instance.Inventory.IsMoralityVisible();
    }
}


/// <summary>
/// One inspector entry pairing an action type with its score change and a once-a-day limit.
/// </summary>
[System.Serializable]
public class MoralityAction
{
    public MoralityActionType m_iType;

    public int m_iInfluence;

    public bool m_bOnceADayOnly;
}
