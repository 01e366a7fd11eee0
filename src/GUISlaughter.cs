/*
 * Runs the slaughter bench window for the SlaughterBench passed to Init, showing one of three
 * panels: empty, ready to work, or in progress. Update calls Refresh every frame, but Refresh
 * rebuilds panel contents only when the bench's mode differs from the last mode it saw; otherwise
 * it only updates the countdown. The Begin, Cancel and Resume handlers forward to the bench, and
 * OnActivated moves the initial controller focus to a visible Cancel or Resume button. Init must
 * run before the window is opened or updated, because Refresh reads m_Bench without a null check.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUISlaughter : GUIWindow, IControllerNavigationWindow
{
	[SerializeField]
	private GameObject m_Empty;

	[SerializeField]
	private GameObject m_ReadyToWork;

	[SerializeField]
	private GameObject m_Progress;

	[SerializeField]
	private GUIItemSlot m_AnimalPlacementSlot;

	private SlaughterBench m_Bench;

	/// <summary>
	/// Mode seen by the last Refresh that rebuilt the panels; Init sets it to -1 so the next
	/// Refresh rebuilds whenever the bench reports any other mode.
	/// </summary>
	private SlaughterBench.Mode m_iPrevMode;

	private void Update()
	{
		Refresh();
		// Both Escape and the EQ action close the window, but only when a bench is set and it
		// agrees via CanCloseUINow.
		if ((Input.GetKeyDown(KeyCode.Escape) || SettingsControls.Instance.IsInputActionDown(SettingsControls.InputAction.EQ)) && m_Bench && m_Bench.CanCloseUINow())
		{
			Close();
		}
	}

	public override void Open()
	{
		base.Open();
		Refresh();
		GUIManager.Instance.Inventory.HideSleepButton();
		nl.OnActivated();
	}

	public override void Close()
	{
		base.Close();
		if (m_Bench)
		{
			// Lets the bench react to the window closing; skipped when Init was never called.
			m_Bench.OnUIClosed();
		}
		if (nl)
		{
			nl.OnDeactivated();
		}
	}

	public override void Refresh()
	{
		base.Refresh();
		// Panel contents are rebuilt only on a mode change, so per-frame calls from Update stay
		// cheap; the countdown below runs every frame regardless.
		if (m_Bench.CurrentMode != m_iPrevMode)
		{
			m_iPrevMode = m_Bench.CurrentMode;
			m_Empty.SetActive(m_Bench.CurrentMode == SlaughterBench.Mode.Empty);
			m_ReadyToWork.SetActive(m_Bench.CurrentMode == SlaughterBench.Mode.ReadyToWork);
			// Progress and OnHold share one panel; the Cancel and Resume buttons set below tell
			// them apart.
			m_Progress.SetActive(m_Bench.CurrentMode == SlaughterBench.Mode.Progress || m_Bench.CurrentMode == SlaughterBench.Mode.OnHold);
			if (m_Bench.CurrentMode == SlaughterBench.Mode.ReadyToWork)
			{
				CraftingRecipe currentRecipe = m_Bench.CurrentRecipe;
				Debug.Log("SL: " + (currentRecipe != null));
				if (currentRecipe != null)
				{
					// Only the text before the first underscore is used as the localization key,
					// so a recipe named "Pig_Slaughter" is titled by the key "Pig".
					string[] nameParts = currentRecipe.name.Split(new char[1] { '_' });
					m_ReadyToWork.transform.Find("Results/TopBar/Label").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(nameParts[0]);
					// FabricationTime is scaled by 3600, the same unit that GetWorkTimeLeft is
					// passed in below.
					m_ReadyToWork.transform.Find("Results/FabTimeValue").GetComponent<TextMeshProUGUI>().text = Utils.TimeToStringHM(currentRecipe.FabricationTime * 3600f);
					// Hides all four result slots first so slots from a previous recipe with more
					// results don't stay visible; missing slots are skipped.
					for (int i = 0; i < 4; i++)
					{
						Transform itemSlot = m_ReadyToWork.transform.Find("Results/Items/Item" + i);
						if (itemSlot != null)
						{
							itemSlot.gameObject.SetActive(value: false);
						}
					}
					for (int j = 0; j < currentRecipe.ResultingItems.Length; j++)
					{
						Transform itemSlot = m_ReadyToWork.transform.Find("Results/Items/Item" + j);
						itemSlot.gameObject.SetActive(value: true);
						itemSlot.Find("Icon").GetComponent<Image>().sprite = currentRecipe.ResultingItems[j]._itemData.Icon;
						int lootCount = m_Bench.CurrentAnimal.GetLootCount(currentRecipe.ResultingItems[j]._itemData);
						float recipeAmount = currentRecipe.ResultingItems[j]._fAmount;
						// Hungry animals yield half the recipe amount, rounded up, plus the
						// animal's own loot count: amount 3, hungry, loot 1 gives ceil(1.5) + 1 =
						// 3.
						int resultAmount = Mathf.CeilToInt(m_Bench.CurrentAnimal.IsHungry ? (recipeAmount / 2f) : recipeAmount);
						itemSlot.Find("Amount").GetComponent<TextMeshProUGUI>().text = "" + (resultAmount + lootCount);
					}
				}
				else
				{
					Player.Instance.SpeakAbility.SpeakLocalized("...", 3f);
					Debug.Log("Exception: Slaughter couldn't find recipe!");
					Close();
				}
			}
			else if (m_Bench.CurrentMode == SlaughterBench.Mode.Progress)
			{
				CraftingRecipe currentRecipe = m_Bench.CurrentRecipe;
				if (currentRecipe != null)
				{
					string[] nameParts = currentRecipe.name.Split(new char[1] { '_' });
					m_Progress.transform.Find("Results/TopBar/Label").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(nameParts[0]);
					m_Progress.transform.Find("Results/FabTimeValue").GetComponent<TextMeshProUGUI>().text = Utils.TimeToStringHM(currentRecipe.FabricationTime * 3600f);
					// Progress mode closes the inventory and hides both buttons.
					GUIManager.Instance.Inventory.Close();
					m_Progress.transform.Find("Results/Cancel").gameObject.SetActive(value: false);
					m_Progress.transform.Find("Results/Resume").gameObject.SetActive(value: false);
				}
				else
				{
					Debug.Log("Exception: No recipe in Slaughter (progress)");
					Close();
					// Returning after Close skips the inventory refresh and the countdown update.
					return;
				}
			}
			else if (m_Bench.CurrentMode == SlaughterBench.Mode.OnHold)
			{
				CraftingRecipe currentRecipe = m_Bench.CurrentRecipe;
				if (currentRecipe != null)
				{
					string[] nameParts = currentRecipe.name.Split(new char[1] { '_' });
					m_Progress.transform.Find("Results/TopBar/Label").GetComponent<TextMeshProUGUI>().text = LocalizedTexts.Get(nameParts[0]);
					m_Progress.transform.Find("Results/FabTimeValue").GetComponent<TextMeshProUGUI>().text = Utils.TimeToStringHM(currentRecipe.FabricationTime * 3600f);
					// OnHold reopens the inventory and offers only Resume.
					GUIManager.Instance.Inventory.Open();
					m_Progress.transform.Find("Results/Cancel").gameObject.SetActive(value: false);
					m_Progress.transform.Find("Results/Resume").gameObject.SetActive(value: true);
				}
				else
				{
					Debug.Log("Exception: No recipe in Slaughter (on hold)");
					Close();
					return;
				}
			}
			if (GUIManager.Instance.Inventory.ItemContainer != null)
			{
				GUIManager.Instance.Inventory.Refresh();
			}
		}
		if (m_Bench.CurrentMode == SlaughterBench.Mode.Progress)
		{
			// While in progress the label shows the time left instead of the full fabrication
			// time.
			m_Progress.transform.Find("Results/FabTimeValue").GetComponent<TextMeshProUGUI>().text = Utils.TimeToStringHM(m_Bench.GetWorkTimeLeft());
		}
	}

	public void Init(SlaughterBench bench)
	{
		m_Bench = bench;
		m_iPrevMode = unchecked((SlaughterBench.Mode)(-1));
		m_AnimalPlacementSlot.Receiver = bench.gameObject;
	}

	public void OnBegin()
	{
		m_Bench.OnBegin();
	}

	public void OnCancel()
	{
		m_Bench.OnCancel();
		Close();
	}

	public void OnResume()
	{
		m_Bench.OnResume();
	}

	public bool OnBackAction()
	{
		return false;
	}

	public void OnActivated()
	{
		if (m_ReadyToWork.activeSelf)
		{
			Transform cancelButton = Utils.FindTransform(m_ReadyToWork.transform, "Cancel");
			// Ready panel: focus goes to its Cancel button.
			nl.Select(cancelButton.GetComponent<ControllerNavigationElement>(), true);
		}
		else if (m_Progress.activeSelf)
		{
			Transform cancelButton = Utils.FindTransform(m_Progress.transform, "Cancel");
			Transform resumeButton = Utils.FindTransform(m_Progress.transform, "Resume");
			// Refresh hides Cancel in both progress modes, so in OnHold this falls through to
			// Resume; in Progress neither button is visible and nothing is selected.
			if (cancelButton.gameObject.activeSelf)
			{
				nl.Select(cancelButton.GetComponent<ControllerNavigationElement>(), true);
			}
			else if (resumeButton.gameObject.activeSelf)
			{
				nl.Select(resumeButton.GetComponent<ControllerNavigationElement>(), true);
			}
		}
	}

	public void OnDeactivated()
	{
		nl.ClearAllSelections();
	}

	public void OnReactivated()
	{
	}

	public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
	{
		return null;
	}
}
