// Stand-in for the solar calculator package (Innovative.SolarCalculator): sunrise and sunset computed for real with the NOAA solar position formulas.
using System;

namespace Innovative.SolarCalculator
{
	/// <summary>Sunrise and sunset of one calendar day at one place on the earth.</summary>
	public class SolarTimes
	{
		// Zenith of the sun's centre at sunrise and sunset: 90 degrees plus refraction and the sun's radius.
		const double SunriseZenith = 90.833;

		readonly DateTime m_date;
		readonly double m_latitude;
		readonly double m_longitude;
		readonly double m_timeZoneHours;

		/// <summary>The day of <paramref name="forDate"/> (its time of day is ignored). The times returned are of the same kind:
		/// a UTC date gives UTC times, a local or unspecified one gives the machine's local time.</summary>
		public SolarTimes(DateTime forDate, double latitude, double longitude)
		{
			m_date = forDate.Date;
			m_latitude = latitude;
			m_longitude = longitude;
			m_timeZoneHours = forDate.Kind == DateTimeKind.Utc ? 0.0 : TimeZoneInfo.Local.GetUtcOffset(forDate).TotalHours;
		}

		public DateTime Sunrise { get { return FromDayFraction(SolarNoonFraction() - SunriseHourAngle() * 4.0 / 1440.0); } }

		public DateTime Sunset { get { return FromDayFraction(SolarNoonFraction() + SunriseHourAngle() * 4.0 / 1440.0); } }

		DateTime FromDayFraction(double fraction)
		{
			return m_date.AddTicks((long)Math.Round(fraction * TimeSpan.TicksPerDay));
		}

		// Solar noon in the time zone of the date, as a fraction of the day.
		double SolarNoonFraction()
		{
			double eqOfTime, decl;
			SolarPosition(out eqOfTime, out decl);
			return (720.0 - 4.0 * m_longitude - eqOfTime + m_timeZoneHours * 60.0) / 1440.0;
		}

		// Hour angle of sunrise in degrees; 0 when the sun stays below the horizon all day, 180 when it stays above.
		double SunriseHourAngle()
		{
			double eqOfTime, decl;
			SolarPosition(out eqOfTime, out decl);
			double lat = Rad(m_latitude);
			double d = Rad(decl);
			double cosHa = Math.Cos(Rad(SunriseZenith)) / (Math.Cos(lat) * Math.Cos(d)) - Math.Tan(lat) * Math.Tan(d);
			if (double.IsNaN(cosHa) || cosHa >= 1.0)
				return 0.0;
			if (cosHa <= -1.0)
				return 180.0;
			return Deg(Math.Acos(cosHa));
		}

		// Equation of time (minutes) and declination (degrees) at local noon of the day.
		void SolarPosition(out double eqOfTime, out double declination)
		{
			// Julian day at local noon.
			double jd = m_date.ToOADate() + 2415018.5 + 0.5 - m_timeZoneHours / 24.0;
			double t = (jd - 2451545.0) / 36525.0;

			double meanLong = Mod360(280.46646 + t * (36000.76983 + t * 0.0003032));
			double meanAnom = 357.52911 + t * (35999.05029 - 0.0001537 * t);
			double ecc = 0.016708634 - t * (0.000042037 + 0.0000001267 * t);

			double m = Rad(meanAnom);
			double centre = Math.Sin(m) * (1.914602 - t * (0.004817 + 0.000014 * t))
				+ Math.Sin(2 * m) * (0.019993 - 0.000101 * t)
				+ Math.Sin(3 * m) * 0.000289;
			double trueLong = meanLong + centre;
			double omega = Rad(125.04 - 1934.136 * t);
			double appLong = trueLong - 0.00569 - 0.00478 * Math.Sin(omega);

			double meanObliq = 23.0 + (26.0 + (21.448 - t * (46.815 + t * (0.00059 - t * 0.001813))) / 60.0) / 60.0;
			double obliq = meanObliq + 0.00256 * Math.Cos(omega);

			declination = Deg(Math.Asin(Math.Sin(Rad(obliq)) * Math.Sin(Rad(appLong))));

			double y = Math.Tan(Rad(obliq) / 2.0);
			y *= y;
			double l0 = Rad(meanLong);
			eqOfTime = 4.0 * Deg(y * Math.Sin(2 * l0)
				- 2 * ecc * Math.Sin(m)
				+ 4 * ecc * y * Math.Sin(m) * Math.Cos(2 * l0)
				- 0.5 * y * y * Math.Sin(4 * l0)
				- 1.25 * ecc * ecc * Math.Sin(2 * m));
		}

		static double Rad(double deg) { return deg * Math.PI / 180.0; }
		static double Deg(double rad) { return rad * 180.0 / Math.PI; }
		static double Mod360(double a) { a %= 360.0; return a < 0 ? a + 360.0 : a; }
	}
}
