// Stand-in for the Weather Maker package: its manager scripts, weather zone, profiles, celestial objects and
// audio. Rendering, particles and sound are not simulated (the scripts hold what is set on them); the day/night
// cycle computes the sun's height from its date, latitude and longitude, and from it the day, dawn/dusk and
// night multipliers; the precipitation manager moves the rain's intensity to the weather zone's profile.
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
		/// <summary>Intensity of the rain this weather brings, 0 to 1 (none for dry or snowy weather).</summary>
		public float RainIntensity;
	}

	/// <summary>A zone that holds a weather profile and the times of its transitions: once both the transition
	/// and the hold have run out, a new transition to the profile starts, then a hold.</summary>
	public class WeatherMakerWeatherZoneScript : MonoBehaviour
	{
		public WeatherMakerProfileScript SingleProfile;
		public RangeOfFloats TransitionDuration = new RangeOfFloats(60f, 120f);
		public RangeOfFloats HoldDuration = new RangeOfFloats(600f, 1200f);
		public float secondsRemainingHold;
		public float secondsRemainingTransition;

		void Update()
		{
			if (secondsRemainingTransition > 0f)
			{
				secondsRemainingTransition = Mathf.Max(0f, secondsRemainingTransition - Time.deltaTime);
			}
			else if (secondsRemainingHold > 0f)
			{
				secondsRemainingHold -= Time.deltaTime;
			}
			else
			{
				secondsRemainingTransition = UnityEngine.Random.Range(TransitionDuration.Minimum, TransitionDuration.Maximum);
				secondsRemainingHold = UnityEngine.Random.Range(HoldDuration.Minimum, HoldDuration.Maximum);
			}
		}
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
			foreach (WeatherMakerCelestialObjectScript celestial in FindObjectsOfType<WeatherMakerCelestialObjectScript>())
			{
				if (celestial.IsSun) return celestial;
			}
			return null;
		}
	}

	public class WeatherMakerFallingParticleScript3D : MonoBehaviour
	{
		/// <summary>Intensity of the precipitation, 0 to 1.</summary>
		public float Intensity;
	}

	/// <summary>Moves the intensity of its child "Rain" to the rain of the weather zone's profile over the zone's
	/// transition.</summary>
	public class WeatherMakerPrecipitationManagerScript : MonoBehaviour
	{
		void Update()
		{
			WeatherMakerWeatherZoneScript zone = FindObjectOfType<WeatherMakerWeatherZoneScript>();
			Transform rain = transform.Find("Rain");
			// Both times out: the zone starts its transition to the profile first.
			if (zone == null || zone.SingleProfile == null || rain == null || (zone.secondsRemainingTransition <= 0f && zone.secondsRemainingHold <= 0f)) return;
			WeatherMakerFallingParticleScript3D script = rain.GetComponent<WeatherMakerFallingParticleScript3D>();
			float t = zone.secondsRemainingTransition > 0f ? Mathf.Clamp01(Time.deltaTime / zone.secondsRemainingTransition) : 1f;
			script.Intensity = Mathf.Lerp(script.Intensity, zone.SingleProfile.RainIntensity, t);
		}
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
