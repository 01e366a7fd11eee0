/*
 * Holds a fill level from 0 to 20 that rises when accepted items or item stacks touch its trigger,
 * and falls when buckets are drawn from it or Empty is called. Each accepted ItemData maps to the
 * fill it adds through the matching index in two parallel arrays, and stacks add that amount once
 * per item. Changes made through FillWith, OnBucketFilled and Empty are clamped and followed by
 * RefreshVisuals, which scales or blend-shapes the contents mesh. GetInteractions offers bucket
 * filling only when the player holds a bucket and at least one bucket's worth is stored. The fill
 * level is written to the save string and read back from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ManureContainer : InSceneDestructible
{
    [SerializeField] private Fluid.Type m_ActualContents = Fluid.Type.Manure;
    [SerializeField] private ItemData[] m_AcceptedItemDatas;
    /// <summary>
    /// Read at the same index as m_AcceptedItemDatas, so both arrays must share one order, and this
    /// one must be at least as long.
    /// </summary>
    [SerializeField] private float[] m_fFillsPerAcceptedItemData;
    [SerializeField] private Transform m_tContentsVisuals;
    [SerializeField] private bool m_bUseBlendshapesForVisuals;
    /// <summary>
    /// One clip is picked at random per accepted object, at most once per _timerSFX seconds.
    /// </summary>
    [SerializeField] private AudioClip[] _sfxOnAdded;
    [SerializeField] private GameObject[] m_DestroyFXs;
    [SerializeField] private GameObject m_DestroyFXDefault;
    /// <summary>
    /// Amount removed per bucket drawn; with the default 0.05 against a maximum of 20, a full
    /// container holds 400 buckets.
    /// </summary>
    [SerializeField] private float m_fFillPerBucket = 0.05f;

    public Action OnFillChanged;
    public Action<Item> OnWrongItem;

    /// <summary>
    /// Counts down every frame in Update; a sound plays only once it is below zero, and playing
    /// resets it to _timerSFX, which is 1 second.
    /// </summary>
    private float _timeLeftSFX;
    private const float _timerSFX = 1;
    
    private Player m_Player;
    private float m_fFill;
    /// <summary>
    /// Upper bound for m_fFill; FillWith clamps to exactly this value, which is what makes IsFull
    /// true.
    /// </summary>
    private const float _maxFill = 20;

    public bool IsFull => m_fFill == _maxFill;

    void Start()
    {
        m_Player = Player.Instance;
        RefreshVisuals();
    }

    // Update is called once per frame
    void Update()
    {
        _timeLeftSFX -= Time.deltaTime;
    }

    /// <summary>
    /// Loose items are checked first, and a stack is tried only when the collider has no Item. The
    /// sound and the destroy effect share the SFX cooldown, so an object arriving within a second
    /// of the last one is absorbed without either.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        Item item = other.GetComponent<Item>();
        ItemStack stack = other.GetComponent<ItemStack>();
        if (item != null)
        {
            if (FillWith(item))
            {
                if (_sfxOnAdded != null && _sfxOnAdded.Length > 0 && _timeLeftSFX < 0)
                {
                    var sfxtoplay = _sfxOnAdded[UnityEngine.Random.Range(0, _sfxOnAdded.Length)];
                    Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(sfxtoplay);
                    _timeLeftSFX = _timerSFX;

                    SpawnDestroyFX(item.ItemData, item.transform.position);
                }
            }
        }
        else
        {
            if (stack != null && FillWith(stack))
            {
                if (_sfxOnAdded != null && _sfxOnAdded.Length > 0 && _timeLeftSFX < 0)
                {
                    var sfxtoplay = _sfxOnAdded[UnityEngine.Random.Range(0, _sfxOnAdded.Length)];
                    Player.Instance.AdditionalAudioSource.GetAudioSource.PlayOneShot(sfxtoplay);
                    _timeLeftSFX = _timerSFX;

                    SpawnDestroyFX(stack.StoredItemData, stack.transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Looks for a prefab in m_DestroyFXs named "DestroyFX_" followed by the item data's asset name
    /// and spawns the first match at vAt. m_DestroyFXDefault is used only when nothing matches.
    /// </summary>
    private void SpawnDestroyFX(ItemData destroyed, Vector3 vAt)
    {
        string strFXName = "DestroyFX_" + destroyed.name;
        foreach (GameObject fxPrefab in m_DestroyFXs)
        {
            if (fxPrefab.name == strFXName)
            {
                GameObject destroyFX = Instantiate(fxPrefab);
                destroyFX.transform.position = vAt;
                return;
            }
        }
        if (m_DestroyFXDefault != null)
        {
            GameObject destroyFX = Instantiate(m_DestroyFXDefault);
            destroyFX.transform.position = vAt;
        }
    }

    /// <summary>
    /// On acceptance, destroys the item, adds its mapped fill clamped to _maxFill, refreshes the
    /// visuals and raises OnFillChanged. On rejection, raises OnWrongItem and voices a refusal line
    /// if the player is within 5 units.
    /// </summary>
    public bool FillWith(Item item)
    {
        float fResultingFill = 0;
        if (CanAccept(item.ItemData, ref fResultingFill))
        {
            Destroy(item.gameObject);
            m_fFill += fResultingFill;

            if (m_fFill > _maxFill)
            {
                m_fFill = _maxFill;
            }
            RefreshVisuals();

            if (OnFillChanged != null)
            {
                OnFillChanged();
            }
            
            return true;
        }
        
        if (OnWrongItem != null)
        {
            OnWrongItem(item);
        }
        
        if (Vector3.Distance(Player.Instance.transform.position, transform.position) < 5)
        {
            Player.Instance.SpeakAbility.Speak("Stack_CantTakeItem");
        }

        return false;
    }

    /// <summary>
    /// Like the Item overload, but the per-item fill is multiplied by the stack's item count; for
    /// example, 4 items at 0.5 each add 2. Neither OnFillChanged nor OnWrongItem is raised here.
    /// </summary>
    public bool FillWith(ItemStack stack)
    {
        float fResultingFill = 0;
        if (CanAccept(stack.StoredItemData, ref fResultingFill))
        {
            // The count is read before the stack object is destroyed.
            int iNumItems = stack.GetNumberOfItems(stack.StoredItemData);
            Destroy(stack.gameObject);
            m_fFill += fResultingFill * iNumItems;

            if (m_fFill > _maxFill)
            {
                m_fFill = _maxFill;
            }
            RefreshVisuals();

            return true;
        }

        if (Vector3.Distance(Player.Instance.transform.position, transform.position) < 5)
        {
            Player.Instance.SpeakAbility.Speak("Stack_CantTakeItem");
        }
        return false;
    }

    /// <summary>
    /// Always adds exactly one FillBucket interaction named after the contents. Only the case with
    /// a held bucket and at least m_fFillPerBucket stored gets the activity type; the other two get
    /// null plus a message callback that explains the refusal.
    /// </summary>
    public override void GetInteractions(List<Interaction> list)
    {
        if (m_Player.GetComponent<BucketHoldingBehaviour>())
        {
            if(m_fFill >= m_fFillPerBucket)
            {
                list.Add(new Interaction("FillBucket_" + m_ActualContents, typeof(FillBucketWithManureActivity), gameObject));
            }
            else
            {
                list.Add(new Interaction("FillBucket_" + m_ActualContents, null, gameObject, NotEnoughForBucketMessage));
            }
        }
        else
        {
            list.Add(new Interaction("FillBucket_" + m_ActualContents, null, gameObject, NoBucketMessage));
        }
    }

    /// <summary>
    /// Removes one bucket's worth after a bucket has been filled, flooring at 0, then notifies
    /// listeners.
    /// </summary>
    public void OnBucketFilled()
    {
        m_fFill -= m_fFillPerBucket;
        if (m_fFill < 0)
        {
            m_fFill = 0;
        }
        RefreshVisuals();

        if (OnFillChanged != null)
        {
            OnFillChanged();
        }
    }

    void NoBucketMessage()
    {
        m_Player.SpeakAbility.Speak("Require_EmptyBucket");
        if (ActualContents == Fluid.Type.Compost)
        {
            GUIKnowledgeBase.Instance.TryToShowTopic("Compost");
        }
        else if (ActualContents == Fluid.Type.Manure)
        {
            GUIKnowledgeBase.Instance.TryToShowTopic("Manure");
        }
    }

    void NotEnoughForBucketMessage()
    {
        m_Player.SpeakAbility.Speak(m_ActualContents + "_NotEnough");
        if (ActualContents == Fluid.Type.Compost)
        {
            GUIKnowledgeBase.Instance.TryToShowTopic("Compost");
        }
        else if (ActualContents == Fluid.Type.Manure)
        {
            GUIKnowledgeBase.Instance.TryToShowTopic("Manure");
        }
    }

    /// <summary>
    /// Linear search that writes the matched index's fill into fResultingFill and leaves it
    /// untouched when nothing matches. It returns on the first match, so a duplicate entry uses its
    /// first occurrence.
    /// </summary>
    public bool CanAccept(ItemData data, ref float fResultingFill)
    {
        for (int i = 0; i < m_AcceptedItemDatas.Length; ++i)
        {
            if (m_AcceptedItemDatas[i] == data)
            {
                fResultingFill = m_fFillsPerAcceptedItemData[i];
                return true;
            }
        }

        return false;
    }

    public bool CanAccept(ItemData data)
    {
        for (int i = 0; i < m_AcceptedItemDatas.Length; ++i)
        {
            if (m_AcceptedItemDatas[i] == data)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// fScale is sqrt(proportion / 5) * 2.25, clamped to 1. At fill 2 (proportion 0.1) that gives
    /// sqrt(0.02) * 2.25, about 0.32, and the scale reaches 1 near a proportion of 0.988.
    /// </summary>
    public void RefreshVisuals()
    {
        float fProportion = m_fFill / _maxFill;

        float fScale = Mathf.Pow(fProportion / 5, 0.5f) * 2.25f;
        fScale = Mathf.Clamp01(fScale);

        if (m_bUseBlendshapesForVisuals)
        {
            // Blend shape 0 is driven from 0 to 100 directly by the proportion, without the
            // square-root curve.
            m_tContentsVisuals.GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(0, fProportion * 100);
        }
        else
        {
            m_tContentsVisuals.localScale = new Vector3(1, fScale, 1);
        }

        // Hides the contents mesh when the fill is essentially zero.
        m_tContentsVisuals.gameObject.SetActive(m_fFill > 0.001f);
    }

    /// <summary>
    /// fAmount is counted in buckets; for example, Empty(3) with 0.05 per bucket removes 0.15.
    /// </summary>
    public void Empty(float fAmount)
    {
        m_fFill -= fAmount * m_fFillPerBucket;
        if (m_fFill < 0)
        {
            m_fFill = 0;
        }

        RefreshVisuals();
    }

    public Fluid.Type ActualContents
    {
        get
        {
            return m_ActualContents;
        }
    }

    /// <summary>
    /// The setter stores the raw value without clamping or refreshing the visuals.
    /// </summary>
    public float Fill
    {
        get
        {
            return m_fFill;
        }
        set
        {
            m_fFill = value;
        }
    }

    /// <summary>
    /// Fill expressed in buckets; for example, a fill of 1 at 0.05 per bucket gives 20.
    /// </summary>
    public float FillBuckets
    {
        get
        {
            return Fill / m_fFillPerBucket;
        }
    }

    public override string GiveAdditionalInfoSave()
    {
        return base.GiveAdditionalInfoSave() + "|" + m_fFill;
    }

    /// <summary>
    /// When a "|" is present, the fill comes from the second field; otherwise the whole string is
    /// parsed as the fill. Returns null in both cases, and the visuals are updated later in
    /// PostLoad.
    /// </summary>
    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        if (info.Contains("|"))
        {
            string[] data = info.Split('|');
            m_fFill = Utils.GetFloat(data[1]);
        }
        else
        {
            m_fFill = Utils.GetFloat(info);
        }

        return null;
    }

    public override void PostLoad()
    {
        RefreshVisuals();
    }
}
