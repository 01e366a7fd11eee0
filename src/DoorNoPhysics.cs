/*
 * Rotates a door about its local up axis without physics, using a four-state machine that Update
 * advances each frame. Interaction entries or outside callers start opening or closing. Opening
 * picks a swing direction from where the opener stands, and closing brings the angle back toward
 * zero. Each state change goes through RefreshNMC, so an optional navmesh cut follows whether the
 * door is closed. The state, angle and lock flag can be saved to and restored from a
 * caret-separated string.
 */
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class DoorNoPhysics : MonoBehaviour, IInteractive {
  [Header("Door (no physics)")]
  [SerializeField]
  bool  m_bStartLocked;
  [SerializeField]
  string  m_sCannotUnlockTextID = "";
  [SerializeField]
  float m_fSpeed = 100f, m_fMaxAngleCW = 90f, m_fMaxAngleCCW = -90f;
  [SerializeField]
  NavMeshCutApproach m_iNavMeshCutApproach = NavMeshCutApproach.OnlyWhenNotClosed;
  [SerializeField]
  AudioClip[] m_OpenCloseClips;

  public enum State {
    Closed = 0,
    Opening = 1,
    Opened = 2,
    Closing = 3
  };
  public enum NavMeshCutApproach {
    DoNothing = 0,	// Do nothing, let other components to this task
    OnlyWhenNotClosed = 1,

    // Utils
    _MAX
  }

  State m_iState;
  Vector3 m_vDir = Vector3.right;
  /// <summary>
  /// Holds +1 or -1, chosen when opening starts and multiplied into each opening step.
  /// </summary>
  float m_fRotateDir = 1f;
  bool  m_bLocked;
  float  m_fCurrentAngle, m_fAutoCloseTimer;

  AudioSource m_AS;
  NavmeshCut m_NMC;

  void Awake() {
    if ( m_bStartLocked ) {
      m_bLocked = true;
    }
    m_AS = GetComponent<AudioSource>();
    m_NMC = GetComponent<NavmeshCut>();
    RefreshNMC();
  }

  void Update() {
    switch ( m_iState ) {
      case State.Closed:
        return;
      case State.Opening:
        UpdateOpening();
        return;
      case State.Closing:
        UpdateClosing();
        return;
      case State.Opened:
        UpdateOpened();
        return;
    }
  }

  /// <summary>
  /// A locked door offers Open bound to CantUnlock. While the door is Opening or Closing no entry
  /// is added, so it can't be toggled mid-swing from here.
  /// </summary>
  public void GetInteractions( List<Interaction> list ) {
    if ( m_bLocked ) {
      list.Add( new Interaction("Open", gameObject, CantUnlock) );
    } else {
      if ( m_iState == State.Closed ) {
        list.Add( new Interaction("Open", gameObject, Open) );
      } else if ( m_iState == State.Opened ) {
        list.Add( new Interaction("Close", gameObject, Close) );
      }
    }
  }

  void OnDrawGizmosSelected() {
    Gizmos.color = Color.red;
    m_vDir = transform.right;
    Gizmos.DrawLine( transform.position, transform.position + m_vDir );

    Gizmos.color = Color.green;
    m_vDir = Quaternion.AngleAxis( m_fMaxAngleCW, Vector3.up ) * transform.right;
    Gizmos.DrawLine( transform.position, transform.position + m_vDir );
    m_vDir = Quaternion.AngleAxis( m_fMaxAngleCCW, Vector3.up ) * transform.right;
    Gizmos.DrawLine( transform.position, transform.position + m_vDir );
  }

  void CantUnlock() {
    if ( m_sCannotUnlockTextID != "" ) {
      Player.Instance.SpeakAbility.Speak( m_sCannotUnlockTextID );
    }
  }

  public void ExternalOpen( Transform tOpenerTransform ) {
    if ( (m_bLocked)||(m_iState == State.Opened)||(m_iState == State.Opening) )  return;
    m_iState = State.Opening;
    m_vDir = tOpenerTransform.position - transform.position;
    // The sign of the dot product between the direction to the opener and the parent's forward
    // axis picks the swing. An opener on the forward side gives +1 (toward m_fMaxAngleCW),
    // otherwise -1. When called during Closing, this reverses the door from its current angle.
    float dot = Vector3.Dot(m_vDir.normalized,transform.parent.forward);
    m_fRotateDir = Mathf.Sign(dot);
    m_AS.PlayOneShot( m_OpenCloseClips[Random.Range(0,m_OpenCloseClips.Length)] );
    RefreshNMC();
  }

  public void ExternalClose() {
    if ( (m_iState == State.Closed)||(m_iState == State.Closing) )  return;
    m_iState = State.Closing;
    m_AS.PlayOneShot( m_OpenCloseClips[Random.Range(0,m_OpenCloseClips.Length)] );
    RefreshNMC();
  }

  public void AutoCloseIn( float fTimer ) {
    m_fAutoCloseTimer = fTimer;
  }

  void Open() {
    ExternalOpen( Player.Instance.transform );
  }

  void Close() {
    ExternalClose();
  }

  public void SetLocked( bool b ) {
    m_bLocked = b;
    RefreshNMC();
  }

  void UpdateOpening() {
    // At speed 100 and 0.02 s per frame, each frame adds 2 degrees. The angle is not clamped, so
    // it can end up to one step past the limit.
    m_fCurrentAngle += Time.deltaTime * m_fSpeed * m_fRotateDir;
    transform.localEulerAngles = Vector3.up * m_fCurrentAngle;
    if ( (m_fRotateDir < 0)&&(m_fCurrentAngle <= m_fMaxAngleCCW) ||
         (m_fRotateDir > 0)&&(m_fCurrentAngle >= m_fMaxAngleCW) ) {
      m_iState = State.Opened;
      RefreshNMC();
    }
  }

  void UpdateClosing() {
    // This moves the angle toward zero from either side; Mathf.Sign returns 1 at zero. Within 3
    // degrees the angle snaps to 0 and the door counts as Closed, so 2.5 becomes 0 rather than
    // stepping past zero.
    m_fCurrentAngle -= Time.deltaTime * m_fSpeed * Mathf.Sign(m_fCurrentAngle);
    if ( Mathf.Abs(m_fCurrentAngle) < 3f ) {
      m_fCurrentAngle = 0f;
      m_iState = State.Closed;
      RefreshNMC();
    }
    transform.localEulerAngles = Vector3.up * m_fCurrentAngle;
  }

  void UpdateOpened() {
    // The timer only counts down while the door is Opened. Once it reaches zero it stays there, so
    // AutoCloseIn must be called again to get another auto-close.
    if ( m_fAutoCloseTimer > 0f ) {
      m_fAutoCloseTimer -= Time.deltaTime;
      if ( m_fAutoCloseTimer <= 0f ) {
        Close();
      }
    }
  }

  void RefreshNMC() {
    if ( (m_NMC)&&(m_iNavMeshCutApproach == NavMeshCutApproach.OnlyWhenNotClosed) ) {
      // Under OnlyWhenNotClosed the cut is active in every state except Closed. DoNothing leaves
      // the component's enabled flag untouched.
      m_NMC.enabled = (m_iState != State.Closed);
    }
  }

  public string GetSaveData() {
    // The format is state^angle^locked, e.g. "2^90^0". The angle is truncated to an int, so 45.7
    // is saved as 45.
    return ( (int)m_iState + "^" + (int)m_fCurrentAngle + "^" + (m_bLocked?"1":"0") );
  }

  public void SetupFromData( string sData ) {
    string[] dataStr = sData.Split('^');

    m_iState = (State) int.Parse(dataStr[0]);

    m_fCurrentAngle = int.Parse(dataStr[1]);

    // A missing third field loads as unlocked.
    m_bLocked = (dataStr.Length > 2)&&(dataStr[2]=="1");
    transform.localEulerAngles = Vector3.up*m_fCurrentAngle;
    RefreshNMC();
  }

}
