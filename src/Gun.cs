/*
 * Runs a hitscan firearm that holds a magazine count, a shot cooldown and a growing or easing
 * spread angle, and fills its magazine from ammunition in the player's backpack. Tick counts down
 * the cooldown and the voice-line timer. Use checks the gates, then calls Shoot and takes one
 * bullet; on an empty magazine it speaks a hint instead. Shoot casts a ray from the camera in a
 * randomized direction, adds recoil to the spread, then damages animals, detonates explosives and
 * spawns effects and holes. TryReload schedules OnReloadingEnd with Invoke, and every state change
 * away from the hand cancels it.
 */
using System;
using UnityEngine;

public class Gun : Item
{
    [SerializeField]
    private float _reloadDuration = 1f;

    [SerializeField]
    private int _bulletsPerMagazine = 1;

    [SerializeField]
    private float _shotInterval = 1f;

    /// <summary>
    /// Shot cooldown in seconds. It starts at -1 so the first Use is not blocked. Tick counts it
    /// down only while it is non-negative, and Use refuses to fire while it is above zero.
    /// </summary>
    private float _currentInterval = -1f;

    [SerializeField]
    private AudioSource _audioSource;

    [SerializeField]
    private AudioClip _reloadClip;

    [SerializeField]
    private AudioClip _magazineOutClip;

    /// <summary>
    /// Starts at 1 whatever _bulletsPerMagazine is. Awake fills it to _bulletsPerMagazine only when
    /// _startsLoaded is set, and a save load can overwrite it.
    /// </summary>
    private int _bulletsInMagazine = 1;

    public int GetNumberOfBulletsInMagazine
    {
        get { return _bulletsInMagazine; }
    }

    [HeaderAttribute("Bullet holes")]
    [SerializeField]
    private BulletHolesSpawnMode _bulletHolesSpawnMode = BulletHolesSpawnMode.ShootAngle;

    [SerializeField]
    private bool _destroyHolesAfterTimePass = true;

    [SerializeField]
    private float _bulletHolesExistanceDuration = 20f;
    
    [SerializeField]
    private GameObject[] _defaultHoles = new GameObject[0];

    [SerializeField]
    private GameObject[] _woodHoles = new GameObject[0];

    [SerializeField]
    private GameObject[] _metaltHoles = new GameObject[0];

    [SerializeField]
    private GameObject[] _fleshHoles = new GameObject[0];

    /// <summary>
    /// Passed to RaycastAll, so only colliders on these layers can be hit at all.
    /// </summary>
    [SerializeField]
    private LayerMask _damageableLayerMask;


    [HeaderAttribute("Ammunition")]
    [SerializeField]
    private ItemData _ammunitionItem;

    [SerializeField]
    private bool _startsLoaded;

    private bool _isReloading;


    [HeaderAttribute("Hit effects")]
    [SerializeField]
    private GameObject _defaultHitEffect;

    [SerializeField]
    private GameObject _woodHitEffect;

    [SerializeField]
    private GameObject _metalHitEffect;

    [SerializeField]
    private GameObject _fleshHitEffect;

    [HeaderAttribute("Muzzle Flash")]
    [SerializeField]
    private GameObject _muzzleFlashEffect;

    [HeaderAttribute("Shooting parameters")]
    [SerializeField]
    private int _damageToAnimal = 1;

    [SerializeField]
    private float _recoil = 4f;

    [SerializeField]
    private float _aimSpeed = 1f;

    [SerializeField]
    private float _spreadRange = 4f;

    [SerializeField]
    private float _aimSpreadRange = 1f;

    [SerializeField]
    private float _fov = 40f;

    /// <summary>
    /// Fetched in Start. CalculateSpread reads its crouch state.
    /// </summary>
    private InputBasedMovementController _inputBasedMovementController;

    [SerializeField]
    private AnimationCurve _recoilCurve;

    public override Type ItemHoldingBehaviourType
    {
        get { return typeof(GunHoldingBehaviour); }
    }


