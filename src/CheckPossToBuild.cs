/*
 * Checks whether a building ghost can be placed and tints it to match. UpdateInfoAboutColliders
 * runs an oriented box overlap at an offset, asks the plot manager for permission and the quest
 * manager for an objective, and combines these into IsPlaceAvaibleToBuild. SetupGhostMaterial must
 * run before UpdateColor because it fills the renderer array, and SetBuilding must be set before
 * the collider check reads ValidHeight.
 */
using UnityEngine;

public class CheckPossToBuild : MonoBehaviour
{
    private PlotAreaManager _plotAreaManager { get; set; }

    private MeshRenderer[] _allChildrenWithRenderer { get; set; }
    public Building SetBuilding { set { _building = value; } }
    private Building _building { get; set; }
    public Transform SetCustomParent { set { _customParent = value; } }
    private Transform _customParent { get; set; }
    private Vector3 _posOfCollider { get; set; }
    public Vector3 SetColliderSize { set { _colliderSize = value; } }
    private Vector3 _colliderSize { get; set; }

    public bool IsPlaceAvaibleToBuild { get; private set; }
    public bool GetPermission => _permission;
    private bool _permission { get; set; }
    public bool GetCollisionsFree => _collisionsFree;
    private bool _collisionsFree { get; set; }
    public bool InteriorBuilding { get; set; }
    //Debug
    [SerializeField][TextArea(20, 20)] private string _debug;
    /// <summary>
    /// When true, Awake creates two cubes without colliders to show the checked boxes;
    /// ChangeColorOffSetColliderChecker needs the offset cube, so it only works in this mode.
    /// </summary>
    private bool _debugCollider = false;
    private GameObject _cubeVis { get; set; }
    private GameObject _cubeOffsetPos { get; set; }

    private void Awake()
    {
        if (_debugCollider)
        {
            _cubeVis = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _cubeVis.name = "Main collider";
            _cubeOffsetPos = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _cubeOffsetPos.name = "Offset collider";
            _cubeVis.transform.parent = this.transform;
            _cubeOffsetPos.transform.parent = this.transform;
            Destroy(_cubeVis.GetComponent<Collider>());
            Destroy(_cubeOffsetPos.GetComponent<Collider>());
        }
    }
    private void Start()
    {
        if (_debugCollider)
            _cubeVis.transform.localScale = _colliderSize;
        _plotAreaManager = PlotAreaManager.Instance;
    }

    public void UpdateColor()
    {

        if (IsPlaceAvaibleToBuild)
            ChangeColorInAllChildren(Color.green);
        else
            ChangeColorInAllChildren(Color.red);

    }

    public void SetupGhostMaterial()
    {
        if (_customParent)
            _allChildrenWithRenderer = _customParent.GetComponentsInChildren<MeshRenderer>();
        else
            _allChildrenWithRenderer = GetComponentsInChildren<MeshRenderer>();

        for (int i = 0; i < _allChildrenWithRenderer.Length; i++)
        {

            var child = _allChildrenWithRenderer[i];
            var childMaterials = child.materials;
            for (int v = 0; v < childMaterials.Length; v++)
            {
                // Each slot gets a new Material, so tinting one ghost leaves the shared asset
                // unchanged.
                var mat = new Material(SaveFileManager.Instance.LoadAssetsFromResource.GetMaterialFromOther("Holo_Ok"));
                childMaterials[v] = mat;
            }
            child.materials = childMaterials;
        }
    }
    public void ChangeColorOffSetColliderChecker(Color color)
    {

        Color c = color; c.a = 0f; color.a = 0.07f;
        var mat = _cubeOffsetPos.GetComponent<MeshRenderer>().material;
        mat.SetColor("_Emission", c);
        mat.SetColor("_Color", color);

        return;
    }


    private void ChangeColorInAllChildren(Color color)
    {
        // Emission gets alpha 0 and the main color gets alpha 0.07, giving a faint see-through
        // tint.
        Color c = color; c.a = 0f; color.a = 0.07f;
        foreach (var child in _allChildrenWithRenderer)
        {
            // Skips the debug cube by its name.
            if (child.transform.name == "Offset collider") continue;
            var childMaterials = child.materials;
            foreach (var v in childMaterials)
            {
                v.SetColor("_Emission", c);
                v.SetColor("_Color", color);
            }
            child.materials = childMaterials;
        }
    }

    public void UpdateInfoAboutColliders(Vector3 pos, out GameObject questGO, int numberCheck, float doubleSnapMulti = -1)
    {

        // Any negative multiplier means the default, 1.
        if (doubleSnapMulti < 0) doubleSnapMulti = 1f;
        LayerMask layerMask = ~LayerMask.GetMask("Terrain");
        // Interior buildings also leave out the Building layer, so they can overlap other
        // buildings.
        LayerMask layerMask2 = ~(LayerMask.GetMask("Terrain") | LayerMask.GetMask("Building"));
        // The given offset is in local space and is turned into a world position.
        _posOfCollider = transform.TransformPoint(pos);
        if (_debugCollider)
        {
            _cubeVis.transform.position = _posOfCollider;
            if (numberCheck == 0)
            {
                _debug = "Offset first check: \n";
                _cubeOffsetPos.transform.position = _posOfCollider;
            }
            else
            {
                _debug += "Main collider check: \n";
            }
            var scale = _colliderSize;
            scale.x *= (doubleSnapMulti - 0.2f);
            _cubeVis.transform.localScale = scale;
        }
        // OverlapBox takes half extents, and x is scaled by the multiplier minus 0.2. For a size
        // of (2,1,1), multiplier 1 gives a half x of 0.8, and multiplier 2 gives 1.8.
        Vector3 collSize = _colliderSize / 2f;
        collSize.x *= (doubleSnapMulti - 0.2f);
        var lay = InteriorBuilding ? layerMask2 : layerMask;

        var colls = Physics.OverlapBox(_posOfCollider, collSize,
                                       transform.rotation,
                                       lay,
                                       QueryTriggerInteraction.Ignore);
        _permission = _plotAreaManager.CanBuildAt(_posOfCollider);
        _collisionsFree = (colls.Length == 0);


        questGO = QuestManager.Instance.GetBuildingObjectiveAt(_posOfCollider);

        // A quest objective at the spot allows placement no matter what the collision, permission
        // or height checks return.
        IsPlaceAvaibleToBuild = (questGO || (_collisionsFree && _permission && _building.ValidHeight));

        if (_debugCollider)
        {
            if (numberCheck == 0)
                ChangeColorOffSetColliderChecker((_collisionsFree ? Color.green : Color.red));

            foreach (var v in colls)
                _debug += $"{v.name}\n";
            _debug += $"Global position of collider: {_posOfCollider}, and cube: {_cubeVis.transform.position}\n";
            _debug += $"\n";
        }

    }
}
