/*
 * Each frame, regenerates stamina and health by 10 per second while they are below 100; the last
 * step can push a value slightly past 100.
 */
using UnityEngine;

public class AgentExample : MonoBehaviour
{

    private float _stamina;
    private float _health;

    private const float _staminaReg = 10;
    private const float _healthReg = 10;

    void Update()
    {
        if(_stamina < 100)
        {
            _stamina += Time.deltaTime * _staminaReg;
        }
        if (_health < 100)
        {
            _health += Time.deltaTime * _healthReg;
        }
    }
}
