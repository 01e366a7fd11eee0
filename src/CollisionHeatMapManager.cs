/*
 * Keeps a 1400 × 1400 grid of heat values over the world's XZ plane, at two cells per unit and
 * centred on (-300, 600). Callers can mark rectangles hot and test a stepped path between two
 * points for hot cells. ChangeToGridResolution turns world positions into cells and clamps them to
 * the grid edges. The debug texture renderer is hidden in Awake.
 */
using UnityEngine;

public class CollisionHeatMapManager : MonoBehaviour {

    public static CollisionHeatMapManager Instance;

    /// <summary>
    /// 1400 cells at scale 2 span 700 world units on each axis.
    /// </summary>
    const int _gridResolution = 1400;
    const float _terrainSize = 700f;


    [SerializeField]
    GameObject _debugGameObject;
    Texture2D _debugTexture;
    MeshRenderer _meshRendererDebug;
    Color[] _colorsForTexture;

    HeatData[,] _heatDatas;

    float _scale = 2.0f;
    /// <summary>
    /// Half the grid, so the centre point maps to cell (700, 700).
    /// </summary>
    int _offset = 700;

    Vector2 _centerOfHeatMap = new Vector2(-300f, 600f);

    //Disable debug options
    const bool _debug = false;

    [Header("Debug")]
    [SerializeField]
    Material _lrMaterial;

    private void Awake() {

        Instance = this;

        float start = Time.realtimeSinceStartup;
        // Creates one HeatData per cell, each starting at 0, and logs the creation time in
        // milliseconds.
        _heatDatas = new HeatData[_gridResolution, _gridResolution];

        for (int i = 0; i < _gridResolution; i++) {
            for (int j = 0; j < _gridResolution; j++) {
                _heatDatas[i, j] = new HeatData();
            }
        }

        start = Time.realtimeSinceStartup - start;

        Debug.Log("Heatmap generated in: " + start * 1000f + " ms");


        _meshRendererDebug = _debugGameObject.GetComponent<MeshRenderer>();
        _meshRendererDebug.enabled = false;
    }

    /// <summary>
    /// Sets every cell in the inclusive rectangle; start must be the lower corner on both axes,
    /// otherwise no cell is set.
    /// </summary>
    public void SetDataFromRectancle(Vector2 start, Vector2 end, float heatValue) {

        Vector2Int startPos = ChangeToGridResolution(start);
        Vector2Int endPos = ChangeToGridResolution(end);

        for (int i = startPos.x; i < endPos.x + 1; i++) {
            for (int j = startPos.y; j < endPos.y + 1; j++) {
                _heatDatas[i, j].SetHeatValue = heatValue;
            }
        }

    }

    /// <summary>
    /// Walks from the object's cell toward the target's, stepping one cell on each axis that still
    /// differs, and returns true on reaching a cell above 0.1; e.g. from (0,0) to (3,1) it visits
    /// (0,0), (1,1), (2,1), (3,1). If the object's own cell is already 0.1 or more, it returns
    /// false without walking.
    /// </summary>
    public bool CheckIntersaction(Vector3 posObject, Vector3 posTarget) {

        Vector2Int posTargetV2 = ChangeToGridResolution(new Vector2(posTarget.x, posTarget.z));
        Vector2Int posObjectV2 = ChangeToGridResolution(new Vector2(posObject.x, posObject.z));

        bool intersection = false;

        if(_heatDatas[posObjectV2.x, posObjectV2.y].GetHeatValue < 0.1f) {
        while (true) {

            if (_heatDatas[posObjectV2.x, posObjectV2.y].GetHeatValue > 0.1f) {
                    intersection = true;
                    break;
                }

                // The target cell is tested before this exit, so a hot target counts as an
                // intersection.
                if (posObjectV2 == posTargetV2)
                    break;

                if (posObjectV2.x < posTargetV2.x)
                    posObjectV2.x += 1;
                else if (posObjectV2.x > posTargetV2.x)
                    posObjectV2.x -= 1;

                if (posObjectV2.y < posTargetV2.y)
                    posObjectV2.y += 1;
                else if (posObjectV2.y > posTargetV2.y)
                    posObjectV2.y -= 1;



            }

        }

        return intersection;

    }


    //Change World Point(Vector3 for example) to Grid point
    Vector2Int ChangeToGridResolution(Vector2 inVector) {

        //Scalore
        Vector2 scaledVec = inVector * _scale;

        //Rounde
        Vector2Int scaledRoundedVec = new Vector2Int(Mathf.RoundToInt(scaledVec.x), Mathf.RoundToInt(scaledVec.y));

        //Offset
        scaledRoundedVec += new Vector2Int(_offset, _offset) - new Vector2Int(Mathf.RoundToInt(_centerOfHeatMap.x * _scale), Mathf.RoundToInt(_centerOfHeatMap.y * _scale));

        // World (-300, 600) becomes (700, 700); world (0, 0) becomes (1300, -500), which is
        // clamped to (1300, 0).
        scaledRoundedVec = new Vector2Int(Mathf.Clamp(scaledRoundedVec.x, 0, _gridResolution - 1), Mathf.Clamp(scaledRoundedVec.y, 0, _gridResolution - 1));

        return scaledRoundedVec;

    }

    void RefreshTextureWithDataFromHeatMap() {

        for (int i = 0; i < _gridResolution; i++) {
            for (int j = 0; j < _gridResolution; j++) {

                float heatValue = _heatDatas[i, j].GetHeatValue;

                // Row-major with j as the row, so grid x maps to texture x.
                int idx = j * _gridResolution + i;

                _colorsForTexture[idx] = new Color(heatValue, 0f, 0f, 0.2f);

            }

        }

        _debugTexture.SetPixels(_colorsForTexture);

        _debugTexture.Apply();

        _meshRendererDebug.material.SetTexture("_MainTex", _debugTexture);
    }


    public class HeatData {

        private float _heatValue;

        public float GetHeatValue { get => _heatValue; }
        public float SetHeatValue { set => _heatValue = value; }

    }


}
