// Stand-in for the Michsky Dark UI package: the on/off switch. It holds isOn; a click on its button flips it
// and raises OnEvents or OffEvents.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Michsky.UI.Dark
{
	public class SwitchManager : MonoBehaviour
	{
		public UnityEvent OnEvents = new UnityEvent();
		public UnityEvent OffEvents = new UnityEvent();

		public bool isOn = true;
		public bool invokeAtStart;

		void Awake()
		{
			Button switchButton = GetComponent<Button>();
			if (switchButton != null)
				switchButton.onClick.AddListener(AnimateSwitch);
		}

		void Start()
		{
			if (!invokeAtStart)
				return;
			if (isOn)
				OnEvents.Invoke();
			else
				OffEvents.Invoke();
		}

		/// <summary>What a click does: flips the switch and raises the events of its new side.</summary>
		public void AnimateSwitch()
		{
			isOn = !isOn;
			if (isOn)
				OnEvents.Invoke();
			else
				OffEvents.Invoke();
		}

		/// <summary>Shows the switch in the side isOn holds, raising nothing.</summary>
		public void Refresh()
		{
		}
	}
}
