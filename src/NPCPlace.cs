/*
 * Places a named NPC at this transform during opening hours. Update polls the clock every 30 to
 * 149 frames and, while open, pulls the NPC from NPCDelayedBuffer through Refresh. When closed, it
 * sends the NPC home or returns it to the buffer, leaving fighting or standing-up NPCs until a
 * later poll. When fights are locked, Start returns the NPC and deactivates the place.
 */
using System;
using UnityEngine;

public class NPCPlace : MonoBehaviour
{
    [SerializeField]
    private AINPC.SpecialStates _specialState;
    [SerializeField]
    protected int _openingHour = 8;
    [SerializeField]
    protected int _closingHour = 18;
    [SerializeField]
    protected string _npcName;

    /// <summary>
    /// Frame divisor for polling; it starts at 100, so the first check comes on a frame number
    /// divisible by 100.
    /// </summary>
    protected int _randomFrameCheckHour { get; set; } = 100;
    protected GameObject _npc { get; set; }
    protected TimeController _timeController { get; set; }

    protected virtual void Start()
    {
        _timeController = TimeController.Instance;

        if (Version.Instance.GetVersionData.LockFights)
        {
            ReturnNPC();
            this.gameObject.SetActive(false);
            return;
        }
    }

    protected virtual void Update()
    {
        if (Time.frameCount % _randomFrameCheckHour != 0)
            return;
        _randomFrameCheckHour = UnityEngine.Random.Range(30, 150);

        if (IsOpen())
        {
            if (_npc != null)
                return;

            Refresh();
        }
        else if (_npc != null)
        {
            AINPC ai_npc = _npc.GetComponent<AINPC>();

            // With no current state the NPC is returned at once, skipping the fight checks.
            if (ai_npc.CurrentStateType == null)
            {
                ReturnNPC();
                return;
            }

            if (_npc.GetComponent<FightAnimatorEventHandler>().isActiveAndEnabled || ai_npc.CurrentStateType == typeof(FallStandUpState))
                return;

            // An NPC with a home walks there and is released from this place; one without a home
            // goes back to the buffer.
            if (!string.IsNullOrEmpty(ai_npc.HomeName))
            {
                ai_npc.GoHome();
                _npc = null;
            }
            else
            {
                ReturnNPC();
            }
        }
    }
    public virtual Vector3 GetPos()
    {
        return this.transform.position;
    }

    public virtual Vector3 GetForward()
    {
        return this.transform.forward;
    }

    protected virtual void Refresh()
    {
        if (NPCDelayedBuffer.Instance == null)
            return;

        _npc = NPCDelayedBuffer.Instance.GetNPCByName(_npcName, false);

        if (_npc == null)
            return;

        AINPC npc = _npc.GetComponent<AINPC>();

        // An NPC at the bar is not moved, but _npc stays assigned, so Update won't call Refresh
        // again while open.
        if (npc.SpecialState == AINPC.SpecialStates.AtTheBar)
            return;

        _npc.GetComponent<Animator>().enabled = true;
        _npc.transform.position = GetPos();
        _npc.transform.forward = GetForward();

        npc.NPCPlaceSet = this;
        npc.SpecialState = _specialState;

        _npc.SetActive(true);
    }

    protected virtual void OnDestroy()
    {
        SaveFileManager.Instance.OnPostLoad -= Refresh;
        MultiSceneManager.Instance.OnDelayedLodingDoneEvent -= Refresh;

        ReturnNPC();
    }

    protected void ReturnNPC()
    {
        NPCDelayedBuffer buffer = NPCDelayedBuffer.Instance;

        // If there is no buffer or the NPC blocks turning off, _npc is kept, and a later
        // closed-hours poll tries again.
        if (buffer != null && _npc != null && !_npc.GetComponent<AINPC>().GetBlockTurningOff)
        {
            buffer.ReturnNPC(_npcName);
            _npc = null;
        }
    }

    /// <summary>
    /// Both bounds are inclusive: with 8 and 18, hours 8 through 18 count as open, so the place
    /// stays open until 19:00.
    /// </summary>
    protected virtual bool IsOpen()
    {
        int cur_hour = _timeController.CurrentDate.Hour;

        return (cur_hour >= _openingHour && cur_hour <= _closingHour);
    }
}
