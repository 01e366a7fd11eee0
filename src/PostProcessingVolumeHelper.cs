using UnityEngine;

// To set static data needed for smooth lerping volumes
public class PostProcessingVolumeHelper : MonoBehaviour
{
    // Opt
    [Header("WeatherMaker's sunshafts mul to use when using this volume")]
    public float m_fSunshaftsMultiplier = 5f;
}
