/*
 * Draws one line from an animal to the player, with both ends one unit above their positions, and
 * fades it by scaling the material's alpha.
 */
using UnityEngine;

public class AnimalsLineRenderer : MonoBehaviour
{
    [SerializeField]
    LineRenderer _lineRenderer;
    Material _material;
    Color _color;
    const string _nameColor = "_Color";
    float _initAlpha;
    bool _fading;

    private void Awake()
    {
        // Copying the material lets this line's alpha change without affecting other lines that
        // share the material; the starting alpha is kept as the fully visible value.
        _material = new Material(_lineRenderer.material);
        _lineRenderer.material = _material;
        _color = _material.GetColor(_nameColor);
        _initAlpha = _color.a;
    }

    public void UpdateLerp(float lerp)
    {
        // Example: a starting alpha of 0.8 and a lerp of 0.5 give 0.4.
        _color.a = Mathf.Lerp(0f, _initAlpha, lerp);
        _material.SetColor(_nameColor, _color);
    }

    public void UpdatePos(Vector3 posOfAnimal, Vector3 playerPos)
    {
        _lineRenderer.SetPosition(0, posOfAnimal + Vector3.up);
        _lineRenderer.SetPosition(1, playerPos + Vector3.up);
    }

    private void Update()
    {
    }
}
