/*
 * Lets a held shovel dig out two kinds of targets with progress on the shared bar: vegetation
 * instances, masked out after a given strike count, and GameObjects, which take 0.2 per strike.
 * Only one target is tracked, so switching resets progress. Finishing a GameObject hides and
 * reports tree roots, passes the strike to a HandPlacedDestructible, and removes apple saplings,
 * returning their source item.
 */
using AwesomeTechnologies.Vegetation;
using UnityEngine;

public class ShovelHoldingBehaviour : ItemHoldingBehaviour
{
	private BuildingRepairElement _buildingRepairElement;

	private InfoAmountItemsInventory _infoAmountItemsInventory;

	private GUIProgressBar _guiProgressBar;

	private VegetationItemInstanceInfo m_CurrentVSInfo;

	private GameObject m_CurrentGO;

	private float m_fProgress;

	private float m_fSustainProgressUITimer;

	public BuildingRepairElement BuildingRepairElement => _buildingRepairElement;

	private void Start()
	{
		_infoAmountItemsInventory = InfoAmountItemsInventory.Instance;
		_guiProgressBar = GUIProgressBar.Instance;
		m_CurrentVSInfo = null;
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

	public void OnVegeStudioObjectStruck(VegetationItemInstanceInfo vsInfo, int iStrikeCountToDigOut)
	{
		if (m_CurrentVSInfo != vsInfo)
		{
			m_fProgress = 0f;
			m_CurrentVSInfo = vsInfo;
			m_CurrentGO = null;
		}
		// With 4 strikes each adds 0.25 and the fourth reaches 1; a count of 0 gives infinity, so
		// the first strike finishes.
		m_fProgress += 1f / iStrikeCountToDigOut;
		if (m_fProgress >= 1f)
		{
			VegeStudioHelper.Instance.AddMask(vsInfo);
			// Clearing the instance makes a later strike on it start again from zero.
			m_CurrentVSInfo = null;
			_guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
			m_fSustainProgressUITimer = 0f;
		}
		else
		{
			m_fSustainProgressUITimer = 2f;
		}
		_guiProgressBar.SetAmount(m_fProgress);
	}

	public void OnGameObjectStruck(GameObject go)
	{
		if (m_CurrentGO != go)
		{
			m_fProgress = 0f;
			m_CurrentGO = go;
			m_CurrentVSInfo = null;
		}
		HandPlacedDestructible destructible = go.GetComponent<HandPlacedDestructible>();
		// While watched, the strike triggers the destructible's reaction and progress restarts
		// instead of advancing.
		if (destructible && destructible.IsWatchedNow())
		{
			destructible.OnWatcherReaction();
			m_fProgress = 0f;
			return;
		}
		m_fProgress += 0.2f;
		if (m_fProgress >= 1f)
		{
			OnGameObjectDestroyed(m_CurrentGO);
			// Clearing the target makes the next strike on the same object start from zero.
			m_CurrentGO = null;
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
		TreeCutDown treeCutDown = go.GetComponent<TreeCutDown>();
		if (treeCutDown)
		{
			// A blocked tree skips all handling below, including destructible and sapling removal.
			if (treeCutDown.GetBlockShovelling)
			{
				return;
			}
			if (treeCutDown.GrowingPlant != null)
			{
				treeCutDown.GrowingPlant.OnDestroyRotten();
			}
			if (treeCutDown.TreeState != 0)
			{
				treeCutDown.SetRootVisible(false);
				CropManager.GetInstance().OnPointShoveled(go.transform.position);
			}
		}
		HandPlacedDestructible destructible = go.GetComponent<HandPlacedDestructible>();
		if (destructible)
		{
			destructible.OnStruckBy(base.Item.GetComponent<Shovel>());
		}
		if (go.GetComponent<VeryVeryVerySmallTree>())
		{
			// Requires an AppletreeGrowing on the sapling's parent.
			AppletreeGrowing appletree = go.transform.parent.GetComponent<AppletreeGrowing>();
			if (appletree.SourceItemData)
			{
				Player.Instance.Inventory.AddItemToInventory(appletree.SourceItemData);
				InfoAmountItemsInventory.Instance.RefreshNumberOfItems(appletree.SourceItemData.Icon, 1, true);
			}
			appletree.OnDestroyRotten();
		}
	}

	private void OnDestroy()
	{
		if (_guiProgressBar)
		{
			_guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
		}
	}
}
