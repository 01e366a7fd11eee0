/*
 * Declares a MonoBehaviour whose Start and Update bodies are empty.
 */
using UnityEngine;

public class Bridge : MonoBehaviour
{
    private void Start()
    {

    }

    private void Update()
    {

    }
}
