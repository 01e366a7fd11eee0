/*
 * Fills the manure spreader the camera is aimed at from the interaction target, either a fluid
 * barrel or a manure container, over a timed progress bar with the player frozen. The activity
 * ends at once if the spreader or a source is missing. Otherwise Update transfers the contents
 * once and then ends, and EndActivity restores movement and destroys the component.
 */
using UnityEngine;

public class AutoFillManureSpreaderActivity : Activity
{
    private GUIProgressBar _guiProgressBar;

    private ManureContainer m_MC;
    private FluidBarrel m_FB;
    private ManureSpreader m_Spreader;
    private float m_fTotalTime = 5f;
    private float _timeLeft = 5f;
    private float _fill;

    public override void StartActivity(Interaction interaction)
    {
        _guiProgressBar = GUIProgressBar.Instance;
        
        base.StartActivity(interaction);

        m_FB = interaction.InteractionTarget.GetComponent<FluidBarrel>();
        if (m_FB == null)
            m_MC = interaction.InteractionTarget.GetComponent<ManureContainer>();

        m_Spreader = CameraController.Instance.AimedAt.GetComponent<ManureSpreader>();

        if (m_Spreader == null || (m_FB == null && m_MC == null))
        {
            EndActivity();
            return;
        }

        InputBasedMovementController.ForceStopMovement = true;
        Rigidbody.isKinematic = true;

        // init timer
        if (m_MC != null)
        {
            // The amount is the smaller of the spreader's free room and the source's buckets, and
            // the time is amount / 4, capped at 3 s, e.g. 6 gives 1.5 s.
            _fill = Mathf.Min(m_Spreader.FillLeft, m_MC.FillBuckets);
            _timeLeft = _fill / 4f;
        }
        else if (m_FB != null)
        {
            _fill = Mathf.Min(m_Spreader.FillLeft, m_FB.FillBuckets);
            _timeLeft = _fill / 4f;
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

        // The transfer happens once, when under 1 s is left; the source references are cleared
        // right after.
        if (_timeLeft < 1f)
        {
            if (m_MC != null)
            {
                m_Spreader.FillWith(m_MC.ActualContents, _fill);
                m_MC.Empty(_fill);
            }
            else if (m_FB != null)
            {
                m_Spreader.FillWith(m_FB.ContentType, _fill);
                m_FB.Empty(_fill);
            }

            m_MC = null;
            m_FB = null;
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
