/*
 * Runs the player's destroy mode: a camera ray picks a building, building place or in-scene
 * destructible within 3 units, and the pick is outlined in pulsing red. Pressing the use-item
 * input starts a 3-second countdown that locks movement and camera rotation. When it ends,
 * DestroyTargetNow destroys the stored target and plays the effect. StartActivity sets up the
 * hints and effect prefab, and EndActivity undoes all of it and removes this component. The
 * outline fields and the three target fields are shared between Update and the destroy and cleanup
 * methods.
 */
using System.Collections.Generic;
using UnityEngine;

public class DestroyBuildingActivity : Activity
{
    private GUIProgressBar _guiProgressBar;
    private UnityEngine.GameObject _redCrossIcon { get; set; }
    private GUIInteractions _guiInteractions { get; set; }
    /// <summary>
    /// Starts with layer 25 only; StartActivity adds the Item layer to the mask.
    /// </summary>
    private LayerMask _buildingLayer = 1 << 25;

    private Transform _cameraTransform { get; set; }

    private Building _outlinedBuilding { get; set; }
    private BuildPlace _outlineBuildPlace { get; set; }
    private Outline _outline { get; set; }

    private UnityEngine.GameObject _destroyFxPrefab { get; set; }

    /// <summary>
    /// While true, Update only runs the countdown, so the target and outline stay frozen until
    /// destruction.
    /// </summary>
    private bool m_bDestructionImminent = false;
    private float m_fDestructionTimer = 0f;


    /// <summary>
    /// Only one of these three is set per click, and DestroyTargetNow nulls each after use.
    /// </summary>
    private Building m_TargetBuilding = null;
    private InSceneDestructible m_TargetISD = null;
    private BuildPlace m_TargetBuildPlace = null;
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        _buildingLayer |= UnityEngine.LayerMask.GetMask("Item");


        Player.Instance.Inventory.HolsterEquippedItem();

        _redCrossIcon = _guiManager.RedCrossDestroy;
        _guiInteractions = GUIInteractions.Instance;
        _cameraTransform = CameraController.Instance.transform;

        _redCrossIcon.SetActive(true);
        _guiInteractions.ShowLMBAction(true);
        _guiInteractions.SetupLMBAction("Destroy");
        _destroyFxPrefab = SaveFileManager.Instance.LoadAssetsFromResource.SearchPrefabBaseByName("DestroyFX", "Other");
        BuildingAdministrator.Instance.OnDestoryingModeActivated();

