/*
 * Runs a goat-milking minigame on the player. StartActivity checks for an empty bucket and milk,
 * saves the goat's AI, path, physics and animator state, and places the player beside the udder.
 * It also spawns a bucket and a two-bar UI and sets a camera target. Update then runs a
 * three-state machine: it moves the camera in, shows the UI for one frame, then handles milking
 * input each frame. The activity ends through Success when the bucket is full, AngryCow when
 * either bar hits 1, or the cancel interaction. Each path goes through EndActivity, which restores
 * the saved goat state and destroys the component.
 */
using UnityEngine;
using UnityEngine.UI;

public class MilkingGoatActivity : Activity
{
    public enum StatesOfActivity
    {
        CameraSet,
        EnableUI,
        Gameplay
    }

    ParticleSystem _leftParticle;
    ParticleSystem _rightParticle;

    private Quaternion _cameraStartRotation
    {
        get; set;
    }
    private Quaternion _cameraEndRotation { get; set; }
    private Vector3 _startCameraPosition { get; set; }
    private Vector3 _endCameraPosition { get; set; }

    GameObject _uI;
    GameObject _uIHandler;

    GameObject _goat;

    GameObject _bucket;
    GameObject _bucketHandler;

    Animator _animatorCow;
    Animator _animatorBucketContent;

    Image _fIllRight;
    Image _fillLeft;

    AIGoat _ai;
    CustomAIPath _animalCustomAIPath;
    MilkingGoatActivityPreset _milkingGoatActivityPreset;
    GUIProgressBar _guiProgressBar;
    CameraController _cameraController;

    /// <summary>
    /// Rate per second at which both UI fill bars drain. At 0.6, a full bar of 1 empties in about
    /// 1.67 seconds.
    /// </summary>
    [SerializeField] private float _mutliOfMilkingCD = 0.6f;

    /// <summary>
    /// Used in three places: as the camera pitch in degrees in CameraSetup, as the last argument to
    /// CalculateAmountMilk, and as the third argument to SpawnScaryPoint.
    /// </summary>
    const float _milkMulti = 10f;

    [SerializeField] float _amountOfMilkInBucket;
    /// <summary>
    /// When _amountOfMilkInBucket reaches this value, procentValue becomes 1 and Success fires. For
    /// example, 25 milk shows as 0.5 on the progress bar.
    /// </summary>
    const float _maxAmountOfMilkInBucket = 50f;
    /// <summary>
    /// Animator parameter names are hashed once per instance, so later SetInteger and SetFloat
    /// calls skip the string lookup.
    /// </summary>
    int _animerIntAnimator = Animator.StringToHash("Animer");
    int _speedFloatAnimator = Animator.StringToHash("Speed");
    int _rotFloatAnimator = Animator.StringToHash("Rot");
    int _blendFloatAnimator = Animator.StringToHash("Blend");

    /// <summary>
    /// Displayed bucket fill in the range 0 to 1. It trails procentValue so the bucket contents
    /// rise gradually.
    /// </summary>
    float _lerpMilk;

	/// <summary>
	/// This and the three m_bRestore flags hold the goat's state as captured in
	/// GetComponentsFromCow. EndActivity writes them back.
	/// </summary>
	AIAnimal2_0.SystemMode m_iRestore_Mode = AIAnimal2_0.SystemMode.Normal;

    ControllerSupport m_CS;

    private StatesOfActivity state;
    private Interaction _cancelInteraction;

    private bool m_bRestore_CustomAIPathEnabled;
    private bool m_bRestore_Kinematic;
    private bool m_bRestore_AI;

