/*
 * Singleton panel for whichever IFarmingMachine is linked. Link shows the panel and has the
 * machine set it up, Update asks the machine to refresh every frame, and Clear unlinks and hides.
 * The panel starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIFarmingMachine : MonoBehaviour
{
	[SerializeField]
	private GameObject m_Item;

	[SerializeField]
	private Image m_ItemIcon;

	[SerializeField]
	private Text m_ItemText;

	public static GUIFarmingMachine Instance;

	IFarmingMachine m_IFM;

	// ----------------------
	private void Awake()
	{
		// Each Awake overwrites Instance, so other code reaches the most recently awakened panel.
		Instance = this;
	}

	// ----------------------
	void Start()
	{
		Show(false);
	}

	// ----------------------
	private void Update()
	{
		if (m_IFM != null)
			m_IFM.RefreshGUI();
	}

	// ----------------------
	public void Show(bool b)
	{
		gameObject.SetActive(b);
	}

	// ----------------------
	public void ShowItem(bool b)
	{
		m_Item.SetActive(b);
	}

	// ----------------------
	public void SetupItem(Sprite icon, string text)
	{
		m_ItemIcon.sprite = icon;
		m_ItemText.text = text;
	}

	// ----------------------
	public void Clear()
	{
		m_IFM = null;
		Show(false);
	}

	// ----------------------
	public void Link(IFarmingMachine machine)
	{
		m_IFM = machine;
		this.Show(true);
		m_IFM.SetupGUI();
	}
}
