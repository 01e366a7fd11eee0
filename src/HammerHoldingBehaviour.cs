/*
 * Lets a held hammer repair building parts: each frame it caches the BuildingRepairElement under
 * the crosshair, shows a repair prompt when it is unrepaired and no BuildingActivity is on this
 * object, and calls use while the input is held. CheckAndBuildElement spends one carried item
 * matching a destroyed requirement, repairs a single piece and updates the progress bar; without
 * any such item it names a missing material, at most once every two seconds.
 */
using UnityEngine;

public class HammerHoldingBehaviour : ItemHoldingBehaviour
{
	private BuildingRepairElement _buildingRepairElement;

	private InfoAmountItemsInventory _infoAmountItemsInventory;

	private GUIProgressBar _guiProgressBar;

	private float _timeLeftToTalk;

	private const float _timerToTalk = 2f;

	private void Start()
	{
		_infoAmountItemsInventory = InfoAmountItemsInventory.Instance;
		_guiProgressBar = GUIProgressBar.Instance;
	}

	public override void Update()
	{
		if (CameraController.Instance.AimedAt)
		{
			_buildingRepairElement = CameraController.Instance.AimedAt.GetComponent<BuildingRepairElement>();
		}
		else
		{
			_buildingRepairElement = null;
		}
		if (_buildingRepairElement && !_buildingRepairElement.Repaired && !base.GetComponent<BuildingActivity>())
		{
			GUIInteractions.Instance.ShowLMBAction(true);
			GUIInteractions.Instance.SetupLMBAction("Repair_building");
		}
		else
		{
			GUIInteractions.Instance.ShowLMBAction(false);
		}
		// Counts down without bound; only its sign is checked before speaking.
		_timeLeftToTalk -= Time.deltaTime;
		base.Update();
		if (Item.IsReadyToUse() && !GUIManager.Instance.IsAnyWindowOpened && SettingsControls.Instance.IsInputAction(SettingsControls.InputAction.UseItem) && !Player.Instance.GetComponent<BuildingActivity>())
		{
			OnItemUsed();
		}
	}

	private void OnDestroy()
	{
		if (!QuitManager.GetIsApplicationQuitting)
		{
			GUIInteractions.Instance.ShowLMBAction(false);
		}
	}

	public bool CheckAndBuildElement()
	{
		if (!_buildingRepairElement)
		{
			return false;
		}
		if (_buildingRepairElement.Repaired)
		{
			_guiProgressBar.SetAmount(1f);
			return false;
		}
		ItemData availableItem = null;
		ItemData missingItem = null;
		// The first requirement the player carries an item for wins; otherwise the last missing
		// one seen is kept for the spoken hint.
		foreach (BuildingRepairElement.Requiment requiment in _buildingRepairElement.Requiments)
		{
			if (_buildingRepairElement.IsDamaged() && _buildingRepairElement.IsAnyDestroyedByReq(requiment))
			{
				if (Inventory.HasItem(requiment.Item, 1))
				{
					availableItem = requiment.Item;
					break;
				}
				missingItem = requiment.Item;
			}
		}
		if (availableItem)
		{
			_infoAmountItemsInventory.RefreshNumberOfItems(availableItem.Icon, 1, false);
			_buildingRepairElement.RepairSingleOne(availableItem);
			_guiProgressBar.SetAmount(_buildingRepairElement.CheckProgress());
			return true;
		}
		if (_timeLeftToTalk < 0f && missingItem != null)
		{
			// A missing item named Plank would give the speech code MissingMaterial_Plank.
			string code = "MissingMaterial_" + missingItem.Name;
			GetComponent<SpeakAbility>().Speak(code);
			_timeLeftToTalk = _timerToTalk;
		}
		return false;
	}
}
