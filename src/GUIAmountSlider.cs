/*
 * Modal picker for an item quantity, with a slider, gamepad D-pad stepping and optional weight,
 * size and cost totals. A caller first calls Setup with the range, item data, unit cost and source
 * container, then opens the window, and afterwards reads GetValue from its OnConfirmEvent handler.
 * Accepting or cancelling fires the matching callback, gives controller navigation back to the
 * source container and closes the window.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIAmountSlider : GUIWindow
{
    [SerializeField] private TextMeshProUGUI m_uiAmount;
    [SerializeField] private TextMeshProUGUI m_uiMin;
    [SerializeField] private TextMeshProUGUI m_uiMax;
    [SerializeField] private TextMeshProUGUI _weight;
    [SerializeField] private TextMeshProUGUI _size;
    [SerializeField] private TextMeshProUGUI _cost;

    [SerializeField] private Slider m_uiAmountSlider;

    private GUIContainerWindow m_SourceContainer;

    /// <summary>
    /// Seconds each D-pad direction has been held. A press is a short tap when released, and counts
    /// as held once it passes 0.6 s.
    /// </summary>
    private float m_fHoldTimeLeft;
    private float m_fHoldTimeRight;

    public Action OnConfirmEvent { get; set; }
    public Action OnCancelEvent { get; set; }

    void Update()
    {
        // Escape, EQ and Interact all cancel, so the same keys that close other windows dismiss
        // the slider.
        if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Interact))
        {
            OnCancel();
        }

        if (ControllerSupport.Instance.IsActive())
        {
            /// select previous with left
            if (ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_DPad_Left))
            {
                m_fHoldTimeLeft += Time.deltaTime;

                if (m_fHoldTimeLeft > 0.6f)
                {
                    More();
                }
            }
            else if (m_fHoldTimeLeft > 0)
            {
                More();
                m_fHoldTimeLeft = 0;
            }

            /// select next with right
            if (ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_DPad_Right))
            {
                m_fHoldTimeRight += Time.deltaTime;

                if (m_fHoldTimeRight > 0.6f)
                {
                    Less();
                }
            }
            else
            {
                if (m_fHoldTimeRight > 0)
                {
                    Less();
                }

                m_fHoldTimeRight = 0;
            }
        }
    }

    void Less()
    {
        // The slider clamps the value to its min and max, and the change goes through
        // OnSliderValue.
        m_uiAmountSlider.value -= 1;
    }

    void More()
    {
        m_uiAmountSlider.value += 1;
    }

    public void OnAccept()
    {
        OnConfirmEvent?.Invoke();

        // Under gamepad control, the navigation on the source container, or failing that on its
        // parent, is reactivated so focus goes back where the amount was requested.
        if (m_SourceContainer != null && ControllerSupport.Instance.IsActive())
        {
            ControllerNavigation cn = m_SourceContainer.GetComponent<ControllerNavigation>();
            if (cn == null)
            {
                cn = m_SourceContainer.GetComponentInParent<ControllerNavigation>();
            }

            if (cn != null)
            {
                cn.OnReactivated();
            }

            m_SourceContainer = null;
        }

        Close();
    }

    public void OnCancel()
    {
        OnCancelEvent?.Invoke();

        if (m_SourceContainer != null && ControllerSupport.Instance.IsActive())
        {
            ControllerNavigation cn = m_SourceContainer.GetComponent<ControllerNavigation>();
            if (cn == null)
            {
                cn = m_SourceContainer.GetComponentInParent<ControllerNavigation>();
            }

            if (cn != null)
            {
                cn.OnReactivated();
            }

            m_SourceContainer = null;
        }

        Close();
    }

    public void OnSliderValue(Slider slider)
    {
        // Rounds up, so a value of 2.3 becomes 3.
        m_iAmount = Mathf.CeilToInt(slider.value);
        Refresh();
    }

    public void Setup(int iMin, int iMax, ItemData itemData, int cost, GUIContainerWindow sourceContainer)
    {
        m_iMin = iMin;

        // The minimum is clamped to at least 1. The amount starts at the maximum, so confirming
        // right away takes everything.
        if (m_iMin < 1)
        {
            m_iMin = 1;
        }

        m_iMax = iMax;
        m_iAmount = m_iMax;

        m_SourceContainer = sourceContainer;

        m_uiMin.text = m_iMin.ToString();
        m_uiMax.text = m_iMax.ToString();
        m_uiAmount.text = m_iAmount.ToString();

        m_uiAmountSlider.minValue = m_iMin;
        m_uiAmountSlider.maxValue = m_iMax;
        m_iAmount = m_iMax;
        // Set without notification, so OnSliderValue doesn't fire during setup.
        m_uiAmountSlider.SetValueWithoutNotify(m_iAmount);

        // A negative mass, size or cost hides its row, and the per-unit value is left unchanged.
        if (itemData.Mass < 0)
        {
            _weight.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            _weight.transform.parent.gameObject.SetActive(true);
            _weightPerUnit = itemData.Mass;
            string strWieght = (m_iAmount * _weightPerUnit).ToString("0.00");
            // Commas become dots, so locales with a decimal comma show the same format. For
            // example, a mass of 0.5 with an amount of 3 shows 1.50.
            strWieght = strWieght.Replace(",", ".");
            _weight.text = strWieght;
        }

        if (itemData.Size < 0)
        {
            _size.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            _size.transform.parent.gameObject.SetActive(true);
            _sizePerUnit = itemData.Size;
            string strSize = (m_iAmount * _sizePerUnit).ToString("0.00");
            strSize = strSize.Replace(",", ".");
            _size.text = strSize;
        }

        if (cost < 0)
        {
            _cost.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            _cost.transform.parent.gameObject.SetActive(true);
            _costPerUnit = cost;
            _cost.text = (m_iAmount * _costPerUnit).ToString();
        }
    }

    public int GetValue()
    {
        return m_iAmount;
    }

    private int m_iAmount = 1;
    private int m_iMin = 1;
    private int m_iMax = 1;

    float _weightPerUnit = -1;
    float _sizePerUnit = -1;
    /// <summary>
    /// The per-unit values start at -1 and are set by Setup for each row it shows.
    /// </summary>
    int _costPerUnit = -1;

    public override void Open()
    {
        base.Open();
        Refresh();

        // Gamepad confirm and cancel go to this window only while it is open, and Close removes
        // them again.
        ControllerSupport.Instance.OnConfirmActionEvent += OnAccept;
        ControllerSupport.Instance.OnCancelActionEvent += OnCancel;
    }
    public override void Close()
    {
        base.Close();

        ControllerSupport.Instance.OnConfirmActionEvent -= OnAccept;
        ControllerSupport.Instance.OnCancelActionEvent -= OnCancel;
    }

    public override void Refresh()
    {
        base.Refresh();

        m_uiAmount.text = m_iAmount.ToString();
        // Totals are recomputed from the amount and per-unit values on every refresh. Hidden rows
        // still get their text updated.
        _weight.text = (m_iAmount * _weightPerUnit).ToString("0.00").Replace(",", ".");
        _size.text = (m_iAmount * _sizePerUnit).ToString("0.00").Replace(",", ".");
        _cost.text = (m_iAmount * _costPerUnit).ToString();
    }
}
