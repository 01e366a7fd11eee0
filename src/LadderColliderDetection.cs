/*
 * Collision detector for a placeable ladder that registers its listed transforms for checking and
 * shows color changes on one renderer.
 */
using UnityEngine;

public class LadderColliderDetection : CollisionDetectorForSetupItems
{
    [SerializeField] private Transform[] _transformsToCheck;
    [SerializeField] private Renderer m_Renderer;

    protected override void Setup()
    {
        base.Setup();

        SetupTransforms(_transformsToCheck);
    }

    protected override void ChangeColor(Color c)
    {
        // Renderer.material returns that renderer's own material instance, so emission and base
        // color are set on it and assigned back.
        Material tmpMaterial = m_Renderer.material;
        tmpMaterial.SetColor("_Emission", c);
        tmpMaterial.SetColor("_Color", c);
        m_Renderer.material = tmpMaterial;
    }
}
