/*
 * Bell that the interaction system can use: its single "Use" interaction plays one randomly chosen
 * ring clip through the attached AudioSource.
 */
using System.Collections.Generic;
using UnityEngine;

public class BarCallBell : MonoBehaviour, IInteractive
{
    [SerializeField]
    private AudioClip[] m_RingClips;


    private AudioSource m_AS;


    void Start()
    {
        m_AS = GetComponent<AudioSource>();
    }

    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Use", this.gameObject, Ring));
    }

    public void Ring(float fDelay)
    {
        // Invoke is called by method name, so after fDelay seconds it runs the parameterless Ring
        // overload.
        Invoke("Ring", fDelay);
    }
    public void Ring()
    {
        // The integer Random.Range excludes its upper bound, so the index is always within the
        // array.
        m_AS.PlayOneShot(m_RingClips[Random.Range(0, m_RingClips.Length)]);
    }
}
