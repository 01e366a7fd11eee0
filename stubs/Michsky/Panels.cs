// Stand-in for the Michsky Dark UI package: panel tabs, panel brush and blur effects, modal windows and the
// horizontal selector. They hold their state: the tab manager the open tab (its panels' objects are left
// as they are; showing them is the package's animation), the effects whether they are shown.
using System.Collections.Generic;
using UnityEngine;

namespace Michsky.UI.Dark
{
	public class PanelTabManager : MonoBehaviour
	{
		[System.Serializable]
		public class PanelItem
		{
			public string panelName;
			public GameObject panelObject;
			public GameObject buttonObject;
		}

		public List<PanelItem> panels = new List<PanelItem>();
		public int currentPanelIndex;

		public int GetCurrentTabIndex()
		{
			return currentPanelIndex;
		}

		public void OpenFirstTab()
		{
			OpenPanel(0);
		}

		public void NextPage()
		{
			if (currentPanelIndex < panels.Count - 1)
				OpenPanel(currentPanelIndex + 1);
		}

		public void PrevPage()
		{
			if (currentPanelIndex > 0)
				OpenPanel(currentPanelIndex - 1);
		}

		/// <summary>Makes the panel of that index the open tab.</summary>
		public void OpenPanel(int index)
		{
			currentPanelIndex = index;
		}
	}

	public class PanelBrushManager : MonoBehaviour
	{
		public Animator brushAnimator;

		public void BrushSplashIn()
		{
			brushAnimator.Play("Panel In");
		}

		public void BrushSplashOut()
		{
			brushAnimator.Play("Panel Out");
		}
	}

	public class BlurManager : MonoBehaviour
	{
		/// <summary>True while the blur is shown.</summary>
		public bool isOn;

		public void BlurInAnim()
		{
			isOn = true;
		}

		public void BlurOutAnim()
		{
			isOn = false;
		}
	}

	public class PanelManager : MonoBehaviour
	{
	}

	public class ModalWindowManager : MonoBehaviour
	{
		/// <summary>True while the window is open.</summary>
		public bool isOn;

		public void ModalWindowIn()
		{
			isOn = true;
		}

		public void ModalWindowOut()
		{
			isOn = false;
		}
	}

	public class HorizontalSelector : MonoBehaviour
	{
	}
}
