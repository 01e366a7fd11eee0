/*
 * Runs a placement mode in which a see-through copy of a recipe's building prefab follows the
 * player's view, can snap to nearby buildings, and on confirmation spawns a real building in its
 * scaffolding state after taking the required materials. StartActivity caches singletons and
 * starts DelaySetup, which waits one frame, then builds the ghost under a PivotHandler object
 * together with a collision checker and strips the ghost of its working components. Update does
 * nothing until that setup has finished. After that, each frame it rotates the pivot, drops it
 * onto the ground by raycast, tries to snap, has CheckPossToBuild judge and colour the spot, and
 * handles the build, cancel and end inputs. EndActivity stores the chosen rotation back on the
 * administrator, destroys the pivot, both timers and this component.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.WeatherMaker;
using UnityEngine;

public class BuildingActivity : Activity
{
    #region Public
    /// <summary>
    /// Write-only. It must be set before the next frame, because DelaySetup reads the recipe to
    /// create the ghost.
    /// </summary>
    public BuildingRecipie SetRecipie { set { _recipie = value; } }
    #endregion
    #region Private
    private BuildingAdministrator _buildingAdministrator { get; set; }
    private BuildingRecipie _recipie { get; set; }
    private CameraController _cameraContoller { get; set; }
    private CheckPossToBuild _checkPossToBuild { get; set; }
    private GUIInteractions _guiInteractions { get; set; }
    /// <summary>
    /// Preview instance of the recipe prefab, held under _pivotHandler at local offset CustomPivot.
    /// Snapping moves it away from that offset, and DetachGhostFromBuilding puts it back.
    /// </summary>
    private GameObject _ghost { get; set; }
    private Building _building { get; set; }
    private BuildingManager _buildingManager { get; set; }
    /// <summary>
    /// Root of the preview. It is placed on the ground by raycast and rotated by the player, and it
    /// carries both the ghost and the collision checker, so both move with it.
    /// </summary>
    private GameObject _pivotHandler { get; set; }
    private GameObject _checkCollHandler { get; set; }
    private GameObject _questGo { get; set; }
    /// <summary>
    /// The ghost's own snap point that was nearest to any available point. Its index is handed to
    /// the placed building, and it is null after a detach.
    /// </summary>
    private Transform _closestSnapPoint { get; set; }
    /// <summary>
    /// Snap points of other buildings within 10 units of the ghost, rebuilt by
    /// RefreshAvaibleSnapPoints when its timer fires.
    /// </summary>
    private List<Transform> _avaibleSnappingPoints { get; set; } = new List<Transform>();
    /// <summary>
    /// Yaw chosen by the player, reapplied by SetStandardRotation after a double snap or quest
    /// alignment has changed the pivot's rotation.
    /// </summary>
    private Quaternion _standardRotForPivotHandler { get; set; }
    private CustomTimer _refreshSnapPointsTimer { get; set; }
    private CustomTimer _playerCanSpeakTimer { get; set; }
    /// <summary>
    /// Cleared after a refused build and set again by the repeating 3-second timer.
    /// </summary>
    private bool _playerCanSpeak { get; set; } = true;
    /// <summary>
    /// Camera pitch range, cached so Update can turn the current pitch into a 0..1 coefficient.
    /// </summary>
    private float _minMaxXAngleDiff { get; set; }
    /// <summary>
    /// Gates Update. It is true only between the end of DelaySetup and EndActivity.
    /// </summary>
    private bool _setupIsDone { get; set; } = false;
    private bool _snapped { get; set; } = false;
    private bool _doubleSnap { get; set; } = false;
    #endregion
    #region Overriden methods

    public float m_fTemp = 1f;
    
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        _cameraContoller = CameraController.Instance;
        // For example, a maximum of 60 and a minimum of -60 give a range of 120.
        _minMaxXAngleDiff = _cameraContoller.GetXrotationAngleMax - _cameraContoller.GetXrotationAngleMin;
        _guiInteractions = GUIInteractions.Instance;
        _guiManager = GUIManager.Instance;
        StartCoroutine(nameof(DelaySetup));
        // The horizontal D-pad is read for rotation in UpdateRot while this activity runs.
        m_bBlocksControllerDPad = true;
    }

    public override void EndActivity()
    {
        base.EndActivity();
        _guiInteractions.ShowLMBAction(false);
        _guiInteractions.ShowScrollAction(false);
        if (_pivotHandler)
        {
            // Hands the player's yaw back to the administrator, and DelaySetup reads it as the
            // starting rotation, so the next placement keeps the same orientation.
            _buildingAdministrator.SetGhostRot = _standardRotForPivotHandler;
            // The ghost and CheckColl are children of the pivot, so they are destroyed with it.
            Destroy(_pivotHandler);
        }
        Destroy(_playerCanSpeakTimer.gameObject);
        Destroy(_refreshSnapPointsTimer.gameObject);
        _setupIsDone = false;
        // The component removes itself, so each placement needs a new BuildingActivity.
        Destroy(this);
    }
    #endregion
    #region Private methods
    /// <summary>
    /// Bound as the "Cancel" interaction in Update. It returns the player to the building window
    /// instead of just ending placement.
    /// </summary>
    private void CancelActivity()
    {
        _guiManager.CloseAllWindows();
        _guiManager.GUIBuilding.Open();
        EndActivity();
    }

    private IEnumerator DelaySetup()
    {
        //Wait for cancel to be broadcast
        yield return null;

        if (_recipie == null)
            Debug.LogError("Recipie is NULL");

        // Snap points are rescanned by this timer rather than on every frame.
        _refreshSnapPointsTimer = CustomTimer.CreateTimer("Ref Snap Point", transform);
        _refreshSnapPointsTimer.SetTimer(1f, RefreshAvaibleSnapPoints, false);
        _refreshSnapPointsTimer.StartTimer();
        
        _playerCanSpeakTimer = CustomTimer.CreateTimer("Player can speak timer", transform);
        _playerCanSpeakTimer.SetTimer(3f, RefreshPlayerCanSpeak, true);
        _playerCanSpeakTimer.StartTimer();

        // The ghost is a full prefab instance, so everything below turns it into an inert preview.
        _ghost = Instantiate(_recipie.BuildingPrefab);
        _buildingAdministrator = BuildingAdministrator.Instance;
        
        _building = _ghost.GetComponent<Building>();
        _buildingManager = _ghost.GetComponent<BuildingManager>();
        _building.Setup(_recipie);

        _pivotHandler = new GameObject("PivotHandler");
        // CheckColl holds the collision box that decides whether the spot is free and sets the
        // ghost's colour.
        _checkCollHandler = new GameObject("CheckColl");
        _checkPossToBuild = _checkCollHandler.AddComponent<CheckPossToBuild>();
        _checkPossToBuild.SetCustomParent = _pivotHandler.transform;
        _pivotHandler.transform.SetParent(BuildingAdministrator.Instance.transform);
        _checkPossToBuild.SetColliderSize = _recipie.SizeOfCollider;
        _checkPossToBuild.SetBuilding = _building;
        _checkPossToBuild.InteriorBuilding = _recipie.IsInterior;
        _ghost.transform.SetParent(_pivotHandler.transform, true);
        _checkCollHandler.transform.SetParent(_pivotHandler.transform);
        // The pivot was just created at the world origin, so zeroing CheckColl's world pose puts
        // it exactly on the pivot.
        _checkCollHandler.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        // Offsetting the ghost by CustomPivot makes the pivot both the rotation centre and the
        // ground contact point.
        _ghost.transform.localPosition = _recipie.CustomPivot;
        _checkPossToBuild.SetupGhostMaterial();
        
        _guiInteractions.SetupLMBAction("Build");
        _guiInteractions.ShowLMBAction(true);
        _guiInteractions.SetupScrollAction("Rotate");
        _guiInteractions.ShowScrollAction(true);
        
        // Disabling the BuildingManager keeps its per-frame logic from running on the preview.
        _buildingManager.enabled = false;
        
        _pivotHandler.transform.rotation = _buildingAdministrator.GetghostRot;
        _standardRotForPivotHandler = _pivotHandler.transform.rotation;

        _building.GhostSetup();
        // Each repair element is fully repaired so the preview shows a finished building, then
        // disabled.
        foreach (var repairElement in _ghost.GetComponentsInChildren<BuildingRepairElement>())
        {
            repairElement.RepairAll(true);
            repairElement.enabled = false;
        }
        
        Utils.DestroyComponentsInChildrenOf<ShedRamp>(_ghost.transform);
        
        // Removes items, colliders, weather null zones, door physics and audio from the preview
        // copy only.
        DestroyAllItemsInGhost();
        DestroyAllCollidersInBuildingGhost();
        DestroyAllWMNullZoneGhost();
        DestroyAllDoorElementsInGhost();
        DestroyAudioSourceGhost();
        
        var heatSender = _ghost.GetComponent<HeatmapInfoSender>();
        if (heatSender)
        {
            heatSender.SetSkipOnDestroy = true;
            Destroy(heatSender);
        }
        
        // From here on Update does its work.
        _setupIsDone = true;
    }
    
    private void Update()
    {
        if (!_setupIsDone)
            return;
            
        _guiInteractions.ShowLMBAction(true);
        // Forced every frame so the cancel prompt stays bound to this activity.
        _guiInteractions.ForceSetInteraction(new Interaction("Cancel", gameObject, CancelActivity));

        _building.UpdateInActivity(_snapped);
        
        // The result is 0 at the camera's maximum X angle and 1 at its minimum. With max 60, RotX
        // 30 and range 120 it gives 0.25, which is kept; RotX -60 gives 1, which is clamped to
        // 0.5. The ghost therefore sits between 0.2 and 0.5 of the recipe Size ahead.
        var rotXCoef = (_cameraContoller.GetXrotationAngleMax - _cameraContoller.RotX) / _minMaxXAngleDiff;
        rotXCoef = Mathf.Clamp(rotXCoef, 0.2f, 0.5f);
        
        UpdateRot();
        
        //Finding terrain level
        var posForRaycast = transform.position + _recipie.Size * rotXCoef * transform.forward;
        // The ray starts 3 units above the point and is cast 30 units down against terrain and
        // layer 18. On a miss the pivot keeps its last position.
        posForRaycast.y += 3f;

        if(Physics.Raycast(new Ray(posForRaycast, Vector3.down), out var hit, 30, Utils.ms_iLayerMask_Terrain | (1 << 18)))
            _pivotHandler.transform.position = hit.point;

        // scaleX stays -1 unless a double snap succeeded.
        var scaleX = TrySnap();
        
        _building.AfterUpdatePositionInActivity();
        
        //Checking collisions
        _checkPossToBuild.UpdateInfoAboutColliders(_recipie.PosOfCollider + _ghost.transform.localPosition - _recipie.CustomPivot,  
            out var quest, 0, scaleX);
        _questGo = quest;
        // On a blocked spot the ghost is detached, and the colliders are checked again at the
        // unsnapped position.
        if (CheckCollisionForDetach())
        {
            _building.AfterUpdatePositionInActivity();
            _checkPossToBuild.UpdateInfoAboutColliders(_recipie.PosOfCollider + _ghost.transform.localPosition - _recipie.CustomPivot,  
                out var _, 1, scaleX);
        }
            
        _checkPossToBuild.UpdateColor();
        
        // Interact ends placement directly, without reopening the building window as
        // CancelActivity does.
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.Interact))
            EndActivity();
        
        //Building
        if (SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.UseItem))
        {
            if (_checkPossToBuild.IsPlaceAvaibleToBuild)
            {
                var enough = true;
                // Every requirement is checked before anything is removed, so a shortfall never
                // takes only part of the materials.
                foreach (var recipe in _recipie.ReqScaffolding)
                {
                    if (!Inventory.Contains(recipe.ItemData, recipe.number))
                    {
                        enough = false;
                        break;
                    }
                }
                    
                if (enough)
                {
                    foreach (var recipe in _recipie.ReqScaffolding)
                        Inventory.RemoveItem(recipe.ItemData, recipe.number);
                    
                    // The real building is a fresh prefab instance at the ghost's world pose, not
                    // the stripped ghost.
                    var buildingObject = Instantiate(_recipie.BuildingPrefab);
                    buildingObject.transform.SetPositionAndRotation(_ghost.transform.position, _ghost.transform.rotation);
                    buildingObject.transform.SetParent(BuildingAdministrator.Instance.transform);
                    var index = _building.GetIndexOfSnapPoint(_closestSnapPoint);
                    var building = buildingObject.GetComponent<Building>();
                    building.Setup(_recipie);
                    
                    //Double snap
                    if (_building.GetCustomRec)
                    {
                        var rec = _building.AddDataForDoubleSnap;
                        building.OnScaffolding(index, -1, true, rec);
                    }
                    else
                    {
                        building.OnScaffolding(index, -1, true, null);
                    }
                    buildingObject.GetComponent<BuildingManager>().DestroyObjectCompletelyWithDelay();

                    Inventory.Refresh();
                }
                else
                {
                    Player.Instance.SpeakAbility.Speak("Build_MissingMaterial");
                }
            }
            else
            {
                // Only the first failing reason is spoken, checking permission before collisions.
                if (!_checkPossToBuild.GetPermission)
                    Player.Instance.SpeakAbility.Speak("Permissions_CantBuildHere");
                else if (!_checkPossToBuild.GetCollisionsFree) 
                    Player.Instance.SpeakAbility.Speak("Build_CannotHere");
                
                _playerCanSpeak = false;
                _playerCanSpeakTimer.RestartTimer();
            }
        }
    }

    private void RefreshAvaibleSnapPoints()
    {
        // Non-snapping recipes return early, so the list stays empty and CheckSnapPoint finds
        // nothing.
        if (!_recipie.Snapping) return;
        
        _avaibleSnappingPoints.Clear();
        // Radius 10 on all layers, triggers included. A building with several colliders adds its
        // points more than once, which does not change the nearest-point search.
        var buildings = Physics.OverlapSphere(_ghost.transform.position, 10, 
            -1, QueryTriggerInteraction.Collide );
        foreach (var coll in buildings)
        {
            var buil = coll.GetComponent<Building>();
            if (buil && buil != _building)
                foreach (var point in buil.GetSnapPoints)
                    _avaibleSnappingPoints.Add(point);
        }
    }

    private float TrySnap()
    {
        var scaleX = -1f;
        // A double snap is tried first. If it fails, the size is reset and an ordinary single snap
        // is tried.
        if (_recipie.DoubleSnap)
        {
            _doubleSnap = DoubleSnap(out scaleX);
            if (_doubleSnap)
                return scaleX;

            _building.ReturnToNormalSize();
        }
        
        var shortestDist = Mathf.Infinity;
        Transform closestAvaibleSnapPoint = null;

        // For each ghost snap point the nearest available point is found, and the closest pair
        // wins. If A's nearest is 0.4 and B's is 1.1, A is chosen with a distance of 0.4.
        for (var i = 0; i < _building.GetSnapPoints.Count; i++)
        {
            var snapPoint = _building.GetSnapPoints[i];
            var avaibleSnap = CheckSnapPoint(snapPoint.position, out var dist);
            if (dist < shortestDist)
            {
                shortestDist = dist;
                _closestSnapPoint = snapPoint;
                closestAvaibleSnapPoint = avaibleSnap;
            }
        }
        
        //Snap avaible
        if (_checkPossToBuild.IsPlaceAvaibleToBuild && shortestDist < (_recipie.MinSnappingDistance + 0.2f))
        {
            var dif = closestAvaibleSnapPoint.position - _closestSnapPoint.position;
            _ghost.transform.position += dif;
            _snapped = true;
        }
        else
        {
            DetachGhostFromBuilding();
        }
        
        // Without a matching pair there is nothing to snap to, so the ghost is reset.
        if (!_closestSnapPoint || !closestAvaibleSnapPoint)
        {
            DetachGhostFromBuilding();
            return -1f;
        }

        var customPosition = _ghost.transform.localPosition - _recipie.CustomPivot;
        var maxDistance = _recipie.MinSnappingDistance + 0.05f;
        // A snap that moves the ghost more than MinSnappingDistance + 0.05 from its default offset
        // is undone; with 0.5 that limit is 0.55.
        if (customPosition.magnitude > maxDistance)
        {
            DetachGhostFromBuilding();
        }
        
        return -1f;
    }

    private void DetachGhostFromBuilding()
    {
        // Clears every snap effect: offset, flags, chosen point, rotation and double-snap size.
        _ghost.transform.localPosition = _recipie.CustomPivot;
        _snapped = false;
        _doubleSnap = false;
        _closestSnapPoint = null;

        SetStandardRotation();
        if (_recipie.DoubleSnap)
            _building.ReturnToNormalSize();
    }

    /// <summary>
    /// Detaches when the checker reports the spot as not buildable, and tells Update to check the
    /// colliders again.
    /// </summary>
    private bool CheckCollisionForDetach()
    {
        if (!_checkPossToBuild.IsPlaceAvaibleToBuild)
        {
            DetachGhostFromBuilding();
            return true;
        }
        return false;
    }

    private bool DoubleSnap(out float scaleX)
    {
        scaleX = -1;
        
        if (!_recipie.DoubleSnap)
            return false;
        
        // Pairs each of the ghost's snap points with its nearest available point. Two targets on
        // the same parent object rule out a double snap.
        var snaps = new List<(Transform sourceSnapPoint, Transform avaibleSnap, float distance)>();
        for (var i = 0; i < _building.GetSnapPoints.Count; i++)
        {
            var snapPoint = _building.GetSnapPoints[i];
            var avaibleSnap = CheckSnapPoint(snapPoint.position, out var snapDist);
            if (i == 1 && avaibleSnap &&
                snaps[0].avaibleSnap.parent == avaibleSnap.parent)
                return false;
            snaps.Add((snapPoint, avaibleSnap, snapDist));
        }
        
        
        if (!(snaps[0].avaibleSnap && snaps[1].avaibleSnap))
            return false;
        
        if (snaps[0].avaibleSnap == snaps[1].avaibleSnap)
            return false;
        
        var firstDist = snaps[0].distance;
        var secondDist = snaps[1].distance;
        
        Vector3 firstAvaiblePoint = snaps[0].avaibleSnap.position, secondAvaiblePoint = snaps[1].avaibleSnap.position;
        // Heights are flattened, so the span and the alignment direction are horizontal.
        firstAvaiblePoint.y = secondAvaiblePoint.y = 0;
        var dist = Vector3.Distance(firstAvaiblePoint, secondAvaiblePoint);
        var maxMinSnapDist = _recipie.MinSnappingDistance * 1.2f;
        // The building is resized to span the gap, and the returned scale goes to the collision
        // check.
        scaleX = _building.MakeSizeForDoubleSnap(dist);
        
        var dirBetweenPoints = (secondAvaiblePoint - firstAvaiblePoint).normalized;
        var originalRotQuat = _pivotHandler.transform.rotation;
        // The pivot's right axis is turned from the first target toward the second.
        _pivotHandler.transform.right = dirBetweenPoints;
        
        // The ghost is moved so its first snap point lands on the first target.
        var diff = snaps[0].avaibleSnap.position - _building.GetSnapPoints[0].position;
        var newPos = _ghost.transform.position + diff;
        _ghost.transform.position = newPos;
        var localPos = _pivotHandler.transform.InverseTransformPoint(newPos);
        localPos -= _recipie.CustomPivot;
        var localMagn = localPos.magnitude;
        
        // A double snap holds only if one end is within 1.2 times MinSnappingDistance, the span
        // lies in (1.25, 2.5], and the ghost has moved less than 1 unit in pivot space. Otherwise
        // the pivot rotation is restored.
        var possToSnap = (firstDist < maxMinSnapDist || secondDist < maxMinSnapDist) && 
                         dist <= 2.5f && dist > 1.25f &&
                         localMagn < 1;
        if (possToSnap)
            _snapped = true;
        else
            _pivotHandler.transform.rotation = originalRotQuat;
        
        return possToSnap;
    }

    /// <summary>
    /// A linear scan that returns null with an Infinity distance when the list is empty. The strict
    /// comparison keeps the first of equally near points.
    /// </summary>
    private Transform CheckSnapPoint(Vector3 snapPointPosition, out float shortestDistance)
    {
        shortestDistance = Mathf.Infinity;
        Transform closestSnapPoint = null;
        foreach (var avaibleSnappingPoint in _avaibleSnappingPoints)
        {
            var dist = Vector3.Distance(snapPointPosition, avaibleSnappingPoint.position);
            if (!(dist < shortestDistance)) continue;
            
            closestSnapPoint = avaibleSnappingPoint;
            shortestDistance = dist;
        }
        return closestSnapPoint;
    }

    private void RefreshPlayerCanSpeak()
    {
        _playerCanSpeak = true;
    }

    private void DestroyAllCollidersInBuildingGhost()
    {
        Utils.DestroyComponentsInChildrenOf<Collider>(_ghost.transform);
    }

    private void DestroyAllWMNullZoneGhost()
    {
        Utils.DestroyComponentsInChildrenOf<WeatherMakerNullZoneScript>(_ghost.transform);
    }

    private void DestroyAudioSourceGhost()
    {
        Utils.DestroyComponentsInChildrenOf<AudioSource>(_ghost.transform);
    }

    private void DestroyAllDoorElementsInGhost()
    {
        Utils.DestroyComponentsInChildrenOf<Door>(_ghost.transform);
        Utils.DestroyComponentsInChildrenOf<HingeJoint>(_ghost.transform);
        Utils.DestroyComponentsInChildrenOf<Rigidbody>(_ghost.transform);
    }

    private void DestroyAllItemsInGhost()
    {
        Utils.DestroyComponentsInChildrenOf<Item>(_ghost.transform);
    }

    private void UpdateRot()
    {
        // No rotation while any GUI window is open.
        if (GUIManager.Instance.IsAnyWindowOpened) return;

        // A quest object overrides the pose completely, including position.
        if (_questGo)
        {
            _pivotHandler.transform.SetPositionAndRotation(_questGo.transform.position, _questGo.transform.rotation);
            return;
        }

        if (!_doubleSnap)
        {
            // The stored yaw is reapplied first, which undoes any quest alignment from the
            // previous frame.
            SetStandardRotation();
            float delta;
            float angle; 
            if (ControllerSupport.Instance.IsActive())
            {
                delta = ControllerSupport.Instance.GetAxis(ControllerSupport.Axis.Gamepad_DPad_H);
                angle = 5;
            }
            else
            {
                delta = Input.mouseScrollDelta.y;
                angle = 15;
            }

            // Scrolling up turns the pivot by -15 degrees about Y and scrolling down by +15. A
            // controller turns 5 degrees on each frame its D-pad axis is non-zero.
            if (delta > 0)
            {
                _pivotHandler.transform.Rotate(new Vector3(0, -angle, 0));
            } else if (delta < 0)
            {
                _pivotHandler.transform.Rotate(new Vector3(0, angle, 0));
            }
            // Saved so detaches and later frames keep the new yaw.
            _standardRotForPivotHandler = _pivotHandler.transform.rotation;
        }
    }

    private void SetStandardRotation()
    {
        _pivotHandler.transform.rotation = _standardRotForPivotHandler;
    }

    #endregion
}
