using System;
using DigitalRuby.WeatherMaker;
using UnityEngine.StandIn;
using Xunit;
using WeatherType = WeatherForecast.WeatherType;

public class TimeWeatherTests
{
	class Listener : ITimeHasChangedListener
	{
		public int Calls;
		public void TimeHasChanged(DateTime date) { Calls++; }
	}

	// Normal time runs 60 game seconds a second and tells its listeners each tick; midnight with periods
	// unblocked starts the next period (the next year after the last), rolls its weather, and the rain
	// it brings wets the ground. Stepping back from the first period gives the previous year's last.
	[Fact]
	public void TimePassesAndMidnightStartsTheNextPeriod()
	{
		GameScene.Open();
		TimeController time = GameScene.Time;
		var listener = new Listener();
		time.SubscribeTimeHasChangedListener(listener);
		time.SetTimePassMode(TimePassMode.Normal);
		DateTime start = time.CurrentDate;
		GameScene.Frames(60);
		Assert.Equal(60.0, (time.CurrentDate - start).TotalSeconds, 1);
		Assert.Equal(60, listener.Calls);

		SceneData.Set(GameScene.Periods[0], "_niceWeather", new WeatherType[0]);
		SceneData.Set(GameScene.Periods[0], "_badWeather", new[] { WeatherType.Rain });
		((WeatherMakerProfileScript)SceneData.Get(WeatherForecast.Instance, "_rain")).RainIntensity = 1f;
		time.BlockTimePeriods(false);
		time.SetTimePeriod(11, 23, 1950, 59);
		GameScene.Frames(120);
		Assert.Equal(0, time.CurrentTimePeriodID);
		Assert.Equal(new DateTime(1951, 1, 1, 0, 1, 0), time.CurrentDate, TimeSpan.FromSeconds(1));
		Assert.Equal(GameScene.Periods[0].EnviroDay, EnviroManager.Instance.DayOfYear);
		Assert.Equal(WeatherType.Rain, WeatherForecast.Instance.CurrentWeatherType);
		Assert.True(EnviroManager.Instance.Wetness > 0.04f);
		DateTime sunrise = time.GetDateOfNextSunrise(), sunset = time.GetDateOfNextSunset();
		Assert.InRange(sunrise, time.CurrentDate, time.CurrentDate.AddDays(1));
		Assert.InRange(sunset, sunrise, time.CurrentDate.AddDays(1));
		Assert.Empty(Engine.Exceptions);

		time.ForceTimePeriodChange(-1);
		Assert.Equal(11, time.CurrentTimePeriodID);
		Assert.Equal(new DateTime(1950, 12, 1), time.CurrentDate.Date);
	}

	// The date set back a day with periods unblocked stays as set, in its period.
	[Fact]
	public void DateSetBackKeepsItsPeriod()
	{
		GameScene.Open();
		TimeController time = GameScene.Time;
		time.BlockTimePeriods(false);
		time.SetTimePeriod(5, 10, 1950);
		time.SetCurrentDate(new DateTime(1950, 5, 31, 22, 0, 0));
		Assert.Equal(5, time.CurrentTimePeriodID);
		Assert.Equal(new DateTime(1950, 5, 31, 22, 0, 0), time.CurrentDate);
		Assert.Empty(Engine.Exceptions);
	}
}
