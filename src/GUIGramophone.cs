/*
 * Runs the gramophone's single-slot window. It puts a disk item into the gramophone's container,
 * starts, stops and steps tracks, and shows the state in a Play/Stop label and a track-number
 * panel. Init() wires the three buttons, and Init(Gramophone) must bind the gramophone before any
 * handler runs, since every handler reads _gramophone. Open routes gamepad left, right and cancel
 * to the same track and close handlers, and Close unhooks them. Items without an SMDisk component
 * go back to the player's inventory and are destroyed rather than slotted.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIGramophone : SingleSlotItem, IControllerNavigationWindow
{
	[SerializeField]
	private GameObject _changePanel;

	[SerializeField]
	private TextMeshProUGUI _currentTrack;

	[SerializeField]
	private TextCodeToLabel _buttonTextHighlight;

	[SerializeField]
	private TextCodeToLabel _buttonTextNormal;

	[SerializeField]
	private Button _prevButton;

	[SerializeField]
	private Button _nextButton;

	[SerializeField]
	private Button _button;

	private Gramophone _gramophone;

	private void Update()
	{
		// Escape or the EQ action closes the window on the frame it is pressed.
		if (Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ))
		{
			Close();
		}
	}

	public override void Init()
	{
		_button.onClick.AddListener(OnPlayStop);
		_nextButton.onClick.AddListener(OnNextTrack);
		_prevButton.onClick.AddListener(OnPreviousTrack);
	}

	public void Init(Gramophone gramophone)
	{
		_gramophone = gramophone;
		// swapItems is false, so reopening with the stored disk reaches the "already contained"
		// branch and only redraws the slot.
		SetItem(_gramophone.GetDisk, _gramophone.ItemContainer, swapItems: false);
		RefreshButtonText();
	}

	public override void Open()
	{
		base.Open();
		nl.OnDeactivated();
		GUIManager.Instance.Inventory.NavTarget = nl;
		ControllerSupport.Instance.OnLeftActionEvent += OnGamepadLeft;
		ControllerSupport.Instance.OnRightActionEvent += OnGamepadRight;
		ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
	}

	public override void Close()
	{
		base.Close();
		// Unlike Open, this checks for a missing ControllerSupport instance before unsubscribing.
		if (ControllerSupport.Instance != null)
		{
			ControllerSupport.Instance.OnLeftActionEvent -= OnGamepadLeft;
			ControllerSupport.Instance.OnRightActionEvent -= OnGamepadRight;
			ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
		}
	}

	public override void ClearItemFromSlotInSpecificObject()
	{
		// After this reset the panel hides because there is no disk, and the label reads "Play"
		// because the playing flag is false.
		_gramophone.MakeVisRepresentation(null);
		_gramophone.StopPlayingMusicImmediately();
		_gramophone.SetIsPlaying = false;
		_gramophone.SetDisk = null;
		ItemContainer.RemoveAllItems();
		_guiItemSlot.Initialize(null, 1);
		RefreshChangePanel();
		RefreshButtonText();
	}

	public override void SetItem(Item item, ItemContainer itemContainer, bool swapItems)
	{
		if (itemContainer != null)
		{
			ItemContainer = itemContainer;
		}
		if (item)
		{
			SMDisk disk = item.GetComponent<SMDisk>();
			if (disk == null)
			{
				// Non-disk items are refunded as one unit to the inventory, and the dropped object
				// is destroyed.
				Player.Instance.Inventory.AddItemsToInventory(item.ItemData, 1);
				Object.Destroy(item.gameObject);
				_gramophone.MakeVisRepresentation(null);
			}
			else
			{
				// The non-short-circuit & evaluates both sides. It swaps only when the slot is
				// occupied and a swap was requested. BackToPlayer runs before the new disk is
				// added, and if music was on it restarts at clip index 0.
				if (ItemContainer.ContainedItems.Count != 0 & swapItems)
				{
					Debug.Log("Swap items");
					BackToPlayer();
					_guiItemSlot.Initialize(item, 1);
					ItemContainer.AddItem(item, 1);
					_gramophone.SetDisk = disk;
					if (_gramophone.GetIsPlaying)
					{
						_gramophone.PlayMusicImmediately(0);
					}
				}
				else if (!ItemContainer.Contains(item.ItemData, 1))
				{
					// The container lacks this item's data, so the item is stored and becomes the
					// gramophone's disk.
					_guiItemSlot.Initialize(item, 1);
					ItemContainer.AddItem(item, 1);
					_gramophone.SetDisk = disk;
				}
				else
				{
					// The container already holds it, so only the slot display is updated.
					_guiItemSlot.Initialize(item, 1);
				}
				_gramophone.MakeVisRepresentation(disk);
			}
		}
		else
		{
			// An empty item clears the gramophone and container. Unlike
			// ClearItemFromSlotInSpecificObject, it leaves the playing flag and the label
			// untouched.
			_gramophone.MakeVisRepresentation(null);
			_gramophone.StopPlayingMusicImmediately();
			_guiItemSlot.Initialize(null, 1);
			_gramophone.SetDisk = null;
			ItemContainer.RemoveAllItems();
		}
		RefreshChangePanel();
	}

	private void RefreshButtonText()
	{
		string buttonTextCode = null;
		if (_gramophone.GetIsPlaying)
		{
			buttonTextCode = "Stop";
		}
		else
		{
			buttonTextCode = "Play";
		}
		// Both label variants get the same code and are reloaded so the localized text changes at
		// once.
		_buttonTextHighlight.SetTextCode = buttonTextCode;
		_buttonTextNormal.SetTextCode = buttonTextCode;
		_buttonTextHighlight.ReloadLanguage();
		_buttonTextNormal.ReloadLanguage();
	}

	private void RefreshChangePanel()
	{
		if (_gramophone == null || _gramophone.GetDisk == null)
		{
			_changePanel.SetActive(false);
			return;
		}
		_changePanel.SetActive(true);
		// The index is shown one-based, so clip index 0 displays "1".
		_currentTrack.text = (_gramophone.GetIndexOfClip + 1).ToString();
	}

	private void OnPlayStop()
	{
		if (_gramophone.HasDiskInside)
		{
			// The flag is flipped first and the branch reads the new value. Starting also resets
			// the starting timer.
			_gramophone.SetIsPlaying = !_gramophone.GetIsPlaying;
			if (_gramophone.GetIsPlaying)
			{
				_gramophone.PlayMusic(_gramophone.GetIndexOfClip);
				_gramophone.ResetStartingTimer();
			}
			else
			{
				_gramophone.StopPlayingMusic();
			}
		}
		else
		{
			// With no disk the player speaks a line instead, and the label is still refreshed.
			Player.Instance.SpeakAbility.Speak("No_Disk_Inside");
		}
		RefreshButtonText();
	}

	private void OnPreviousTrack()
	{
		// While playing, the new track starts immediately. When stopped, only the index moves.
		_gramophone.GetPrevTrack();
		if (_gramophone.GetIsPlaying)
		{
			_gramophone.PlayMusicImmediately(_gramophone.GetIndexOfClip);
		}
		RefreshChangePanel();
	}

	private void OnNextTrack()
	{
		_gramophone.GetNextTrack();
		if (_gramophone.GetIsPlaying)
		{
			_gramophone.PlayMusicImmediately(_gramophone.GetIndexOfClip);
		}
		RefreshChangePanel();
	}

	private void OnGamepadLeft()
	{
		if (nl.enabled && nl.GetSelectedElement() != null)
		{
			OnPreviousTrack();
		}
	}

	private void OnGamepadRight()
	{
		if (nl.enabled && nl.GetSelectedElement() != null)
		{
			OnNextTrack();
		}
	}

	private void OnGamepadCancel()
	{
		// Cancel is ignored while the item context menu or amount slider is open, so it does not
		// close the window underneath them.
		if (!GUIManager.Instance.GUIItemContextMenu.IsOpened && !GUIManager.Instance.GUIAmountSlider.IsOpened)
		{
			Close();
		}
	}

	public bool OnBackAction()
	{
		return false;
	}

	public void OnActivated()
	{
	}

	public void OnDeactivated()
	{
	}

	public void OnReactivated()
	{
	}

	public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
	{
		// Any transfer attempt is directed to this window's only slot, whatever the source.
		return _guiItemSlot;
	}
}
