/*
 * A hit volume that stays active for one second after Attack, damaging each player or AI NPC it
 * touches at most once per activation; OnDisable clears the hit list so the next Attack can hit
 * them again.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerAttack : MonoBehaviour
{
    private List<GameObject> _damaged { get; set; } = new List<GameObject>(); //Used to make damage only once

    private float _timeLeft;
    private const float _timer = 1f;

    public void Attack()
    {
        _timeLeft = _timer;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        _timeLeft -= Time.deltaTime;

        if (_timeLeft < 0)
            gameObject.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerHealth playerHealth = other.gameObject.GetComponent<PlayerHealth>();
        if (playerHealth && !_damaged.Contains(playerHealth.gameObject))
        {
            _damaged.Add(playerHealth.gameObject);
            // The player takes 40 as a Hit, while an AI NPC below takes 10 as a wild animal
            // strike.
            playerHealth.DealDamage(Health.DamageMode.Hit, 40f); //Damage Value
        }

        AINPC aiNPC = other.gameObject.GetComponent<AINPC>();

        if (aiNPC && !_damaged.Contains(aiNPC.gameObject))
        {
            _damaged.Add(aiNPC.gameObject);
            aiNPC.GetComponent<AIHealth>().DealDamage(10, AIHealth.Mode.WildAnimalStrike, false);
        }
    }

    private void OnDisable()
    {
        _damaged.Clear();
    }
}
