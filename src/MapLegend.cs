/*
 * Saves the on/off state of each legend label's switch as a pipe-separated string and restores it
 * on load. It also colors each label by whether its controller navigation element is selected.
 * When a gamepad confirms, it toggles the first selected label's switch.
 */
using UnityEngine;

public class MapLegend : MonoBehaviour, ISaveManager
{
	[SerializeField]
	private LegendLabel[] _legendLabels;

	[SerializeField]
	private Color m_cSelectedColor = Color.white;

	[SerializeField]
	private Color m_cDefaultColor = Color.gray;

	[SerializeField]
	private GameObject m_CancelHint;

	public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

	public void LoadInformation(string info)
	{
		string[] labelStates = info.Split('|');
		// The saved string ends with '|', so Split yields one empty trailing entry that the loop
		// skips; e.g. "True|False|" gives three parts and restores two labels.
		for (int i = 0; i < labelStates.Length - 1; i++)
		{
			_legendLabels[i].GetSwitchManager.isOn = bool.Parse(labelStates[i]);
		}
	}

	public void PostLoad()
	{
	}

	public string SaveInformation()
	{
		string saveString = "";
		for (int i = 0; i < _legendLabels.Length; i++)
		{
			saveString = saveString + _legendLabels[i].GetSwitchManager.isOn + "|";
		}
		return saveString;
	}

	public void RefreshHighlights()
	{
		for (int i = 0; i < _legendLabels.Length; i++)
		{
			ControllerNavigationElement navigationElement = _legendLabels[i].GetComponent<ControllerNavigationElement>();
			_legendLabels[i].SetLabelColor(navigationElement.IsSelected() ? m_cSelectedColor : m_cDefaultColor);
		}
	}

	public void OnGamepadConfirm()
	{
		for (int i = 0; i < _legendLabels.Length; i++)
		{
			if (_legendLabels[i].GetComponent<ControllerNavigationElement>().IsSelected())
			{
				_legendLabels[i].GetSwitchManager.AnimateSwitch();
				break;
			}
		}
	}

	public void ShowCancelHint(bool b)
	{
		m_CancelHint.SetActive(b);
	}
}
