/*
 * Drives a three-bone rope mesh between two fishing rod points and shows its health by color. Each
 * LateUpdate puts the end bones on the rod transforms and the middle bone halfway between them,
 * sagging it by up to 0.7 units scaled by _blend while the rope is enabled. DownCurve and UpCurve
 * move _blend toward 1 or 0 over one second. Update tints the material from grey at full HP to red
 * at zero, and resets HP to full whenever the rope is disabled.
 */
using UnityEngine;

public class Rope : MonoBehaviour
{
    Vector3 _clampRed = new Vector3(0.67f, 0f, 0f);
    Vector3 _clampGrey = new Vector3(0.1f, 0.1f, 0.1f);
    /// <summary>
    /// Clamped to the range 0 to 1; at 1 the middle bone sags the full 0.7 units, and at 0 the rope
    /// runs straight.
    /// </summary>
    float _blend = 1f;

    [Header("FishingRod")]
    [SerializeField] Transform _fishingRodStart;
    [SerializeField] Transform _fishingRodEnd;

    [Header("Rope")]
    [SerializeField] Transform _ropeStart;
    [SerializeField] Transform _ropeEnd;
    [SerializeField] Transform _ropeMid;
    [SerializeField] SkinnedMeshRenderer _meshRendererRope;

    public AnimationCurve Curve;
    GameObject _begin;
    GameObject _end;

    const float _maxhp = 100;
    bool _isEnabled;
    int _children;

    public float HP { get; private set; }

    private void Awake()
    {
        HP = _maxhp;
    }

    private void Update()
    {
        UpdateColor();    
    }

    void LateUpdate()
    {
        UpdateMeshPosition();
    }

    public void Restart()
    {
        HP = _maxhp;
    }

    public void DealDamage(float damage)
    {
        // Scaled by Time.deltaTime, so the damage is a per-second rate when called every frame; 20
        // per second empties 100 HP in 5 seconds.
        HP -= damage * Time.deltaTime;
        HP = Mathf.Clamp(HP, 0, _maxhp);
    }

    public void Heal(float healAmount)
    {
        HP += healAmount * Time.deltaTime;
        HP = Mathf.Clamp(HP, 0, _maxhp);
    }

    public void DownCurve()
    {
        _blend += Time.deltaTime;
        _blend = Mathf.Clamp(_blend, 0, 1);
    }

    public void UpCurve()
    {
        _blend -= Time.deltaTime;
        _blend = Mathf.Clamp(_blend, 0, 1);
    }

    public void TurnOnRope(bool b)
    {
        _isEnabled = b;
    }

    public bool IsDead()
    {
        if (HP <= 0)
        {
            return true;
        }

        return false;
    }

    void UpdateColor()
    {
        // While the rope is disabled, HP is forced back to full every frame, so damage counts only
        // while it is enabled.
        if (!_isEnabled) HP = _maxhp;

        // At 50 HP blend is 0.5, which gives a color of (0.9, 0.4, 0.4) and shader minimums of
        // (0.385, 0.05, 0.05).
        float blend = HP / _maxhp;
        Color ropeColor = Color.Lerp(Color.red, new Color(0.8f, 0.8f, 0.8f), blend);
        Material mat = _meshRendererRope.material;

        Vector3 minColor = Vector3.Lerp(_clampRed, _clampGrey, blend);

        mat.SetColor("_Color", ropeColor);
        mat.SetFloat("_MinR", minColor.x);
        mat.SetFloat("_MinG", minColor.y);
        mat.SetFloat("_MinB", minColor.z);

        _meshRendererRope.material = mat;
    }

    void UpdateMeshPosition()
    {
        _ropeStart.position = _fishingRodStart.position;
        _ropeEnd.position = _fishingRodEnd.position;
        // The midpoint is taken before the sag is applied, so the sag is always measured from the
        // straight line between the rod points.
        _ropeMid.position = Vector3.Lerp(_ropeStart.position, _ropeEnd.position, .5f);

        if(_isEnabled)
        {
            _ropeMid.position += Vector3.down * 0.7f * _blend;
        }

        // Each bone's up axis points along the rope toward the end; the end bone copies the middle
        // bone's direction and is then turned 180 degrees about its own Z axis.
        _ropeStart.up = (_ropeEnd.position - _ropeStart.position).normalized;
        _ropeMid.up = (_ropeEnd.position - _ropeMid.position).normalized;
        _ropeEnd.up = _ropeMid.up;
        _ropeEnd.Rotate(new Vector3(0, 0, 180), Space.Self);
    }

    void BasicXZCaluculationXZPointsLine(float modificator)
    {
        _begin.transform.position = _fishingRodStart.transform.position;
        _end.transform.position = _fishingRodEnd.transform.position;

        Vector3 segmentStep = (_end.transform.position - _begin.transform.position) / (transform.childCount - 1);

        for (int i = 1; i < transform.childCount - 1; i++)
        {
            Vector3 tPos = _begin.transform.position + (i * segmentStep);
            float disBetweenPoints = Vector3.Distance(_fishingRodEnd.transform.position, _fishingRodStart.transform.position);
            float distance = Vector3.Distance(transform.GetChild(i).transform.position, _fishingRodEnd.transform.position) / disBetweenPoints;
            float curveVal = Curve.Evaluate(distance);

            transform.GetChild(i).transform.position = tPos + (Vector3.down * .75f) * modificator * curveVal;
        }
    }
}
