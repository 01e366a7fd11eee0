/*
 * Item that switches between a folded and a built model. Build checks for obstacles, snaps the
 * item to the terrain, shows the built model and collider, calls InitializeStatic and plays a
 * random use sound; if the check fails, the player speaks a refusal line instead. Disassemble
 * folds the item again and calls InitializeDropped without any check. The built state is kept only
 * in the built model's active flag, and subclasses drive it through the protected methods.
 */
using UnityEngine;

public class PlaceableItem : Item
{
    //====================================================================================
    [SerializeField]
    LayerMask m_ObstacleLayerMask = new LayerMask();

    [Header("Placement")]
    [SerializeField]
    float m_fObstacleDetectionRange = 1.5f;
    //====================================================================================
    [SerializeField]
    AudioClip[] m_UseSounds = null;  

    //====================================================================================
    [Header("Folded/Built states")]
    [SerializeField]
    GameObject m_FoldedModel = null;

    [SerializeField]
    protected GameObject m_BuiltModel = null;

    [SerializeField]
    protected Collider m_BuiltCollider = null;
    //====================================================================================
    protected override void Awake()
    {
        base.Awake();

        // Items start folded. The folded model keeps whatever active state the prefab gives it.
        m_BuiltModel.SetActive(false);
        m_BuiltCollider.enabled = false;
    }
    //------------------------------------------------------------------------------------
    protected void Build()
    {
        if(CheckForObstacles())
        {
            AlignToGround();
            SetBuilt(true);

            InitializeStatic();

            // Audio
            Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot( m_UseSounds[Random.Range(0, m_UseSounds.Length)] );
        }
        else
        {
            // The item is left unchanged, neither aligned nor built.
            Player.Instance.SpeakAbility.Speak("CannotPlaceHere_Generic");
        }
    }
    //------------------------------------------------------------------------------------
    protected void Disassemble()
    {
        SetBuilt(false);

        InitializeDropped();

        // Audio
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot( m_UseSounds[Random.Range(0, m_UseSounds.Length)] );
    }
    //------------------------------------------------------------------------------------
    protected void SetBuilt( bool b )
    {
        m_BuiltModel.SetActive(b);
        m_BuiltCollider.enabled = b;
        m_FoldedModel.SetActive(!b);
    }
    //------------------------------------------------------------------------------------
    protected bool IsBuilt()
    {
        // SetBuilt sets this flag, so it stays in step with the collider and the folded model.
        return m_BuiltModel.activeSelf;
    }

    //------------------------------------------------------------------------------------
    bool CheckForObstacles() // Check that overlapping this item won't hit any other objects
    {
        Collider[] hits = Physics.OverlapSphere(transform.position, m_fObstacleDetectionRange, m_ObstacleLayerMask, QueryTriggerInteraction.Ignore);

        // The check passes only with exactly one collider in range on the obstacle mask. Zero
        // colliders fails just as two or more do.
        return hits.Length == 1;
    }
    //------------------------------------------------------------------------------------
    void AlignToGround()
    {
        // Makes sure the item is attached to terrain perpendicularly 
        RaycastHit[] hits = Physics.RaycastAll( transform.position + Vector3.up, Vector3.down, 2f, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Collide);

        // The ray runs from one unit above the item to one unit below it. With no terrain in that
        // span, the item is only stood upright and keeps its position.
        if(hits.Length == 0) // No terrain
        {
            transform.up = Vector3.up;
            return;
        }

        RaycastHit closestHit = Utils.GetClosestRaycastHit(ref hits);

        // The item is tilted to the nearest terrain hit's normal and moved onto that point.
        transform.up = closestHit.normal;
        transform.position = closestHit.point;
    }
    //------------------------------------------------------------------------------------
}
