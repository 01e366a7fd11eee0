/*
 * State that walks a bar customer to its current spot and keeps it there while it glances at the
 * player. Each Tick first lets predator detection switch state; otherwise it either eases the NPC
 * onto the spot or re-requests a path once per second, and returns its own type to stay active.
 */
using UnityEngine;

public class NPCAtTheBarState : BaseState
{
    private float _timeLeftRefresh { get; set; }
    private const float _timerRefresh = 1.0f;

    private int _animerIntAnimator = Animator.StringToHash("Animer");

    private BarCustomer m_Customer;

    public NPCAtTheBarState(GameObject gameObject) : base(gameObject)
    {
    }

    public override void StartState()
    {
        base.StartState();
        _timeLeftRefresh = _timerRefresh;
        _customAIPath.CanMove = true;
        _aiNPC.LookAtPlayer.enabled = true;
        _aiNPC.LookAtPlayer.SetMode(NPCLookAtPlayer.Mode.GlanceAtPlayer);

        m_Customer = _aiNPC.GetComponent<BarCustomer>();
    }

    public override System.Type Tick()
    {
        if (_aiNPC.DetectPredator(out System.Type detectedState))
        {
            return detectedState;
        }

        if (m_Customer.CurrentTransform != null)
        {
            Vector3 itemPos = m_Customer.CurrentTransform.position;
            // Height is ignored so only the horizontal distance is tested against the 0.4
            // threshold.
            itemPos.y = transform.position.y;
            if (Vector3.Distance(itemPos, transform.position) < 0.4f)
            {
                // Pathing stops and the NPC slides and turns onto the spot at 3 units per second,
                // so it ends up lined up with the spot's facing.
                _customAIPath.CanMove = false;
                _aiNPC.transform.forward = Vector3.MoveTowards(_aiNPC.transform.forward, m_Customer.CurrentTransform.forward, Time.deltaTime * 3f);
                _aiNPC.transform.position = Vector3.MoveTowards(_aiNPC.transform.position, m_Customer.CurrentTransform.position, Time.deltaTime * 3f);
            }
            else
            {
                // Example: at 60 frames per second the one-second timer runs out after about 60
                // frames, so a path is requested once per second, the first one about a second
                // after the state starts.
                _timeLeftRefresh -= Time.deltaTime;
                if (_timeLeftRefresh < 0f)
                {
                    _timeLeftRefresh = _timerRefresh;
                    _aIBasic.PosToGo = m_Customer.CurrentTransform.position;
                    _customAIPath.SendPathRequest(_aIBasic.PosToGo);
                    _customAIPath.CanMove = true;
                    _rigidbody.isKinematic = false;
                    _animator.SetInteger(_animerIntAnimator, (int)Animer.Walk);
                }
            }
        }

        return GetType();
    }
}
