/*
 * Lets a held handsaw take objects apart: each strike adds 0.35 to the struck object's progress
 * and shows it on the shared bar, and reaching 1 notifies any FurnishingItem on it or its parents
 * and destroys it. Update keeps the bar shown for two seconds after an unfinished strike, then
 * fades it.
 */
using UnityEngine;

public class HandsawHoldingBehaviour : ItemHoldingBehaviour
{
	private InfoAmountItemsInventory _infoAmountItemsInventory;

	private GUIProgressBar _guiProgressBar;

	private GameObject m_CurrentGO;

	private float m_fProgress;

	private float m_fSustainProgressUITimer;

	public Handsaw Handsaw { get; private set; }

	public override void Initialize(Item item)
	{
		base.Initialize(item);
		Handsaw = (Handsaw)item;
	}

	private void Start()
	{
		_infoAmountItemsInventory = InfoAmountItemsInventory.Instance;
		_guiProgressBar = GUIProgressBar.Instance;
	}

	private void OnDestroy()
	{
		if (_guiProgressBar)
		{
			_guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
		}
	}

	public override void Update()
	{
		base.Update();
		if (!(m_fSustainProgressUITimer > 0f))
		{
			_guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
			return;
		}
		m_fSustainProgressUITimer -= Time.deltaTime;
		_guiProgressBar.ProgressMode = GUIProgressBar.Mode.Stay;
	}

	public void OnGameObjectStruck(GameObject go)
	{
		// Switching targets restarts progress; three strikes reach 1.05, so the third destroys the
		// object.
		if (m_CurrentGO != go)
		{
			m_fProgress = 0f;
			m_CurrentGO = go;
		}
		m_fProgress += 0.35f;
		if (m_fProgress >= 1f)
		{
			OnGameObjectDestroyed(m_CurrentGO);
			Object.Destroy(m_CurrentGO);
			_guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
			m_fSustainProgressUITimer = 0f;
		}
		else
		{
			m_fSustainProgressUITimer = 2f;
		}
		_guiProgressBar.SetAmount(m_fProgress);
	}

	private void OnGameObjectDestroyed(GameObject go)
	{
		FurnishingItem furnishingItem = go.GetComponent<FurnishingItem>();
		if (furnishingItem == null)
		{
			// Falls back to a parent so striking a child part still reaches the furniture.
			furnishingItem = go.GetComponentInParent<FurnishingItem>();
		}
		if (furnishingItem != null)
		{
			furnishingItem.OnDisassembledByPlayer();
		}
	}
}
