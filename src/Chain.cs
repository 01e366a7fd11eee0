/*
 * Draws a chain with a LineRenderer from its first child to its last, with the last child
 * following a given transform each frame. SetupStartEndPoint places the start, sets the point to
 * follow and the animal, and has to run before Update reads that point. Once the two ends are more
 * than 4 units apart, the animal is untied.
 */
using UnityEngine;

public class Chain : MonoBehaviour
{
    #region Property

    private AIAnimal2_0 _ai;

    private Transform EndFollowPoint;

    private Transform _startOfTheChain;
    private Transform _endOfTheChain;
    
    private LineRenderer _lineRenderer;

    [SerializeField]
    private AnimationCurve _curve;

    public float MaxDistance = 100;

    private int _numberOfChildren;


    #endregion
    #region Unity
    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        _numberOfChildren = transform.childCount;
        _lineRenderer.positionCount = _numberOfChildren;
        
        _startOfTheChain = transform.GetChild(0);
        _endOfTheChain = transform.GetChild(_numberOfChildren - 1);
    }

    private void Update()
    {
        // The last child is pinned to the follow point before the distance check, so the check
        // uses this frame's position.
        _endOfTheChain.position = EndFollowPoint.position;
        
        _lineRenderer.SetPosition(1, transform.GetChild(1).position);
        
        if(Vector3.Distance(_endOfTheChain.position, _startOfTheChain.position) > 4 && _ai != null)
        {
            _ai.UntieAnimal(false);
        }
    }

    #endregion
    #region Functions
    public void SetupStartEndPoint(Vector3 start, Transform end, AIAnimal2_0 ai)
    {
        _startOfTheChain.position = start;
        EndFollowPoint = end;
        
        _lineRenderer.SetPosition(0, transform.GetChild(0).position);

        _ai = ai;
    }
    
    /// <summary>
    /// Replaces the chain with a Chain item spawned under DynamicsHolder at the start point and
    /// destroys this object; the caller gets the new Item.
    /// </summary>
    public Item Break()
    {
        GameObject chain = GameObject.Instantiate(SaveFileManager.Instance.GetItemDataByString("Chain").ItemPrefab.gameObject, DynamicsHolder.Instance.transform);
        chain.transform.position = _startOfTheChain.position;
        Destroy(gameObject);

        return chain.GetComponent<Item>();
    }
    #endregion
}
