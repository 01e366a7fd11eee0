/*
 * Melee tool whose strike, run through OnScytheStrike, cuts crops in an arc in front of the
 * holder, damages AI through a DamageDealerToAI, and hits hand-placed destructibles within the
 * slash radius. The damage dealer, crop manager, camera and audio source are set in OnEquipped, so
 * strikes and sounds rely on the item having been equipped. A crop cut or destructible hit sets
 * ShouldUseDamage, but a hit on AI alone does not.
 */
using UnityEngine;

public class Scythe : Item
{
    [SerializeField] private float m_fSlashAngle = 180.0f;
    [SerializeField] private float m_fSlashRadius = 1.5f;
    [SerializeField] private float m_fStrikeDamage = 10.0f;
    [SerializeField] private GameObject _fleshHitFX;
    [SerializeField] private Transform _blade;

    [SerializeField] private AudioClip[] m_StrikeSounds;

    [SerializeField] private LayerMask m_DamageLayerMask;

    private DamageDealerToAI _damageDealer { get; set; }
    private Vector3 m_vSlashArcOrigin = Vector3.zero;
    private Vector3 m_vSlashArcForward = Vector3.forward;
    private AudioSource m_AS;
    private CropManager m_CropManager;
    private Camera m_Camera;
    
    protected override void Start()
    {
        base.Start();
    }

    #region ITEM INTERFACE
    public override void OnEquipped()
    {
        base.OnEquipped();

        m_CropManager = CropManager.GetInstance();
        m_Camera = CameraController.Instance.GetComponent<Camera>();
        m_AS = GetComponentInChildren<AudioSource>();

        // Created on the first equip and reused afterwards; the damage is cast to int, so 10.0
        // becomes 10.
        if (_damageDealer == null)
        {
            _damageDealer = new DamageDealerToAI(transform, m_fSlashRadius, (int)m_fStrikeDamage, AIHealth.Mode.MeleeWeapon, -1, m_fSlashAngle);
        }
    }

    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();

        GUIKnowledgeBase.Instance.TryToShowTopic("CuttingDownCrops");
    }
    #endregion

    public void OnScytheStrike()
    {
        if (IsStrikeCorrect())
        {
            m_vSlashArcOrigin = transform.position;
            m_vSlashArcForward = MyItemHolder.transform.forward;
            // Flattening the forward vector keeps the cut arc horizontal regardless of where the
            // holder is looking.
            m_vSlashArcForward.y = 0.0f;
            m_vSlashArcForward.Normalize();

            bool bDamagedSomething = m_CropManager.OnCutDownArc(m_vSlashArcOrigin, m_vSlashArcForward, m_fSlashAngle, m_fSlashRadius);


            Collider[] contacts;
            // The flesh-hit effect spawns at the blade, is parented to DynamicsHolder while
            // keeping its world position, and is removed after 4 seconds.
            if (_damageDealer.DealDamageToAI(out contacts))
            {
                var fx = Instantiate(_fleshHitFX);
                fx.transform.position = _blade.position;
                fx.transform.SetParent(DynamicsHolder.Instance.transform, true);
                fx.AddComponent<AutoDestruct>().SetLifetime(4);
            }

            // Check for destructible objects
            Collider[] cResults = Physics.OverlapSphere(transform.position, m_fSlashRadius, m_DamageLayerMask, QueryTriggerInteraction.Ignore);
            foreach (Collider c in cResults)
            {
                // Check the angle is close-ish to front-facing
                Vector3 vDif = c.transform.position - transform.position;
                // Height is dropped so the angle below is measured in the horizontal plane.
                vDif.y = 0;

                HandPlacedDestructible hoe = c.GetComponent<HandPlacedDestructible>();
                if (hoe == null)
                {
                    hoe = c.GetComponentInParent<HandPlacedDestructible>();
                }
                // A collider's HandPlacedDestructible may sit on the collider or a parent.
                // Vector3.Angle never exceeds 180, so with the default slash angle every
                // destructible in the radius is hit.
                if (hoe != null && Vector3.Angle(vDif.normalized, MyItemHolder.transform.forward) <= m_fSlashAngle)
                {
                    hoe.OnStruckBy(this);
                    bDamagedSomething = true;
                }
            }

            if (bDamagedSomething)
            {
                ShouldUseDamage = true;
            }
        }
    }
    /// <summary>
    /// Draws the slash radius in the editor.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, m_fSlashRadius);
    }

    public void OnScytheSound()
    {
        if (IsStrikeCorrect())
        {
            m_AS.PlayOneShot(m_StrikeSounds[Random.Range(0, m_StrikeSounds.Length)]);
        }
    }

    private bool IsStrikeCorrect()
    {
        return true;
    }
}
