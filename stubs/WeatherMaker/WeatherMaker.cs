// Stand-in for the Weather Maker package: its manager scripts, profiles and the day/night cycle.
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
	public class WeatherMakerScript : MonoBehaviour { }
	public class WeatherMakerProfileScript : ScriptableObject { }
	public class WeatherMakerDayNightCycleManagerScript : MonoBehaviour { }
	public class WeatherMakerCelestialObjectScript : MonoBehaviour { }
	public class WeatherMakerFallingParticleScript3D : MonoBehaviour { }
	public class WeatherMakerWindScript : MonoBehaviour { }
	public class WeatherMakerWeatherZoneScript : MonoBehaviour { }
	public class WeatherMakerNullZoneScript : MonoBehaviour { }
	public class WeatherMakerSkyManagerScript : MonoBehaviour { }
	public class WeatherMakerLoopingAudioSource { }
	public class WeatherMakerFullScreenCloudsScript : MonoBehaviour { }
	public class WeatherMakerAudioManagerScript : MonoBehaviour { }
	public class WeatherMakerPrecipitationManagerScript : MonoBehaviour { }
	public class WeatherMakerLightManagerScript : MonoBehaviour { }
	public struct RangeOfFloats { }
	public static class WeatherMakerUtils { }
}
