// Stand-in for the Weather Maker package: the day/night cycle manager, which places the sun from date and place
// (standard NOAA solar position formulas), and the night test of its utilities.
using System;
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
	/// <summary>Settings of the day/night cycle.</summary>
	public class WeatherMakerDayNightCycleProfileScript : ScriptableObject
	{
		/// <summary>Seconds between updates of the sky; 0 updates every frame.</summary>
		public float UpdateInterval;
	}

	public class WeatherMakerDayNightCycleManagerScript : MonoBehaviour
	{
		static WeatherMakerDayNightCycleManagerScript s_Instance;

		public static WeatherMakerDayNightCycleManagerScript Instance
		{
			get
			{
				if (s_Instance == null) s_Instance = FindObjectOfType<WeatherMakerDayNightCycleManagerScript>();
				return s_Instance;
			}
		}

		public WeatherMakerDayNightCycleProfileScript DayNightProfile;

		/// <summary>Degrees, north positive.</summary>
		public double Latitude = 52.0;
		/// <summary>Degrees, east positive.</summary>
		public double Longitude = 20.0;
		/// <summary>Offset of the date's clock from UTC.</summary>
		public int TimeZoneOffsetSeconds;

		DateTime m_DateTime = new DateTime(2000, 6, 21, 12, 0, 0, DateTimeKind.Utc);

		/// <summary>The date and time of the sky.</summary>
		public DateTime DateTime
		{
			get { return m_DateTime; }
			set { m_DateTime = value; }
		}

		/// <summary>Height of the sun's centre above the horizon in degrees (negative below it).</summary>
		public float SunElevation
		{
			get { return (float)SunPosition.Elevation(m_DateTime.AddSeconds(-TimeZoneOffsetSeconds), Latitude, Longitude); }
		}

		/// <summary>1 in full day (sun 10 degrees or more above the horizon), fading out as the sun goes down.</summary>
		public float DayMultiplier
		{
			get { return Mathf.Clamp01(SunElevation / 10f); }
		}

		/// <summary>1 with the sun on the horizon, fading out 10 degrees above and below it.</summary>
		public float DawnDuskMultiplier
		{
			get { return Mathf.Clamp01(1f - Mathf.Abs(SunElevation) / 10f); }
		}

		/// <summary>1 in full night (sun 10 degrees or more below the horizon), fading out as the sun comes up.</summary>
		public float NightMultiplier
		{
			get { return Mathf.Clamp01(-SunElevation / 10f); }
		}
	}

	public static class WeatherMakerUtils
	{
		/// <summary>Sun elevation at which its upper edge touches the horizon, refraction included.</summary>
		const float HorizonElevation = -0.833f;

		/// <summary>True between sunset and sunrise: the sun is below the horizon.</summary>
		public static bool IsNight(WeatherMakerDayNightCycleManagerScript dayNight)
		{
			return dayNight.SunElevation < HorizonElevation;
		}
	}

	static class SunPosition
	{
		/// <summary>Elevation of the sun's centre in degrees at a UTC time, without refraction.</summary>
		public static double Elevation(DateTime utc, double latitude, double longitude)
		{
			double jd = utc.ToOADate() + 2415018.5;
			double t = (jd - 2451545.0) / 36525.0;

			double meanLong = (280.46646 + t * (36000.76983 + t * 0.0003032)) % 360.0;
			double meanAnom = Rad(357.52911 + t * (35999.05029 - 0.0001537 * t));
			double ecc = 0.016708634 - t * (0.000042037 + 0.0000001267 * t);
			double centre = Math.Sin(meanAnom) * (1.914602 - t * (0.004817 + 0.000014 * t))
				+ Math.Sin(2 * meanAnom) * (0.019993 - 0.000101 * t)
				+ Math.Sin(3 * meanAnom) * 0.000289;
			double omega = Rad(125.04 - 1934.136 * t);
			double appLong = meanLong + centre - 0.00569 - 0.00478 * Math.Sin(omega);
			double obliq = 23.0 + (26.0 + (21.448 - t * (46.815 + t * (0.00059 - t * 0.001813))) / 60.0) / 60.0
				+ 0.00256 * Math.Cos(omega);
			double decl = Math.Asin(Math.Sin(Rad(obliq)) * Math.Sin(Rad(appLong)));

			double y = Math.Tan(Rad(obliq) / 2.0);
			y *= y;
			double l0 = Rad(meanLong);
			double eqOfTime = 4.0 * Deg(y * Math.Sin(2 * l0) - 2 * ecc * Math.Sin(meanAnom)
				+ 4 * ecc * y * Math.Sin(meanAnom) * Math.Cos(2 * l0)
				- 0.5 * y * y * Math.Sin(4 * l0) - 1.25 * ecc * ecc * Math.Sin(2 * meanAnom));

			double minutes = utc.TimeOfDay.TotalMinutes;
			double trueSolarTime = (minutes + eqOfTime + 4.0 * longitude) % 1440.0;
			if (trueSolarTime < 0) trueSolarTime += 1440.0;
			double hourAngle = trueSolarTime / 4.0 < 0 ? trueSolarTime / 4.0 + 180.0 : trueSolarTime / 4.0 - 180.0;

			double lat = Rad(latitude);
			double cosZenith = Math.Sin(lat) * Math.Sin(decl) + Math.Cos(lat) * Math.Cos(decl) * Math.Cos(Rad(hourAngle));
			cosZenith = Math.Max(-1.0, Math.Min(1.0, cosZenith));
			return 90.0 - Deg(Math.Acos(cosZenith));
		}

		static double Rad(double deg) { return deg * Math.PI / 180.0; }
		static double Deg(double rad) { return rad * 180.0 / Math.PI; }
	}
}
