/*
 * Exposes an inspector-set surface type through IDamageable; applying damage to it has no effect.
 */
using UnityEngine;

public class DamageableSurface : MonoBehaviour, IDamageable
{
    [SerializeField]
    private SurfaceType _surfaceType;

    public void ApplyDamage(float damage)
    {
    }

    public SurfaceType GetSurfaceType()
    {
        return _surfaceType;
    }
}
