/*
 * Drives a short-lived fluid droplet that counts down a lifetime and destroys itself at zero. It
 * gets an extra constant downward force each physics step and applies its type's effects on
 * collision. Collisions with the Player are instead switched off for that collider pair.
 */
using UnityEngine;

public class Fluid : MonoBehaviour
{
    public enum Type
    {
        Water,
        Ash,
        Compost,
        Manure,
        Milk,

        _MAX
    }

    public Type m_iType = Type.Water;
    [SerializeField]
    float m_fMaxLifetime = 3f;
    [SerializeField]
    float m_fLifetimeAfterCollision = 1f;
    [SerializeField]
    float m_fGravityMul = 0.6f;
    [SerializeField]
    bool m_bDestroyAfterCollision = false;

    Rigidbody m_RB = null;

    void Awake()
    {
        m_RB = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        m_fMaxLifetime -= Time.deltaTime;
        if (m_fMaxLifetime <= 0)
            Die();
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            // The ignore stays in force for this pair, so later contacts with that player collider
            // raise no further collision callbacks.
            Physics.IgnoreCollision(collision.collider, GetComponent<Collider>(), true);
            return;
        }

        switch (m_iType)
        {
            case Type.Water:
            case Type.Milk:
                // Water and milk cut the remaining lifetime to m_fLifetimeAfterCollision on every
                // hit, so a droplet that keeps bouncing lives that long after its last contact.
                m_fMaxLifetime = m_fLifetimeAfterCollision;
                Flameable fl = collision.collider.GetComponent<Flameable>();
                if (fl != null)
                    fl.ExtinguishTheFire();
                break;
        }

        // NPC notification and animal cleaning happen for every fluid type, not only water and
        // milk.
        AINPC npc = collision.collider.GetComponent<AINPC>();
        if (npc)
        {
            npc.OnFluidContact(m_iType);
        }

        AIAnimal2_0 animal = collision.collider.GetComponent<AIAnimal2_0>();
        if (animal == null)
            animal = collision.collider.GetComponentInParent<AIAnimal2_0>();
        if (animal != null)
        {
            animal.CleanAnimal(50f, false);
        }

        if (m_bDestroyAfterCollision)
        {
            Destroy(gameObject);
        }
    }

    void FixedUpdate()
    {
        // With the default multiplier this is a force of 6 along negative Y, added each physics
        // step.
        m_RB.AddForce(Vector3.down * 10 * m_fGravityMul);
    }

    void Die()
    {
        Destroy(gameObject);
    }

    public void Launch(Vector3 vDir, float fForceMul)
    {
        GetComponent<Rigidbody>().AddForce(vDir * fForceMul * 40f);
    }

    public void Show(bool s)
    {
        GetComponent<Renderer>().enabled = s;
    }
}
