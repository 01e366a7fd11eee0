/*
 * Keeps a list of registered GameObjects and broadcasts sounds to them by distance. OnSound
 * measures each object's distance from the caller and asks Utils.SoundVolumeAt for a volume. When
 * the volume is positive it sends OnSoundReceived with one string joining the sound ID, volume and
 * caller position with '|'. Awake sets the static instance without a duplicate check, so the last
 * one to wake wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeingManager : MonoBehaviour
{
    static BeingManager ms_Instance;
    public static BeingManager GetInstance()
    {
        return ms_Instance;
    }

    void Awake()
    {
        ms_Instance = this;
    }

    /// <summary>
    /// Duplicates are ignored. Destroyed objects are never removed, which is why OnSound checks for
    /// null.
    /// </summary>
    public void Add(GameObject go)
    {
        if (!m_Beings.Contains(go))
            m_Beings.Add(go);
    }

    public void OnSound(string sSoundID, GameObject caller, float fPower)
    {
        Vector3 callerPosition = caller.transform.position;
        foreach (GameObject caughtGO in m_Beings)
        {
            if (caughtGO != null && caughtGO != caller)
            {
                Vector3 offset = caughtGO.transform.position - callerPosition;
                float distance = offset.magnitude;
                float volume = Utils.SoundVolumeAt(distance, fPower);
                if (volume > 0)
                    caughtGO.SendMessage("OnSoundReceived", sSoundID + "|" + volume + "|" + callerPosition, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// No bounds check: an idx outside 0 to GetCount()-1 throws, and an entry may be a destroyed
    /// object.
    /// </summary>
    public GameObject Get(int idx)
    {
        return m_Beings[idx];
    }

    public int GetCount()
    {
        return m_Beings.Count;
    }

    List<GameObject> m_Beings = new List<GameObject>();
}
