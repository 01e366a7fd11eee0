/*
 * Runs the axe's chopping: each strike on an object adds progress toward breaking it, and a shared
 * on-screen progress bar shows that progress. OnGameObjectStruck tracks one target at a time, and
 * a countdown set there keeps the bar visible in Update. When progress reaches one, any furnishing
 * item on the object is notified and the object is destroyed.
 */
using UnityEngine;

public class AxeHoldingBehaviour : ItemHoldingBehaviour
{
    public Axe Axe { get; private set; }

    public override void Initialize(Item item)
    {
        base.Initialize(item);
        Axe = (Axe)item;
    }

    private InfoAmountItemsInventory _infoAmountItemsInventory;
    private GUIProgressBar _guiProgressBar;

    private GameObject m_CurrentGO;
    private float m_fProgress;
    /// <summary>
    /// Seconds left during which Update holds the bar in Stay mode; when it runs out, the bar
    /// fades.
    /// </summary>
    private float m_fSustainProgressUITimer;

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

        if (m_fSustainProgressUITimer > 0)
        {
            m_fSustainProgressUITimer -= Time.deltaTime;

            _guiProgressBar.ProgressMode = GUIProgressBar.Mode.Stay;
            return;
        }
        _guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
    
    }

    public void OnGameObjectStruck(GameObject go)
    {
        // Hitting a different object restarts progress from zero.
        if(m_CurrentGO != go)
        {
            m_fProgress = 0f;
            m_CurrentGO = go;
        }

        // Three strikes break a target: 0.35, then 0.70, then 1.05, which passes 1.
        m_fProgress += 0.35f;
        if (m_fProgress >= 1f)
        {
            // Broken
            OnGameObjectDestroyed(m_CurrentGO);
            Destroy(m_CurrentGO);

            _guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
            m_fSustainProgressUITimer = 0f;
        }
        else
        {
            // Breaking
            m_fSustainProgressUITimer = 2f;

        }

        // Update axe progress
        _guiProgressBar.SetAmount(m_fProgress);
    }

    private void OnGameObjectDestroyed(GameObject go)
    {
        FurnishingItem furnishingItem = go.GetComponent<FurnishingItem>();
        if (!furnishingItem)
        {
            furnishingItem = go.GetComponentInParent<FurnishingItem>();
        }

        if (furnishingItem)
        {
            furnishingItem.OnDestroyedByPlayer();
        }
    }
    
}
