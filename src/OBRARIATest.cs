/*
 * Experiments that time or observe engine and language behavior: repeated comparisons, property
 * reads, terrain lookup, material swaps, bit formatting, exception propagation and object
 * destruction. Awake builds an EfficientDatabase sized for 10000 agents. Some tests depend on
 * state set by others: TurnOffAndOnGO caches the name and transform that the comparison tests
 * read, and InitAgents allocates the arrays that AgentsWithUpdateAndWithoutTest walks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OBRARIATest : MonoBehaviour
{
    [SerializeField] private GameObject _otherGameobject;
    [SerializeField] private Collider _colldier;

    public int GetInt { get => 1; }

    private List<GameObject> _gosForTest = new List<GameObject>();
    private List<int> _exampleList = new List<int>();

    private Transform _transformFromOtherObject;
    private const string _customName = "PRR";
    private string _nameOfObject;
    private GUIContainerWindow _saveFilaManager;
    private EfficientDatabase<int> _dataBaseHandler;
    private PhysicMaterial _physicsStay;
    private PhysicMaterial _physicsGo;
    private bool _typeMaterial;
    private int[] _exampleArray;

    private TestStruct[] _structsUpdate;
    /// <summary>
    /// One size shared by the database capacity, both agent arrays and the agent loops.
    /// </summary>
    private const int _numberOfAgents = 10000;

    private AgentExampleNoUpdate[] _noUpateAgent;

    private void Awake()
    {
        // Created in Awake so the database tests find it ready.
        _dataBaseHandler = new EfficientDatabase<int>(_numberOfAgents, "");
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    int ReturnInt()
    {
        return 1;
    }

    void GetValueTest()
    {
        // Ten million reads of GetNumberOfObjects measure the property's cost; each result is
        // discarded.
        const int NumberOfObjects = 10000000;

        for (int i = 0; i < NumberOfObjects; i++)
        {
            int tmp = _dataBaseHandler.GetNumberOfObjects;
        }
    }

    public void SampleHeightTerrainTest()
    {
        TerrainManager tm = TerrainManager.Instance;
        // Starts at infinity so the first terrain always becomes the closest.
        float minimalDistance = float.PositiveInfinity;
        Terrain closestTerrain = null;

        Vector3 objPos = transform.position;
        // Only the object's height is dropped; each terrain's origin keeps its own height in the
        // distance.
        Vector3 flattenObjPos = new Vector3(transform.position.x, 0, transform.position.z);

        foreach (Terrain terrain in tm.Getm_Terrains)
        {
            Vector3 posOfTheTerrain = terrain.transform.position;
            Vector3 terrainSize = new Vector3(683, 0, 683);
            float tentativeDistance = Vector3.Distance(flattenObjPos, posOfTheTerrain);

            if (tentativeDistance < minimalDistance)
            {
                minimalDistance = tentativeDistance;
                closestTerrain = terrain;
            }
        }
        // With no terrains closestTerrain stays null and this call throws; the sampled height is
        // not kept.
        closestTerrain.SampleHeight(transform.position);
    }
    void BitTest()
    {
        // Bits are tested from lowest to highest and each is inserted at the front, so the string
        // reads most significant first; 0xF0 logs 11110000.
        byte data = 0xF0;

        string numInBits = "";
        for (byte i = 0; i < 8; ++i)
        {
            // 1 << i isolates bit i, and any nonzero result means that bit is set.
            byte tmp = (byte)(data & (1 << i));
            numInBits = numInBits.Insert(0, tmp > 0 ? "1" : "0");
        }

        Debug.Log("Bit test: " + numInBits);
    }

    /// <summary>
    /// bool.Parse throws FormatException on this text, so the exception comes out through two
    /// nested calls.
    /// </summary>
    void InnerFunctionTryTest()
    {
        InnerInnerFuntionTryTest();
    }

    void InnerInnerFuntionTryTest()
    {
        bool b = bool.Parse("qwewq");
    }

    void TurnOffAndOnGO()
    {
        // Also logs the parent's name and caches the nearest GUIContainerWindow.
        GetComponentInParentTest();

        // GameobjectComp dereferences _transformFromOtherObject, so it needs this method to have
        // run first.
        _nameOfObject = gameObject.name;
        _transformFromOtherObject = _otherGameobject.transform;

        // Flips the same flag ChangePhysicsManterialTest uses, and all listed objects follow it
        // together.
        _typeMaterial = !_typeMaterial;

        foreach (GameObject go in _gosForTest)
        {
            go.SetActive(_typeMaterial);
        }
    }

    /// <summary>
    /// Needs InitAgents first. Each struct is ticked in place through its array slot and then
    /// handed to the matching component.
    /// </summary>
    void AgentsWithUpdateAndWithoutTest()
    {
        float dT = Time.deltaTime;

        for (int i = 0; i < _numberOfAgents; i++)
        {
            _structsUpdate[i].Tick(dT);

            _noUpateAgent[i].LoadDataFromStruct(_structsUpdate[i]);
        }
    }

    void InitAgents()
    {
        // Creates 10000 GameObjects under each of two parents. Only the no-update components are
        // kept in an array; the update ones are reachable only through the hierarchy.
        _structsUpdate = new TestStruct[_numberOfAgents];
        _noUpateAgent = new AgentExampleNoUpdate[_numberOfAgents];

        GameObject parentNoUpdateGO = new GameObject("Parent no update");
        parentNoUpdateGO.transform.parent = gameObject.transform;

        GameObject parentUpdateGO = new GameObject("Parent update");
        parentUpdateGO.transform.parent = gameObject.transform;

        for (int i = 0; i < _numberOfAgents; i++)
        {
            GameObject noUpdateGO = new GameObject("No update");
            AgentExampleNoUpdate noUpdateComp = noUpdateGO.AddComponent<AgentExampleNoUpdate>();
            noUpdateGO.transform.parent = parentNoUpdateGO.transform;
            _noUpateAgent[i] = noUpdateComp;


            GameObject updateGO = new GameObject("Update");
            AgentExample updateComp = updateGO.AddComponent<AgentExample>();
            updateGO.transform.parent = parentUpdateGO.transform;
        }
    }

    public struct TestStruct
    {
        public float Stamina;
        
        public float Health;

        private const float _staminaReg = 10.0f;

        private const float _healthReg = 10.0f;

        public void Tick(float deltaTime)
        {
            // Both values grow by 10 per second while below 100. The check comes before the
            // addition, so one step can pass the limit: 99 plus 0.2 seconds gives 101.
            if (Stamina < 100)
            {
                Stamina += deltaTime * _staminaReg;
            }

            if (Health < 100)
            {
                Health += deltaTime * _healthReg;
            }
        }
    }

    void IterateThroughDataBaseTest()
    {
        // Times the database's own iteration against a plain foreach over GetObjects.
        _dataBaseHandler.TestIterate();

        foreach (int i in _dataBaseHandler.GetObjects)
        {

        }
    }

    /// <summary>
    /// Compares foreach over a List with foreach over an array.
    /// </summary>
    void IterationListVsArray()
    {
        foreach(int i in _exampleList)
        {

        }

        foreach (int i in _exampleArray)
        {

        }
    }


    private void UnityAnalyticsTest()
    {
        string eventName = "TestWithParameters";

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // 777d is stored as a boxed double in the object dictionary.
        parameters.Add("PriceForContract", 777d);

        AnalyticsManager.PushCustomEvent(eventName, parameters);
    }

    void GetComponentInParentTest()
    {
        // A root object logs "null" instead of reading a missing parent.
        string parentObjectName = transform.parent == null ? "null" : transform.parent.name;
        Debug.Log("OBRARIA test parent: " + parentObjectName);

        // GetComponentInParent checks this object itself before its ancestors.
        _saveFilaManager = gameObject.GetComponentInParent<GUIContainerWindow>();
    }

    void ChangePhysicsManterialTest()
    {
        // Swaps between the two materials 1000 times; with an even count the flag ends where it
        // started.
        const int calculations = 1000;

        for(int i = 0; i < calculations; i++)
        {
            if (_typeMaterial)
            {
                _colldier.material = _physicsStay;
            }
            else
            {
                _colldier.material = _physicsGo;
            }

            _typeMaterial = !_typeMaterial;
        }
    }

    IEnumerator ReferenceTest()
    {
        GameObject go = new GameObject("new gameobject");
        EmptyMono em = go.AddComponent<EmptyMono>();
        IEmpty e = go.GetComponent<IEmpty>();

        if(go != null)
        {
            Debug.Log("Test: GameObject is not null");
        }

        if (em != null)
        {
            Debug.Log("Test: Empty mono is not null");
        }

        if (e != null)
        {
            Debug.Log("Test: empty inter is not null");
        }

        // Destroy only takes effect at the end of the frame, so the first round of checks still
        // sees live objects.
        Destroy(go);

        if(go == null)
        {
            Debug.Log("Test: Gameobject is null check 1");
        }

        if (em == null)
        {
            Debug.Log("Test: empty mono is null check 1");
        }

        if (e == null)
        {
            Debug.Log("Test: empty interface is null check 1");
        }

        yield return 0;

        if (go == null)
        {
            Debug.Log("Test: Gameobject is null check 2");
        }

        if (em == null)
        {
            Debug.Log("Test: empty mono is null check 2");
        }

        // After the yield, Unity's overloaded == reports go and em as null. e is typed as an
        // interface, so plain reference comparison applies and it stays non-null.
        if (e == null)
        {
            Debug.Log("Test: empty interface is null check 2");
        }
    }

    /// <summary>
    /// Compares reaching the other object through the cached transform's gameObject property with
    /// comparing the direct reference.
    /// </summary>
    void GameobjectTest()
    {
        const int NumberOfCheck = 10000;

        for (int i = 0; i < NumberOfCheck; i++)
        {
            GameobjectComp();
        }

        for (int i = 0; i < NumberOfCheck; i++)
        {
            GameObjectRefComp();
        }
    }

    void GameobjectComp()
    {
        bool c = gameObject == _transformFromOtherObject.gameObject;
    }

    void GameObjectRefComp()
    {
        bool c = gameObject == _otherGameobject;
    }

    /// <summary>
    /// Three ways to reach the other transform: the transform property, the cached reference and
    /// GetComponent&lt;Transform&gt;.
    /// </summary>
    void TransformTest()
    {
        const int NumberOfCheck = 10000;

        for(int i = 0; i < NumberOfCheck; i++)
        {
            TransformComp();
        }

        for (int i = 0; i < NumberOfCheck; i++)
        {
            TransformRefComp();
        }

        for (int i = 0; i < NumberOfCheck; i++)
        {
            TransfromGetComponentComp();
        }
    }

    void TransformComp()
    {
        bool c = _otherGameobject.transform == transform;
    }

    void TransformRefComp()
    {
        bool c = _transformFromOtherObject == transform;
    }

    void TransfromGetComponentComp()
    {
        bool c = transform == _otherGameobject.GetComponent<Transform>();
    }

    /// <summary>
    /// Compares a const, a literal with the same text, and a fresh read of gameObject.name against
    /// the cached name.
    /// </summary>
    void StringTest()
    {
        const int NumberOfCheck = 10000;

        for (int i = 0; i < NumberOfCheck; i++)
        {
            StringComparison();
        }

        for (int i = 0; i < NumberOfCheck; i++)
        {
            ConstStringComparison();
        }

        for (int i = 0; i < NumberOfCheck; i++)
        {
            StringComparisonGetName();
        }
    }

    void ConstStringComparison()
    {
        bool c = (_customName == _nameOfObject);
    }

    void StringComparison()
    {
        bool c = "PRR" == _nameOfObject;
    }

    void StringComparisonGetName()
    {
        bool c = _customName == gameObject.name;
    }
}
