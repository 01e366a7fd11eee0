/*
 * Runs a horse-shoeing minigame on the interaction's horse, with Update stepping through leg lift,
 * camera approach, aiming and hammering states. StartActivity freezes the horse's AI and physics,
 * swaps in a shoeing animator controller, spawns five glowing nails, a horseshoe and a hammer, and
 * anchors helper objects to the horse's left foot. While aiming, input moves a hammer parent, and
 * HammerDown sphere-casts for a nail and fires a hammer animation. The public HitNail pushes the
 * active nail deeper, and ChangeToShoeing returns to aiming. After the fifth nail, Success shoes
 * the horse if the player holds four horseshoes, and EndActivity restores the horse and the
 * player.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
///     Possibility to nail a horse.
/// </summary>
public class ShoeHorseActivity : Activity
{
    #region Variables

    #region Vector2

    /// <summary>
    /// Allowed range for the hammer parent's local x position on the left foot, applied as a clamp
    /// on every Shoeing frame.
    /// </summary>
    public Vector2 xClamp = new Vector2(0.2f, 0.34f);

    /// <summary>
    /// Despite its name, this clamps the hammer parent's local z position, which mouse X moves.
    /// </summary>
    public Vector2 yClamp = new Vector2(0.05f, 0.165f);

    #endregion

    #region GameObject

    private GameObject _hammer;
    private CameraController _cameraController;
    /// <summary>
    /// Child of the left foot whose world pose is the camera's target in CameraSet, so the target
    /// follows the lifted leg.
    /// </summary>
    private GameObject _cameraLocalDirPosHelper;
    private GameObject _debugHammer;
    private GameObject _horse;
    private GameObject _nailPrefab;
    private GameObject _currentNail;
    private GameObject _horseHoofHighRes;
    /// <summary>
    /// Empty object that carries the hammer: moving its local position aims the hammer, and
    /// destroying it in EndActivity removes the hammer with it once reparented.
    /// </summary>
    private GameObject _hammerParent;
    private GameObject _horseshoe;

    #endregion

    #region Animator

    private Animator _hammerAnimator;
    private Animator _horseAnimator;

    #endregion

    #region Transform

    private Transform _raycastPointHammer;
    private Transform _leftFoot;
    private Transform _nailsParent;
    private Transform _toe;

    #endregion

    #region RuntimeAnimatorController

    /// <summary>
    /// Controller the horse had before shoeing, restored in EndActivity.
    /// </summary>
    private RuntimeAnimatorController _ordinaryController;
    private RuntimeAnimatorController _shoeingController;

    #endregion

    #region Horse components

    private AIHorseV2_0 _aiHorse;
    private CustomAIPath _animalCustomAIPath;
    private Rigidbody _horseRigidbody;
    private MalbersAnimations.Controller.MAnimal _horseMAnimal;

    #endregion

    #region Interaction

    private Interaction _cancelInteraction;

    #endregion

    #region ShoeingHorseHammer

    private ShoeingHorseHammer _shoeingHorseHammer;

    #endregion

    #region Vector3

    /// <summary>
    /// Camera pose captured in StartingPlayerSet and used as the start of the CameraSet
    /// interpolation.
    /// </summary>
    private Vector3 _cameraStartPosition;

    #endregion

    #region Quaternion

    private Quaternion _cameraStartRotation;

    #endregion

    #region float

    /// <summary>
    /// Interpolation factor for the camera move, from 0 to 1, clamped so it ends at exactly 1.
    /// </summary>
    private float _lerpCamera;

    #endregion

    #endregion
    
    /// <summary>
    ///     Begins interaction
    /// </summary>
    /// <param name="interaction">Will be shoeing the horse</param>
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        // Horse components must be gathered first, because the later steps read _aiHorse,
        // _horseAnimator, _toe, _leftFoot and _nailPrefab set here.
        GetComponentsFromHorse(interaction);
        GetComponentsFromPlayer();
        StartingHorseSet();
        StartingPlayerSet();
        _horseAnimator.SetBool(_legUpBoolAnimator, true);
        // The serialized leg-up time is overwritten here, so every run waits 0.3 seconds before
        // the camera starts moving.
        _timeLeftLegUp = _timerLegUp;

        m_CS = ControllerSupport.Instance;

        //get all nails
        
        for (int i = 0; i < 5; i++)
        {
            // Five nails are made, matching the index limit in SetAsActiveNail; the horse's
            // NailsParent needs at least five children to place them.
            GameObject nailObject = Instantiate(_nailPrefab);
            nailObject.transform.position = this.transform.position;

            _nails.Add(nailObject);
            
            // Relies on the nail prefab keeping its mesh at the first child of its second child.
            MeshRenderer nailMeshRenderer = nailObject.transform.GetChild(1).GetChild(0).GetComponent<MeshRenderer>();
            _nailsMR.Add(nailMeshRenderer);

            // Each nail gets its own material copy, so one nail's emission can pulse or be
            // switched off without touching the others.
            Material material = new Material(nailMeshRenderer.material);
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmissionColor", Color.yellow);
            nailMeshRenderer.material = material;
        }
        
        ShoeHorseActivityPreset activityPreset = this.ActivityPreset as ShoeHorseActivityPreset;

        //horseshoe
        _horseshoe = Instantiate(activityPreset.HorseHoePrefab);
        _horseshoe.transform.SetParent(_toe.transform);
        // Sits at the world origin under the toe until CameraSet gives it its local pose.
        _horseshoe.transform.position = Vector3.zero;

        //hammer
        _hammer = Instantiate(activityPreset.HammerPrefab);
        _shoeingHorseHammer = _hammer.GetComponent<ShoeingHorseHammer>();
        _hammer.SetActive(true);
        
        _debugHammer = _hammer.GetComponent<ShoeingHorseHammer>().ShoeingHorseMarker;
        _raycastPointHammer = _hammer.GetComponent<ShoeingHorseHammer>().RaycastTransform;
        _hammerAnimator = _hammer.GetComponent<Animator>();
        // The hammer stays unparented at the world origin until CameraSet attaches it to the
        // hammer parent.
        _hammer.transform.position = Vector3.zero;

        //position CameraController has after 1 sec of interaction
        _cameraLocalDirPosHelper = new GameObject("Camera pos helper");
        _cameraLocalDirPosHelper.transform.SetParent(_leftFoot.transform);
        // Offset and rotation are local to the foot, so the camera lands in the same view of the
        // lifted hoof however the horse stands.
        _cameraLocalDirPosHelper.transform.localPosition = new Vector3(0.155f, 0.69f, -0.15f);
        _cameraLocalDirPosHelper.transform.localRotation = Quaternion.Euler(new Vector3(59.73f, -41.7f, 39.279f));

        //set progress bar
        GUIProgressBar.Instance.ProgressMode = GUIProgressBar.Mode.Stay;

        //hammer parent
        _hammerParent = new GameObject("Hammer parent");

        //cancel interaction
        _cancelInteraction = new Interaction("Cancel", GetType(), _horse.gameObject, EndActivity);
    }

    //If the player have all horseshoes he will nail it 
    private void Success()
    {
        // Four horseshoe items are required; without them the activity still ends with the bar
        // full, but the horse is not shod.
        if (Player.Instance.GetComponent<Inventory>().Contains(_aiHorse.HorseShoeItemData, 4))
        {
            _aiHorse.ShodHorse();
            Player.Instance.Inventory.RemoveItem(_aiHorse.HorseShoeItemData, 4);
        }
        GUIProgressBar.Instance.SetAmount(1f);
        EndActivity();
    }

    /// <summary>
    ///     Ends interaction
    /// </summary>
    public override void EndActivity()
    {
        base.EndActivity();
        // Restoring the original controller drops the shoeing animations, including the raised
        // leg.
        _horseAnimator.runtimeAnimatorController = _ordinaryController;
        _aiHorse.enabled = true;
        _animalCustomAIPath.enabled = true;
        _horseMAnimal.enabled = true;
        _horseRigidbody.isKinematic = false;
        this.InputBasedMovementController.ForceStopMovement = false;
        _horseHoofHighRes.SetActive(false);
        // Destroying the parent also destroys the hammer once CameraSet has reparented it.
        Destroy(_hammerParent);
        Destroy(_horseshoe);

        // Nails are parented under the horse's nail positions, so each is destroyed here;
        // otherwise they would stay on the horse.
        GameObject[] gameObjects = _nails.ToArray();

        for (int i = gameObjects.Length - 1; i >= 0; i--)
        {
            GameObject t = gameObjects[i];
            gameObjects[i] = null;
            Destroy(t);
        }

        Player.Instance.Inventory.HideEquippedItem(false);
        GUIProgressBar.Instance.ProgressMode = GUIProgressBar.Mode.FadeOut;

        // Destroy is deferred to the end of the frame, so callers such as Update still run to
        // completion after this returns.
        Destroy(this);
    }

    /// <summary>
    ///     States and main loop of interaction
    /// </summary>
    private void Update()
    {
        // Flow is LegUpOffset, then CameraSet, then Shoeing alternating with HittingNail.
        // HittingNail has no case, so while the hammer animation plays only the cancel prompt and
        // cancel check below run, until ChangeToShoeing resumes aiming.
        switch (state)
        {
            //start position
            case StateOfActivity.LegUpOffset:
                _timeLeftLegUp -= Time.deltaTime;

                if (_timeLeftLegUp < 0)
                {
                    state = StateOfActivity.CameraSet;
                }

                break;

            //start position
            case StateOfActivity.CameraSet:

                // The step shrinks as the camera nears the target but never falls below 0.1 per
                // second, so it eases in yet still reaches 1. From 0 with a 0.02 s frame the step
                // is 0.022; near 1 it is about 0.002.
                float t = 1.1f - _lerpCamera;

                _lerpCamera += Time.deltaTime *t;
                _lerpCamera = Mathf.Clamp01(_lerpCamera);

                // The target is read every frame, so the camera follows the foot if the leg moves
                // during the approach.
                _cameraController.transform.position = Vector3.Lerp(_cameraStartPosition,
                    _cameraLocalDirPosHelper.transform.position, _lerpCamera);

                _cameraController.transform.rotation = Quaternion.Lerp(_cameraStartRotation,
                    _cameraLocalDirPosHelper.transform.rotation, _lerpCamera);


                // The exact comparison works only because Clamp01 snaps any overshoot to 1.
                if (_lerpCamera == 1)
                {
                    state = StateOfActivity.Shoeing;
                    // Hammer and horseshoe are attached to the foot only once the camera has
                    // arrived, and then get fixed local poses.
                    _hammerParent.transform.SetParent(_leftFoot);
                    _hammer.transform.SetParent(_hammerParent.transform);
                    _hammer.transform.localPosition = Vector3.zero;
                    _hammer.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    
                    // Starting point lies inside xClamp for x and inside yClamp for z.
                    _hammerParent.transform.localPosition = new Vector3(0.229f, 0.46f, 0.114f);
                    _hammerParent.transform.localRotation = Quaternion.Euler(new Vector3(73f, 80f, 192f));

                    _horseshoe.transform.localPosition = new Vector3(-0.1134f, 0.0381f, -0.0116f);
                    _horseshoe.transform.localRotation = Quaternion.Euler(new Vector3(100.236f, 166.845f, 79.158f));
                }

                break;

            //nail shoeing   
            case StateOfActivity.Shoeing:
                UpdateGUIProgressBar();

                //mouse down - hit
                if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem))
                {
                    // State switches before HammerDown, so aiming input stops until
                    // ChangeToShoeing is called.
                    state = StateOfActivity.HittingNail;
                    HammerDown();
                }

                // Scales raw axis input to small local offsets: a mouse X axis value of 5 moves
                // the hammer 0.05 along local z.
                float moveMultiplier = 0.01f;
                float mouseX;
                float mouseY;

                if(m_CS.IsActive())
                {
                    mouseX = m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_H) * moveMultiplier;
                    // The gamepad vertical axis is sign-flipped relative to the mouse path before
                    // both feed the same mapping below.
                    mouseY = -m_CS.GetAxis(ControllerSupport.Axis.Gamepad_L_V) * moveMultiplier;
                }
                else 
                {
                    mouseX = Input.GetAxis(InputStrings.MouseXAxis) * moveMultiplier;
                    mouseY = Input.GetAxis(InputStrings.MouseYAxis) * moveMultiplier;
                }

                Vector3 temp = _hammerParent.transform.localPosition;
                // Mouse X moves local z, and mouse Y moves local x in the negative direction.
                temp += new Vector3(-mouseY, 0f, mouseX);

                // The clamp keeps the hammer inside the box around the hoof set by xClamp and
                // yClamp.
                temp.x = Mathf.Clamp(temp.x, xClamp.x, xClamp.y);
                temp.z = Mathf.Clamp(temp.z, yClamp.x, yClamp.y);

                _hammerParent.transform.localPosition = temp;

                //if no nails left done with this leg
                if (SetAsActiveNail())
                {
                    // Success ends the activity; since Destroy is deferred, the rest of this frame
                    // still runs.
                    Success();
                }

                //if nails size is equal to iterator then we no nails left
                //and we are waiting for leg to fall
                if (_nailIterator >= _nailsMR.Count)
                {
                    // Stops before _nailsMR is indexed past its end.
                    return;
                }

                

                // Maps the sine to 0..1 and then halves it, so the emission pulses between black
                // and mid-grey with a period of about 3.14 seconds.
                float glow = (Mathf.Sin(Time.time * 2) + 1)/2; //control pulse speed in Time.time * 2
                glow *= 0.5f; //control max brightness 
                
                _nailsMR[_nailIterator].material.SetColor("_EmissionColor", new Color(glow, glow, glow, 1));


                break;
        }
        GUIInteractions.Instance.SetInteraction(_cancelInteraction);

        // Cancel is checked in every state, including while the hammer animation plays.
        if (CheckForAdditionalCancel())
        {
            EndActivity();
        }
    }

    private void UpdateGUIProgressBar()
    {
        // Fraction of all required hits. With five nails at three hits each the divisor is 15, so
        // six hits show 0.4.
        float fl = _amountOfAllHits / ((float) _nails.Count * _requiredNumberOfHitsForEveryNail);
        GUIProgressBar.Instance.SetAmount(fl);
    }

    #region Starting Methods

    private void GetComponentsFromHorse(Interaction interaction)
    {
        _horse = interaction.InteractionTarget.gameObject;
        _horseAnimator = _horse.GetComponent<Animator>();
        _aiHorse = _horse.GetComponent<AIHorseV2_0>();

        _leftFoot = _aiHorse.LeftFoot;
        _toe = _aiHorse.Toe;
        _nailsParent = _aiHorse.NailsParent;
        _horseHoofHighRes = _aiHorse.HorseHoofHighRes;
        _animalCustomAIPath = _horse.GetComponent<CustomAIPath>();
        _horseRigidbody = _horse.GetComponent<Rigidbody>();
        _horseMAnimal = _horse.GetComponent<MalbersAnimations.Controller.MAnimal>();

        // Must be read before the controller is swapped below, or EndActivity would restore the
        // shoeing controller.
        _ordinaryController = _horseAnimator.runtimeAnimatorController;

        ShoeHorseActivityPreset activityPreset = this.ActivityPreset as ShoeHorseActivityPreset;

        _shoeingController = activityPreset.ShoeingHorseController;
        _nailPrefab = activityPreset.Nail;

        _horseAnimator.runtimeAnimatorController = _shoeingController;

        // Enumerating a Transform yields its direct children in hierarchy order, which sets the
        // order in which nails are placed.
        foreach (Transform t in _nailsParent)
        {
            _nailsPositions.Add(t);
        }
    }

    private void GetComponentsFromPlayer()
    {
        _cameraController = CameraController.Instance;
    }

    private void StartingHorseSet()
    {
        _aiHorse.enabled = false;
        _animalCustomAIPath.enabled = false;
        _horseMAnimal.enabled = false;
        _horseRigidbody.isKinematic = true;
        _horseHoofHighRes.SetActive(true);
        _horseAnimator.runtimeAnimatorController = _shoeingController;
    }

    private void StartingPlayerSet()
    {
        Player.Instance.Inventory.HideEquippedItem(true);
        this.InputBasedMovementController.ForceStopMovement = true;

        // Captured before CameraSet starts moving the camera.
        _cameraStartPosition = _cameraController.transform.position;
        _cameraStartRotation = _cameraController.transform.rotation;
    }

    #endregion


    /// <summary>
    ///     Sets the nail to prepare for hiting
    /// </summary>
    /// <returns>
    ///     Returns false if there is a reamining nailed to hit
    ///     Returns true if there is no remaining nail and in this case
    ///     preparation for horse to stand is in progress
    /// </returns>
    private bool SetAsActiveNail()
    {
        // Index 4 is the last of the five nails, so a value of 5 means all of them are driven in.
        if (_nailIterator > 4)
        {
            return true;
        }

        // Acts only when HitNail has advanced the index since the last call; otherwise it returns
        // false each frame without changing anything.
        if (_lastInIterator != _nailIterator)
        {
            if (_currentNail != null)
            {
                // Disabling the finished nail's collider keeps HammerDown's sphere cast from
                // counting it, and the nail's glow is turned off too.
                _currentNail.transform.Find("Nail").Find("NailCollider").GetComponent<Collider>().enabled = false;
                _nailsMR[_nailIterator - 1].material.DisableKeyword("_EMISSION");
            }

            _currentNail = _nails[_nailIterator];
            _currentNail.SetActive(true);

            _currentNail.transform.SetParent(_nailsPositions[_nailIterator]);
            _currentNail.transform.localPosition = Vector3.zero;
            // Aligns the nail's up with the foot, so HitNail's movement along up drives it into
            // the hoof.
            _currentNail.transform.up = _leftFoot.transform.up;

            // Each new nail starts at zero hits, which also resets HammerDown's animation choice
            // to HitHigh.
            _hitIterator = 0;

            _lastInIterator = _nailIterator;
        }

        return false;
    }


    /// <summary>
    ///     Called when hammer animation ends and moves nail down
    /// </summary> 
    public void HitNail()
    {
        // Counts toward the progress bar on every call; this method does not read IsNailHit.
        _amountOfAllHits += 1;

        // Each hit sinks the nail 0.008 along its up axis, so three hits give 0.024.
        _currentNail.transform.position -= _currentNail.transform.up * 0.008f;
        _hitIterator += 1;

        // With three required hits this fires on the third hit, when _hitIterator reaches 3, and
        // SetAsActiveNail picks up the next nail on the following Shoeing frame.
        if (_hitIterator > _requiredNumberOfHitsForEveryNail - 1)
        {
            _nailIterator += 1;
        }
    }


    /// <summary>
    ///     Called when player press hit button
    /// </summary>
    private void HammerDown()
    {
        //we check if "nail hitted" would be true (that means if we hit nail)
        RaycastHit[] hits =
            Physics.SphereCastAll(new Ray(_raycastPointHammer.position, _raycastPointHammer.forward), 0.02f,
                2f);
        // The sphere cast has radius 0.02 and runs up to 2 units along the hammer's raycast
        // transform; any collider named NailCollider counts.
        bool nailHitted = false;

        foreach (RaycastHit hit in hits)
        {
            if (hit.collider.name == "NailCollider")
            {
                nailHitted = true;
            }
        }

        if (nailHitted)
        {
            _shoeingHorseHammer.IsNailHit = true;
        }
        else
        {
            Debug.Log("No nail");
            _shoeingHorseHammer.IsNailHit = false;
        }

        // The animation is chosen by the current nail's hit count: 0 plays high, 1 medium and 2
        // low, and any other value sets no trigger.
        switch (_hitIterator)
        {
            case 0:
                _hammerAnimator.SetTrigger("HitHigh");
                break;

            case 1:
                _hammerAnimator.SetTrigger("HitMedium");
                break;

            case 2:
                _hammerAnimator.SetTrigger("HitLow");
                break;
        }
    }


    /// <summary>
    ///     Called by animation
    /// </summary>
    public void ChangeToShoeing()
    {
        state = StateOfActivity.Shoeing;
    }


    #region Variables

    #region List GameObject

    /// <summary>
    /// Five nail objects created in StartActivity, indexed by _nailIterator.
    /// </summary>
    private List<GameObject> _nails = new List<GameObject>();

    #endregion

    #region List MeshRenderer

    /// <summary>
    /// Mesh renderers that run parallel to _nails at the same index.
    /// </summary>
    private List<MeshRenderer> _nailsMR = new List<MeshRenderer>();

    #endregion

    #region List Transform 

    /// <summary>
    /// Children of the horse's NailsParent, one placement point per nail index.
    /// </summary>
    private List<Transform> _nailsPositions = new List<Transform>();

    #endregion

    #region int

    /// <summary>
    /// Starts at -1 so that the first SetAsActiveNail call sets up nail 0.
    /// </summary>
    private int _lastInIterator = -1;
    /// <summary>
    /// Used by HitNail to advance nails and by UpdateGUIProgressBar as the per-nail divisor.
    /// </summary>
    private int _requiredNumberOfHitsForEveryNail = 3;

    #endregion

    #region StateOfActivity
    private enum StateOfActivity
    {
        LegUpOffset,
        CameraSet,
        Shoeing,
        HittingNail,
    }

    #endregion

    #endregion

    /// <summary>
    /// Countdown for LegUpOffset, reset from _timerLegUp in StartActivity.
    /// </summary>
    [SerializeField] private float _timeLeftLegUp;
    /// <summary>
    /// Index of the nail being driven, from 0 to 4; reaching 5 triggers Success.
    /// </summary>
    private int _nailIterator;
    /// <summary>
    /// Hits on the current nail, reset to 0 for each new nail.
    /// </summary>
    private int _hitIterator;
    /// <summary>
    /// Total hits across all nails, read only for the progress bar.
    /// </summary>
    private int _amountOfAllHits;
    private StateOfActivity state = StateOfActivity.LegUpOffset;
    private ControllerSupport m_CS;

    private const float _timerLegUp = 0.3f;

    private int _legUpBoolAnimator = Animator.StringToHash("LegUp"); 
}
