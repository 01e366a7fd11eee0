/*
 * Spreads CustomAIPath graph-restriction updates over 100 buckets, running one bucket per frame
 * once SaveFileManager's delayed after-loading event has fired. AddAnimal puts each restricted
 * animal into the least filled bucket. It keeps the AIAnimal2_0 and its CustomAIPath under the
 * same key in two parallel dictionaries, so RemoveAnimal can drop both. Awake builds all the
 * buckets, so it must run before any add or remove.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * Idea is simple, each frame we update only one of 100 groups of Animals,
 * so each group will be updated every 100 frames,
 * It's far better than using reqular update with every og animals!
 */
public class TimeSlicerAnimals : MonoBehaviour
{
	private Dictionary<int, List<AIAnimal2_0>> _idAnimals  = new Dictionary<int, List<AIAnimal2_0>>();
	private Dictionary<int, List<CustomAIPath>> _idAIPaths = new Dictionary<int, List<CustomAIPath>>();

	private bool _active;

	[SerializeField]
	private bool _enableDebug = false;
	[SerializeField, TextArea(3, 50)]
	private string _debug;

	public static TimeSlicerAnimals Instance;
	private const int _howManyGroups = 100;
	private int _groupsIterator;

	void Awake()
	{
		Instance = this;
		InitAnimalsGroups();
	}

	private void Start()
	{
		SaveFileManager.Instance.OnDelayedAfterLoadingThirtySeconds += () =>
		{
			_active = true;
		};
	}
	void Update()
	{
		if (!_active)
		{
			return;
		}
		if (_enableDebug)
		{
			UpdateDebug();
		}
		UpdateFunctionForGroup(_groupsIterator);
		UpdateIterator();
	}

	public void AddAnimal(AIAnimal2_0 ai)
	{
		if (!ai.GetEnableGraphRestriction)
		{
			return;
		}

		// Starts with no group and a count above any real one. The strict comparison keeps the
		// first smallest group, so with counts 2, 1, 1 group 1 is chosen.
		var keyAndMinValue = new System.ValueTuple<int, float>(-1, 99999f);
		
		for (int i = 0; i < _howManyGroups; i++)
		{
			// An animal already in some group is not added twice.
			if (_idAnimals[i].Contains(ai))
			{
				return;
			}

			var value = _idAnimals[i].Count;
			if (value < keyAndMinValue.Item2)
			{
				keyAndMinValue.Item1 = i;
				keyAndMinValue.Item2 = value;
			}
		}

		if (keyAndMinValue.Item1 == -1)
		{
			Debug.LogError("Time slicer,add Animal: Something went wrong");
			return;
		}

		_idAnimals[keyAndMinValue.Item1].Add(ai);
		_idAIPaths[keyAndMinValue.Item1].Add(ai.GetComponent<CustomAIPath>());
	}

	public void RemoveAnimal(AIAnimal2_0 ai)
	{
		if(!ai.GetEnableGraphRestriction)
		{
			return;
		}

		for (int i = 0; i < _howManyGroups; i++)
		{
			if (_idAnimals[i].Contains(ai))
			{
				_idAnimals[i].Remove(ai);
				_idAIPaths[i].Remove(ai.GetComponent<CustomAIPath>());
				return;
			}
		}
	}

	private void UpdateIterator()
	{
		// After group 99 the iterator wraps to 0, so each group gets a turn every 100 frames.
		_groupsIterator++;
		if (_groupsIterator >= _howManyGroups)
		{
			_groupsIterator = 0;
		}
	}

	private void UpdateDebug()
	{
		int amountOfAllAnimals = 0;
		foreach (var pair in _idAnimals)
		{
			foreach(var animal in pair.Value)
			{
				amountOfAllAnimals++;
			}
		}
		_debug = $"Number of all animals: {amountOfAllAnimals}\n";

		_debug += $"Group iterator: {_groupsIterator} \n";

		// Only the group about to be updated this frame is listed.
		for (int i = 0; i < _idAnimals[_groupsIterator].Count; i++)
		{
			var animal    = _idAnimals[_groupsIterator][i];
			_debug += $"id: {i}, type:{animal.GetType()} \n";
		}
	}

	private void UpdateFunctionForGroup(int id)
	{
		foreach (var path in _idAIPaths[id])
		{
			path.UpdateGraphRestriction();
		}
	}
	private void InitAnimalsGroups()
	{
		for (int i = 0; i < _howManyGroups; i++)
		{
			_idAnimals.Add(i, new List<AIAnimal2_0>());
			_idAIPaths.Add(i, new List<CustomAIPath>());
		}
	}
}
