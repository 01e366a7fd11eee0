/*
 * Once per time period raised by TimeController, rolls disease for farm animals and warns the
 * player about animals near death. Start waits 600 frames before subscribing both checks.
 * DiseaseCheck counts the healthy non-wild animals, splits the count into chickens and all others,
 * and turns each count into a chance against a limit of 70. It then calls MakeSick on each animal
 * of that group. MakeSick fills two counters shared with DiseaseCheck, which shows one message
 * when they are non-zero and then resets them. OldAgeCheck stops at the first non-wild animal
 * whose death is near and schedules a message and a delayed spoken line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class AnimalsDiseaseManager : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Crowding thresholds. At or below these counts the disease chance is zero or negative, and
    /// that group is not rolled.
    /// </summary>
    private const int _chickenLimit = 70, _otherAnimalsLimit = 70;
    
    [Header("Debug")]
    [SerializeField, TextArea(10, 10)]
    private string _debugInfo = "";
    [SerializeField]
    private bool _debugMode;
	
    /// <summary>
    /// Filled by MakeSick during one DiseaseCheck and reset at its end, so they count the
    /// infections of a single period only.
    /// </summary>
    private int _infectedChickens = 0, _infectedOthers = 0;

    /// <summary>
    /// Only for reference in other script
    /// </summary>
    public const float DiseaseLifeExpectency = 4f;
	
    /// <summary>
    /// Value of timer, after which Kaziu will say something about disease
    /// </summary>
    private const float _kaziuSpeechDelay = 40f;
    #endregion
    
	#region Methods
    /// <summary>
    /// Each yield resumes on the next frame, so both handlers attach only after 600 frames. Periods
    /// raised before then are not handled. TimeController.Instance must exist at that point.
    /// </summary>
    private IEnumerator Start()
    {
        for (int i = 0; i < 600; i++)
        {
            yield return 0;
        }
        
        TimeController.Instance.OnNewTimePeriod += DiseaseCheck;
        TimeController.Instance.OnNewTimePeriod += OldAgeCheck;
    }
    
    /// <summary>
    /// Handling disease chance for every animal at the end of day cycle.
    /// </summary>
    private void DiseaseCheck()
	{
        // With animal death turned off in custom mode, nothing is rolled and the counters stay
        // untouched.
        if (!CustomModeManager.Instance.GetAnimalsDying)
            return;
        
        var animalsCount = CheckNumberOfAnimal();
        var animalsCounter = new Dictionary<string, int>() {
                { "Chickens", 0 },
                { "Others", 0 }
            };

        // The counts already exclude sick animals and AIFluffy objects, so the chance depends only
        // on healthy animals.
        foreach (var animal in animalsCount)
        {
            if (animal.Item1 == typeof(AIChickenV2))
            {
                animalsCounter["Chickens"] += animal.Item2;
                continue;
            }
			
            animalsCounter["Others"] += animal.Item2;
        }
        

        // Example: 84 healthy chickens give (84/70 - 1) / 10 = 0.02. At 70 or fewer the chance is
        // at most 0 and the loop is skipped.
        float chance = CalculateDiseaseChance(animalsCounter["Chickens"], _chickenLimit);
        if (chance > 0f)
        {
            // Every active chicken is passed in. MakeSick returns early for those already sick,
            // shown or dead.
            foreach (GameObject go in AnimalsManager.Instance.GetAnimalActiveLists[typeof(AIChickenV2)])
            {
                MakeSick(go, chance, true);
            }
        }
        
        float othersChance = CalculateDiseaseChance(animalsCounter["Others"], _otherAnimalsLimit);
        if (othersChance > 0f)
        {
	        // Empty lists, AIFluffy lists, null first entries, wild types and chickens are
	        // skipped. Wildness is read from the first element only.
	        foreach (var l in AnimalsManager.Instance.GetAnimalActiveLists)
	        {
		        AIAnimal2_0 firstElement;
		        if (CheckFirstElement(l, out firstElement))
			        continue;
		        if (firstElement.IsWild == true)
			        continue;
                
				if (l.Key == typeof(AIChickenV2)) 
					continue;
		        
				foreach (var animal in l.Value)
				{
					MakeSick(animal, othersChance, false);
				}
	        }
        }

        if (_debugMode)
        {
        	_debugInfo = $"Infected chickens: {_infectedChickens}, with chance: {chance}, number of chickens: {animalsCounter["Chickens"]}\n";
        	_debugInfo += $"Infected others: {_infectedOthers}, with chance: {othersChance}, number of others: {animalsCounter["Others"]}";
        }
        
        // One message per period, however many animals fell ill, delayed by half the speech delay
        // (20).
        if (_infectedChickens + _infectedOthers > 0)
            GUIManager.Instance.GUITwitter.ShowLocalizedMessageWithDelay("Animals_Disease", "AnimalDisease", _kaziuSpeechDelay / 2);

        // Resetting here makes the next period count from zero.
        _infectedChickens = 0;
        _infectedOthers = 0;
    }
    
    /// <summary>
    /// Handling age check for every animal at the end of day cycle.
    /// </summary>
    private void OldAgeCheck()
    {
        // Uses the same skip rules as DiseaseCheck. The return after the first near-death animal
        // limits it to at most one message and one speech per period.
        foreach (var entry in AnimalsManager.Instance.GetAnimalActiveLists)
        {
            AIAnimal2_0 firstElement;
            if (CheckFirstElement(entry, out firstElement))
	            continue;
			
            if (firstElement.IsWild == true)
	            continue;
			
            foreach (GameObject go in entry.Value)
            {
                if (go.GetComponent<AIAnimal2_0>().GetIsDeathNear)
                {
                    GUIManager.Instance.GUITwitter.ShowLocalizedMessageWithDelay("Animals_Old", "AnimalDisease", _kaziuSpeechDelay / 2);
                    StartCoroutine(KaziuSpeech("Animals_Old_Talk"));
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Waits 40 seconds of scaled time, then has the player say the line only if not asleep at that
    /// moment. A sleeping player skips the line rather than delaying it.
    /// </summary>
    private IEnumerator KaziuSpeech(string speech)
    {
        yield return new WaitForSeconds(_kaziuSpeechDelay);
        
        var player = Player.Instance;
        if (!player.Physiology.IsSleeping)
        {
            player.SpeakAbility.Speak(speech);
        }
    }

    /// <summary>
    /// The chance grows linearly with the overshoot over the limit. It is 0 at the limit, 0.1 at
    /// twice the limit (140 animals) and negative below the limit. The float cast avoids integer
    /// division.
    /// </summary>
    private float CalculateDiseaseChance(int numberOfAnimals, int animalLimit)
    {
        return ((float)numberOfAnimals / animalLimit - 1) / 10;
    }

    private void MakeSick(GameObject go, float chanceTreshold, bool chicken)
	{
		// AIFluffy objects never get sick.
		if (go.GetComponent<AIFluffy>())
            return;

		AIAnimal2_0 aiAnimalComponent = go.GetComponent<AIAnimal2_0>();
		AIHealth aiHealthComponent = go.GetComponent<AIHealth>();

		// Already sick, shown or dead animals are left as they are and are not counted again.
		if (aiAnimalComponent.GetSick || aiAnimalComponent.GetShowAnimal || aiHealthComponent.StateHealth == AIHealth.HealthState.Dead)
			return;

		float currentChance = RandomizeChance();
        
		if (!chicken)
        {
            // For non-chickens, dirt lowers the roll by up to 0.2 at MaxDirt, which makes
            // infection likelier. Example: a roll of 0.3 at half dirt becomes 0.3 - 0.5/5 = 0.2.
            float dirt = aiAnimalComponent.Dirt / AIAnimal2_0.MaxDirt;
            currentChance -= dirt / 5;
            currentChance = Mathf.Clamp01(currentChance);
        }

        // Capping the threshold at 0.5 means a clean animal or chicken is infected with at most a
        // 50% chance, however large the herd.
        chanceTreshold = Mathf.Clamp(chanceTreshold, float.MinValue, 0.5f);
        
        if (currentChance < chanceTreshold)
        {
	        if (chicken)
                _infectedChickens++;
            else
                _infectedOthers++;

            aiAnimalComponent.SetSick = true;
            // Sick animals have at most 4 days to live
            if (aiAnimalComponent.GetCurrentLifeExpectancy > DiseaseLifeExpectency)
                aiAnimalComponent.SetCurrentLifeExpcetancy = DiseaseLifeExpectency;
        }
    }

    private List<(Type, int)> CheckNumberOfAnimal()
    {
        List<(Type, int)> typeAmountList = new List<(Type, int)>();

        foreach (var entry in AnimalsManager.Instance.GetAnimalActiveLists)
        {
            AIAnimal2_0 firstElement;
            if (CheckFirstElement(entry, out firstElement))
	            continue;
			
            if (firstElement.IsWild == true)
	            continue;

            int numberOfActives = 0;
            foreach (GameObject go in entry.Value)
            {
                if (go.GetComponent<AIFluffy>() || go.GetComponent<AIAnimal2_0>().GetSick)
                    continue;

                numberOfActives++;
            }
            typeAmountList.Add((entry.Key, numberOfActives));
        }

        return typeAmountList;
    }

    /// <summary>
    /// Returns true when the caller should skip the entry: an empty list, an AIFluffy key, or a
    /// null first object, which is logged as an error. Otherwise it returns false with ai taken
    /// from the first object. ai can still be null if that object lacks an AIAnimal2_0.
    /// </summary>
    private bool CheckFirstElement(KeyValuePair<Type, List<GameObject>> entry, out AIAnimal2_0 ai)
    {
	    bool earlyReturnNoFirstElement = false;
	    ai = null;
	    
	    if (entry.Value.Count == 0)
        {
            earlyReturnNoFirstElement = true;
        }
        else
        {
            if (entry.Key == typeof(AIFluffy))
            {
	            earlyReturnNoFirstElement = true;
            }
            else
            {
                var firstElement = entry.Value[0];
                if (firstElement == null)
                {
                    Debug.LogError($"First element of type: {entry.Key} is null");
                    earlyReturnNoFirstElement = true;
                }
                else
                {
	                ai = firstElement.GetComponent<AIAnimal2_0>();
                }
            }
        }
        
        return earlyReturnNoFirstElement;
	}
    
    /// <summary>
    /// Uniform value between 0 and 1, both ends included.
    /// </summary>
    private float RandomizeChance()
	{
		return UnityEngine.Random.Range(0f, 1f);
	}
    #endregion
}
