/*
 * Switches a set of lights and renderer materials between a night look and a day look, following
 * AnimalsManager.IsNight. Start gives each listed renderer its own copies of its current materials
 * and then applies the current state. Update then polls at a random frame interval and re-applies
 * only when the night flag differs from the last value it stored.
 */
using UnityEngine;
using System.Collections.Generic;

public class FotocellLight : MonoBehaviour
{
    [SerializeField] private List<Light> _lights = new List<Light>();

    [System.Serializable]
    public struct LightMaterials
    {
        public Material[] LightsOn;
        public Material[] LightsOff;
        public Renderer Renderer;
    }
    [SerializeField] private List<LightMaterials> _lightsMaterials = new List<LightMaterials>();
    private AnimalsManager _animalsManager;
    private bool _lightsON;
    /// <summary>
    /// Starts at 10 and is redrawn from 100 to 599 after each switch, so separate instances tend to
    /// switch on different frames.
    /// </summary>
    private int _randomFrame = 10;
    // Use this for initialization
    void Start()
    {
        _animalsManager = AnimalsManager.Instance;
        foreach (var item in _lightsMaterials)
        {
            List<Material> mats = new List<Material>();
            foreach (var mat in item.Renderer.materials)
            {
                Material m = new Material(mat);
                mats.Add(m);
            }
            item.Renderer.materials = mats.ToArray();
        }
        CheckVariables();
    }

    // Update is called once per frame
    void Update()
    {
        // The frame test comes first, so IsNight is compared only on frames divisible by
        // _randomFrame; a change can be picked up as much as that many frames late.
        if((Time.frameCount % _randomFrame == 0) && (_lightsON != _animalsManager.IsNight))
        {
            CheckVariables();
            _lightsON = _animalsManager.IsNight;
            _randomFrame = Random.Range(100, 600);
        }
    }

    void CheckVariables()
    {
        EnableLights(_animalsManager.IsNight);
        ChangeMaterialsToLightMaterials(_animalsManager.IsNight);
    }

    void EnableLights(bool enable)
    {
        foreach (Light item in _lights)
        {
            item.enabled = enable;
        }
    }

    void ChangeMaterialsToLightMaterials(bool lightsOn)
    {
        
        foreach (var item in _lightsMaterials)
        {
            if (lightsOn)
            {
                // The whole material array is replaced, so the length of the assigned array
                // decides how many material slots the renderer ends up with.
                item.Renderer.materials = item.LightsOn ;
            }
            else
            {
                item.Renderer.materials = item.LightsOff;
            }

        }
    }
}
