/*
 * Shows up to four required building materials, each with its icon, amount and whether the player
 * has it. The panel stays hidden until a list is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIReqMaterials : MonoBehaviour
{
    [SerializeField] private List<ReqMaterialCell> _requimentIconQuantity = new List<ReqMaterialCell>();

    private void Awake()
    {
        DisableGUIReqMaterials();
    }

    /// <summary>
    /// _requimentIconQuantity = 4 items (sprite and var  holding totalQuantity count
    /// </summary>
    /// <param name="inList">List of recipe materials for current item</param>
    public void SetListOfMaterials(List<BuildingRecipie.Recipe> inList, List<bool> hasItem)
    {
        this.gameObject.SetActive(true);
        // The count is fixed at four, so at least four cells are needed. Entries in inList past
        // the fourth are not shown, and unused cells are hidden.
        for (int i = 0; i < 4; i++)
        {
            if (i < inList.Count)
            {
                _requimentIconQuantity[i].gameObject.SetActive(true);
                _requimentIconQuantity[i].SetImageAndQuantity(inList[i].ItemData.Icon, inList[i].number);
                // hasItem is read in step with inList and must be at least as long.
                _requimentIconQuantity[i].SetHasItem(hasItem[i]);
            }
            else
            {
                _requimentIconQuantity[i].gameObject.SetActive(false);
            }
        }
    }

    public void DisableGUIReqMaterials()
    {
        this.gameObject.SetActive(false);
    }
}
