/*
 * Spawns objects on a timer for as long as the component exists. The coroutine started in Awake
 * waits _timeLeft seconds, then, if generation is on, builds a new flat grid mesh or instantiates
 * the prefab, and repeats. Pressing Space toggles generation on and off. Counts of both kinds are
 * written to the _debug text area for viewing in the inspector.
 */
using System.Collections;
using UnityEngine;

public class ObjectsGenerator : MonoBehaviour
{
    //enums
    #region enum
    private enum TypeToGenerate
    {
        meshObject = 0,
        additionalObject = 1
    }
    #endregion

    //serialized fields
    #region Serialized Fields
    [SerializeField] private float _timeLeft = 1f;
    /// <summary>
    /// Grid cells per side; it must be at least 1, because the step 1f / _res and the array sizes
    /// depend on it.
    /// </summary>
    [SerializeField] private int _res = 1;


    [SerializeField] private TypeToGenerate _typeToGenerate;
    [SerializeField] private GameObject _prefabToSpawn;
    [SerializeField] private Material _material;
    /// <summary>
    /// When true, each mesh object gets its own copy of _material instead of sharing the asset.
    /// </summary>
    [SerializeField] private bool _diffMaterial;
    [SerializeField] private Vector3 _posOffsetForAdditionalObjects = Vector3.zero;
    [TextArea(3, 3)]
    [SerializeField] private string _debug;
    #endregion
    //priv fields
    #region priv fields
    private int _numberOfObjects;
    private int _numberOfAdditionalObjects;
    private bool _generateNewMesh = true;
    #endregion

    void Awake()
    {
        StartCoroutine(CreateNewMesh());
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Space))
        {
            _generateNewMesh = !_generateNewMesh;
        }
    }


    private IEnumerator CreateNewMesh()
    {
        while (true)
        {
            yield return new WaitForSeconds(_timeLeft);

            if (_generateNewMesh)
            {
                switch (_typeToGenerate)
                {
                    case TypeToGenerate.meshObject:
                        GameObject newGameObject = new GameObject("Plane");
                        newGameObject.transform.SetParent(transform);
                        newGameObject.transform.rotation = Quaternion.identity;
                        // The position is set in world space after parenting, so each plane starts
                        // at the world origin wherever the generator is.
                        newGameObject.transform.position = Vector3.zero;

                        MeshFilter mf = newGameObject.AddComponent<MeshFilter>();
                        MeshRenderer mr = newGameObject.AddComponent<MeshRenderer>();

                        if (_diffMaterial)
                        {
                            mr.material = new Material(_material);
                        }
                        else
                        {
                            mr.material = _material;
                        }

                        Mesh m = new Mesh();

                        // Creates (_res + 1) squared vertices on the XZ plane spanning 0 to 1,
                        // laid out row by row along X; e.g. _res 2 gives 9 vertices at steps of
                        // 0.5.
                        Vector3[] verticies = new Vector3[(_res + 1) * (_res + 1)];

                        float res = 1f / _res;
                        int index = 0;

                        for (int i = 0; i < _res + 1; i++)
                        {
                            for (int j = 0; j < _res + 1; j++)
                            {

                                verticies[index] = new Vector3(j * res, 0, i * res);

                                index++;
                            }
                        }

                        // Two triangles per cell at three indices each, so _res 2 needs 24
                        // indices.
                        int[] triangles = new int[_res * _res * 6];

                        int vert = 0;
                        int tri = 0;

                        for (int z = 0; z < _res; z++)
                        {
                            for (int x = 0; x < _res; x++)
                            {

                                // Uses the cell's corner vert, the vertex one row up (vert + _res
                                // + 1), vert + 1 and the diagonal vert + _res + 2; e.g. with _res
                                // 2 the first cell uses 0,3,1 and 1,3,4.
                                triangles[tri + 0] = vert + 0;
                                triangles[tri + 1] = vert + _res + 1;
                                triangles[tri + 2] = vert + 1;
                                triangles[tri + 3] = vert + 1;
                                triangles[tri + 4] = vert + _res + 1;
                                triangles[tri + 5] = vert + _res + 1 + 1;

                                vert++;
                                tri += 6;
                            }

                            // Skips the last vertex of each row, which has no cell to its right.
                            vert++;
                        }

                        m.vertices = verticies;
                        m.triangles = triangles;
                        m.RecalculateNormals();

                        mf.mesh = m;

                        _numberOfObjects++;

                        break;



                    case TypeToGenerate.additionalObject:
                        // Spawned at the offset in world space, then parented under the generator
                        // while keeping that world position.
                        GameObject newObject = Instantiate(_prefabToSpawn, _posOffsetForAdditionalObjects, Quaternion.identity);
                        newObject.transform.SetParent(transform);
                        _numberOfAdditionalObjects++;

                        break;
                }

                _debug = $"Number of objects: {_numberOfObjects}, additional objects: {_numberOfAdditionalObjects}";
            }
        }

    }
}
