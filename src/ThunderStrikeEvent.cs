/*
 * Lightning strike fired by time or by script. When started it shows the strike effect and light,
 * sets fire to Flameable objects on colliders within a radius of the marker, and plays its sound.
 * It hides the light after _lightDuration and the effect after one second.
 */
using UnityEngine;

public class ThunderStrikeEvent : RandomEvent
{
    [SerializeField] private GameObject _thunderStrikeEffect;
    [SerializeField] private AudioSource _thunderStrikeAudio;
    [SerializeField] private GameObject _light;
    [SerializeField] private float _lightDuration = 0.1f;
    [SerializeField] private float _startFlameInRadius = 4.5f;
    [SerializeField] private Transform _radiusCenterPositionMarker;

    void Awake()
    {
        _thunderStrikeEffect.SetActive(false);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = (Color.yellow + Color.red) / 2;
        // In the editor, drawing gizmos creates the centre marker under this object if none is
        // assigned; StartEvent uses that marker's position for its sphere.
        if (_radiusCenterPositionMarker == null)
        {
            _radiusCenterPositionMarker = new GameObject("RadiusCenterPointMarker").transform;
            _radiusCenterPositionMarker.parent = transform;
            _radiusCenterPositionMarker.localPosition = Vector3.zero;
        }
        Gizmos.DrawWireSphere(_radiusCenterPositionMarker.position, _startFlameInRadius);
    }

    public override void StartEvent()
    {
        _thunderStrikeEffect.SetActive(true);
        _light.SetActive(true);

        Collider[] hitColliders = Physics.OverlapSphere(_radiusCenterPositionMarker.position, _startFlameInRadius);
        // A Flameable object with several colliders inside the sphere gets SetOnFire once for each
        // of them.
        foreach (var hit in hitColliders)
        {
            if (hit.GetComponent<Flameable>())
            {
                hit.GetComponent<Flameable>().SetOnFire();
            }
        }

        Invoke(nameof(DisableTunderStrikeEffect), 1.0f);
        Invoke(nameof(DisableLight), _lightDuration);
        _thunderStrikeAudio.Play();
    }

    void DisableTunderStrikeEffect()
    {
        _thunderStrikeEffect.SetActive(false);
    }

    void DisableLight()
    {
        _light.SetActive(false);
    }
}
