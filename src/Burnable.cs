/*
 * Offers the player a fire-starting interaction on an object that holds contents, then runs a
 * timed burn. StartFire spawns the fire, tells one content stack that it began, and uses Invoke to
 * schedule the fade-out and the later removal of this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class Burnable : MonoBehaviour, IInteractive
{
    [SerializeField]
    private GameObject m_FirePrefab;
    [SerializeField]
    private float m_fLifeTime = 3f;
    [SerializeField]
    private AudioClip m_acStartClip;
    [SerializeField]
    private string[] m_sFireChildrenToDeactivate;

    /// <summary>
    /// Blocks a second fire until the fade-out clears it.
    /// </summary>
    private bool m_bActive = false;
    private GameObject m_FireSpawn;

    private DynamicItemStack m_DIS;
    private ItemStack m_IS;
    /// <summary>
    /// Chosen once in StartFire, so the finish notification reaches the same stack that got the
    /// start notification.
    /// </summary>
    private bool m_bUseDIS;

    private void Awake()
    {
        m_DIS = GetComponent<DynamicItemStack>();
        m_IS = GetComponent<ItemStack>();
    }

    public void GetInteractions(List<Interaction> list)
    {
        if (m_bActive) return;

        var playerBehaviour = Player.Instance.GetComponent<PortableLightHoldingBehaviour>();

        if (playerBehaviour == null) return;

        if (!playerBehaviour.CanStartFires()) return;

        if (m_DIS && m_DIS.HasAnyContent())
        {
            list.Add(new Interaction("Stove_StartFire", null, this.gameObject, StartFire));
            return;
        }

        if (m_IS && m_IS.HasAnyContent())
        {
            list.Add(new Interaction("Stove_StartFire", null, this.gameObject, StartFire));
        }
    }

    public void StartFire()
    {
        m_bActive = true;
        m_FireSpawn = Instantiate(m_FirePrefab);
        m_FireSpawn.transform.position = this.transform.position;
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_acStartClip);

        // The dynamic stack wins when it has content or when there is no plain stack. For example,
        // an empty dynamic stack next to a plain stack picks the plain one.
        m_bUseDIS = m_DIS && (m_DIS.HasAnyContent() || !m_IS);
        if (m_bUseDIS)
        {
            m_DIS.OnFireStarted();
        }
        else if(m_IS)
        {
            m_IS.OnFireStarted();
        }

        // Invoke calls these methods by their string names, so renaming either method silently
        // stops the call. Removal comes 2 seconds after the fade.
        Invoke("ClearAndFadeOutFire", m_fLifeTime);
        Invoke("AutoDestroyNow", m_fLifeTime + 2f);
    }

    private void ClearAndFadeOutFire()
    {
        foreach (var ps1 in m_FireSpawn.GetComponentsInChildren<ParticleSystem>())
        {
            var em = ps1.emission;
            em.enabled = false;
        }

        foreach (var childName in m_sFireChildrenToDeactivate)
        {
            var child = m_FireSpawn.transform.Find(childName);
            if (child != null)
            {
                child.gameObject.SetActive(false);
            }
        }

        if (m_bUseDIS)
        {
            m_DIS.OnFireFinished();
        }
        else if(m_IS)
        {
            m_IS.OnFireFinished();
        }

        m_FireSpawn.gameObject.AddComponent<AutoDestruct>();
        m_bActive = false;
    }

    private void AutoDestroyNow()
    {
        if (m_DIS && m_DIS.IsPermanent()) return;
        // Removes only this component, not the game object, and only when the dynamic stack does
        // not report itself permanent.
        Destroy(this);
    }
}