    /// <summary>
    /// Fetched in Start. CalculateSpread reads RotX and RotY from it to measure how much the camera
    /// turns.
    /// </summary>
    private CameraController _cameraController;

    /// <summary>
    /// Current random deviation in degrees, applied to both axes in RandomizeSpread. Each shot adds
    /// _recoil on top of it, and CalculateSpread eases it toward a goal capped at 15. Recoil can
    /// push it above 15, and it then eases back down.
    /// </summary>
    private float _spread;

    /// <summary>
    /// Camera rotation stored by the previous CalculateSpread call. The difference from it is the
    /// turning since that call.
    /// </summary>
    private Vector2 _rotationFromLastFrame;

    protected override void Awake()
    {
        base.Awake();
        // Replaces any inspector-assigned source with this object's AudioSource. Shoot plays that
        // source's own clip as the shot sound.
        _audioSource = GetComponent<AudioSource>();
        if (_startsLoaded)
            _bulletsInMagazine = _bulletsPerMagazine;
    }

    protected override void Start()
    {
        base.Start();
        _inputBasedMovementController = Player.Instance.InputBasedMovementController;
        _cameraController = CameraController.Instance;
    }

    private enum BulletHolesSpawnMode
    {
        Normal,
        ShootAngle
    }

    /// <summary>
    /// Gap in seconds between voice lines. Each line sets _timeLeftTalk to 3, and a new line is
    /// spoken only once it drops below zero. Holding fire on an empty gun therefore speaks at most
    /// once every 3 seconds.
    /// </summary>
    private const float _timerTalk = 3f;
    private float _timeLeftTalk;

    public float GetFov
    {
        get { return _fov; }
    }

    public AnimationCurve GetRecoilCurve
    {
        get { return _recoilCurve; }
    }

    public float GetSpread
    {
        get { return _spread; }
    }

    public Action OnUse;

    [HeaderAttribute("Debug")]
    const bool _debugMode = false;



    public override void Tick()
    {
        // Has no floor, so it stays negative, meaning ready, between lines.
        _timeLeftTalk -= Time.deltaTime;

        if (_currentInterval>=0)
            _currentInterval -= Time.deltaTime;

        base.Tick();
    }

    public override void Use()
    {
        // No firing while an item is being put down, while a reload is pending or while the
        // cooldown is still running.
        if (GUIItemGrabber.Instance.GetPutDownHelper.IsPuttingDownNow())
            return;

        if (_isReloading)
            return;

        if (_currentInterval>0f)
            return;

        // The bullet is taken after Shoot runs, and ShouldUseDamage is flagged for the base Item
        // after each shot.
        if (_bulletsInMagazine > 0)
        {
            base.Use();
            if (OnUse!=null)
                OnUse();
            Shoot();
            _bulletsInMagazine--;
            ShouldUseDamage = true;
        }
        else
        {
            // With the ammunition item in the backpack the hint is "NeedReload", otherwise
            // "OutOfAmmo". If ammo is held but the talk timer has not run out, the else branch
            // also finds the timer unexpired, so nothing is said.
            if (Player.Instance.Inventory.Backpack.ItemContainer.IsItemStoredInContainer(_ammunitionItem)
                && _timeLeftTalk<0f)
            {
                Player.Instance.SpeakAbility.Speak("NeedReload");
                _timeLeftTalk = _timerTalk;
            }
            else
            {
                if (_timeLeftTalk < 0f)
                {
                    _timeLeftTalk = _timerTalk;
                    Player.Instance.SpeakAbility.Speak("OutOfAmmo");
                }
            }
        }
    }

    protected override void InitializeDropped()
    {
        base.InitializeDropped();
        // Cancels a pending reload so no ammo moves from the backpack after the gun leaves the
        // hand. _isReloading is not cleared here; InitializeEquipped resets it.
        CancelInvoke("OnReloadingEnd");
    }

    protected override void InitializeStored()
    {
        base.InitializeStored();
        CancelInvoke("OnReloadingEnd");
    }

    protected override void InitializeStatic()
    {
        base.InitializeStatic();
        CancelInvoke("OnReloadingEnd");
    }

    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();
        GUIKnowledgeBase.Instance.TryToShowTopic("HuntingRifle");

