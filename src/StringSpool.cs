/*
 * Spools items from an aimed-at DynamicItemStack into a new ItemStack, spending a fraction of the
 * spool's Fill each time. m_IncomingItems, m_ResultingStacks and m_iMaxesPerStack are parallel
 * arrays indexed together. Only the first listed item type found on the stack is processed per
 * use. RefreshFill clamps Fill to 0..1 and writes it to StatsForUI as a percentage, and Fill is
 * saved as a plain float string.
 */
using UnityEngine;

public class StringSpool : Item
{
    public float Fill { get; set; } = 1f;

    [SerializeField]
    private float m_fUsagePerAction = 0.04f;

    [SerializeField]
    private ItemData[] m_IncomingItems;
    [SerializeField]
    private ItemStack[] m_ResultingStacks;
    [SerializeField]
    private int[] m_iMaxesPerStack;

    [SerializeField]
    private AudioClip[] m_UseSounds;

    protected override void Awake()
    {
        base.Awake();

        RefreshFill();
    }

    public override void Use()
    {
        if(!IsReadyToUse())
            return;

        GameObject go = CameraController.Instance.AimedAt;
        if(go == null)
            Player.Instance.SpeakAbility.Speak("StringSpool_NoTarget");
        else
        {
            // Only Dynamic Items Possible

            DynamicItemStack dis = go.GetComponent<DynamicItemStack>();
            if (dis != null)
            {
                for (int i = 0; i < m_IncomingItems.Length; i++)
                {
                    int iNumOfItems = dis.GetNumberOfItems(m_IncomingItems[i]);
                    if (iNumOfItems > 0)
                    {
                        // Limit number of items
                        int iAmountToRemove = 0;
                        int iIndex = i;
                        // At most the cap for that type is moved: with a cap of 10, a stack of 25
                        // moves 10 and a stack of 6 moves 6.
                        if (iNumOfItems > m_iMaxesPerStack[iIndex])
                            iAmountToRemove = m_iMaxesPerStack[iIndex];
                        else
                            iAmountToRemove = iNumOfItems;

                        // Proper spooling
                        dis.RemoveItems(m_IncomingItems[iIndex], iAmountToRemove);
                        dis.RefreshCombinedMesh();
                        // The new stack copies the prefab's name so it does not keep the "(Clone)"
                        // suffix that Instantiate adds.
                        ItemStack stack = GameObject.Instantiate<ItemStack>(m_ResultingStacks[iIndex]);
                        stack.name = m_ResultingStacks[iIndex].name;
                        stack.AddItems(m_IncomingItems[iIndex], iAmountToRemove);

                        stack.transform.parent = stack.LastParent = DynamicsHolder.Instance.transform;

                        // Using the flattened, normalised camera right, the new stack is placed 2
                        // units above the source and 1.2 units to the side, facing the flattened
                        // camera forward.
                        Vector3 v = CameraController.Instance.transform.right;
                        v.y = 0;
                        stack.transform.position = dis.transform.position + Vector3.up * 2 + v.normalized * 1.2f;
                        v = CameraController.Instance.transform.forward;
                        v.y = 0;
                        stack.transform.forward = v.normalized;


                        // Consume fill
                        Fill -= m_fUsagePerAction;
                        RefreshFill();

                        PlayRandomUseSound();
                        base.Use();
                        if (Fill <= 0)
                        {
                            Player.Instance.SpeakAbility.Speak("StringSpool_Empty");
                            Player.Instance.Inventory.DeleteEquippedItem();
                        }
                        // Returning after the first matching type means one use produces one
                        // stack.
                        return;
                    }
                }
            }
            // Reached when the aimed object has no DynamicItemStack or holds none of the listed
            // item types.
            Player.Instance.SpeakAbility.Speak("StringSpool_NoTarget");
        }
    }

    void RefreshFill()
    {

        if (Fill < 0) Fill = 0;
        else if (Fill > 1) Fill = 1;

        // The percentage rounds up, so a Fill of 0.961 shows 97%.
        StatsForUI = " (" + Mathf.CeilToInt(Fill * 100) + "%)";
    }

    void PlayRandomUseSound()
    {
        Player.Instance.SpeakAbility.GetAudioSource().PlayOneShot(m_UseSounds[Random.Range(0, m_UseSounds.Length)]);
    }


    public override string GiveAdditionalInfoSave()
    {
        return Fill.ToString();
    }
    public override string[] ReadAdditionaInfoFromSave(string info)
    {
        Fill = Utils.GetFloat(info);
        RefreshFill();

        return null;
    }
}