    /// <summary>
    /// Every early exit before base.StartActivity calls Destroy directly. Exits after it go through
    /// EndActivity, because by then the goat's AI and path state have been changed.
    /// </summary>
    public override void StartActivity(Interaction interaction)
    {
        if(GetComponent<BucketHoldingBehaviour>() == null)
        {
            Player.Instance.SpeakAbility.Speak("Require_EmptyBucket");

            Destroy(this);
            return;
        }

        // This must run before the milk check because it fills _ai. It also makes the goat
        // kinematic, so every later exit has to restore that.
        GetComponentsFromCow(interaction);

        // An empty goat quits here; the goat's Rigidbody was already made kinematic above, so it
        // is restored on this path.
        if (_ai.AmountOfMilk <= 0f)
        {
            _goat.GetComponent<Rigidbody>().isKinematic = m_bRestore_Kinematic;
            Player.Instance.SpeakAbility.Speak("Cow_NoMilkPresent");

            Destroy(this);
            return;
        }

        // _cameraController and _guiProgressBar are assigned before any EndActivity call below,
        // because EndActivity dereferences them.
        base.StartActivity(interaction);

        _cameraController = CameraController.Instance;
        _guiProgressBar = GUIProgressBar.Instance;


        // The player's own movement is frozen until EndActivity clears this flag.
        InputBasedMovementController.ForceStopMovement = true;
        GetComponent<Animator>().SetFloat(_speedFloatAnimator, 0f);

        // The player stands 0.75 units to the goat's left or right, on whichever side they were
        // already nearer.
        Vector3 offset = _goat.transform.right * 0.75f;

        m_CS = ControllerSupport.Instance;

        SetupUdder();

        bool lefSide = IsOnLeft();

        if (lefSide)
        {
            Vector3 position = _goat.transform.position - offset;

            // The candidate spot is checked before the player is moved. A failed check ends the
            // activity before the bucket and UI exist, which is why EndActivity null-checks them.
            if (!MilkingCowActivity.CheckMilkingAble(position, _ai, Player.Instance))
            {
                EndActivity();
                return;
            }

            transform.position = position;
        }
        else
        {
            Vector3 position = _goat.transform.position + offset;

            if (!MilkingCowActivity.CheckMilkingAble(position, _ai, Player.Instance))
            {
                EndActivity();
                return;
            }


            transform.position = position;

        }

        _animatorCow.SetInteger(_animerIntAnimator, 0);

        _animatorCow.SetFloat(_speedFloatAnimator, 0f);
        _animatorCow.SetFloat(_rotFloatAnimator, 0f);

        // The goat's animator keeps running for 0.2 seconds with speed and rotation at zero, then
        // is switched off. EndActivity cancels this call in case it has not fired yet.
        Invoke("DisableCowAnimator", 0.2f);

        _animalCustomAIPath.enabled = false;

        Vector3 startPostition = _goat.transform.position;

        transform.LookAt(startPostition);
        // The camera starts 2 units above the player's new spot, after the player has turned to
        // face the goat.
        _startCameraPosition = transform.position + Vector3.up * 2f;

        // The yaw sign mirrors the camera swing between the two sides: +20 degrees on the left and
        // -20 on the right.
        if (lefSide)
        {
            CameraSetup(new Vector3(_milkMulti, 20, 0f));
        }
        else
        {
            CameraSetup(new Vector3(_milkMulti, -20, 0f));
        }

        // _bucket and _uI are set only when the preset has this type.
        if (ActivityPreset is MilkingGoatActivityPreset activityPreset)
        {
            _milkingGoatActivityPreset = activityPreset;

            _bucket = _milkingGoatActivityPreset.Bucket;
            _uI = _milkingGoatActivityPreset.UI;

        }

        // The bucket appears 0.2 units behind the goat's centre at three-quarter scale, with its
        // collider off and its physics frozen. It stays hidden until the EnableUI state.
        _bucketHandler = Instantiate(_bucket, startPostition, Quaternion.identity);
        _bucketHandler.transform.position -= _goat.transform.forward * 0.2f;

        _bucketHandler.GetComponent<BoxCollider>().enabled = false;
        _bucketHandler.GetComponent<Rigidbody>().isKinematic = true;

        _bucketHandler.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);

        _bucketHandler.SetActive(false);

        // This animator's Blend parameter is driven from _lerpMilk in Update to show the fill
        // level.
        _animatorBucketContent = _bucketHandler.GetComponent<Bucket>().ContentsParent.GetComponent<Animator>();

        _bucketHandler.GetComponent<Bucket>().FillWith(Fluid.Type.Milk);
        _animatorBucketContent.enabled = true;

        // Both bars are looked up by child path and start empty. Gameplay input raises them, and
        // Update drains them.
        _uIHandler = Instantiate(_uI, transform.position, Quaternion.identity);

        _fillLeft = _uIHandler.transform.Find("BackGroundLeft/Image").GetComponent<Image>();
        _fIllRight = _uIHandler.transform.Find("BackGroundRight/Image").GetComponent<Image>();

        _fillLeft.fillAmount = 0f;

        _fIllRight.fillAmount = 0f;

        // This Rigidbody is the player's own, as opposed to the goat's, which GetComponentsFromCow
        // already froze.
        Rigidbody.isKinematic = true;

        _ai.Mode = AIAnimal2_0.SystemMode.StayStill;

        // Target camera position: 0.4 units above the player. The camera lerps down to it from 2
        // units.
        _endCameraPosition = transform.position + Vector3.up * 0.4f + transform.forward * 0f;

        _guiProgressBar.ProgressMode = GUIProgressBar.Mode.Stay;

        _guiProgressBar.gameObject.SetActive(false);
        _uIHandler.SetActive(false);

        // The progress bar, bucket and UI stay hidden here. The cancel interaction is built now
        // but only registered in the EnableUI state.
        _ai.enabled = false;

