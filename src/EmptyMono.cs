using UnityEngine;

/// <summary>
/// Does nothing beyond marking the object with IEmpty.
/// </summary>
public class EmptyMono : MonoBehaviour, IEmpty
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
