/*
 * Limits a harvestable to a daily window of hours: its harvest visual shows only while the current
 * hour lies between the starting and ending hour (both included), the season matches and it has
 * not been harvested. Each Tick counts a timer down and rechecks the hour every two seconds, and
 * the season check also uses the hour window before it shows the harvest objects.
 */
using UnityEngine;

public class HarvestAbleTimed : HarvestAble
{
    [SerializeField]
    private int m_iStartingHour = 9;
    [SerializeField]
    private int m_iEndingHour = 16;

    private float m_fRefreshTimer;

    protected override void Start()
    {
        base.Start();

        // A random first delay of 2 to 3 seconds keeps many instances from rechecking on the same
        // frame.
        m_fRefreshTimer = Random.Range(2f, 3f);

        RefreshByTime();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (SaveFileManager.IsLoading == false && TimeController.Instance && LoadedBySave == false)
        {
            // When not being loaded from a save, a freshly enabled instance starts as already
            // harvested, with its harvest objects hidden.
            _harvested = true;
            SetObjectsHarvest(false);
        }
    }

    public override void Tick()
    {
        base.Tick();

        m_fRefreshTimer -= Time.deltaTime;

        if (m_fRefreshTimer <= 0)
        {
            m_fRefreshTimer = 2;
            RefreshByTime();
        }
    }

    protected override void CheckSeason()
    {
        if (_timeController.CurrentTimePeriod.PeriodSeason != _seasonUpdate)
        {
            this.SetObjectsHarvest(false);

            _harvested = false;
        }
        else if (_timeController.CurrentTimePeriod.PeriodSeason == _seasonUpdate)
        {
            if (_restartEveryDay)
            {
                _harvested = false;
            }

            if (_harvested == false)
            {
                this.SetObjectsHarvest(IsRightTime(_timeController.CurrentDate.Hour));
            }
        }
    }

    private void RefreshByTime()
    {
        if (IsRightTime(_timeController.CurrentDate.Hour))
        {
            if (_harvested == false && _timeController.CurrentTimePeriod.PeriodSeason == _seasonUpdate)
            {
                _visualRepresentationHarvest.SetActive(true);
            }
        }
        else
        {
            _visualRepresentationHarvest.SetActive(false);
        }
    }

    private bool IsRightTime(int iHour)
    {
        // With the defaults 9 and 16, hour 16 still counts and hour 17 does not.
        return iHour >= m_iStartingHour && iHour <= m_iEndingHour;
    }
}