        _guiProgressBar = GUIProgressBar.Instance;
    }

    private void Update()
    {
        // The Cancel interaction is set again each frame so it stays offered while the activity
        // runs.
        _guiInteractions.ForceSetInteraction(new Interaction("Cancel", gameObject, CancelActivity));

        // EndActivity removes the component, but Unity applies that after the frame, so the rest
        // of this Update still runs.
        if(Input.GetKeyDown(KeyCode.Escape) || _guiManager.IsAnyWindowOpened)
        {
           EndActivity();
        }

        if (m_bDestructionImminent)
        {
            m_fDestructionTimer -= Time.deltaTime;

            // The divisor must match the 3 seconds set in OnDestructionImminent: with 1.5 seconds
            // left the bar shows 1 - 0.5 = 0.5.
            _guiProgressBar.SetAmount(1f - (m_fDestructionTimer / 3f));

            if (m_fDestructionTimer <= 0f)
            {
                DestroyTargetNow();
            }

            return;
        }

        // RaycastAll returns hits in no set order, which is why the nearest hit of each kind is
        // picked below.
        RaycastHit[] hits = Physics.RaycastAll(new Ray(_cameraTransform.position, _cameraTransform.forward), 3.00f, _buildingLayer, QueryTriggerInteraction.Collide);


        List<RaycastHit> potentialBuildings = new List<RaycastHit>();
        List<RaycastHit> potentialBPlaces = new List<RaycastHit>();
        List<RaycastHit> potentialISDs = new List<RaycastHit>();

        //Find all valid types
        foreach (var hit in hits)
        {
            GameObject go = hit.collider.gameObject;
            Building building = go.GetComponent<Building>();
            BuildPlace buildPlace = go.GetComponent<BuildPlace>();
            InSceneDestructible inSceneDestructible = go.GetComponent<InSceneDestructible>();

            if (building)
            {
                potentialBuildings.Add(hit);
                continue;
            }
            if(buildPlace)
            {
                potentialBPlaces.Add(hit);
                continue;
            }

            if(inSceneDestructible)
            {
                potentialISDs.Add(hit);
                continue;
            }
        }

        //Find the nearest of each type
        RaycastHit buildingHit = NearestRaycastHit(potentialBuildings);
        RaycastHit buildPlaceHit = NearestRaycastHit(potentialBPlaces);
        RaycastHit ISDHit = NearestRaycastHit(potentialISDs);

        Collider buildingCollider = buildingHit.collider;
        Collider buildPlaceCollider = buildPlaceHit.collider;
        Collider ISDCollider = ISDHit.collider;

        if (buildingCollider != null || buildPlaceCollider != null || ISDCollider != null)
        {
            BuildPlace buildPlace = null;
            Building building = null;
            InSceneDestructible isd = null;

            //New Building Foundations always override valid Existing Buildings
            if(buildPlaceCollider != null)
            {
                if (Vector3.Distance(buildPlaceHit.point, _cameraTransform.position) < 2.0f)
                {
                    buildPlace = buildPlaceCollider.GetComponent<BuildPlace>();
                }
                else if (buildingCollider != null)
                {
                    building = buildingCollider.GetComponent<Building>();
                }

            }else if(ISDCollider != null)
            {
                isd = ISDCollider.GetComponent<InSceneDestructible>();
            }
            else
            {
                building = buildingCollider.GetComponent<Building>();
            }

            //Outline
            if (buildPlace && buildPlace.GetBuildPlace)
            {
                // A building outline is also cleared when switching to a build place, since both
                // share _outline.
                if (_outlineBuildPlace != buildPlace || _outlinedBuilding != null)
                {
                    ClearBuilding();
                    _outlineBuildPlace = buildPlace;
                    _outline = _outlineBuildPlace.ObjectToOutline.GetComponent<Outline>();
                    if (!_outline)
                    {
                        _outline = _outlineBuildPlace.ObjectToOutline.AddComponent<Outline>();
                    }
                }
            }
            else if (building)
            {
                if (_outlinedBuilding != building)
                {
                    ClearBuilding();
                    _outlinedBuilding = building;
                    _outline = _outlinedBuilding.GetComponent<Outline>();
                    if (!_outline)
                    {
                        _outline = _outlinedBuilding.gameObject.AddComponent<Outline>();
                    }
                }
            }
            else if (isd)
            {
                // Destructibles are not stored in the outline fields, so an outline is cleared
                // only when it sits on a different object.
                if (_outline && _outline.gameObject != isd.gameObject)
                {
                    ClearBuilding();
                }
                _outline = isd.GetComponent<Outline>();
                if (!_outline)
                {
                    _outline = isd.gameObject.AddComponent<Outline>();
                }
            }

            if (_outline)
            {
                _outline.OutlineColor = Color.red;

                // The sine is mapped into 0..1, so the width pulses between 10 and 20 about every
                // 2.1 seconds (2π / 3).
                float t = (Mathf.Sin(Time.time * 3f) + 1f) / 2f;
                _outline.OutlineWidth = Mathf.Lerp(10, 20f, t);
            }

            //Destruction
            if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem))
            {
                if (building)
                {
                    // Immune buildings can still be destroyed when they belong to an obsolete
                    // quest; otherwise the player speaks a refusal line.
                    if (building.GetIsImmuneToDestroy == false || QuestManager.Instance.IsPartOfObsoleteQuest(building.gameObject))
                    {
                        // The outline step above has already made _outlinedBuilding equal to
                        // building.
                        m_TargetBuilding = _outlinedBuilding;
                        OnDestructionImminent();
                    }
                    else
                    {
                        SpeakAbility.Speak("Build_CannotDestroy");
                    }
                }
                else if (isd)
                {
                    m_TargetISD = isd;
                    OnDestructionImminent();
                }
                else if (buildPlace && buildPlace.GetBuildPlace)
                {
                    // The stored place is the outlined one, which the outline step set from
                    // buildPlace.
                    m_TargetBuildPlace = _outlineBuildPlace;
                    OnDestructionImminent();
                }
            }
        }
        else
        {
            ClearBuilding();
        }

    }

    /// <summary>
    /// Arms the countdown and zeroes the activity's Rigidbody velocities so the player stands still
    /// while locked.
    /// </summary>
    private void OnDestructionImminent()
    {
        m_bDestructionImminent = true;
        m_fDestructionTimer = 3f;

        InputBasedMovementController.ForceStopMovement = true;

        Rigidbody.velocity = Vector3.zero;
        Rigidbody.angularVelocity = Vector3.zero;

        CameraController.Instance.SetRotationLock(true);
    }

    /// <summary>
    /// Runs once when the countdown ends. Whichever target is set is destroyed with its own call
    /// and gets an effect, and the movement and camera locks set in OnDestructionImminent are
    /// released.
    /// </summary>
    private void DestroyTargetNow()
    {
        m_bDestructionImminent = false;
        if (m_TargetBuilding != null)
        {
            m_TargetBuilding.OnBuildingDestroy();
            m_TargetBuilding.DestroyBuilding();
            SpawnParticles();
            m_TargetBuilding = null;
        }
        if (m_TargetISD != null)
        {
            m_TargetISD.OnDestroyed();
            SpawnParticles();
            m_TargetISD = null;
        }
        if (m_TargetBuildPlace != null)
        {
            m_TargetBuildPlace.DestroyBuilding();
            SpawnParticles();
            m_TargetBuildPlace = null;
        }

        InputBasedMovementController.ForceStopMovement = false;

        CameraController.Instance.SetRotationLock(false);
    }

    private void SpawnParticles()
    {
        GameObject fx = Instantiate(_destroyFxPrefab);
        // The effect spawns 2 units in front of this object and 1.3 up, not at the target.
        fx.transform.position = transform.position + transform.forward * 2.0f + Vector3.up * 1.3f;

        //Collapse Effect
        fx.transform.GetChild(0).GetComponent<ParticleSystem>().Play();

        //Collapse SFX
        fx.transform.GetChild(1).GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Measures from the camera, not along the ray, and keeps the first of equally near hits.
    /// </summary>
    private RaycastHit NearestRaycastHit(List<RaycastHit> litsOfHits)
    {
         if (litsOfHits.Count == 0)
            return default;

        float closestDistance = float.PositiveInfinity;
        int closestIndex = -1;
        for (int i = 0; i < litsOfHits.Count; i++)
        {
            RaycastHit Checking = litsOfHits[i];
            float dist = Vector3.Distance(Checking.point, _cameraTransform.position);
            if (dist < closestDistance)
            {
                closestDistance = dist;
                closestIndex = i;
            }
        }

        // Index stays -1 only if no distance is below infinity.
        if (closestIndex == -1)
        {
            return default;
        }

        return litsOfHits[closestIndex];
    }

    /// <summary>
    /// Closes every window and reopens the building GUI before ending destroy mode.
    /// </summary>
    private void CancelActivity()
    {
        _guiManager.CloseAllWindows();
        _guiManager.GUIBuilding.Open();
        EndActivity();
    }

    /// <summary>
    /// Releases the locks too, in case the activity ends during a countdown, and removes this
    /// component.
    /// </summary>
    public override void EndActivity()
    {
        base.EndActivity();

        // REMOVE POPUP HINTS
        _redCrossIcon.SetActive(false);
        _guiInteractions.ShowLMBAction(false);
        InputBasedMovementController.ForceStopMovement = false;
        CameraController.Instance.SetRotationLock(false);
        ClearBuilding();
        BuildingAdministrator.Instance.OnDestroyingModeDeactivated();
        Destroy(this);
    }

    private void ClearBuilding()
    {
        if (_outline)
        {
            // The Outline component is destroyed rather than disabled, so the next pick adds a
            // fresh one.
            Destroy(_outline);
        }

        _outlinedBuilding = null;
        _outlineBuildPlace = null;
    }
}
