/*
 * Runs a cow-milking minigame on the player. StartActivity checks for a held bucket and for milk,
 * saves the cow's physics, AI, mode and path settings, places the player beside the cow, and
 * spawns a hidden bucket and fill UI. Update then steps through three states: the camera glides to
 * a close view, the UI appears, and then each click or trigger squeeze adds milk and raises one
 * fill bar, which drains over time. Filling a bar completely angers the cow and ends the activity,
 * while filling the bucket grants milk bottles. EndActivity puts back the saved cow settings,
 * destroys the spawned objects and then removes this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class MilkingCowActivity : Activity
{
    [HideInInspector]
    private AIAnimal2_0.SystemMode m_iRestore_Mode = AIAnimal2_0.SystemMode.Normal;

    private ParticleSystem _leftParticle;
    private ParticleSystem _rightParticle;
    private GameObject _uI;
    private GameObject _uIHandler;
    private GameObject _cow;
    private GameObject _bucket;
    private GameObject _bucketHandler;
    private Animator _animatorCow;
    private Animator _animatorBucketContent;
    private Image _fIllRight;
    private Image _fillLeft;
    private AICowV2_0 _aiCow;
    private CustomAIPath _animalCustomAIPath;
    private MilkingCowActivityPreset _milkingCowActivityPreset;
    private GUIProgressBar _guiProgressBar;
    private CameraController _cameraController;
    /// <summary>
    /// Base milk per squeeze. CalculateAmountMilk scales it by two factors between 0.4 and 1, so
    /// one squeeze adds between 7*0.4*0.4 = 1.12 and 7.
    /// </summary>
    private const float _milkMulti = 7;
    private float _amountOfMilkInBucket = 0;
    /// <summary>
    /// Update divides the bucket amount by this for progress, and reaching 1 triggers Success, so a
    /// full bucket takes at least 8 squeezes at the best rate of 7.
    /// </summary>
    private const float _maxAmountOfMilkInBucket = 50;
    private float _lerpMilk = 0;
    /// <summary>
    /// Drain per second for each fill bar: a fresh 0.5 from one squeeze empties in about 0.83
    /// seconds.
    /// </summary>
    private float _mutliOfMilkingCD = 0.6f;
    private Quaternion _cameraStartRotation { get; set; }
    private Quaternion _cameraEndRotation { get; set; }
    private ControllerSupport m_CS = null;

    private int _animerIntAnimator = Animator.StringToHash("Animer");
    private int _speedFloatAnimator = Animator.StringToHash("Speed");
    private int _rotFloatAnimator = Animator.StringToHash("Rot");
    private int _blendFloatAnimator = Animator.StringToHash("Blend");

    private Transform _udderL;
    private Transform _udderR;
    private Vector3 _startPosUdderL;
    private Vector3 _startPosUdderR;
    private Vector3 _endPosUdderL;
    private Vector3 _endPosUdderR;

    private Vector3 _startCameraPosition { get; set; }
    private Vector3 _endCameraPosition { get; set; }

    /// <summary>
    /// Starts as CameraSet, the first enum member, so Update begins with the camera glide.
    /// </summary>
    private StatesOfActivity state;

    private Interaction _cancelInteraction = null;
    /// <summary>
    /// These three flags hold the cow's settings as captured before this activity overrides them,
    /// and EndActivity restores them.
    /// </summary>
    private bool m_bRestore_CustomAIPathEnabled;
    private bool m_bRestore_Kinematic;
    private bool m_bRestore_AI;

    public override void StartActivity(Interaction interaction)
    {
        // Without a BucketHoldingBehaviour on this object, the activity removes itself before
        // touching the cow.
        if (GetComponent<BucketHoldingBehaviour>() == null)
        {
            Player.Instance.SpeakAbility.Speak("Require_EmptyBucket");
            Destroy(this);
            return;
        }

        // Must run before the milk check because it fills _aiCow. It also makes the cow kinematic,
        // which is why the early exit below puts that back.
        GetComponentsFromCow(interaction);

        if(_aiCow.AmountOfMilk <= 0)
        {
            _cow.GetComponent<Rigidbody>().isKinematic = m_bRestore_Kinematic;
            Player.Instance.SpeakAbility.Speak("Cow_NoMilkPresent");
            Destroy(this);
            return;
        }

        base.StartActivity(interaction);

        _cameraController = CameraController.Instance;
        _guiProgressBar = GUIProgressBar.Instance;

        InputBasedMovementController.ForceStopMovement = true;

        GetComponent<Animator>().SetFloat(_speedFloatAnimator, 0);

        // The player is placed 0.75 units to the cow's left or right along the cow's own right
        // axis.
        Vector3 medLineOffset = _cow.transform.right * 0.75f;

        m_CS = ControllerSupport.Instance;

        SetupUdder();

        bool isOnLeft = IsOnLeft();

        if (isOnLeft)
        {
            //leftSide
            Vector3 posToCheck = _cow.transform.position - medLineOffset;
            // On a blocked spot, EndActivity runs while the bucket and UI do not exist yet; it
            // skips them through its null checks.
            if (!CheckMilkingAble(posToCheck, _aiCow, Player.Instance))
            { EndActivity(); return; }
            transform.position = posToCheck;
        }
        else
        {
            //rightSide
            Vector3 posToCheck = _cow.transform.position + medLineOffset;
            if (!CheckMilkingAble(posToCheck, _aiCow, Player.Instance))
            { EndActivity(); return; }
            transform.position = posToCheck;
        }


        // Resets the cow's animation parameters so it settles to idle before its animator is
        // switched off 0.2 seconds later; EndActivity cancels that pending call.
        _animatorCow.SetInteger(_animerIntAnimator, 0);
        _animatorCow.SetFloat(_speedFloatAnimator, 0);
        _animatorCow.SetFloat(_rotFloatAnimator, 0);

        Invoke(nameof(DisableCowAnimator), 0.2f);

        _animalCustomAIPath.enabled = false;

        Vector3 posLookAt = _cow.transform.position;

        transform.LookAt(posLookAt);

        _startCameraPosition = transform.position + Vector3.up * 2f;

        if (isOnLeft)
        {
            // The yaw sign is mirrored per side so the tilted camera angles toward the cow, with a
            // 10 degree pitch either way.
            CameraSetup(new Vector3(10, 20, 0));
        }
        else
        {
            CameraSetup(new Vector3(10, -20, 0));
        }

        // The bucket and UI prefabs come only from a preset of this type; otherwise _bucket and
        // _uI keep their previous values.
        if (ActivityPreset is MilkingCowActivityPreset preset)
        {
            _milkingCowActivityPreset = preset;
            _bucket = _milkingCowActivityPreset.Bucket;
            _uI = _milkingCowActivityPreset.UI;
        }


        _bucketHandler = Instantiate(_bucket, posLookAt, Quaternion.identity);
        // The bucket is spawned at the cow's position and then moved 0.3 units back along the
        // cow's forward axis.
        _bucketHandler.transform.position -= _cow.transform.forward * 0.3f;

        // With no collider and a kinematic body, the bucket stays put as a visual, and it is
        // hidden until the EnableUI state.
        _bucketHandler.GetComponent<BoxCollider>().enabled = false;
        _bucketHandler.GetComponent<Rigidbody>().isKinematic = true;
        _bucketHandler.SetActive(false);

        _animatorBucketContent = _bucketHandler.GetComponent<Bucket>().ContentsParent.GetComponent<Animator>();
        _bucketHandler.GetComponent<Bucket>().FillWith(Fluid.Type.Milk);
        _animatorBucketContent.enabled = true;

        _uIHandler = Instantiate(_uI, transform.position, Quaternion.identity);

        // The fill images are found by child path, so renaming these children in the UI prefab
        // breaks this lookup.
        _fillLeft = _uIHandler.transform.Find("BackGroundLeft/Image").GetComponent<Image>();
        _fIllRight = _uIHandler.transform.Find("BackGroundRight/Image").GetComponent<Image>();
        _fillLeft.fillAmount = 0;
        _fIllRight.fillAmount = 0;

        Rigidbody.isKinematic = true;
        _aiCow.Mode = AIAnimal2_0.SystemMode.StayStill;

        // The camera target is 0.4 units above the player's new position; the forward term adds
        // nothing.
        _endCameraPosition = (transform.position + (Vector3.up * 0.4f)) + (transform.forward * 0);

        _guiProgressBar.ProgressMode = GUIProgressBar.Mode.Stay;
        _guiProgressBar.gameObject.SetActive(false);
        _uIHandler.SetActive(false);
        // The cow's AI is off and its animator is rebound while the minigame runs; EndActivity
        // restores the saved AI flag.
        _aiCow.enabled = false;
        _cow.GetComponent<Animator>().Rebind();


        // The Cancel interaction calls EndActivity and is shown only once Update reaches EnableUI.
        _cancelInteraction = new Interaction("Cancel", GetType(), _cow.gameObject, EndActivity);

        LockAllOtherGUI(true);
    }

    public override void EndActivity()
    {
        base.EndActivity();

        // Cancels a still-pending DisableCowAnimator so it cannot switch the animator off again
        // after the next line re-enables it.
        CancelInvoke(nameof(DisableCowAnimator));

        _animatorCow.enabled = true;

        _aiCow.enabled = m_bRestore_AI;
        _aiCow.Mode = m_iRestore_Mode;
        // Outside the animal pen the cow is no longer led
        if (_aiCow.Mode != AIAnimal2_0.SystemMode.AnimalPen)
        { _aiCow.StopLeadingAnimal(); }

        _guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;

        _cow.GetComponent<Rigidbody>().isKinematic = m_bRestore_Kinematic;


        if (_bucketHandler)
        {
            Destroy(_bucketHandler);
        }
        if (_uIHandler)
        {
            Destroy(_uIHandler);
        }

        _animalCustomAIPath.enabled = m_bRestore_CustomAIPathEnabled;

        InputBasedMovementController.ForceStopMovement = false;
        Rigidbody.isKinematic = false;
        // Puts the udders back at the rest positions captured in SetupUdder.
        _udderL.localPosition = _startPosUdderL;
        _udderR.localPosition = _startPosUdderR;

        LockAllOtherGUI(false);


        // The component removes itself, so every milking runs on a fresh instance.
        Destroy(this);
    }

    private void Update()
    {
        switch (state)
        {
            case StatesOfActivity.CameraSet:
                // Lerp by deltaTime*1.6 each frame closes a share of the remaining gap, so the
                // camera eases in. The state advances only on position within 0.005 units, whether
                // or not the rotation has fully arrived.
                float lerpcamera = 1.6f;
                _cameraController.transform.position = Vector3.Lerp(_cameraController.transform.position, _endCameraPosition, Time.deltaTime * lerpcamera);
                _cameraController.transform.rotation = Quaternion.Lerp(_cameraController.transform.rotation, _cameraEndRotation, Time.deltaTime * lerpcamera);
                float distanceCamera = Vector3.Distance(_cameraController.transform.position, _endCameraPosition);
                if (distanceCamera < 0.005f)
                {
                    state = StatesOfActivity.EnableUI;
                }
                break;
            case StatesOfActivity.EnableUI:
                // Runs for a single frame, revealing everything and handing over to Gameplay.
                _guiProgressBar.gameObject.SetActive(true);
                _uIHandler.SetActive(true);
                _bucketHandler.SetActive(true);
                GUIInteractions.Instance.SetInteraction(_cancelInteraction);

                state = StatesOfActivity.Gameplay;
                break;
            case StatesOfActivity.Gameplay:
                // Between squeezes the udders creep back toward rest at 0.01 units per second.
                float lerpSpeedRelax = Time.deltaTime*0.01f;
                _udderL.localPosition = Vector3.MoveTowards(_udderL.localPosition, _startPosUdderL, lerpSpeedRelax);
                _udderR.localPosition = Vector3.MoveTowards(_udderR.localPosition, _startPosUdderR, lerpSpeedRelax);

                if (Input.GetMouseButtonDown(0) || m_CS.IsButtonDown(ControllerSupport.Button.Gamepad_LT))
                {
                    // The left button adds to the left fill bar, scaled by both bars, and plays
                    // the right udder's particles and motion.
                    CalculateAmountMilk(_aiCow, _fillLeft, _fIllRight, ref _amountOfMilkInBucket, _milkMulti);
                    _rightParticle.Play();
                    _udderR.localPosition = Vector3.MoveTowards(_udderR.localPosition, _endPosUdderR, lerpSpeedRelax*1.5f);
                    _udderR.localPosition = _endPosUdderR;
                    _aiCow.AdditionalAudioSource.PlayRandomSoundOfType("Milk", -11);
                }
                if (Input.GetMouseButtonDown(1) || m_CS.IsButtonDown(ControllerSupport.Button.Gamepad_RT))
                {
                    // The right button mirrors this: it raises the right bar and drives the left
                    // udder.
                    CalculateAmountMilk(_aiCow, _fIllRight, _fillLeft, ref _amountOfMilkInBucket, _milkMulti);
                    _leftParticle.Play();
                    _udderL.localPosition = _endPosUdderL;
                    _aiCow.AdditionalAudioSource.PlayRandomSoundOfType("Milk", -11);
                }

                // A squeeze adds 0.5 and the bar drains a little each frame, so it takes about
                // three quick squeezes on one side to reach 1 and anger the cow.
                if (_fillLeft.fillAmount == 1 || _fIllRight.fillAmount == 1)
                {
                    AngryCow();
                }

                // Bucket progress from 0 to 1; for example, 25 of 50 gives 0.5.
                float amountMilk = _amountOfMilkInBucket / _maxAmountOfMilkInBucket;
                // The bucket contents blend toward the real amount at only 0.05 per second, so the
                // visual lags behind the progress bar, which is set directly.
                _lerpMilk = Mathf.MoveTowards(_lerpMilk, amountMilk, Time.deltaTime * 0.05f);

                _animatorBucketContent.SetFloat(_blendFloatAnimator, _lerpMilk);
                _guiProgressBar.SetAmount(amountMilk);
                _fillLeft.fillAmount -= Time.deltaTime * _mutliOfMilkingCD;
                _fIllRight.fillAmount -= Time.deltaTime * _mutliOfMilkingCD;
                _fillLeft.fillAmount = Mathf.Clamp(_fillLeft.fillAmount, 0, 1);
                _fIllRight.fillAmount = Mathf.Clamp(_fIllRight.fillAmount, 0, 1);
                if (amountMilk >= 1)
                {
                    Success();
                }
                break;
        }
    }

    private void Success()
    {
        // The reward is two bottles, or three when the cow is inside a strawed pen.
        int amount = 2;
        if (_aiCow.IsInsideStrawedPen()) { amount++; }
        AchievementsManager.Instance.UnlockAchievement(AchievementNames.MilkyWay);
        Player.Instance.GetComponent<Inventory>().AddItemsToInventory(_aiCow.MilkBottleItemData, amount);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(_aiCow.MilkBottleItemData.Icon, amount, true);
        //This refreshes the quest items
        QuestManager.Instance.OnPlayerHarvestedItems(_aiCow.MilkBottleItemData, amount);

        // The cow is emptied before EndActivity, so a new activity on it stops at the no-milk
        // check.
        _aiCow.EmptyMilkCow();
        EndActivity();
    }

    private void AngryCow()
    {
        _aiCow.PlayRandomSoundNow(true);
        // Spawns a ScaryPoint at the player's position, then ends the minigame with no reward.
        ScaryPoint.SpawnScaryPoint(transform.position, 2, 10, ScaryPoint.SourceType.NONE);
        EndActivity();
    }

    private bool IsOnLeft()
    {
        Vector3 playerDirOfCenterMedLine = (transform.position - _cow.transform.position).normalized;

        // A positive dot product with the cow's right axis means the player stands on the cow's
        // right side.
        if(Vector3.Dot(_cow.transform.right, playerDirOfCenterMedLine) > 0)
        {
            return false;
        }

        return true;
    }

    private void GetComponentsFromCow(Interaction interaction)
    {
        _cow = interaction.InteractionTarget.gameObject;
        _aiCow = _cow.GetComponent<AICowV2_0>();
        _animatorCow = _cow.GetComponent<Animator>();
        _animalCustomAIPath = _cow.GetComponent<CustomAIPath>();

        // The kinematic flag is read before being forced on, so EndActivity and the no-milk exit
        // can restore it.
        m_bRestore_Kinematic = _cow.GetComponent<Rigidbody>().isKinematic;
        _cow.GetComponent<Rigidbody>().isKinematic = true;
        m_iRestore_Mode = _aiCow.Mode;
        m_bRestore_AI = _aiCow.enabled;
        m_bRestore_CustomAIPathEnabled = _animalCustomAIPath.enabled;
    }

    private void CameraSetup(Vector3 rotate)
    {
        Vector3 dirCow = (_cow.transform.position - transform.position).normalized;
        // Flattening the direction keeps the start rotation level; LookRotation accepts the
        // shorter vector.
        dirCow.y = 0;
        _cameraStartRotation = Quaternion.LookRotation(dirCow, Vector3.up);
        // Applies the start rotation, rotates by the offset in local space to get the end
        // rotation, then resets to the start so Update can interpolate between them.
        _cameraController.transform.rotation = _cameraStartRotation;
        _cameraController.transform.Rotate(rotate);
        _cameraEndRotation = _cameraController.transform.rotation;
        _cameraController.transform.rotation = _cameraStartRotation;
        _cameraController.transform.position = _startCameraPosition;
    }

    private void SetupUdder()
    {
        _leftParticle = _aiCow.ParticleUdderL;
        _rightParticle = _aiCow.ParticleUdderR;

        _udderL = _aiCow.UdderL;
        _udderR = _aiCow.UdderR;

        _startPosUdderL = _udderL.localPosition;
        _startPosUdderR = _udderR.localPosition;

        // Fixed local positions the udders jump to on a squeeze, mirrored on z for the two sides.
        _endPosUdderL = new Vector3(-0.23f, 0.135f, -0.086f);
        _endPosUdderR = new Vector3(-0.23f, 0.135f, 0.086f);
    }

    public static float CalculateAmountMilk(AIAnimal2_0 ai, Image amountAddFill, Image otherFill, ref float amountOfMilkInBucket, float multi)
    {
        float amount = 0;

        // Each factor maps a fill from 0 to 1 onto 0.4 to 1. With both bars at 0 this gives
        // 0.4*7*0.4 = 1.12; with the squeezed bar at 0.5 and the other at 0 it gives 0.7*7*0.4 =
        // 1.96.
        float h = Mathf.Lerp(0.4f, 1, amountAddFill.fillAmount);
        float g = Mathf.Lerp(0.4f, 1, otherFill.fillAmount);
        amount = h * multi * g;

        amountOfMilkInBucket += amount;
        // Image.fillAmount clamps to 1, which is what the equality check in Update relies on.
        amountAddFill.fillAmount += 0.5f;

        return amount;
    }

    public static bool CheckMilkingAble(Vector3 posToCheck, AIAnimal2_0 ai, Player player)
    {
        // Inside an animal pen the free-space test is skipped entirely.
        if (ai.GetIsAnimalInAnimalPen)
        {
            return true;
        }
        Collider playerCol = player.GetComponent<Collider>();
        Collider aiCol = ai.GetComponent<Collider>();

        // Ignores triggers and checks a 0.5 radius sphere at the target spot; any collider other
        // than the player's or the cow's blocks milking, and the first one found ends the search.
        Collider[] cols = Physics.OverlapSphere(posToCheck, 0.5f, Utils.ms_iLayerMask_Placement, QueryTriggerInteraction.Ignore);

        foreach (var col in cols)
        {
            if (col != playerCol && col != aiCol)
            {
                Player.Instance.SpeakAbility.Speak("MilkCow_NoSpace");
                Debug.Log("You cant milking ,cause: " + col.name);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Invoked 0.2 seconds into StartActivity so the reset animation parameters can take effect
    /// first.
    /// </summary>
    private void DisableCowAnimator()
    {
        _animatorCow.enabled = false;
    }

    /// <summary>
    /// Update advances through these states in declaration order and never goes back.
    /// </summary>
    public enum StatesOfActivity
    {
        CameraSet,
        EnableUI,
        Gameplay
    }
}
