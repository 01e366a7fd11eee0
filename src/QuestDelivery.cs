/*
 * Handles handing goods to one named NPC, in two modes. In Any mode, the first listed ingredient
 * the player can supply is removed and the quest completes; it can come from the backpack in full
 * or as a single nearby item. In All mode, the player must have every ingredient across nearby
 * loose items, nearby stacks and the backpack. Items are then taken from stacks first, then one
 * loose item, then the backpack. Failed attempts make the NPC speak one of three localized error
 * lines. Until completion, the stats show backpack counts against the required amounts.
 */
using UnityEngine;



public class QuestDelivery : Quest

{

    public enum DeliveryMode

    {

        All,

        Any,

        _MAX

    }



    [SerializeField]

    private DeliveryMode m_iDeliveryMode = DeliveryMode.Any;

    /// <summary>
    /// Compared against AINPC.GetMyActualName(); deliveries to any other NPC are ignored.
    /// </summary>
    [SerializeField]

    private string m_sRecipientNPCName = "";



    private QuestCollectionData m_MyData;



    public override void Init(Quest parentQuest)

    {

        base.Init(parentQuest);



        m_MyData = m_Data as QuestCollectionData;

    }



    public override string GetStats()

    {

        string stats = "";



        if (!IsCompleted())

        {

            for (int i = 0; i < m_MyData.ItemsToCollectCount; ++i)

            {

                Ingredient ing = m_MyData.GetItemToCollect(i);

                // Only backpack contents are shown; nearby items and stacks are not included in
                // these numbers.
                stats += LocalizedTexts.Get(ing._itemData.name) + "  " + Player.Instance.Inventory.GetNumberOfItemsInBackpack(ing._itemData) + " / "  + (int)ing._fAmount + "<br>";

            }

        }



        return stats;

    }

    #region EVENTS



    public override void OnDeliverGoodsToNPC(AINPC npc)

