/*
 * Feeds the Character's speed and an angriness value into the Animator every frame. It fires an
 * Idle trigger after periods of standing still and a Hit trigger on contact with another
 * Character. SetTrigger lets callers fire named triggers without repeating the last one.
 */
using UnityEngine;

public class CharacterAnimation : MonoBehaviour
{
    Animator m_AC;
    Character m_Character;
    /// <summary>
    /// The first idle plays after 6 seconds; later ones wait a random 8 to 12 seconds.
    /// </summary>
    float m_fIdleTimer = 6.0f;
    string m_sPreviousTrigger = "";
    public float m_fAngriness = 0;
    public bool m_bAutoIdleCalls = true;
    // Start is called before the first frame update
    void Awake()
    {
        m_AC = GetComponentInChildren<Animator>();
        m_Character = GetComponent<Character>();
    }

    // Update is called once per frame
    void Update()
    {
        m_AC.SetFloat("Speed", m_Character.GetSpeed());
        m_AC.SetFloat("Angriness", m_fAngriness);
        if (m_bAutoIdleCalls)
        {
            // The timer only counts down while nearly still and is not reset on moving, so short
            // stops add up.
            if(m_Character.GetSpeed() <= 0.1f)
            {
                m_fIdleTimer -= Time.deltaTime;
                if (m_fIdleTimer <= 0.0f)
                {
                    m_fIdleTimer = Random.Range(8.0f, 12.0f);
                    m_AC.SetTrigger("Idle");
                }
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.GetComponent<Character>() != null)
        {
            m_AC.SetTrigger("Hit");
        }
    }

    public void SetTrigger(string sTrigger)
    {
        // Only back-to-back repeats are dropped: A, A sends one trigger, while A, B, A sends
        // three. Idle and Hit go straight to the Animator and do not update this record.
        if(sTrigger == m_sPreviousTrigger)
        {
            return;
        }
        m_sPreviousTrigger = sTrigger;
        m_AC.SetTrigger(sTrigger);
    }
}
