/*
 * Gathers milk from adult female cows and goats when an animal regenerates resources, but only
 * while the plot area reports electricity and every electricity setup object of the shed is built.
 * The player collects it with a Use interaction into the backpack, limited to the space available.
 * Renderer materials show three states: no power, online with no milk, and milk ready. They are
 * recomputed after each change, and the plot area is looked up lazily so these methods do not
 * depend on Start having run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class Milker : MonoBehaviour, IInteractive
{
    /// <summary>
    /// Counted in milk items; a collection removes only what fits in the backpack.
    /// </summary>
    public int MilkCollected { get; set; } = 0;

    [SerializeField] private ItemData m_MilkItemData;
    [SerializeField] private Renderer[] m_Renderers;
    [SerializeField] private Material m_NoPowerMat;
    [SerializeField] private Material m_OnlineMat;
    [SerializeField] private Material m_MilkReadyMat;
    [SerializeField] private AudioClip[] m_PickupClips;

    private PlotArea m_PlotArea;
    private bool m_bParentShedElectrified = false;

    public ItemData MilkItemData => m_MilkItemData;

    // Use this for initialization
    void Start()
    {
        InitPlotArea();
    }

    /// <summary>
    /// Looks the area up only while it is unset; RefreshMaterials and OnAnimalRegenResourceNow also
    /// call this.
    /// </summary>
    private void InitPlotArea()
    {
        if (m_PlotArea == null)
        {
            m_PlotArea = PlotAreaManager.Instance.CheckForAreaAt(transform.position);
        }
    }

    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Use",gameObject,OnUse));
    }

    /// <summary>
    /// Checks run in order: power, shed wiring, stored milk, then backpack space, and each failure
    /// voices its own line. When space is short only the part that fits moves; for example, 5 milk
    /// with room for 3 moves 3 and leaves 2.
    /// </summary>
    void OnUse()
    {
        if (m_PlotArea.IsElectricityAvailableIgnoreSwitch())
        {
            if (IsParentShedElectrified())
            {
                if (MilkCollected > 0)
                {
                    int iHowMuchMilk = MilkCollected;

                    int iHowMuchCanFit =
                        Player.Instance.Inventory.Backpack.ItemContainer.GetMaxItemCountToReceive(m_MilkItemData);

                    if (iHowMuchMilk > iHowMuchCanFit) // asked to empty milker to a full inventory
                    {
                        iHowMuchMilk = iHowMuchCanFit;
                    }

                    if (iHowMuchMilk > 0)
                    {
                        Player.Instance.Inventory.AddItemsToInventory(m_MilkItemData, iHowMuchMilk);
                        InfoAmountItemsInventory.Instance.RefreshNumberOfItems(m_MilkItemData.Icon,
                            iHowMuchMilk, true);
                        MilkCollected -= iHowMuchMilk;
                        RefreshMaterials();

                        Player.Instance.SpeakAbility.GetAudioSource()
                            .PlayOneShot(m_PickupClips[Random.Range(0, m_PickupClips.Length)]);
                        QuestManager.Instance.OnPlayerHarvestedItems(m_MilkItemData, iHowMuchMilk);
                    }
                    else
                    {
                        // Random.Range with int arguments excludes the upper bound, so the line
                        // variant is 0 to 4.
                        Player.Instance.SpeakAbility.Speak("Inventory_NoSpaceLeft_" + Random.Range(0,5));
                    }
                }
                else
                {
                    Player.Instance.SpeakAbility.Speak("Milker_NoMilkYet");
                }
            }
            else
            {
                Player.Instance.SpeakAbility.Speak("Milker_NotElectrified");
            }
        }
        else
        {
            Player.Instance.SpeakAbility.Speak("Milker_NoPower");
        }
    }

    public void RefreshMaterials()
    {
        InitPlotArea();

        if (m_PlotArea.IsElectricityAvailableIgnoreSwitch() && IsParentShedElectrified())
        {
            if (MilkCollected > 0)
            {
                ApplyMaterial(m_MilkReadyMat);
            }
            else
            {
                ApplyMaterial(m_OnlineMat);
            }
        }
        else
        {
            ApplyMaterial(m_NoPowerMat);
        }
    }
    /// <summary>
    /// Invoke finds the method by name, so RefreshMaterials must keep that name; it runs 2 seconds
    /// later.
    /// </summary>
    public void RefreshMaterialsDelayed()
    {
        Invoke("RefreshMaterials", 2);
    }

    /// <summary>
    /// Replaces only the first material slot of each renderer. The sharedMaterials array is edited
    /// and then assigned back, because changing the returned array alone has no effect.
    /// </summary>
    void ApplyMaterial(Material mat)
    {
        for (int i = 0; i < m_Renderers.Length; ++i)
        {
            Material[] mats = m_Renderers[i].sharedMaterials;
            mats[0] = mat;
            m_Renderers[i].sharedMaterials = mats;
        }
    }

    /// <summary>
    /// Uses the setup objects under the parent ShedBuilding, inactive ones included, and falls back
    /// to the children of a scene object named "Stable_Electricity" when there are none. Any
    /// unbuilt object makes the result false, while finding none at all counts as electrified.
    /// </summary>
    private bool IsParentShedElectrified()
    {
        ElectrycitySetupObject[] electricity =
                GetComponentInParent<ShedBuilding>().GetComponentsInChildren<ElectrycitySetupObject>(true);

        if (electricity.Length == 0)
        {
            GameObject rootElectricity = GameObject.Find("Stable_Electricity");
            if(rootElectricity)
            {
                electricity = rootElectricity.GetComponentsInChildren<ElectrycitySetupObject>(true);
            }
        }
        bool bElectrified = true;
        foreach (ElectrycitySetupObject electricitySetupObject in electricity)
        {
            if (!electricitySetupObject.Built)
            {
                bElectrified = false;
                break;
            }
        }

        return bElectrified;
    }

    /// <summary>
    /// Only the exact types AICowV2_0 and AIGoat are handled. A cow yields 2 and a goat 1, plus 1
    /// more when inside a strawed pen, so a strawed cow gives 3; the animal's milk is then emptied.
    /// </summary>
    public void OnAnimalRegenResourceNow(AIAnimal2_0 animal)
    {
        InitPlotArea();

        if (m_PlotArea.IsElectricityAvailableIgnoreSwitch() && IsParentShedElectrified())
        {
            if (animal.GetType() == typeof(AICowV2_0))
            {
                AICowV2_0 cow = (AICowV2_0)animal;
                if (cow.HasMilk)
                {
                    if (cow.GetSex == AIBasic.Sex.Female && !cow.IsChild)
                    {
                        MilkCollected += 2;
                        if (cow.IsInsideStrawedPen())
                        {
                            MilkCollected += 1;
                        }

                        cow.EmptyMilkCow();
                        RefreshMaterials();
                    }
                }
            }
            else if (animal.GetType() == typeof(AIGoat))
            {
                AIGoat goat = (AIGoat)animal;
                if (goat.HasMilk)
                {
                    if (goat.GetSex == AIBasic.Sex.Female && !goat.IsChild)
                    {
                        MilkCollected += 1;
                        if (goat.IsInsideStrawedPen())
                        {
                            MilkCollected += 1;
                        }

                        goat.EmptyMilk();
                        RefreshMaterials();
                    }
                }
            }
        }
    }
}
