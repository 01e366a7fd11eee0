/*
 * Runs a radial menu for choosing one of an object's interactions. SetInteractions stores the
 * list, its target and a count capped at seven. Each frame Update closes the menu when
 * GUIInteractions holds fewer than three interactions, rotates the segment images and moves a
 * pointer by mouse or gamepad D-pad. It also marks the nearest segment and, when the InteractMore
 * input is released, sends the chosen interaction to OnInteractionSelected and hides the menu.
 * Icons sit on a circle and are matched by name to sprites loaded from Resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static SettingsControls;

public class RadiasUICanvasManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one reachable.
    /// </summary>
    public static RadiasUICanvasManager Instance { get; private set; }
    public Action<Interaction> OnInteractionSelected { get; set; }
    
    [Header("Images")]
    [SerializeField] private Sprite[] _radialMenuBase = new Sprite[4];
    [SerializeField] private Sprite[] _radialMenuHighlight = new Sprite[4];
    [SerializeField] private Sprite[] _iconSprite = new Sprite[7];

    private RectTransform _pointer;
    private GUIInteractions _guiInteractions;
    private Image _baseInteraction;
    private Text _interactionInfo;
    private List<Transform> _interactionsUIInfo = new List<Transform>();
    private List<Transform> _iconsUI = new List<Transform>();
    private List<Image> _iconsUIImage = new List<Image>();
    private List<Transform> _linesUIInfo = new List<Transform>();
    private List<Sprite> _iconsFromResource;
    private Sprite _unknownIcon;
    private Interaction[] _interactions = new Interaction[6];
    private Text _nameOfTheObject;
    private Interaction _chosenInteraction = null;
    /// <summary>
    /// Speeds in anchored units per second, multiplied by the raw input and Time.deltaTime.
    /// </summary>
    private float _mouseSpeed = 100;
    private float _padSpeed = 400;
    [SerializeField] private bool _debugMode = false;
    private Vector3 _currentTargetPos = Vector3.zero;
    private GameObject _currentTarget { get; set; }

    private const float _timerAimedAt = 1;
    private float _timeLeftAimedAt;

    private int _numberOfInteractions = 0;

    private void Awake()
    {
        Instance = this;
        _nameOfTheObject = transform.Find("CircleBackGround/NameOfTheObject").GetComponent<Text>();
        _pointer = transform.Find("CircleBackGround/Pointer").GetComponent<RectTransform>();
        _baseInteraction = transform.Find("CircleBackGround/Interactions").GetComponent<Image>();
        _interactionInfo = transform.Find("CircleBackGround/InteractionInfo").GetComponent<Text>();

        // Icons match Interaction.Name by sprite name; a sprite named "Unknown" is the fallback,
        // which is null if no such sprite exists.
        var icons = (Resources.LoadAll<Sprite>("InteractionIcons"));
        _iconsFromResource = icons.OfType<Sprite>().ToList();

        _unknownIcon = _iconsFromResource.Find((x) => x.name == "Unknown");

        // Children are gathered in hierarchy order, so segment i and icon i belong together; both
        // groups are indexed up to seven and need at least seven children.
        foreach (Transform t in transform.Find("CircleBackGround/Interactions"))
        {
            _interactionsUIInfo.Add(t);
        }

        foreach (Transform t in transform.Find("CircleBackGround/Lines"))
        {
            _linesUIInfo.Add(t);
        }
        foreach (Transform t in transform.Find("CircleBackGround/Icons"))
        {
            _iconsUI.Add(t);
            _iconsUIImage.Add(t.GetComponent<Image>());
        }
    }

    private void Start()
    {
        _guiInteractions = GUIInteractions.Instance;
    }

    private void Update()
    {
        // Selection runs before the release check, so the interaction picked this frame is the one
        // sent; SetActive(false) in the first step does not stop the rest of this Update.
        CheckNullUpdate();
        ActivateNumberOfFieldUpdate();
        PointerMovemenetUpdate();
        OnOffDebugModeUpdate();
        OffRadialMenuUpdate();
        SetUpIconsUpdate();
    }

    private void OnEnable()
    {
        // Each opening starts the pointer at the centre, inside the dead zone, so nothing is
        // chosen until the pointer is moved out.
        _pointer.anchoredPosition = Vector2.zero;
        _timeLeftAimedAt = -1;
        if (ControllerSupport.Instance && ControllerSupport.Instance.IsActive())
            ControllerSupport.Instance.SetDPadBlockedForFocus(true);
    }
    private void OnDisable()
    {
        if (ControllerSupport.Instance)
            ControllerSupport.Instance.SetDPadBlockedForFocus(false);
    }

    public void SetInteractions(List<Interaction> interactions)
    {
        // The list must not be empty; the target comes from the last interaction, while the shown
        // name comes from the first.
        _currentTarget = interactions[interactions.Count - 1].InteractionTarget;
        _currentTargetPos = _currentTarget.transform.position;
        _numberOfInteractions = TakeInfoInteractions(interactions);

    }

    /// <summary>
    /// Sprite arrays are indexed by count minus two, so two to five interactions fit the four base
    /// and highlight sprites; other counts keep the sprite already set.
    /// </summary>
    public void ActivateNumberOfFieldUpdate()
    {
        // With four interactions, segments sit 90 degrees apart, each rotated by its index times
        // this angle.
        float angleOffset = (360.0f / _numberOfInteractions);

        if (_numberOfInteractions > 1 && _numberOfInteractions - 2 < _radialMenuBase.Length)
        {
            _baseInteraction.sprite = _radialMenuBase[_numberOfInteractions - 2];
        }

        for (int i = 0; i < 7; i++)
        {
            if (i < _numberOfInteractions)
            {
                _iconsUIImage[i].color = Color.white;
                float angle = i * angleOffset;
                if (_numberOfInteractions > 1 && _numberOfInteractions - 2 < _radialMenuHighlight.Length)
                    _interactionsUIInfo[i].GetComponent<Image>().sprite = _radialMenuHighlight[_numberOfInteractions - 2];
                _interactionsUIInfo[i].GetComponent<RectTransform>().rotation = Quaternion.Euler(0, 0, angle);

            }
            else
            {
                // PointerMovemenetUpdate then chooses which active segment stays visible.
                _interactionsUIInfo[i].gameObject.SetActive(false);
            }

        }
    }

    private void OnOffDebugModeUpdate()
    {
        _pointer.transform.Find("Image").gameObject.SetActive(_debugMode);
    }
    private void CheckNullUpdate()
    {
        // Checked every frame, so the menu closes as soon as fewer than three interactions remain.
        if (GUIInteractions.Instance.CurrentInteractions.Count < 3)
            gameObject.SetActive(false);
    }
    private void OffRadialMenuUpdate()
    {
        if (SettingsControls.Instance.IsInputActionUp(InputAction.InteractMore))
        {
            // Nothing is sent if the pointer sits in the dead zone or the interaction lost its
            // target, but the menu closes either way.
            if (_chosenInteraction != null && _chosenInteraction.InteractionTarget != null)
                OnInteractionSelected?.Invoke(_chosenInteraction);


            gameObject.SetActive(false);
        }
    }

    private void SetUpIconsUpdate()
    {
        var angleOffset = (360.0f / _numberOfInteractions);
        var radius = 390;
        var angleOff = 0f;

        switch (_numberOfInteractions)
        {
            case 2:
                angleOff = 90;
                break;
            case 3:
                angleOff = 0;
                break;
            case 4:
                angleOff = 45;
                break;
            case 5:
                angleOff = 0;
                break;
        }
        angleOff = 0;



        for (int i = 0; i < 7; i++)
        {
            if (i < _numberOfInteractions)
            {
                _iconsUI[i].gameObject.SetActive(true);
                var rectTransform = _iconsUI[i].GetComponent<RectTransform>();
                // Rotate, place along the rotated up vector, then reset the rotation: with four
                // interactions icon 1 turns 90 degrees, up becomes (-1, 0), so it sits at (-390,
                // 0) and is drawn upright.
                rectTransform.localRotation = Quaternion.Euler(0, 0, angleOffset * i + angleOff);
                rectTransform.anchoredPosition = _iconsUI[i].transform.up * radius;
                rectTransform.rotation = Quaternion.Euler(0, 0, 0);

                // Looked up by name every frame; a missing sprite shows the fallback icon.
                var icon = _iconsFromResource.Find((x) => x.name == _interactions[i].Name);

                if (icon)
                {
                    _iconsUIImage[i].sprite = icon;
                }
                else
                    _iconsUIImage[i].sprite = _unknownIcon;



            }
            else
            {
                _iconsUI[i].gameObject.SetActive(false);
            }
        }
    }

    public int TakeInfoInteractions(List<Interaction> interactions)
    {
        _interactions = interactions.ToArray();

        // Any number of interactions is kept, but only the first seven are shown, e.g. nine gives
        // a count of 7.
        int numberOfInteractions = Mathf.Clamp(_interactions.Length, 0, 7);

        if (numberOfInteractions != 0)
            _nameOfTheObject.text = _interactions[0].InteractionTarget.name; // take a name of the object


        return numberOfInteractions;
    }
   
    private void PointerMovemenetUpdate() // Movemenet and find the interaction closest to this position
    {                                       //than make visible this interaction
        if (_numberOfInteractions == 0)
            return;

        float xAxis;
        float yAxis;

        if (ControllerSupport.Instance.IsActive())
        {
            ControllerSupport.Instance.SetDPadBlockedForFocus(true);
            // The gamepad moves by D-pad axes at _padSpeed, otherwise by raw mouse deltas at
            // _mouseSpeed; the D-pad focus block follows which input is active.
            xAxis = ControllerSupport.Instance.GetAxisOverride(ControllerSupport.Axis.Gamepad_DPad_H) * Time.deltaTime * _padSpeed;
            yAxis = -ControllerSupport.Instance.GetAxisOverride(ControllerSupport.Axis.Gamepad_DPad_V) * Time.deltaTime * _padSpeed;
        }
        else
        {
            ControllerSupport.Instance.SetDPadBlockedForFocus(false);
            xAxis = Input.GetAxisRaw("Mouse X") * Time.deltaTime * _mouseSpeed;
            yAxis = Input.GetAxisRaw("Mouse Y") * Time.deltaTime * _mouseSpeed;
        }


        Transform closestTransform = null;
        // The nearest icon is measured after moving but before clamping; every segment is hidden,
        // then only the nearest is shown again.
        _pointer.anchoredPosition += new Vector2(xAxis, yAxis);
        float maybeClosestValue = float.PositiveInfinity;
        int index = -1;
        for (int i = 0; i < _numberOfInteractions; i++)
        {

            float distance = Vector2.Distance(_iconsUI[i].GetComponent<RectTransform>().position, _pointer.position);
            _iconsUIImage[i].color = Color.white;


            if (distance < maybeClosestValue)
            {
                closestTransform = _interactionsUIInfo[i];
                _chosenInteraction = _interactions[i];
                maybeClosestValue = distance;
                index = i;

            }

            _interactionsUIInfo[i].gameObject.SetActive(false);
        }

        if (closestTransform)
        {
            closestTransform.GetComponent<Image>().gameObject.SetActive(true);
        }

        // The pointer stays within 30 units of the centre, and below 29 is a dead zone, so it must
        // reach nearly to that rim to select. Example: (40, 0) clamps to (30, 0) and selects,
        // drawing that icon black, while (20, 0) selects nothing.
        var lmnt_pos = Vector2.ClampMagnitude(_pointer.anchoredPosition, 30);
        _pointer.anchoredPosition = lmnt_pos;

        float distanceToTarget = Vector2.Distance(Vector2.zero, _pointer.GetComponent<RectTransform>().anchoredPosition);

        if (_chosenInteraction != null)
        {
            _interactionInfo.text = LocalizedTexts.Get(_chosenInteraction.Name);
        }
        else
            _interactionInfo.text = " ";

        if (distanceToTarget < 29 && closestTransform != null)
        {
            closestTransform.gameObject.SetActive(false);
            closestTransform = null;
            _chosenInteraction = null;
            _interactionInfo.text = "";
        }
        else
            _iconsUIImage[index].color = Color.black;

    }

    private void ResetTimerAimedAt()
    {
        _timeLeftAimedAt = _timerAimedAt;
    }
}