    {

        base.OnDeliverGoodsToNPC(npc);



        if(npc.GetMyActualName() != m_sRecipientNPCName)

        {

            return;

        }



        //Handle deliver

        if(m_iDeliveryMode == DeliveryMode.Any)

        {

            for(int i = 0;i < m_MyData.ItemsToCollectCount; ++i)

            {

                Ingredient ing = m_MyData.GetItemToCollect(i);



                //Find item in inventory item

                if (Player.Instance.Inventory.GetNumberOfItemsInBackpack(ing._itemData) >= ing._fAmount)

                {

                    // The backpack path needs the full amount in the backpack. For example,
                    // needing 3 with 2 in the backpack falls through to the nearby check.
                    Player.Instance.Inventory.RemoveItem(ing._itemData, (int)ing._fAmount);

                    Player.Instance.Inventory.Refresh();



                    // Updates the item-amount indicator with the icon and the amount handed over;
                    // every delivery path here passes false.
                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount, false);



                    SetCompleted(true);



                    return;

                }



                //Find item in nearby

                Item nearItem = GetItemInProximity(ing);



                // GetItemInProximity returns items only for ingredients needing at most one, so
                // this path hands over a single world item.
                if(nearItem != null)

                {

                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount, false);



                    // The parent ISlotSnapper is notified before Destroy, which Unity applies at
                    // the end of the frame.
                    ISlotSnapper snapper = nearItem.GetComponentInParent<ISlotSnapper>();

                    if (snapper != null)

                    {

                        snapper.OnObjectRemoved(nearItem.gameObject);

                    }

                    Destroy(nearItem.gameObject);



                    SetCompleted(true);

                    return;

                }

                else

                {

                    npc.SpeakAblity.Speak(LocalizedTexts.Get("NPC_DeliveryError_" + Random.Range(1, 4)));

                }

            }

        }

        else if(m_iDeliveryMode == DeliveryMode.All)

        {

            // All mode takes nothing unless CheckIfPlayerPrepared finds every ingredient
            // available.
            if (CheckIfPlayerPrepared())

            {

                for (int i = 0; i < m_MyData.ItemsToCollectCount; ++i)

                {

                    Ingredient ing = m_MyData.GetItemToCollect(i);



                    //Steal everything the player can get

                    int iNumToGet = (int)ing._fAmount;



                    //Items in nearby

                    GetStacksInProximity(ing, ref iNumToGet, true);



                    // Nearby stacks were already drained with bTake set to true. Any remainder is
                    // sought as one loose item and then in the backpack. For example, need 4 with
                    // stacks holding 2 and one loose item leaves 1 to take from the backpack.
                    if(iNumToGet > 0)

                    {

                        Item nearItem = GetItemInProximity(ing);

                        if(nearItem != null)

                        {

                            InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount, false);



                            ISlotSnapper snapper = nearItem.GetComponentInParent<ISlotSnapper>();

                            if (snapper != null)

                            {

                                snapper.OnObjectRemoved(nearItem.gameObject);

                            }

                            Destroy(nearItem.gameObject);



                            // At most one loose item is taken per ingredient, matching the single
                            // item CheckIfPlayerBrought counted.
                            --iNumToGet;

                        }

                    }



                    if(iNumToGet > 0)

                    {

                        int numItmsInInv = Player.Instance.Inventory.GetNumberOfItemsInBackpack(ing._itemData);



                        if(numItmsInInv > 0)

                        {

                            // Backpack removal is capped at what is still owed.
                            if(numItmsInInv > iNumToGet)

                            {

                                numItmsInInv = iNumToGet;

                            }



                            Player.Instance.Inventory.RemoveItem(ing._itemData, numItmsInInv);

                            Player.Instance.Inventory.Refresh();

                        }

                    }



                    // Reports the amount actually handed over; for example, need 4 with 1 still
                    // owed reports 3.
                    InfoAmountItemsInventory.Instance.RefreshNumberOfItems(ing._itemData.Icon, (int)ing._fAmount - iNumToGet, false);



                }



                // Completion follows the earlier readiness check and does not depend on whether
                // anything was still owed after the three sources.
                SetCompleted(true);

            }

            else

            {

                npc.SpeakAblity.Speak(LocalizedTexts.Get("NPC_DeliveryError_" + Random.Range(1, 4)));

            }

        }

    }



    /// <summary>
    /// Readiness test: Any mode needs one ingredient available, All mode needs every one, and any
    /// other mode value returns false.
    /// </summary>
    public bool CheckIfPlayerPrepared()

    {

        //Any Items

        if (m_iDeliveryMode == DeliveryMode.Any)

        {

            for (int i = 0; i < m_MyData.ItemsToCollectCount; ++i)

            {

                Ingredient ing = m_MyData.GetItemToCollect(i);



                //Find item in inventory item

                if (CheckIfPlayerBrought(ing))

                {

                    return true;

                }

            }



            return false;

        }

        //All Items

        else if (m_iDeliveryMode == DeliveryMode.All)

        {

            bool bAll = true;



            for (int i = 0; i < m_MyData.ItemsToCollectCount; ++i)

            {

                Ingredient ing = m_MyData.GetItemToCollect(i);



                //Find item in inventory item

                if (!CheckIfPlayerBrought(ing))

                {

                    bAll = false;

                }



            }



            return bAll;

        }



        return false;

    }



    /// <summary>
    /// iNumInInventory holds the amount still missing. It starts at the required amount and is
    /// reduced by one nearby loose item, then by nearby stacks without taking, then by the backpack
    /// count. The ingredient counts as brought once this reaches zero; for example, need 3 with a
    /// stack of 1 and a backpack of 2 gives 3 - 1 - 2 = 0.
    /// </summary>
    private bool CheckIfPlayerBrought(Ingredient ing)

    {

        //Find item in inventory item

        int iNumInInventory = (int)ing._fAmount;



        //Items nearby

        Item nearItem = GetItemInProximity(ing);

        if(nearItem != null)

        {

            --iNumInInventory;



            if (iNumInInventory <= 0)

            {

                return true;

            }

        }



        //Items in ItemStacks nearby

        GetStacksInProximity(ing, ref iNumInInventory, false);



        if (iNumInInventory <= 0)

        {

            return true;

        }



        iNumInInventory -= Player.Instance.Inventory.GetNumberOfItemsInBackpack(ing._itemData);



        if (iNumInInventory <= 0)

        {

            return true;

        }



        return false;

    }



    /// <summary>
    /// Returns the first matching Item found on item-layer colliders, triggers included, within 20
    /// units of the player. Ingredients needing more than one never match, so larger amounts must
    /// come from stacks or the backpack.
    /// </summary>
    private Item GetItemInProximity(Ingredient ing)

    {

        float fRadius = 20.0f;



        Collider[] c = Physics.OverlapSphere(Player.Instance.transform.position, fRadius, Utils.ItemLayer,QueryTriggerInteraction.Collide);

        foreach (Collider col in c)

        {

            Item item = col.GetComponent<Item>();

            if (item != null)

            {

                if (item.ItemData == ing._itemData && ing._fAmount <= 1.0f)

                {

                    return item;

                }

            }

        }



        return null;

    }



    /// <summary>
    /// Subtracts from iCountToGet what ItemStacks within 20 units can supply, taking at most the
    /// remaining count from each stack. With bTake it also removes those items; otherwise it only
    /// counts. For example, need 5 with stacks of 3 and 4 takes 3, then 2, leaving 0.
    /// </summary>
    private void GetStacksInProximity(Ingredient ing, ref int iCountToGet, bool bTake)

    {

        float fRadius = 20.0f;



        Collider[] c = Physics.OverlapSphere(Player.Instance.transform.position, fRadius, Utils.ItemLayer, QueryTriggerInteraction.Collide);

        foreach (Collider col in c)

        {

            ItemStack stack = col.GetComponent<ItemStack>();

            if (stack != null)

            {

                int iStackCount = stack.GetNumberOfItems(ing._itemData);

                if (iStackCount > 0)

                {

                    int num2Take = iCountToGet;

                    if (num2Take > iStackCount)

                    {

                        num2Take = iStackCount;

                    }



                    iCountToGet -= num2Take;

                    if(bTake)

                    {

                        stack.RemoveItems(ing._itemData, num2Take);

                    }

                }

            }

        }

    }



    public bool IsRecipient(string sNPCName)

    {

        return m_sRecipientNPCName == sNPCName;

    }



    public override bool IsForNPC(string sNPCName)

    {

        // An NPC counts for this quest if the base quest says so or if it is the recipient.
        return base.IsForNPC(sNPCName) || sNPCName == m_sRecipientNPCName;

    }



    #endregion



}
