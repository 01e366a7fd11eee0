/*
 * Shows an animal's AI debug values on a world-space UI panel placed above it. Each public Update
 * method formats one value into its own labelled Text field, while Update keeps the panel turned
 * toward the player around the vertical axis only. Enabling or disabling the panel calls
 * OnDebugStateChanged on the AIBasic found on a parent, if there is one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugAnimalState : MonoBehaviour
{

    [SerializeField] private Text _stateInfo;
    [SerializeField] private Text _specialStateInfo;
    [SerializeField] private Text _pathInfo; 
    [SerializeField] private Text _velocityInfo;
    [SerializeField] private Text _accInfo;
    [SerializeField] private Text _dragInfo;
    [SerializeField] private Text _maskInfo;
    [SerializeField] private Text _distToPoint;
    [SerializeField] private Text _canMove;
    [SerializeField] private Text _dotForward;
    [SerializeField] private Text _hunger;
    [SerializeField] private Text _avoidVector;
    [SerializeField] private Text _weightAvoidVector;
    [SerializeField] private Text _stateOfStuck;
    [SerializeField] private Text _targetReached;
    [SerializeField] private Text _isPregnant;
    [SerializeField] private Text _pregnantTime;
    [SerializeField] private Text _pregRecTime;
    

    private const float _heightOffset = 3;
    private GameObject _player;

    /// <summary>
    /// Player.Instance must already exist when this starts, because its object is cached here.
    /// </summary>
    private void Start()
    {
        _player = Player.Instance.gameObject;
        // Puts the panel 3 units above the parent animal.
        transform.localPosition = new Vector3(0, _heightOffset, 0);
    }

    /// <summary>
    /// The look target shares the panel's own height, so the panel only turns around the vertical
    /// axis; the 180 degree turn then brings its front rather than its back to face the player.
    /// </summary>
    private void Update()
    {
        var playerPosition = new Vector3(_player.transform.position.x, transform.position.y, _player.transform.position.z);
        transform.LookAt(playerPosition);
        transform.Rotate(0, 180, 0);
    }

    /// <summary>
    /// Does nothing when no parent carries an AIBasic.
    /// </summary>
    private void OnEnable()
    {
        AIBasic aib = GetComponentInParent<AIBasic>();

        if(aib != null)
        {
            aib.OnDebugStateChanged();
        }
    }

    /// <summary>
    /// Disabling sends the same notification as enabling, so the parent AI learns of the change
    /// both ways.
    /// </summary>
    private void OnDisable()
    {
        AIBasic aib = GetComponentInParent<AIBasic>();

        if (aib != null)
        {
            aib.OnDebugStateChanged();
        }
    }

    public void UpdateAnimalState(BaseState state)
    {
        _stateInfo.text = state.ToString();
    }

    public void UpdateSpacialState(AIAnimal2_0.SystemMode mode)
    {
        _specialStateInfo.text = mode.ToString();
    }

    public void UpdatePathInfo(bool hasPath)
    {
        _pathInfo.text = "has path: " + hasPath.ToString();
    }

    /// <summary>
    /// Decimal values are rounded to 3 places, for example 1.23456 shows as 1.235.
    /// </summary>
    public void UpdateVelocity(decimal velocity)
    {
        _velocityInfo.text = "Velocity: " + Math.Round(velocity, 3);
    }

    public void UpdateAcceleration(decimal acceleration)
    {
        _accInfo.text = "Acc: " + Math.Round(acceleration, 3);
    }

    public void UpdateDrag(decimal drag)
    {
        _dragInfo.text = "Drag: " + Math.Round(drag, 3);
    }

    /// <summary>
    /// Shows the mask in base 2 without leading zeros, for example 5 shows as 101; a negative mask
    /// shows all 32 bits.
    /// </summary>
    public void UpdateMask(int mask)
    {
        string binary = Convert.ToString(mask, 2);
        _maskInfo.text = "Mask: " + binary;
    }

    public void UpdateDistanceToPoint(decimal distance)
    {
        _distToPoint.text = "DistToPoint: " + Math.Round(distance, 3);
    }

    public void UpdateCanMove(bool b)
    {
        _canMove.text = "CanMove: " + b.ToString();
    }

    public void UpdateDotForward(decimal d)
    {
        // Unlike the other decimal values, this one is shown without rounding.
        _dotForward.text = "DotForward: " + d;
    }

    public void UpdateHunger(float hunger)
    {
        _hunger.text = "Hunger: " + hunger;
    }

    public void UpdateVectorAvoidance(Vector3 v)
    {
        _avoidVector.text = "avoid vector: " + v;
    }

    public void UpdateWeightVectorAvoidance(float f)
    {
        _weightAvoidVector.text = "weig av vec: " + f;
    }

    public void UpdateStateOfStuck(string state)
    {
        _stateOfStuck.text = "State of stuck: " + state;
    }

    public void UpdateTargetReached(bool b)
    {
        _targetReached.text = "Target Reach: " + b.ToString();
    }

    public void UpdateIsPregnant(bool b)
    {
        _isPregnant.text = "Is Pregnant: " + b.ToString();
    }

    /// <summary>
    /// Uses two decimals, for example 3.456 shows as 3.46.
    /// </summary>
    public void UpdatePregnantTime(float f)
    {
        _pregnantTime.text = "Pregnant time: " + f.ToString("0.00");
    }

    public void UpdatePregnantRec(float f)
    {
        _pregRecTime.text = "Rec preg time: " + f.ToString("0.00");
    }


}