        CancelInvoke("OnReloadingEnd");
        // Without this reset, a reload cancelled by dropping or storing the gun would leave Use
        // and TryReload returning early forever.
        _isReloading = false;
    }


    public void Shoot()
    {
        //Make scary point for player
        ScaryPoint.SpawnScaryPoint(transform.position, 2f, 50f, ScaryPoint.SourceType.PLAYER);

        bool isHitDeadlySlot = false;

        _audioSource.PlayOneShot(_audioSource.clip);
        PlayMuzzleFlash();

        // The ray starts at the camera position nudged 0.005 down along the camera's up axis. It
        // points along the camera forward after the random spread rotation.
        Vector3 forwardSpread = RandomizeSpread();
        Transform gunTrans = CameraController.Instance.transform;
        Ray ray = new Ray(gunTrans.position- gunTrans.up*0.005f, forwardSpread);

        // Reaches up to 1000 units and ignores triggers. The hits come back unordered, so the
        // nearest one is chosen below.
        RaycastHit[] hits = Physics.RaycastAll(ray, 1000f, _damageableLayerMask, QueryTriggerInteraction.Ignore);

        
        // Spread, recoil mode and cooldown are applied before the hit check, so a miss costs the
        // same as a hit.
        AddSpreadFromRecoil();
        Player.Instance.GetComponent<GunHoldingBehaviour>().ChangeToRecoilMode(_recoil);

        _currentInterval = _shotInterval;

        if (hits.Length == 0)
            return;

        // Only this single hit is processed, so nothing behind it is affected.
        RaycastHit hit = Utils.GetClosestRaycastHit(ref hits);

        AnimalDamage damageableAnimal = hit.collider.GetComponent<AnimalDamage>();

        if (damageableAnimal)
        {
            // The final damage is this owner multiplier times _damageToAnimal; see the DealDamage
            // call.
            var damage = damageableAnimal.GetOwner.DamageMultiplier;
            AIHealth animalHealth = damageableAnimal.GetOwner.AnimalHealth;

            bool isLongShot = false;
            bool wasAlive = animalHealth.StateHealth != AIHealth.HealthState.Dead;

            if (animalHealth.StateHealth != AIHealth.HealthState.Dead)
            {
                // Distance callout for live animals. hit.distance is rounded to the nearest 25.
                // For example, 62 / 25 = 2.48 rounds to 2, giving "50", which is also a long shot.
                // A distance of 30 rounds to 1, giving "25", which is spoken but is not a long
                // shot. Hits at 25 or less say nothing.
                if (hit.distance > 25f)
                {
                    float distInMeters = (float) (hit.distance / 25.0);
                    distInMeters = Mathf.Round(distInMeters) * 25f;

                    if (_timeLeftTalk<0f)
                    {
                        _timeLeftTalk = _timerTalk;
                        Player.Instance.SpeakAbility.SpeakLocalized(
                            LocalizedTexts.Get("animal_shot_distance_") + " " +
                            distInMeters + " " +
                            LocalizedTexts.Get("Meters"),
                            3f);
                    }

                    if (distInMeters >= 50f)
                    {
                        isLongShot = true;
                    }
                }

                // Unlocked on hitting any live crow outside tutorial mode, whether or not the shot
                // kills it.
                AICrowV2 crow = animalHealth.GetComponent<AICrowV2>();
                if (crow && crow.GetTutorialMode==false)
                {
                    AchievementsManager.Instance.UnlockAchievement(AchievementNames.ToKillMockingbird);
                }
            }

            Debug.Log("Damage: " + damage);
            // EagleEye needs both a long shot and a true result from DealDamage.
            if (animalHealth.DealDamage(damage*_damageToAnimal, AIHealth.Mode.Bullet, true))
            {
                if (isLongShot)
                {
                    AchievementsManager.Instance.UnlockAchievement(AchievementNames.EagleEye);
                }
            }

            AIAnimal2_0 animalStats = animalHealth.GetComponent<AIAnimal2_0>();

            // Flying animals get their rigidbody made non-kinematic and are pushed with an impulse
            // of 35 along the shot direction.
            if (animalStats && animalStats.IsFlying)
            {
                Vector3 dir = ray.direction;
                Rigidbody rb = animalHealth.GetComponent<Rigidbody>();
                rb.isKinematic = false;
                rb.AddForce(dir * 35f, ForceMode.Impulse);
            }

            SpawnHitEffect(ray, hit, SurfaceType.Flesh);
            // Marks that the flesh effect has already been spawned, so the default hit effect at
            // the end is skipped.
            isHitDeadlySlot = true;

            // Fires only on the shot that turns a live animal dead. Shooting a corpse does not
            // fire the quest event again.
            if (wasAlive && animalHealth.StateHealth == AIHealth.HealthState.Dead)
            {
                string animalName = animalHealth.GetComponent<AIAnimal2_0>().NameOfAnimal;
                QuestManager.Instance.OnQuestEvent(Quest.Event.AnimalShotDead, animalName);
            }
        }

        // These explosive checks run for every hit, including one that already hit an animal. Each
        // found explosive detonates with a delay of 0.
        LandMine landMine = hit.collider.GetComponent<LandMine>();
        if (landMine != null)
        {
            QuestManager.Instance.OnQuestEvent(Quest.Event.MineRemoteDetonation);
            landMine.GetExplosion.Explode(0f, landMine.OldLandMineMode);
        }

        Grenade grenade = hit.collider.GetComponent<Grenade>();
        if (grenade != null)
        {
            grenade.GetExplosion.Explode(0f);
        }

        Bomb bomb = hit.collider.GetComponent<Bomb>();
        if (bomb != null)
        {
            bomb.GetExplosion.Explode(0f);
        }


        if (isHitDeadlySlot == false)
        {
            SpawnHitEffect(ray, hit, SurfaceType.None);
        }
        // Always passes SurfaceType.None, so the default hole set is used, including on animals.
        SpawnBulletHole(ray, hit, SurfaceType.None);
    }

    void AddSpreadFromRecoil()
    {
        _spread += _recoil;
    }

    /// <summary>
    /// Goal = base range (aim or hip) + player speed (speeds below 1 count as 0) + 0.2 × camera
    /// rotation change, clamped to 0..15. For example, hip range 4, speed 3 and rotation change 10
    /// give 4 + 3 + 2 = 9. Spread rises toward the goal at 7 per second. It falls at _aimSpeed ×
    /// deltaMultiplier × crouchMultiplier per second, and these rates assume one call per frame.
    /// </summary>
    public void CalculateSpread()
    {
        float playerMomentum = Player.Instance.Rigidbody.velocity.magnitude;
        playerMomentum = playerMomentum < 1f ? 0f : playerMomentum;

        float spread = _isAiming ? _aimSpreadRange : _spreadRange;

        Vector2 rotationCurrent = new Vector2(_cameraController.RotX, _cameraController.RotY);
        float rotChange = Vector2.Distance(_rotationFromLastFrame, rotationCurrent)*0.2f;

        float spreadGoal = spread + playerMomentum + rotChange;
        spreadGoal = Mathf.Clamp(spreadGoal, 0f, 15f);

        if (spreadGoal > _spread)
        {
            _spread = Mathf.MoveTowards(_spread, spreadGoal, Time.deltaTime*7f);
        }
        else
        {
            // Halved distance from _aimSpreadRange, clamped to 0.3..1, so shrinking slows near the
            // aim spread. With aim 1, a spread of 5 gives 2, clamped to 1; a spread of 1.4 gives
            // 0.2, clamped to 0.3.
            float deltaMultiplier = Mathf.Clamp(Mathf.Abs(_spread - _aimSpreadRange) / 2f, 0.3f, 1f);

            // Crouching shrinks the spread faster (1.2) than standing (0.8).
            float crouchMultiplier = _inputBasedMovementController.IsCrouching ? 1.2f : 0.8f;

            _spread = Mathf.MoveTowards(_spread, spreadGoal,
                Time.deltaTime * _aimSpeed * deltaMultiplier * crouchMultiplier);
        }

        _rotationFromLastFrame = rotationCurrent;
    }

    /// <summary>
    /// Two independent uniform angles in [-_spread, _spread] degrees. The direction is turned first
    /// around world up, then around the gun's right axis.
    /// </summary>
    Vector3 RandomizeSpread()
    {
        Vector3 forward = CameraController.Instance.transform.forward;
        float pitch = UnityEngine.Random.Range(-_spread, _spread);
        float yaw = UnityEngine.Random.Range(-_spread, _spread);


        forward = Quaternion.AngleAxis(pitch, Vector3.up) * forward;
        forward = Quaternion.AngleAxis(yaw, transform.right) * forward;

        return forward;
    }

    public void TryReload()
    {
        // The Reload trigger fires even when no ammo is carried; in that case _isReloading is
        // cleared again at once.
        if (_bulletsInMagazine == _bulletsPerMagazine || _isReloading)
            return;

        _isReloading = true;
        Animator.SetTrigger("Reload");
        
        // With ammo, completion is scheduled after _reloadDuration. The string passed to Invoke
        // must match the method name used by the CancelInvoke calls.
        if (Player.Instance.Inventory.Backpack.ItemContainer.GetNumberOfItems(_ammunitionItem)>0)
        {
            Invoke("OnReloadingEnd", _reloadDuration);
            ScaryPoint.SpawnScaryPoint(transform.position, 2f, 20f, ScaryPoint.SourceType.PLAYER);
        }
        else
        {
            _isReloading = false;
            if (_timeLeftTalk < 0f)
            {
                _timeLeftTalk = _timerTalk;
                Player.Instance.SpeakAbility.Speak("OutOfAmmo");
            }
        }
    }

    void OnReloadingEnd()
    {
        _isReloading = false;
        Debug.Log("On reload");
        ItemContainer container = Player.Instance.Inventory.Backpack.ItemContainer;

        // Ammo is recounted at completion because the backpack can change during the delay.
        int howManyBulletsInPlayerInventory = container.GetNumberOfItems(_ammunitionItem);
        if (howManyBulletsInPlayerInventory > 0)
        {
            // Takes the missing count, at least 1 and at most what is carried. With 5 per
            // magazine, 2 loaded and 2 carried, it wants 3, clamps to 2 and ends with 4 loaded.
            int howMuchBulletsGet = _bulletsPerMagazine - _bulletsInMagazine;
            howMuchBulletsGet = Mathf.Clamp(howMuchBulletsGet, 1, howManyBulletsInPlayerInventory);
            container.RemoveItemsByData(_ammunitionItem, howMuchBulletsGet);

            _bulletsInMagazine +=  howMuchBulletsGet;
        }
    }

    /// <summary>
    /// Play the reload clips on the gun's audio source. The magazine-out clip is optional and
    /// skipped when unassigned.
    /// </summary>
    public void SoundReloadEvent()
    {
        _audioSource.PlayOneShot(_reloadClip);
    }
    public void SoundMagazineOutEvent()
    {
        if (_magazineOutClip!=null)
            _audioSource.PlayOneShot(_magazineOutClip);
    }


    /// <summary>
    /// Picks a random prefab from the array for the surface. An empty Wood, Metal or Flesh array
    /// falls back to None by recursion, and an empty None array logs and returns. The hole sits
    /// 0.02 back along the ray from the hit point.
    /// </summary>
    void SpawnBulletHole(Ray ray, RaycastHit hit, SurfaceType surfaceType)
    {
        GameObject prefabOfHole = null;

        switch (surfaceType)
        {
            case SurfaceType.None:
                if (_defaultHoles.Length==0)
                {
                    Debug.Log("No bullet holes assigned in "+gameObject.name);
                    return;
                }
                prefabOfHole = _defaultHoles[UnityEngine.Random.Range(0,_defaultHoles.Length)];
                break;
            case SurfaceType.Wood:
                if (_woodHoles.Length == 0)
                {
                    SpawnBulletHole(ray,hit,SurfaceType.None);
                    return;
                }

                prefabOfHole = _woodHoles[UnityEngine.Random.Range(0, _woodHoles.Length)];
                break;
            case SurfaceType.Metal:
                if (_metaltHoles.Length == 0)
                {
                    SpawnBulletHole(ray, hit, SurfaceType.None);
                    return;
                }

                prefabOfHole = _metaltHoles[UnityEngine.Random.Range(0, _metaltHoles.Length)];
                break;
            case SurfaceType.Flesh:
                if (_fleshHoles.Length == 0)
                {
                    SpawnBulletHole(ray,hit,SurfaceType.None);
                    return;
                }

                prefabOfHole = _fleshHoles[UnityEngine.Random.Range(0, _fleshHoles.Length)];
                break;
            default:
                break;
        }
        if (!prefabOfHole)
            return;
        GameObject hole = Instantiate(prefabOfHole);
        hole.transform.position = hit.point - ray.direction.normalized*0.02f;
        switch (_bulletHolesSpawnMode)
        {
            case BulletHolesSpawnMode.Normal:
                hole.transform.forward = hit.normal;
                break;
            case BulletHolesSpawnMode.ShootAngle:
                hole.transform.forward = ray.direction.normalized;
                break;
            default:
                break;
        }

        // Parented to the hit collider so the hole follows it when it moves.
        hole.transform.parent = hit.collider.transform;
        hole.SetActive(true);

        if (_destroyHolesAfterTimePass)
            Destroy(hole, _bulletHolesExistanceDuration);
    }

    void PlayMuzzleFlash()
    {
        _muzzleFlashEffect.GetComponent<ParticleSystem>().Play();
    }

    /// <summary>
    /// Instantiates under DynamicsHolder, faces the ray reflected off the surface, and is destroyed
    /// after 5 seconds.
    /// </summary>
    void SpawnHitEffect(Ray ray, RaycastHit hit, SurfaceType surfaceType)
    {
        GameObject hitEffectPrefab = null;
        switch (surfaceType)
        {
            case SurfaceType.None:
                hitEffectPrefab = _defaultHitEffect;
                break;
            case SurfaceType.Wood:
                hitEffectPrefab = _woodHitEffect;
                break;
            case SurfaceType.Metal:
                hitEffectPrefab = _metalHitEffect;
                break;
            case SurfaceType.Flesh:
                hitEffectPrefab = _fleshHitEffect;
                break;
            default:
                break;
        }

        Vector3 reflect = Vector3.Reflect(ray.direction.normalized, hit.normal);

        GameObject hitEffect = Instantiate(hitEffectPrefab, DynamicsHolder.Instance.transform);
        hitEffect.transform.position = hit.point;
        hitEffect.transform.forward = reflect;
        hitEffect.SetActive(true);

        Destroy(hitEffect, 5f);
    }

    public override string GiveAdditionalInfoSave()
    {
        // Magazine count as text, followed by the base item's save info.
        return _bulletsInMagazine.ToString() + base.GiveAdditionalInfoSave();
    }

    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        // With at least two fields: the first is "t" (full), "f" (empty) or a number read by
        // Utils.GetInt, and the second is parsed into m_iUseCount. With one field, only "t" fills
        // the magazine; anything else, including a number, empties it.
        string[] splittedInfo = info.Split(new[] { BrokeSplit }, StringSplitOptions.None);

        if (splittedInfo.Length>1)
        {
            if (splittedInfo[0] == "t")
            {
                _bulletsInMagazine = _bulletsPerMagazine;
            }
            else if (splittedInfo[0] == "f")
            {
                _bulletsInMagazine = 0;
            }
            else
            {
                _bulletsInMagazine = Utils.GetInt(splittedInfo[0]);
            }

            m_iUseCount = Int32.Parse(splittedInfo[1]);
        }
        else
        {
            if (info == "t")
            {
                _bulletsInMagazine = _bulletsPerMagazine;
            }
            else
            {
                _bulletsInMagazine = 0;
            }
        }
        return null;
    }
}
