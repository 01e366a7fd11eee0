/*
 * Runs a countdown for farming machine prefabs while the player has no current activity
 * (NullActivity); each time it drops below zero it restarts at m_fInterval.
 */
using UnityEngine;

// These scripts should be attached to all of the farming machine prefabs

public class GUIManageFarmingMachine : MonoBehaviour
{
    [SerializeField] private Sprite m_goItemSprite;
    [SerializeField] private float m_fInterval = 1f;

    private float m_fTimer = 0;
    void Start()
    {
        
    }

    void Update()
    {
        UpdateGUI();
    }

    private void UpdateGUI()
    {
        if (!Player.Instance.CompareCurrentActivity(typeof(NullActivity)))
            return;

        m_fTimer -= Time.deltaTime;
        if (m_fTimer < 0)
        {
            m_fTimer = m_fInterval;
        }
        else
        {
            return;
        }

    }
}
