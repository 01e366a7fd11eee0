using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class PaintBrush : Item
{
    //====================================================================================
    // Configurable
    [SerializeField] 
    private Paintable.PaintMode m_iPaintMode = Paintable.PaintMode.White;

    [SerializeField] 
    private Color m_cStrikeFXColor = Color.white;
    
    [SerializeField] 
    private GameObject m_StrikeFX = null;
    
    [SerializeField]
    private AudioClip[] m_StrikeSounds = null;  
    
     [SerializeField]
    private LayerMask m_LayerMask;   
    //====================================================================================
    // Needed compponents:
    AudioSource m_AS = null;
    Camera m_Camera = null;
    AudioSource _audioSource = null;
    
    //====================================================================================

    public override Type ItemHoldingBehaviourType => typeof(PaintBrushHoldingBehaviour);

    public override void OnEquipped()
    {
        base.OnEquipped();

        m_Camera = CameraController.Instance.GetComponent<Camera>();
        m_AS = GetComponentInChildren<AudioSource>();
    }

    public override void Use()
    {
        // Ignores new uses while a successful stroke still has its damage pending.
        if (ShouldUseDamage)
            return;

        base.Use();

        // Cleared after the base use so the animation can run and call OnBrushStrike.
        ShouldUseDamage = false; // We need animation to be processed

    }
    //------------------------------------------------------------------------------------
    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();

        // Notify first, not later..what if player sleeps or other event preventing quest from appear would happen..
        GUIKnowledgeBase.Instance.TryToShowTopic( "Painting" );
    }
    //------------------------------------------------------------------------------------
    // Animation event
    public void OnBrushStrike()
    {
        // The hit is written into m_ResultHit only when a paintable is found.
        Paintable pTarget = CheckPaintableCollision( ref m_ResultHit );
        
        if(pTarget != null)
        {
            // Assumes at least one strike sound is set; an empty array would throw here.
            m_AS.PlayOneShot( m_StrikeSounds[Random.Range(0, m_StrikeSounds.Length)] );

            if(m_StrikeFX != null)
            {
                GameObject strike = Instantiate( m_StrikeFX );
                strike.transform.position = m_ResultHit.point;
                // The effect faces away from the surface along the hit normal.
                strike.transform.forward = m_ResultHit.normal;

                var main = strike.GetComponent<ParticleSystem>().main;
                main.startColor = m_cStrikeFXColor;
            }

            // Sound and effect play on every hit, but damage is flagged only if the paint is
            // accepted.
            if(pTarget.Paint( m_iPaintMode ))
            {
                _brushHoldingBehaviour = Player.Instance.GetComponent<PaintBrushHoldingBehaviour>();

                if (_brushHoldingBehaviour)
                {
                    _brushHoldingBehaviour.OnPaint(pTarget);
                    // Consumed by the next Use call through the check at its start.
                    ShouldUseDamage = true;
                }

                
            }
        }
    }
    //------------------------------------------------------------------------------------
    // Custom, individual for each item:
    Paintable CheckPaintableCollision(ref RaycastHit resultHit)
    {
        // Do perform a check
        RaycastHit[] hits = Physics.RaycastAll( CameraController.Instance.transform.position, CameraController.Instance.transform.forward, 2f, m_LayerMask, QueryTriggerInteraction.Ignore);

        if(hits.Length == 0)
        {
            // Do nothing
            return null;
        }
        
        // We may have any number of objects collided. Some of them are paintables (colliders in paintables), 
        // some are not. Which one to choose? The one which is closer to us. Thus if on the way is a non-paintable mesh, ex a protuard
        // collider object,  then we should not paint the closer one! We will not hit beyond our view. That's why we need 2 different functions:

        List<RaycastHit> paintableHits = new List<RaycastHit>();

        foreach(RaycastHit hit in hits)
        {    
            // A collider can belong to a paintable either on itself or on a parent.
            var paintable = hit.collider.GetComponent<Paintable>();

            if(paintable == null)
                paintable = hit.collider.GetComponentInParent<Paintable>();

            if(paintable != null)
                paintableHits.Add(hit);
        }

        if(paintableHits.Count == 0)
            return null;

        // The closest one is picked among all hits, so a closer non-paintable blocks the paintables behind it.
        // Now lets take the closest one from all hits
        RaycastHit closestHit = Utils.GetClosestRaycastHit( ref hits);
    
        // Now lets chek what is the paintable here of the closest collider
        var paintableComp = closestHit.collider.GetComponent<Paintable>();

        if(paintableComp == null)
            paintableComp = closestHit.collider.GetComponentInParent<Paintable>();

        if(paintableComp != null)
        {
            // Floor-capable surfaces are left to flooring and never painted by the brush.
            if(paintableComp.IsFlooringSupported())
                return null; // Brush should not paint floor!

            resultHit = closestHit;
        }
    
        return paintableComp; // Can be null if cant find anything
    }
    //------------------------------------------------------------------------------------
    
    RaycastHit m_ResultHit = new RaycastHit();
    float _radius = 1.2f;
    private PaintBrushHoldingBehaviour _brushHoldingBehaviour;
}
