/*
 * Supplies the "Time" cheat category as a list of name and delegate pairs. The actions toggle the
 * info panel, set the clock to a fixed morning or night, and move time forward by hours or ten
 * minutes through TimeController's current date. Others force a time-period change or set the save
 * manager's in-game time multiplier to 1, 100 or 1000.
 */
using System;
using System.Collections.Generic;

public class TimeCheats : CheatCategory
{
    public override string GetNameOfCategory
    {
        get
        {
            return "Time";
        }
    }

    /// <summary>
    /// Entries are returned in this order, and each label matches the name of its method.
    /// </summary>
    public override List<(string, Action)> ReturnActions()
    {
        List<(string, Action)> result = new List<(string, Action)>();

        result.Add(("ShowInfo", ShowInfo));
        result.Add(("MakeMorning", MakeMorning));
        result.Add(("MakeNight", MakeNight));
        result.Add(("AddMonth", AddMonth));
        result.Add(("AddMonthByAddingHours", AddMonthByAddingHours));
        result.Add(("AddHour", AddHour));
        result.Add(("AddTenMinutes", AddTenMinutes));
        result.Add(("MakeTimeInGameMultiOneTimes", MakeTimeInGameMultiOneTimes));
        result.Add(("MakeTimeInGameMultiHundredTimes", MakeTimeInGameMultiHundredTimes));
        result.Add(("MakeTimeInGameMultiThousandTimes", MakeTimeInGameMultiThousandTimes));

        return result;
    }

    void ShowInfo()
    {
        bool value = GUIManager.Instance.GUIShowInfo.gameObject.activeSelf;
        GUIManager.Instance.GUIShowInfo.gameObject.SetActive(!value);
    }

    /// <summary>
    /// Physiology is switched to tutorial mode before the clock jumps to 08:00 on a fixed calendar
    /// day; MakeNight does the same with 23:00.
    /// </summary>
    void MakeMorning()
    {
        Player.Instance.GetComponent<Physiology>().ChangeMode(PhysiologyMode.tutorial);
        TimeController.Instance.SetCurrentDate(new DateTime(2000, 8, 1, 8, 0, 0));
    }

    void MakeNight()
    {
        Player.Instance.GetComponent<Physiology>().ChangeMode(PhysiologyMode.tutorial);
        TimeController.Instance.SetCurrentDate(new DateTime(2000, 8, 1, 23, 0, 0));
    }

    void AddMonth()
    {
        TimeController.Instance.ForceTimePeriodChange(1);
    }

    /// <summary>
    /// Maxes physiology, switches it to tutorial mode and heals 100, then runs 24 one-hour steps,
    /// one day in total, each set through SetCurrentDate separately.
    /// </summary>
    void AddMonthByAddingHours()
    {
        Physiology physiology = Player.Instance.GetComponent<Physiology>();
        physiology.SetMax();
        physiology.ChangeMode(PhysiologyMode.tutorial);
        Player.Instance.GetComponent<PlayerHealth>().Heal(100);

        for (int index = 0; index < 24; index++)
        {
            AddHour();
        }
    }

    void AddHour()
    {
        // Read, add, then write back; AddHours rolls over the day, so 23:30 becomes 00:30 the next
        // day.
        DateTime date = TimeController.Instance.CurrentDate;
        date = date.AddHours(1);
        TimeController.Instance.SetCurrentDate(date);
    }

    void AddTenMinutes()
    {
        DateTime date = TimeController.Instance.CurrentDate;
        date = date.AddMinutes(10);
        TimeController.Instance.SetCurrentDate(date);
    }

    /// <summary>
    /// These three actions only set the multiplier; they do not change the current date.
    /// </summary>
    void MakeTimeInGameMultiOneTimes()
    {
        SaveFileManager.Instance.SetTimeInGameMulti = 1;
    }

    void MakeTimeInGameMultiHundredTimes()
    {
        SaveFileManager.Instance.SetTimeInGameMulti = 100;
    }

    void MakeTimeInGameMultiThousandTimes()
    {
        SaveFileManager.Instance.SetTimeInGameMulti = 1000;
    }
}
