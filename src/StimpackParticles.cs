/*
 * Shows stimpack fog particles colored by dose level, with no particles when the dose is zero or
 * below. The renderer gets its own copy of the material, so color changes affect only this object,
 * and the particles are restarted or recolored only when the dose moves into a different band.
 */
using UnityEngine;

public class StimpackParticles : MonoBehaviour
{
    private enum ColorMode
    {
        red, green, yellow,none
    }

    [SerializeField]
    private ParticleSystemRenderer _particleRenderer;

    [Header("Colors")]
    [SerializeField]
    private Color _greenColor;
    [SerializeField]
    private Color _yellowColor;
    [SerializeField]
    private Color _redColor;

    private ColorMode _currentColor = ColorMode.none;

    private ParticleSystem _particleSystem;
    private Material _materialStimpackFog;
    /// <summary>
    /// Shader color property written on the copied material.
    /// </summary>
    private string _colorChangeName = "_EmisColor";

    private void Awake()
    {
        _particleSystem = _particleRenderer.GetComponent<ParticleSystem>();
        ParticlesChangeActivity(false);

        if(_particleSystem != null)
        {
            // Copying the material keeps color changes from reaching other renderers that share
            // the original.
            _materialStimpackFog = new Material(_particleRenderer.material);
            _particleRenderer.material = _materialStimpackFog;
        }
    }

    public void SetColorBasedOnDose(float dose)
    {
        ColorMode newColorMode = ColorMode.none;

        // Bounds are strict: 2.5 gives red, 2 or 1.5 gives yellow, 0.5 gives green, 0 or below
        // stops the particles.
        if (dose > 2f)
        {
            newColorMode = ColorMode.red;
        }
        else if (dose > 1f)
        {
            newColorMode = ColorMode.yellow;
        }
        else if (dose > 0f)
        {
            newColorMode = ColorMode.green;
        }
        else
            newColorMode = ColorMode.none;

        // Staying in the same band does nothing, so Play is not called again every frame.
        if (_currentColor != newColorMode)
        {
            _currentColor = newColorMode;
            switch (_currentColor)
            {
                case ColorMode.red:
                    ParticlesChangeActivity(true);
                    _materialStimpackFog.SetColor(_colorChangeName, _redColor);
                    break;
                case ColorMode.yellow:
                    ParticlesChangeActivity(true);
                    _materialStimpackFog.SetColor(_colorChangeName, _yellowColor);
                    break;
                case ColorMode.green:
                    ParticlesChangeActivity(true);
                    _materialStimpackFog.SetColor(_colorChangeName, _greenColor);
                    break;
                case ColorMode.none:
                    ParticlesChangeActivity(false);
                    break;
            }
        }
    }

    private void ParticlesChangeActivity(bool b)
    {
        if (b)
            _particleSystem.Play();
        else
            _particleSystem.Stop();
    }
}
