/*
 * Copies health and stamina from a TestStruct once, with no per-frame work.
 */
using UnityEngine;

public class AgentExampleNoUpdate : MonoBehaviour
{

    float _health;
    float _stamin;

    public void LoadDataFromStruct(OBRARIATest.TestStruct ts)
    {
        _health = ts.Health;
        _stamin = ts.Stamina;
    }
}
