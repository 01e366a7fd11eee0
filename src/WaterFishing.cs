/*
 * Runs a fishing spot. A weighted table picks which fish, or fish item, to spawn, and a counter
 * caps how many fish can be caught. Awake builds the cumulative table and fills the counter to
 * _fishLimit, and callers lower it through CatchFish. On each get-up, the counter is refilled once
 * more than 100 days have passed since the last refill, and the season look is re-synced. The
 * season look is also re-synced on every new TimeController period. The spot also hands out random
 * bag contents from two inspector arrays.
 */
using System;

using System.Collections.Generic;
using UnityEngine;

public class WaterFishing : MonoBehaviour, IOnPlayerSleepListener
{
    public float WaterLevel
    {
        get => _waterLevel;
    }

    [SerializeField] private List<RandomObjectProbbability> _fish = new List<RandomObjectProbbability>();
    /// <summary>
    /// Keys are running totals of normalised weights, so weights of 0.2, 0.6 and 0.2 give keys 0.2,
    /// 0.8 and 1.0. Lookups walk them in the dictionary's enumeration order.
    /// </summary>
    private Dictionary<float, RandomObjectProbbability> _fishAndProbability = new Dictionary<float, RandomObjectProbbability>();
    [SerializeField] private float _waterLevel = 103.9f;

    [Header("Setup For Random Bag")]
    [SerializeField] private Ingredient[] _randomItemsInBag;
    [SerializeField] private Ingredient[] _rareRandomItemsInBag;

    [Header("Fish")]
    [SerializeField] private int _fishLimit = 10;
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private MeshRenderer _normalMeshRenderer;
    [SerializeField] private MeshRenderer _winterMeshRenderer;

    private TimeController _timeController;

    /// <summary>
    /// The fish count is refilled only when more whole days than this have passed, checked on
    /// get-up.
    /// </summary>
    private int _daysToRefresh => 100;

    private int _amountOfFishInWater;

    /// <summary>
    /// This stays at the default DateTime until the first refill, so the first check sees a very
    /// large gap and refills.
    /// </summary>
    private DateTime _lastRefreshDate { get; set; }

    public int AmountOfFishWater => _amountOfFishInWater;

 

    private void Awake()
    {
        InitFishAndProbability();
        _amountOfFishInWater = _fishLimit;      
    }

    private void Start()
    {
        _timeController = TimeController.Instance;

        _timeController.OnNewTimePeriod += SyncWithSeason;
        // Applies the current season right away instead of waiting for the next period change.
        SyncWithSeason();
    }

    public GameObject GetRandomFish()
    {
        // With no fish left this returns null. It does not lower the count itself, which is
        // CatchFish's job.
        if(_amountOfFishInWater <= 0)
        {
            return null;
        }
        // The float Range includes both ends, and the first key at or above the roll wins. With
        // keys 0.2, 0.8 and 1.0, a roll of 0.5 picks the second fish.
        float random = UnityEngine.Random.Range(0f, 1f);
        
        foreach (var item in _fishAndProbability)
        {
            if (item.Key >= random)
            {
                return Instantiate(item.Value.FishPrefab);
            }
        }
        return null;
    }

    public GameObject SpawnRandomFishItem()
    {
        if (_amountOfFishInWater <= 0)
        {
            return null;
        }
        float random = UnityEngine.Random.Range(0f, 1f);

        foreach (var item in _fishAndProbability)
        {
            if (item.Key >= random)
            {
                // Same draw as GetRandomFish, but it spawns the item prefab from the fish prefab's
                // Fish component.
                return Instantiate(item.Value.FishPrefab.GetComponent<Fish>().ItemData.ItemPrefab.gameObject);
            }
        }
        return null;
    }

    public void RefreshFishLimit()
    {
        _amountOfFishInWater = _fishLimit;
    }

    public void CatchFish()
    {
        _amountOfFishInWater -= 1;
    }

    /// <summary>
    /// Sums all weights to normalise them, so they need not add up to 1: weights of 0.5 and 0.5
    /// become keys 0.5 and 1.0. A zero-weight entry would repeat the previous key, so it is left
    /// out and can never be picked.
    /// </summary>
    private void InitFishAndProbability()
    {
        float newBase = 0f;
        float[] keys = new float[_fish.Count];

        foreach (var item in _fish)
        {
            newBase = newBase + item.Probability;
        }

        for (int i = 0; i < keys.Length; i++)
        {
            if(i == 0)
            {
                keys[i] = _fish[i].Probability / newBase;
            } else
            {
                keys[i] = keys[i - 1] + _fish[i].Probability / newBase;
            }

            if (_fish[i].Probability > 0f)
                _fishAndProbability.Add(keys[i], _fish[i]);
        }
    }


