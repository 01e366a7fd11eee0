/*
 * Scrolls the backers list with a gamepad. The vertical axes of both sticks and the D-pad are
 * summed, clamped to -1..1, scaled and added to the list's normalized position each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;

public class GUICredits : MonoBehaviour
{
    [SerializeField] private ScrollRect m_BackersList;
    [SerializeField] private float m_fScrollSpeedMul = 0.1f;

    private ControllerSupport m_CS;
    private float m_fScrollSpeed;

    private void Start()
    {
        m_CS = ControllerSupport.Instance;
    }

    private void Update()
    {
        if(m_CS.IsActive())
        {
            float rightStick = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_R_V);
            float leftStick = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V);
            float dPad = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_DPad_V);

            // E.g. right stick 0.8 plus D-pad 1 gives 1.8, clamped to 1; with the default
            // multiplier of 0.1 the list moves a tenth of its range per frame.
            m_fScrollSpeed = Mathf.Clamp(rightStick + leftStick + dPad, -1f, 1f);

            m_BackersList.verticalNormalizedPosition += m_fScrollSpeed * m_fScrollSpeedMul;
        }
    }
}
