// Stand-in for the Michsky Dark UI package: its dropdown, switch and panel widgets.
using UnityEngine;

namespace Michsky.UI.Dark
{
	public class CustomDropdown : MonoBehaviour { }
	public class SwitchManager : MonoBehaviour { }
	public class PanelTabManager : MonoBehaviour { }
	public class PanelBrushManager : MonoBehaviour { }
	public class BlurManager : MonoBehaviour { }
	public class PanelManager : MonoBehaviour { }
	public class ModalWindowManager : MonoBehaviour { }
	public class HorizontalSelector : MonoBehaviour { }
}