    private void SyncWithSeason()
    {
        // Without a winter renderer, the spot's look, layer and sound never change with the
        // season.
        if (_winterMeshRenderer)
        {
            // Winter shows the winter mesh and disables every AudioSource on the audio object's
            // GameObject, and other seasons reverse both.
            if (_timeController.CurrentTimePeriod.PeriodSeason == TimePeriodPreset.Season.WINTER)
            {
                gameObject.layer = 11;
                _winterMeshRenderer.enabled = true;
                _normalMeshRenderer.enabled = false;
                if (_audioSource)
                {
                    AudioSource[] audioSources = _audioSource.GetComponents<AudioSource>();

                    foreach (var audioSource in audioSources)
                    {
                        audioSource.enabled = false;
                    }
                }
            }
            else
            {
                gameObject.layer = 4;
                _winterMeshRenderer.enabled = false;
                _normalMeshRenderer.enabled = true;
                if (_audioSource)
                {
                    AudioSource[] audioSources = _audioSource.GetComponents<AudioSource>();

                    foreach (var audioSource in audioSources)
                    {
                        audioSource.enabled = true;
                    }
                }
            }
        }
    }


    public List<Ingredient> ReturnRandomItemsForBag()
    {
        List <Ingredient> items = new List<Ingredient>();

        // The int range 0 to 6 gives a 1 in 7 chance of a single rare item instead of the normal
        // set.
        if(UnityEngine.Random.Range(0, 7) == 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, _rareRandomItemsInBag.Length);
            items.Add(_rareRandomItemsInBag[randomIndex]);
            foreach (var item in items)
            {
                // The achievement unlocks when the rare item's data name contains "Ring".
                if (item._itemData.name.Contains("Ring"))
                {
                    AchievementsManager.Instance.UnlockAchievement(AchievementNames.MyPrecious);
                }
            }
        }
        else
        {
            int count = 3;
            // If there are three or fewer normal items, all of them are returned. Otherwise three
            // distinct ones are drawn by removing each pick from a copy, so with 5 items the
            // indices are drawn from 5, then 4, then 3.
            if(_randomItemsInBag.Length <= count)
            {
                foreach (var item in _randomItemsInBag)
                {
                    items.Add(item);
                }
            }
            else
            {
                List<Ingredient> randomItems;
                randomItems = new List<Ingredient>(_randomItemsInBag);

                for (int i = 0; i < count; i++)
                {
                    int randomNumber = UnityEngine.Random.Range(0, randomItems.Count);
                    items.Add(randomItems[randomNumber]);
                    randomItems.RemoveAt(randomNumber);
                }
            }
        }


        return items;
    }

    /// <summary>
    /// Reports whether the normal bag array has any entries.
    /// </summary>
    public bool ListOfItemsBagIsVaiable()
    {
        return _randomItemsInBag.Length > 0;
    }

    public void OnSleep(bool bInBed)
    {
      
    }

    public void OnGetUp()
    {
        // The refill check runs before the season sync, and both happen once per wake-up.
        CheckRefreshFish();
        SyncWithSeason();
    }

    public void OnSit()
    {
       
    }

    /// <summary>
    /// The (int) cast truncates, so 100.9 days gives 100 and does not refill, while 101 does. The
    /// refill date is stored only when a refill happens.
    /// </summary>
    private void CheckRefreshFish()
    {
        TimeController time = TimeController.Instance;
        double days = (time.CurrentDate - _lastRefreshDate).TotalDays;

        

        if(_daysToRefresh < (int)days)
        {
            _amountOfFishInWater = _fishLimit;
            _lastRefreshDate = time.CurrentDate;
        }
    }

}


/// <summary>
/// One weighted entry in the fish table: a prefab and a weight, which the Range attribute limits to
/// 0 to 1 in the inspector.
/// </summary>
[System.Serializable]
public class RandomObjectProbbability
{
    public GameObject FishPrefab => _fishPrefab;
    [SerializeField] private GameObject _fishPrefab;
    [Range(0f, 1f)]
    [SerializeField] private float _probability;

    public float Probability => _probability;
}
