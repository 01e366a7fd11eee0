/*
 * Fills the fluid barrel the camera is aimed at from the interaction target, either a well or a
 * manure container, while the player is frozen and a progress bar runs. StartActivity picks the
 * source and the duration, Update advances the bar and transfers the contents once, and
 * EndActivity restores movement and destroys the component.
 */
using UnityEngine;

public class AutoFillBarrelActivity : Activity
{
    private GUIProgressBar _guiProgressBar;

    private ManureContainer m_MC;
    private Well m_Well;
    private FluidBarrel m_FB;
    private float m_fTotalTime = 5f;
    private float _timeLeft = 5f;
    private float _fill;

    public override void StartActivity(Interaction interaction)
    {
        _guiProgressBar = GUIProgressBar.Instance;
        
        base.StartActivity(interaction);

        m_Well = interaction.InteractionTarget.GetComponent<Well>();
        if (m_Well == null)
            m_MC = interaction.InteractionTarget.GetComponent<ManureContainer>();
        
        m_FB = CameraController.Instance.AimedAt.GetComponent<FluidBarrel>();

        InputBasedMovementController.ForceStopMovement = true;
        Rigidbody.isKinematic = true;

        // init timer
        if (m_MC != null)
        {
            // The transfer amount is the smaller of the barrel's free room and the container's
            // buckets. The time is amount / 4, capped at 3 s below, e.g. 8 gives 2 s and 20 gives
            // 3 s.
            _fill = Mathf.Min(m_FB.FillLeft, m_MC.FillBuckets);
            _timeLeft = _fill / 4f;

            Debug.Log("FILL MC: " + _fill + " (" + m_FB.FillLeft + " / " + m_MC.FillBuckets + ")");
        }
        else
        {
            _timeLeft = 3f;
        }

        if (_timeLeft > 3f)
            _timeLeft = 3f;

        m_fTotalTime = _timeLeft;
    }

    private void Update()
    {
        _timeLeft -= Time.deltaTime;

        _guiProgressBar.SetAmount(1f - _timeLeft / m_fTotalTime);

        // The transfer happens when under 1 s is left, or on the first frame if the total is
        // shorter. Clearing the sources makes it run only once.
        if (_timeLeft < 1f)
        {
            if (m_MC != null)
            {
                m_FB.FillWith(m_MC.ActualContents, _fill);
                m_MC.Empty(_fill);
            }
            else if (m_Well != null)
            {
                // A well always adds 100 units of water.
                m_FB.FillWith(Fluid.Type.Water, 100f);
            }

            m_MC = null;
            m_Well = null;
        }

        if (_timeLeft < 0f)
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        Rigidbody.isKinematic = false;
        InputBasedMovementController.ForceStopMovement = false;
        
        base.EndActivity();
        Destroy(this);
    }
}