        _goat.GetComponent<Animator>().Rebind();


        _cancelInteraction = new Interaction("Cancel", this.GetType(), _goat.gameObject, EndActivity);
	
		// Paired with LockAllOtherGUI(false) in EndActivity.
		LockAllOtherGUI( true );
    }

    /// <summary>
    /// Shared exit for cancel, success, an angry goat and a failed position check, so it must cope
    /// with the bucket and UI not existing yet.
    /// </summary>
    public override void EndActivity()
    {
        base.EndActivity();
        // Stops a pending DisableCowAnimator from switching the animator off again after it is
        // re-enabled on the next line.
        CancelInvoke("DisableCowAnimator");
        _animatorCow.enabled = true;

        _ai.enabled = m_bRestore_AI;
        _ai.Mode = m_iRestore_Mode;
        // Leading is stopped in every mode except AnimalPen.
        if ( _ai.Mode != AIAnimal2_0.SystemMode.AnimalPen ) {
	        _ai.StopLeadingAnimal();
        }

        _guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
     
        _goat.GetComponent<Rigidbody>().isKinematic = m_bRestore_Kinematic;

        // Unity's bool conversion is false both for null and for a destroyed object, so exits that
        // happen before instantiation skip these steps.
        if (_bucketHandler)
        {
            Destroy(_bucketHandler.gameObject);
        }
        if (_uIHandler)
        {
            Destroy(_uIHandler.gameObject);
        }

        _animalCustomAIPath.enabled = m_bRestore_CustomAIPathEnabled;
        InputBasedMovementController.ForceStopMovement = false;

        Rigidbody.isKinematic = false;
	

		LockAllOtherGUI( false );

        // Destroy is deferred to the end of the frame, so code after an EndActivity call in the
        // same Update still runs.
        Destroy(this);
    }

    private void Update()
    {
        switch (state)
        {
            case StatesOfActivity.CameraSet:

                // Each frame closes a fraction of the gap equal to deltaTime × 1.6, so the camera
                // eases out. Only the distance to the end position, not the rotation, decides when
                // the state advances.
                float lerpCameraSpeed = 1.6f;
                _cameraController.transform.position = Vector3.Lerp(_cameraController.transform.position, _endCameraPosition, Time.deltaTime * lerpCameraSpeed);

                _cameraController.transform.rotation = Quaternion.Lerp(_cameraController.transform.rotation, _cameraEndRotation, Time.deltaTime * lerpCameraSpeed);

                if (Vector3.Distance(_cameraController.transform.position, _endCameraPosition) < 0.005f)
                {
                    state = StatesOfActivity.EnableUI;
                }

                break;

            // This state runs for exactly one frame: it reveals the UI, progress bar and bucket,
            // registers the cancel interaction, and moves on.
            case StatesOfActivity.EnableUI:
                _guiProgressBar.gameObject.SetActive(true);
                _uIHandler.SetActive(true);
                _bucketHandler.SetActive(true);

                GUIInteractions.Instance.SetInteraction(_cancelInteraction);

                state = StatesOfActivity.Gameplay;

                break;

            case StatesOfActivity.Gameplay:
                // The left mouse button or left trigger calls CalculateAmountMilk with the left
                // bar first. The right button or trigger swaps the bar order. Each plays the
                // particle on the opposite side.
                if (Input.GetMouseButtonDown(0) || m_CS.IsButtonDown(ControllerSupport.Button.Gamepad_LT))
                {
                    MilkingCowActivity.CalculateAmountMilk(_ai, _fillLeft, _fIllRight, ref _amountOfMilkInBucket, _milkMulti);
                    _rightParticle.Play();
                    _ai.AdditionalAudioSource.PlayRandomSoundOfType("Milk", -11f);

                }
                if (Input.GetMouseButtonDown(1) || m_CS.IsButtonDown(ControllerSupport.Button.Gamepad_RT))
                {
                    MilkingCowActivity.CalculateAmountMilk(_ai, _fIllRight, _fillLeft, ref _amountOfMilkInBucket, _milkMulti);
                    _leftParticle.Play();
                    _ai.AdditionalAudioSource.PlayRandomSoundOfType("Milk", -11f);
                }

                // The exact equality test relies on the fill values being clamped to 1 below on
                // earlier frames.
                if (_fillLeft.fillAmount == 1 || _fIllRight.fillAmount == 1)
                {
                    AngryCow();
                }

                // Example: 40 milk gives 40 / 50 = 0.8 on the progress bar.
                float procentValue = _amountOfMilkInBucket / _maxAmountOfMilkInBucket;

                // At 0.05 per second, the bucket visual needs 10 seconds to go from 0 to 0.5, no
                // matter how fast the milk arrives.
                _lerpMilk = Mathf.MoveTowards(_lerpMilk, procentValue, Time.deltaTime * 0.05f);

                _animatorBucketContent.SetFloat(_blendFloatAnimator, _lerpMilk);

                _guiProgressBar.SetAmount(procentValue);

                // Both bars drain every frame. Repeated clicks must outpace this drain for a bar
                // to climb toward 1.
                _fillLeft.fillAmount -= Time.deltaTime * _mutliOfMilkingCD;
                _fIllRight.fillAmount -= Time.deltaTime * _mutliOfMilkingCD;


                _fillLeft.fillAmount = Mathf.Clamp(_fillLeft.fillAmount, 0, 1f);
                _fIllRight.fillAmount = Mathf.Clamp(_fIllRight.fillAmount, 0, 1f);

                // Success and AngryCow can both fire in the same frame, because neither breaks out
                // of this case.
                if (procentValue >= 1)
                {
                    Success();
                }

                break;
        }
    }

    /// <summary>
    /// Grants one milk bottle, or two when the goat is inside a strawed pen. It updates the
    /// inventory, the item popup and the quests with that count, empties the goat's milk, then
    /// ends.
    /// </summary>
    private void Success()
    {
        int amount = 1;

        if (_ai.IsInsideStrawedPen())
        {
            amount += 1;
        }

        AchievementsManager.Instance.UnlockAchievement(AchievementNames.MilkyWay);

        Player.Instance.GetComponent<Inventory>().AddItemsToInventory(_ai.MilkBottleItemData, amount);
        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(_ai.MilkBottleItemData.Icon, amount, true);
        QuestManager.Instance.OnPlayerHarvestedItems(_ai.MilkBottleItemData, amount);

        _ai.EmptyMilk();
        EndActivity();
    }

    /// <summary>
    /// Plays a goat sound, spawns a ScaryPoint at the player's position with radius argument 2, and
    /// ends the activity without any reward.
    /// </summary>
    private void AngryCow()
    {
        _ai.PlayRandomSoundNow(true);

        ScaryPoint.SpawnScaryPoint(transform.position, 2f, _milkMulti, ScaryPoint.SourceType.NONE);

        EndActivity();
    }

    /// <summary>
    /// return true if on left, false - Right
    /// </summary>
    /// <returns></returns>
    bool IsOnLeft()
    {
        // Dot product of the goat's right axis with the direction from goat to player. A positive
        // value means the player is on the goat's right. Zero, directly in front or behind, counts
        // as left.
        Vector3 dir = (transform.position - _goat.transform.position).normalized;

        float dotProd = Vector3.Dot(_goat.transform.right, dir);

        if (dotProd > 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Must run before anything reads _ai, _animatorCow or _animalCustomAIPath. It saves the
    /// original kinematic, mode, AI and path values before this activity overwrites them.
    /// </summary>
    void GetComponentsFromCow(Interaction interaction)
    {
        _goat = interaction.InteractionTarget.gameObject;
        m_bRestore_Kinematic = _goat.GetComponent<Rigidbody>().isKinematic;
        _goat.GetComponent<Rigidbody>().isKinematic = true;

        _ai = _goat.GetComponent<AIGoat>();
        _animatorCow = _goat.GetComponent<Animator>();
        _animalCustomAIPath = _goat.GetComponent<CustomAIPath>();

		m_iRestore_Mode = _ai.Mode;
        m_bRestore_AI = _ai.enabled;
        m_bRestore_CustomAIPathEnabled = _animalCustomAIPath.enabled;

    }

    void CameraSetup(Vector3 rotate)
    {
        Vector3 startposition = (_goat.transform.position - transform.position).normalized;
        // Flattening y keeps the base rotation level, so only the added Euler angles tilt the
        // camera.
        startposition.y = 0f;
        _cameraStartRotation = Quaternion.LookRotation(startposition, Vector3.up);

        _cameraController.transform.rotation = _cameraStartRotation;
        // The camera is rotated here only to compute _cameraEndRotation. It is then reset to the
        // start pose, so the Update lerp has somewhere to travel from.
        _cameraController.transform.Rotate(rotate);

        _cameraEndRotation = _cameraController.transform.rotation;

        _cameraController.transform.rotation = _cameraStartRotation;

        _cameraController.transform.position = _startCameraPosition;
    }

    /// <summary>
    /// These particles come from the goat's AI component and are played by milking input in Update.
    /// </summary>
    void SetupUdder()
    {
        _leftParticle = _ai.ParticleUdderL;
        _rightParticle = _ai.ParticleUdderR;
    }


    void DisableCowAnimator()
    {
        _animatorCow.enabled = false;
    }
}
