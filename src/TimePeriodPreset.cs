/*
 * Holds the settings for one time period as a ScriptableObject asset: a season, a fixed
 * astronomical date for the sky, an Enviro day, weather pools and odds, temperature and snow
 * ranges, and whether plowing is possible. TimeController picks a preset by period index, reads
 * its astronomical date, and passes the preset on to EnviroManager and WeatherForecast.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TimePeriodPreset", menuName = "TimePeriodPresets/Default")]
public class TimePeriodPreset : ScriptableObject
{
    public enum Season
    {
        SPRING,
        SUMMER,
        AUTUMN,
        WINTER
    }

    [Header("Season")]
    [SerializeField]
    private Season _periodSeason;
    public Season PeriodSeason 
    {
        get
        {
            return _periodSeason;
        }
    }

    /// <summary>
    /// Day, month and year have to form a valid date, since SetTimePeriod builds a DateTime from
    /// them.
    /// </summary>
    [Header("This date will be set as astronomical date.")]
    [Tooltip("So the sun goes along a proper arc and the moon looks good enough.")]
    [SerializeField]
    private int m_iAstroDate_Day = 1;
    [SerializeField]
    private int m_iAstroDate_Month = 6;
    [SerializeField]
    private int m_iAstroDate_Year = 1955;

    public int AstroYear
    {
        get { return m_iAstroDate_Year; }
    }

    public int AstroMonth
    {
        get { return m_iAstroDate_Month; }
    }

    public int AstroDay
    {
        get { return m_iAstroDate_Day; }
    }

    [Header("This day will be set at EnviroManager when this period is entered.")]
    [Tooltip("0 to 365")]
    [SerializeField]
    private int m_iEnviroDay = 0;

    public int EnviroDay
    { get { return m_iEnviroDay; } }

    [Header("Applicable weather types during this period.")]
    [SerializeField]
    private WeatherForecast.WeatherType m_BaseWeatherType;
    [SerializeField]
    private WeatherForecast.WeatherType[] _niceWeather;
    [SerializeField]
    private WeatherForecast.WeatherType[] _badWeather;

    /// <summary>
    /// A fraction from 0 to 1, exposed through GetChanceForBadWeather.
    /// </summary>
    [Range(0, 1)]
    [SerializeField]
    private float _chanceForBadWeather = 0.5f;

    [Header("Min/Max day temperature (Celcius).")]
    [SerializeField]
    private int m_iTemperatureDayMin = 0;
    [SerializeField]
    private int m_iTemperatureDayMax = 30;

    /// <summary>
    /// Unity's integer Random.Range excludes the maximum, so the defaults 0 and 30 give values from
    /// 0 to 29.
    /// </summary>
    public int RandomDayTemperature()
    {
        return Random.Range(m_iTemperatureDayMin, m_iTemperatureDayMax);
    }

    [Header("Min/Max night temperature (Celcius).")]
    [SerializeField]
    private int m_iTemperatureNightMin = -5;
    [SerializeField]
    private int m_iTemperatureNightMax = 5;

    /// <summary>
    /// Uses the same integer range, so the defaults -5 and 5 give values from -5 to 4.
    /// </summary>
    public int RandomNightTemperature()
    {
        return Random.Range(m_iTemperatureNightMin, m_iTemperatureNightMax);
    }

    [Header("Min/Max snowness (0-1) for Enviro and Global snow")]
    [SerializeField]
    private float m_fSnownessMin = 0.0f;
    [SerializeField]
    private float m_fSnownessMax = 0.0f;

    public float MinSnowness
    {
        get { return m_fSnownessMin; }
    }

    public float MaxSnowness
    {
        get { return m_fSnownessMax; }
    }

    [Header("Sometimes ground is too hard to be plown")]
    [SerializeField]
    private bool m_bPlowingPossible = true;

    public bool IsPlowingPossible
    {
        get { return m_bPlowingPossible; }
    }

    public WeatherForecast.WeatherType BaseWeatherType
    {
        get
        {
            return m_BaseWeatherType;
        }
    }

    public float GetChanceForBadWeather
    {
        get
        {
            return _chanceForBadWeather;
        }
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, so repeated calls add the entries again;
    /// both weather arrays have to be assigned in the asset.
    /// </summary>
    public void FillNiceWeatherTypes(List<WeatherForecast.WeatherType> types)
    {
        for(int i = 0; i < _niceWeather.Length; i++)
        {
            types.Add(_niceWeather[i]);
        }
    }

    public void FillBadWeatherTypes(List<WeatherForecast.WeatherType> types)
    {
        for (int i = 0; i < _badWeather.Length; i++)
        {
            types.Add(_badWeather[i]);
        }
    }
}
