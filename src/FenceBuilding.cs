/*
 * Drives a two-pole fence building. It drops the poles onto terrain, tilts the beams and steps the
 * rails to follow the slope, and it can shrink the fence to a fraction of its full length when the
 * fence sits between two snap points. Setup must run first, because it caches the prefab
 * FenceBuilding and the rail list that most later methods read. MakeSizeForDoubleSnap turns a gap
 * length into a size fraction and a rail-based cost. OnScaffolding later replays these through
 * DataForDoubleSnap: it rebuilds poles, beams and rails, then bakes the remaining rails into one
 * mesh. BakeInfoBeforeSave writes the state as an '&'-separated string, and MainFunctionForLoad
 * replays it on load.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;

public class FenceBuilding : Building
{
    /// <summary>
    /// Pairs a beam with the point it is aimed at in SetupBeams; SetBeamsCustomPos treats index 0
    /// as the left beam and index 1 as the right one.
    /// </summary>
    [Serializable]
    public struct BeamAndLookPos
    {
        public Transform Beam;
        public Transform LookPos;
    }

    public GameObject[] MainPoles => _mainPoles;
    /// <summary>
    /// Index 0 is treated as the left pole and index 1 as the right one; OnBuildingDestroy and
    /// SetupRailing pair each pole with the snap point at the same index.
    /// </summary>
    [Tooltip("Must be same index as snap point index")]
    [SerializeField] private GameObject[] _mainPoles;

    public IList<BeamAndLookPos> GetBeamAndLookPos => _beamAndLookPos.AsReadOnly();
    [SerializeField] private List<BeamAndLookPos> _beamAndLookPos;

    [Header("Railing")]
    public Transform RailingParent => _railingParent;
    [SerializeField] private Transform _railingParent;
    /// <summary>
    /// ApplyAngleMeshes picks from these by name; a mesh is used only if its name contains a suffix
    /// such as _10_Up_LOD0, which encodes the slope bucket, the direction and the LOD child index.
    /// </summary>
    [SerializeField] UnityEngine.Mesh[] m_AngleMeshes;
    /// <summary>
    /// ApplyAngleMeshes treats each child's index as an LOD level and swaps its mesh.
    /// </summary>
    [SerializeField] UnityEngine.Transform m_Complete;
    /// <summary>
    /// Direct children of the railing parent in sibling order, filled in Setup; when the fence is
    /// shortened, the first entries are hidden from the left end and the last entries from the
    /// right end.
    /// </summary>
    private List<Transform> _rails { get; set; }

    private Vector3[] _prefabSnapPointsPos = new Vector3[2];
    private Vector3[] _prefabStutPos = new Vector3[2];

    /// <summary>
    /// The base class's prefab reference cast to FenceBuilding; it is the reference layout for
    /// poles, beams, rails and snap points.
    /// </summary>
    private FenceBuilding _fenceBuildingPrefab { get; set; } 
    /// <summary>
    /// Fraction of the full length, 0 to 1 after the clamp in MakeSizeForDoubleSnap; it is saved as
    /// the last field of the baked info string.
    /// </summary>
    private float _sizeX;
    /// <summary>
    /// The full fence length: the divisor that turns a gap into a size fraction, and the left
    /// pole's local x at normal size.
    /// </summary>
    [SerializeField] private float _customXOffsetOfMainPole = 2.5f;
    [SerializeField] private BoxCollider _fenceCollider;

    [Header("Custom size")]
    [SerializeField] private GameObject[] _objectsToDisableAfterScaff;

    [Header("Ghost setup")]
    [SerializeField] MeshRenderer[] _renderersToDisableInGhost;

    

    public float SetSizeX { set => _sizeX = value; }


    

    /// <summary>
    /// Copies the prefab's local snap-point and pole positions for both ends, then collects the
    /// rails; with no railing parent it returns before the rail list is created, so the list stays
    /// unset.
    /// </summary>
    public override void Setup(BuildingRecipie rec)
    {
        base.Setup(rec);
        _fenceBuildingPrefab = _buildingPrefab as FenceBuilding;
        FenceBuilding rePrefab = rec.BuildingPrefab.GetComponent<FenceBuilding>();
        for (int i = 0; i < _prefabSnapPointsPos.Length; i++)
        {
            _prefabSnapPointsPos[i] = rePrefab.GetSnapPoints[i].localPosition;
            _prefabStutPos[i] = rePrefab.MainPoles[i].transform.localPosition;
        }

        if (_railingParent == null)
        {
            return;
        }
        _rails = new List<Transform>();
        foreach (Transform t in _railingParent)
        {
            _rails.Add(t);
        }
    }
 
    /// <summary>
    /// Turns a gap length into a 0–1 size by dividing it by the full length: with the default 2.5,
    /// a gap of 1.5 gives 0.6, and any gap of 2.5 or more gives 1. The fence is resized at once and
    /// the cost is recomputed from the rails left visible; both are stored in AddDataForDoubleSnap
    /// for OnScaffolding to replay.
    /// </summary>
    public override float MakeSizeForDoubleSnap(float length)
    {
        base.MakeSizeForDoubleSnap(length);
        float sizeX = length / _customXOffsetOfMainPole;
        sizeX = Mathf.Clamp01(sizeX);
        SetCustomSize(sizeX);
        // Ensures slot 0 exists so it can be overwritten below; the item comes from the recipe's
        // first requirement.
        if (_customRequiments.Count == 0)
        {
            BuildingRecipie.Recipe rec = new BuildingRecipie.Recipe() { ItemData = _buildingRec.ReqItems[0].ItemData, number = 0 };
            _customRequiments.Add(rec);
        }

        if (AddDataForDoubleSnap == null)
        {
            AddDataForDoubleSnap = new DataForDoubleSnap();
        }

        // Counted after SetCustomSize, so rails hidden by the resize are left out.
        int activeRails = _rails.Where(x => x.gameObject.activeSelf).Count();
        int div = 2;
        // Float division happens before the ceiling, so an odd count rounds up: 5
        // active rails gives 3 parts.
        float numOfParts = activeRails / (float)div; 
        numOfParts = Mathf.CeilToInt(numOfParts);

        _customRequiments[0] = new BuildingRecipie.Recipe { ItemData = _buildingRec.ReqItems[0].ItemData, number = (int)numOfParts };

        // Copied into a new list, so the stored data does not hold the same list instance as this
        // building.
        AddDataForDoubleSnap.customRec = new List<BuildingRecipie.Recipe>(GetCustomRequiments);
        AddDataForDoubleSnap.Size = sizeX;
        return sizeX;
    }

    public override void GhostSetup()
    {
        base.GhostSetup();
        if (_renderersToDisableInGhost != null)
        {
            for (int i = 0; i < _renderersToDisableInGhost.Length; i++)
            {
                _renderersToDisableInGhost[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Keeps the poles centred on local x -1.25 and moves each one out by 1.25 × size: size 1 puts
    /// them at -2.5 and 0, size 0.5 at -1.875 and -0.625. The snap points follow the poles in world
    /// space, then beams, rails and collider are resized; perma is passed on so that rails are
    /// destroyed rather than only hidden.
    /// </summary>
    private void SetCustomSize(float sizeX, bool perma = false)
    {
        _sizeX = sizeX;
        var poleLeft = _mainPoles[0].transform;
        var poleRight = _mainPoles[1].transform;
        poleLeft.localPosition = new Vector3(-1.25f - sizeX * 1.25f, poleLeft.transform.localPosition.y, poleLeft.transform.localPosition.z);
        poleRight.localPosition = new Vector3(-1.25f + sizeX * 1.25f, poleRight.transform.localPosition.y, poleRight.transform.localPosition.z);

        _snapPoints[0].position = poleLeft.position;
        _snapPoints[1].position = poleRight.position;

        SetBeamsCustomPos(sizeX);
        SetCustomRails(sizeX, perma);

        if (_fenceCollider)
        {
            Vector3 fenceColliderSize = _fenceCollider.size;
            // The collider is 2.1 × size wide, e.g. 1.26 at size 0.6.
            fenceColliderSize.x = _sizeX * 2.1f;
            _fenceCollider.size = fenceColliderSize;
        }
    }

    /// <summary>
    /// Both beams get the same local x, 1.25 × size - 1.25 (0 at size 1, -0.625 at size 0.5), and
    /// are stretched along x by the size.
    /// </summary>
    private void SetBeamsCustomPos(float sizeX)
    {
        Transform leftBeam = GetBeamAndLookPos[0].Beam;
        Transform rightBeam = GetBeamAndLookPos[1].Beam;

        leftBeam.localScale = new Vector3(sizeX, 1f, 1f);
        rightBeam.localScale = new Vector3(sizeX, 1f, 1f);

        leftBeam.localPosition = 
            new Vector3(1.25f * sizeX - 1.25f,
            leftBeam.localPosition.y, leftBeam.localPosition.z);

        rightBeam.localPosition = 
            new Vector3(1.25f * sizeX - 1.25f,
            rightBeam.localPosition.y, rightBeam.localPosition.z);
    }

    /// <summary>
    /// Hides half of floor((1.1 - size) × rail count) rails from each end. With 8 rails at size
    /// 0.5, floor(0.6 × 8) = 4, halved to 2, so rails 0, 1, 6 and 7 are hidden. At size 1, fewer
    /// than 20 rails gives 0, so nothing is hidden.
    /// </summary>
    private void SetCustomRails(float sizeX, bool permanent = false)
    {
        int disPostParts = Mathf.FloorToInt((1.1f - sizeX) * _rails.Count);
        disPostParts /= 2;
        List<GameObject> forDel = null;
        if (permanent)
        {
            forDel = new List<GameObject>();
        }
       
        for (int i = 0; i < disPostParts; i++)
        {
            int iLeft = i;
            int iRight = _rails.Count - 1 - i;

            _rails[iLeft].gameObject.SetActive(false);
            _rails[iRight].gameObject.SetActive(false);
            // Renamed so RefreshRailsMeshBakeForDoubleSnap can skip them; Unity's Destroy only
            // takes effect at the end of the frame, so these objects are still children when a
            // bake runs in the same frame.
            if (permanent)
            {
                _rails[iLeft].name = "Destroy";
                _rails[iRight].name = "Destroy";
                forDel.Add(_rails[iLeft].gameObject);
                forDel.Add(_rails[iRight].gameObject);
            }
        }
        if (permanent)
        {
            for (int i = forDel.Count - 1; i >= 0; i--)
            {
                Destroy(forDel[i]);
            }
        }
    }

    /// <summary>
    /// Resets the fence back to its normal size.
    /// </summary>
    public override void ReturnToNormalSize()
    {
        base.ReturnToNormalSize();
        var rePrefab = _buildingRec.BuildingPrefab.GetComponent<FenceBuilding>();

        var leftBeam = GetBeamAndLookPos[0].Beam;
        var rightBeam = GetBeamAndLookPos[1].Beam;

        var poleLeft = _mainPoles[0].transform;
        var poleRight = _mainPoles[1].transform;

        _snapPoints[0].position = poleLeft.position;
        _snapPoints[1].position = poleRight.position;

        // Normal layout: the left pole sits at minus the full length and the right pole at 0,
        // which matches SetCustomSize at size 1 when the full length is the default 2.5.
        poleLeft.localPosition = new Vector3(-_customXOffsetOfMainPole, poleLeft.localPosition.y, poleLeft.localPosition.z);
        poleRight.localPosition = new Vector3(0, poleRight.localPosition.y, poleRight.localPosition.z);

        leftBeam.localScale = Vector3.one;
        rightBeam.localScale = Vector3.one;

        leftBeam.localPosition = rePrefab.GetBeamAndLookPos[0].Beam.localPosition;
        rightBeam.localPosition = rePrefab.GetBeamAndLookPos[1].Beam.localPosition;

        foreach (var railPlank in _rails)
        {
            railPlank.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Records whether the pole heights are acceptable. Beams and railing are refitted only while
    /// unsnapped, because SetHeightForPoles resets a snapped fence's poles to the prefab layout.
    /// </summary>
    public override void UpdateInActivity(bool snapped)
    {
        base.UpdateInActivity(snapped);

        _validHeight = SetHeightForPoles(snapped);

        if (!snapped)
        {
            SetupBeams();
            SetupRailing();
        }
    }

    public override void OnScaffolding(int activeSnapPointID, int forceID = -1,
        bool checkHeights = true, DataForDoubleSnap doubleSnapData = null)
    {
        base.OnScaffolding(activeSnapPointID, forceID, true);
    
        // A double-snap placement first replays the size chosen in MakeSizeForDoubleSnap, together
        // with its custom cost.
        if (doubleSnapData != null)
        {
            _sizeX = doubleSnapData.Size;
            _customRec = true;
            _customRequiments = doubleSnapData.customRec;

            SetCustomSize(doubleSnapData.Size);
        }

        // Hides the pole at the snap point this fence was attached by; -1 means no attachment and
        // hides nothing.
        DisablePole(activeSnapPointID);

        SetHeightForPoles(false, checkHeights);
        SetupBeams();

        // SetupBeams resets the beam positions from the prefab, so the custom x offset is applied
        // again here.
        if (doubleSnapData != null)
        {
            SetBeamsCustomPos(doubleSnapData.Size);
        }

        SetupRailing();

        if (doubleSnapData != null)
        {
            // Rails hidden by the resize are destroyed for good and the rest are baked into one
            // mesh. The snap points are then moved back onto the poles, since SetupRailing placed
            // them at prefab positions.
            SetCustomRails(doubleSnapData.Size, true);

            for (int i = 0; i < _objectsToDisableAfterScaff.Length; i++)
                _objectsToDisableAfterScaff[i].SetActive(false);

            RefreshRailsMeshBakeForDoubleSnap(disableRenderersAfter: false);
            GetComponent<BuildingManager>().RefreshNullBuildingElements();

            for (int i = 0; i < 2; i++)
            {
                _snapPoints[i].transform.position = _mainPoles[i].transform.position;
            }
        }

        // Signed slope of the fence: the angle between the pole-to-pole direction and the
        // building's left axis, positive when pole 0 is higher.
        var fd = _mainPoles[0].transform.position - _mainPoles[1].transform.position;
        float fAngle = Vector3.Angle(fd.normalized, -transform.right) * Mathf.Sign((fd.y));
        ApplyAngleMeshes(fAngle);

        _bakedInfo = BakeInfoBeforeSave();
    }

    /// <summary>
    /// Rounds the slope up to a 5-degree step, capped at 20: 7 degrees gives 10 and the suffix
    /// _10_Up, while -23 gives _20_Down. Slopes under 5 degrees keep the current meshes. Each LOD
    /// child is also moved up by -angle / 20 × 0.45, using the unclamped angle, so 7 degrees lowers
    /// it by 0.1575.
    /// </summary>
    void ApplyAngleMeshes(float fAngle)
    {
        if (Mathf.Abs(fAngle) < 5.0f)
            return;

        int iDiv = Mathf.CeilToInt(Mathf.Abs(fAngle) / 5.0f) * 5;
        if (iDiv > 20)
            iDiv = 20;

        string sDiv = "_" + iDiv + (fAngle < 0.0f ? "_Down" : "_Up");
        float fScale = -fAngle / 20.0f * 0.45f;

        for (int j = 0; j < m_Complete.childCount; j++)
        {
            UnityEngine.MeshFilter meshFilter = m_Complete.GetChild(j).GetComponent<UnityEngine.MeshFilter>();

            for (int i = 0; i < m_AngleMeshes.Length; i++)
            {
                if ( m_AngleMeshes[i].name.Contains(sDiv + "_LOD" + j) )
                {
                    meshFilter.sharedMesh = m_AngleMeshes[i];
                    meshFilter.transform.localPosition = Vector3.up * fScale;
                }
            }
        }
    }

    /// <summary>
    /// Bakes the chosen rails into one object through CombineMeshFromArray and replaces everything
    /// under the Complete child with it. It then hands the renderers of the baked object's first
    /// three children to Paintable slots 0 to 2, so painting targets the baked mesh. When
    /// checkRailsActive is false, rails are chosen by not being named Destroy instead of by being
    /// active; this is how rails pending destruction are left out.
    /// </summary>
    protected GameObject RefreshRailsMeshBakeForDoubleSnap(bool checkRailsActive = true, bool disableRenderersAfter = false)
    {

        var paintable = GetComponent<Paintable>();
        int childCount = _railingParent.childCount;

        List<GameObject> rails = new List<GameObject>();
        for (int i = 0; i < childCount; i++)
        {
            var child = _railingParent.GetChild(i).gameObject;

            if (checkRailsActive)
            {
                if (child.activeSelf) rails.Add(child);
            }
            else
            {
                bool contain = child.name.Contains("Destroy");
                if (!contain)
                {
                    rails.Add(child);
                }
            }
        }

        GameObject bakedRails = CombineMeshFromArray(rails, 3);

        Transform completeParent = transform.Find("Complete");

        for (var i = completeParent.childCount - 1; i >= 0; i--) Destroy(completeParent.GetChild(i).gameObject);

        bakedRails.transform.SetParent(completeParent);

        for (int i = 0; i < 3; i++)
        {
            paintable.GetRenderers[i] = (bakedRails.transform.GetChild(i).GetComponent<MeshRenderer>());
        }

        paintable.RefreshPaintMaterialData();

        if (disableRenderersAfter)
        {
            for (int i = 0; i < 3; i++)
            {
                bakedRails.transform.GetChild(i).GetComponent<MeshRenderer>().enabled = false;
            }
        }

        return bakedRails;
    }

    protected void DisablePole(int activeSnapPointID)
    {
        if (activeSnapPointID != -1)
            _mainPoles[activeSnapPointID].SetActive(false);
    }

    public override void OnBuildingDestroy()
    {
        base.OnBuildingDestroy();

        // Only snap points whose pole is still active are reported; a pole hidden by DisablePole
        // is skipped.
        for (int i = 0; i < _snapPoints.Count; i++)
        {
            if (_mainPoles[i] != null && _mainPoles[i].activeSelf)
            {
                Debug.Log("For main poles iteration");
                Transform snapPointTransformToCheck = _snapPoints[i];

                BuildingAdministrator.Instance.
                    CheckMainPoleInConnections(snapPointTransformToCheck.position, this);
            }
        }
    }

    /// <summary>
    /// Drops each pole onto the terrain by casting a ray down from y = 600 for 1000 units, ignoring
    /// triggers; a pole with no hit keeps its place. With the height check on, poles more than 0.7
    /// apart in height (e.g. 1.2 and 2.0) are reset to the prefab layout and the result is false.
    /// Otherwise the result is true, and a snapped fence is also reset to the prefab layout.
    /// </summary>
    protected virtual bool SetHeightForPoles(bool snapped, bool checkDiffHeights = true)
    {
        foreach (var pole in _mainPoles)
        {
            Transform poleT = pole.transform;
            if (Physics.Raycast(new Ray(new Vector3(poleT.position.x, 600f, poleT.position.z), Vector3.down), out RaycastHit hit, 1000, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore))
            {
                poleT.position = hit.point;
            }
        }

        if (!checkDiffHeights) return true;

        if (Mathf.Abs(_mainPoles[0].transform.position.y - _mainPoles[1].transform.position.y) > 0.7f)
        {
            _mainPoles[0].transform.localPosition = _fenceBuildingPrefab.MainPoles[0].transform.localPosition;
            _mainPoles[1].transform.localPosition = _fenceBuildingPrefab.MainPoles[1].transform.localPosition;
            return false;
        }
        else
        {
            if (snapped)
            {
                _mainPoles[0].transform.localPosition = _fenceBuildingPrefab.MainPoles[0].transform.localPosition;
                _mainPoles[1].transform.localPosition = _fenceBuildingPrefab.MainPoles[1].transform.localPosition;
            }
            return true;
        }
    }

    /// <summary>
    /// Raises each beam from its prefab position by the right pole's local height, aims it at its
    /// look point, and turns it a quarter turn about its own up axis; SetupRailing reads the slope
    /// from beam 0's right axis afterwards.
    /// </summary>
    private void SetupBeams()
    {
        float snapPointsChange = _mainPoles[1].transform.localPosition.y;
        for (var i = 0; i < _beamAndLookPos.Count; i++)
        {
            var beam = _beamAndLookPos[i];
            var prefabBeam = _fenceBuildingPrefab.GetBeamAndLookPos[i];
            beam.Beam.transform.localPosition = prefabBeam.Beam.transform.localPosition + new Vector3(0f, snapPointsChange, 0f);
            beam.Beam.transform.LookAt(beam.LookPos, Vector3.up);
            beam.Beam.Rotate(new Vector3(0f, 90f, 0f));
        }
    }

    /// <summary>
    /// The step per rail is (angle between world up and beam 0's right axis - 90) / 500, so a level
    /// beam gives 0 and an angle of 100 degrees gives 0.02. The first rail goes to the prefab's
    /// first rail position plus the right pole's local position. Each later rail keeps its own x
    /// and z but sits one step above the previous rail. Snap points then return to their prefab
    /// positions, raised by their own pole's height.
    /// </summary>
    private void SetupRailing()
    {
        float angleChange = ((Vector3.Angle(Vector3.up, _beamAndLookPos[0].Beam.right) - 90) / 500f);
        Vector3 prevPos = Vector3.zero;
        int i = 0;
        var prefabRailingParent = _fenceBuildingPrefab.RailingParent.GetChild(0);
        foreach (Transform t in _railingParent)
        {
            if (i == 0)
            {
                t.localPosition = prefabRailingParent.localPosition + _mainPoles[1].transform.localPosition;
                prevPos = t.localPosition;
            }
            else
            {
                t.localPosition = new Vector3(t.localPosition.x, prevPos.y, t.localPosition.z) + new Vector3(0f, angleChange, 0f);
            }
            prevPos = t.localPosition;
            i++;
        }

        for (int i1 = 0; i1 < _snapPoints.Count; i1++)
        {
            Vector3 prefPos = _fenceBuildingPrefab.GetSnapPoints[i1].localPosition;
            _snapPoints[i1].localPosition = prefPos + new Vector3(0, _mainPoles[i1].transform.localPosition.y, 0f);
        }
    }

    /// <summary>
    /// Writes the pole flags, such as True&amp;False, and adds item name, count and size when the
    /// cost is custom; MainFunctionForLoad reads the fields back by position.
    /// </summary>
    public override string BakeInfoBeforeSave()
    {
        string info = _mainPoles[0].activeSelf.ToString() + "&" + _mainPoles[1].activeSelf.ToString();
        if (_customRec)
        {
            info += "&" + _customRequiments[0].ItemData.name + "&" + _customRequiments[0].number + "&" + _sizeX;
        }
        return info;
    }

    /// <summary>
    /// Reads fields by position: 0 and 1 restore pole visibility, 2 and 3 the custom item and
    /// count, and 4 triggers the whole resize, so fields 2 and 3 must come before it. A two-field
    /// string only sets the poles. The switch ignores anything after field 4; case 4 reads it by
    /// splitting on the &lt;buildingInfoFence&gt; tag instead.
    /// </summary>
    private void MainFunctionForLoad(string info)
    {
        var arrinfo = info.Split('&');
        ItemData proper = null;
        int forProper = 0;
        for (int i = 0; i < arrinfo.Length; i++)
        {
            string d = arrinfo[i];
            switch (i)
            {
                case 0:
                    _mainPoles[i].SetActive(bool.Parse(d));
                    break;

                case 1:
                    _mainPoles[i].SetActive(bool.Parse(d));
                    break;

                case 2:
                    proper = SaveFileManager.Instance.GetItemDataByString(d);
                    break;

                case 3:
                    forProper = Utils.StringToInt(d);
                    break;

                case 4:
                    float sizeX = Utils.GetFloat(d);
                    //1. Set sizeX
                    _customRec = true;
                    _customRequiments.Add(new BuildingRecipie.Recipe { ItemData = proper, number = forProper });
                    SetCustomSize(sizeX, true);

                    //2. Refresh building elements and restore the repair state
                    var buildingManager = GetComponent<BuildingManager>();
                    buildingManager.RefreshNullBuildingElements();

                    string[] split = new string[] { "<buildingInfoFence>" };
                    var buildingElInfo = info.Split(split, StringSplitOptions.None);
                    if (buildingElInfo.Length > 1)
                    {
                        var buildingRepEl = GetComponentInChildren<BuildingRepairElement>(true);
                        buildingRepEl.ArtificialDestroyCompleteWithDelay();
                        buildingRepEl.SetByString(buildingElInfo[1]);
                    }
                    //3. Remove hidden rails and bake the railing mesh
                    SetCustomRails(sizeX, true);

                    // The rails are baked with their renderers hidden while the building is not
                    // repaired, and the repair element then receives the baked renderers.
                    var railingO = RefreshRailsMeshBakeForDoubleSnap(false, !buildingManager.Repaired);

                    List<MeshRenderer> meshRendererss = new List<MeshRenderer>();
                    for (int r = 0; r < 3; r++)
                    {
                        meshRendererss.Add(railingO.transform.GetChild(r).GetComponent<MeshRenderer>());
                    }

                    buildingManager.GetBuildingRepairElements[0].SetRenderers(meshRendererss);
                    break;
            }
        }
        // Rebuilt from the current state, so it does not keep the repair suffix.
        _bakedInfo = BakeInfoBeforeSave();
    }

    public override void LoadAddScaffolding(string info)
    {
        // Both load paths refresh the repair state before replaying the string.
        RefreshRepairState();
        MainFunctionForLoad(info);
    }

    /// <summary>
    /// For a custom-size fence, the repair element's state is appended after
    /// '&amp;&lt;buildingInfoFence&gt;'; the save variant returns only the baked string.
    /// </summary>
    public override string GiveAdditionalInfoForScaffolding()
    {
        string info = _bakedInfo;
        if (_customRec)
        {
            info += "&<buildingInfoFence>" + GetComponentInChildren<BuildingRepairElement>(true).GetInfoToSave();
        }
        return info;
    }

    public override string GiveAdditionalInfoForSave()
    {
        return _bakedInfo;
    }

    public override void LoadAdditionalInfoFromSave(string info)
    {
        RefreshRepairState();
        MainFunctionForLoad(info);
    }
}
