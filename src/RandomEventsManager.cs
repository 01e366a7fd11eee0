/*
 * Keeps one scene-wide instance holding the thunder strike event; any later copy destroys its
 * whole game object.
 */
using UnityEngine;

public class RandomEventsManager : MonoBehaviour
{
    [Header("Random Events")]
    public RandomEvent _thunderStrike;
    public static RandomEventsManager Instance { get; private set; }

    private void Awake() 
    { 
        if (Instance == null)
        { 
            Instance = this; 
        } 
        else if (Instance != this) 
        { 
            Destroy(this.gameObject); 
        } 
    }
}
