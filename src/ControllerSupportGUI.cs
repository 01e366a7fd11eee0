/*
 * Shows or hides a prompt object as controller mode turns on and off, and rewrites button tokens
 * in its TextMeshPro children so they match the detected controller family. Default mode shows the
 * object while controller mode is on, and Inverted mode shows it while controller mode is off.
 * Start subscribes to ControllerSupport's events and applies the current state at once, so objects
 * created after a switch still start correct, and OnDestroy removes the subscriptions.
 */
using UnityEngine;
using TMPro;

public class ControllerSupportGUI : MonoBehaviour
{
    public enum Mode
    {
        Default,
        Inverted,

        _MAX
    };

    [SerializeField] private Mode m_iMode;

    private void Start()
    {
        ControllerSupport.Instance.OnActivatedEvent += OnShow;
        ControllerSupport.Instance.OnDeactivatedEvent += OnHide;

        if (ControllerSupport.Instance.IsActive())
        {
            OnShow();
        }
        else
        {
            OnHide();
        }

        RefreshByPlatform();
    }

    private void OnDestroy()
    {
        ControllerSupport.Instance.OnActivatedEvent -= OnShow;
        ControllerSupport.Instance.OnDeactivatedEvent -= OnHide;
    }

    public void OnShow()
    {
        if (m_iMode == Mode.Default)
        {
            RefreshByPlatform();
            gameObject.SetActive(true);
        }
        else if (m_iMode == Mode.Inverted)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnHide()
    {
        if (m_iMode == Mode.Default)
        {
            gameObject.SetActive(false);
        }
        else if (m_iMode == Mode.Inverted)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// First strips any PS_ or NS_ infix from Gamepad_ tokens, then adds the current one, so
    /// repeated calls follow platform changes. Example: Gamepad_A becomes Gamepad_PS_A while a
    /// PS-style controller is detected and goes back to Gamepad_A once it is not.
    /// </summary>
    public void RefreshByPlatform()
    {
        TextMeshProUGUI[] tmpButtonTexts;
        string sPlatform;

        sPlatform = "";
        if (Application.platform == RuntimePlatform.PS4 || ControllerSupport.m_bPSController ||
            (SettingsControls.Instance != null && SettingsControls.Instance.button_layout == ControllerSupport.ButtonLayout.Playstation))
        {
            sPlatform = "PS_";
        }
        else if (Application.platform == RuntimePlatform.Switch)
        {
            sPlatform = "NS_";
        }

        // Includes inactive children so hidden prompts are updated too.
        tmpButtonTexts = GetComponentsInChildren<TextMeshProUGUI>(true);

        for (int i = 0; i < tmpButtonTexts.Length; i++)
        {
            if (tmpButtonTexts[i].text.Contains("Gamepad_PS_"))
            {
                tmpButtonTexts[i].text = tmpButtonTexts[i].text.Replace("Gamepad_PS_", "Gamepad_");
            }
            else if (tmpButtonTexts[i].text.Contains("Gamepad_NS_"))
            {
                tmpButtonTexts[i].text = tmpButtonTexts[i].text.Replace("Gamepad_NS_", "Gamepad_");
            }
        }

        if (sPlatform != "")
        {
            for (int i = 0; i < tmpButtonTexts.Length; i++)
            {
                // The Contains check stops the infix from being added twice.
                if (tmpButtonTexts[i].text.Contains("Gamepad_") &&
                    !tmpButtonTexts[i].text.Contains("Gamepad_" + sPlatform))
                {
                    tmpButtonTexts[i].text = tmpButtonTexts[i].text.Replace("Gamepad_", "Gamepad_" + sPlatform);
                }
            }
        }
    }

    /// <summary>
    /// Applies the same rewrite to one string; the platform test here checks whether the platform
    /// name contains PS rather than matching a single platform value.
    /// </summary>
    public static string PlatformDependentButtonName(string sButtonName)
    {
        string sPlatform;

        sPlatform = "";
        if (("" + Application.platform).Contains("PS") || ControllerSupport.m_bPSController ||
            (SettingsControls.Instance != null && SettingsControls.Instance.button_layout == ControllerSupport.ButtonLayout.Playstation))
        {
            sPlatform = "PS_";
        }
        else if (Application.platform == RuntimePlatform.Switch)
        {
            sPlatform = "NS_";
        }

        if (sButtonName.Contains("Gamepad_PS_"))
        {
            sButtonName = sButtonName.Replace("Gamepad_PS_", "Gamepad_");
        }
        else if (sButtonName.Contains("Gamepad_NS_"))
        {
            sButtonName = sButtonName.Replace("Gamepad_NS_", "Gamepad_");
        }

        if (sPlatform != "")
        {
            sButtonName = sButtonName.Replace("Gamepad_", "Gamepad_" + sPlatform);
        }

        return sButtonName;
    }
}
