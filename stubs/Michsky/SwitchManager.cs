// Stand-in for the Michsky Dark UI package: the on/off switch. It holds isOn; switching flips it and raises
// OnEvents or OffEvents.
using UnityEngine;
using UnityEngine.Events;

namespace Michsky.UI.Dark
{
	public class SwitchManager : MonoBehaviour
	{
		public UnityEvent OnEvents = new UnityEvent();
		public UnityEvent OffEvents = new UnityEvent();

		public bool isOn = true;
		public bool invokeAtStart;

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
