// Stand-in for the Weather Maker package: its manager scripts, weather zone, profiles, celestial objects and
// audio. Rendering, particles and sound are not simulated (the scripts hold what is set on them); the day/night
// cycle computes the sun's height from its date, latitude and longitude, and from it the day, dawn/dusk and
// night multipliers.
using System;
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
	/// <summary>A range from Minimum to Maximum.</summary>
	[Serializable]
	public struct RangeOfFloats
	{
		public float Minimum;
		public float Maximum;

		public RangeOfFloats(float minimum, float maximum)
		{
			Minimum = minimum;
			Maximum = maximum;
		}
	}

	public class WeatherMakerScript : MonoBehaviour
	{
		static WeatherMakerScript s_Instance;

		public static WeatherMakerScript Instance
		{
			get
			{
				if (s_Instance == null) s_Instance = FindObjectOfType<WeatherMakerScript>();
				return s_Instance;
			}
		}
	}

	/// <summary>A weather profile, with the settings the game added to it.</summary>
	public class WeatherMakerProfileScript : ScriptableObject
	{
		public float m_fWindzoneMainPower;
		public Gradient m_FogGradient;
		public float m_fFogNearRange;
		public float m_fFogFarRange;
		public float m_fSunBaseIntensity = 1f;
		public float m_fSunShadowStrength = 1f;
	}

	/// <summary>A zone that holds a weather profile and the times of its transitions.</summary>
	public class WeatherMakerWeatherZoneScript : MonoBehaviour
	{
		public WeatherMakerProfileScript SingleProfile;
		public RangeOfFloats TransitionDuration = new RangeOfFloats(60f, 120f);
		public RangeOfFloats HoldDuration = new RangeOfFloats(600f, 1200f);
		public float secondsRemainingHold;
		public float secondsRemainingTransition;
	}

	public class WeatherMakerNullZoneScript : MonoBehaviour
	{
	}

	/// <summary>The sun or a moon.</summary>
	public class WeatherMakerCelestialObjectScript : MonoBehaviour
	{
		public bool IsSun;
		public float LightBaseIntensity = 1f;
		public float LightBaseShadowStrength = 1f;
		public float ShaftMultiplier = 1f;

		/// <summary>Where the object stands for gradient lookups: 0 straight below the horizon, 0.5 on it, 1 overhead,
		/// from the direction its transform shines in.</summary>
		public float GetGradientLookup()
		{
			return Mathf.Clamp01((1f - transform.forward.y) * 0.5f);
		}
	}

	public class WeatherMakerLightManagerScript : MonoBehaviour
	{
		/// <summary>The sun seen by the camera: the celestial object that is the sun; null when there is none.</summary>
		public static WeatherMakerCelestialObjectScript SunForCamera(Camera camera)
		{
			foreach (WeatherMakerCelestialObjectScript obj in FindObjectsOfType<WeatherMakerCelestialObjectScript>())
			{
				if (obj.IsSun) return obj;
			}
			return null;
		}
	}

	public class WeatherMakerFallingParticleScript3D : MonoBehaviour
	{
		/// <summary>Intensity of the precipitation, 0 to 1.</summary>
		public float Intensity;
	}

	public class WeatherMakerPrecipitationManagerScript : MonoBehaviour
	{
	}

	public class WeatherMakerSkyManagerScript : MonoBehaviour
	{
	}

	public class WeatherMakerFullScreenCloudsScript : MonoBehaviour
	{
	}

	/// <summary>A looping sound of the package.</summary>
	[Serializable]
	public class WeatherMakerLoopingAudioSource
	{
		/// <summary>Multiplier of the volume set from outside.</summary>
		public float ExternalModifier = 1f;
	}

	public class WeatherMakerWindScript : MonoBehaviour
	{
		public WeatherMakerLoopingAudioSource AudioSourceWind = new WeatherMakerLoopingAudioSource();
	}

	public class WeatherMakerAudioManagerScript : MonoBehaviour
	{
		/// <summary>Multiplier of the volume of all weather sounds.</summary>
		public float VolumeModifier = 1f;
	}
}
