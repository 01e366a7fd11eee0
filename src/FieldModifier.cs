/*
 * Applies a configured list of field actions to the crop cells inside this object's box collider.
 * Apply gathers the cells once, runs each action in array order over all of them, optionally
 * deactivates the object and clears the list so the next Apply gathers again.
 */
using System.Collections.Generic;
using UnityEngine;

public class FieldModifier : MonoBehaviour
{
    public enum Action : int
    {
        Cut = 0,
        Plow = 1,
        Shovel = 2,
        Sow = 3,
    }

    [Header("Actions to apply on detected cells")]
    [SerializeField]
    private Action[] m_iActions;
    /// <summary>
    /// Parallel to m_iActions: entry i names the crop data for action i and is read only for Sow.
    /// </summary>
    [SerializeField]
    private string[] m_sDatas;

    [SerializeField]
    private bool m_bDeactivateWhenFinished = true;

    private List<CropCell> m_Cells = new List<CropCell>();
    public void Apply()
    {
        GatherCells();

        for (int iActionID = 0; iActionID < m_iActions.Length; iActionID++)
        {
            ApplyAction(iActionID);
        }

        if (m_bDeactivateWhenFinished)
        {
            gameObject.SetActive(false);
        }

        m_Cells.Clear();
    }

    private void GatherCells()
    {
        BoxCollider bc = GetComponent<BoxCollider>();

        // Uses the collider's half size on X and Z around this transform; the collider's height is
        // not used.
        m_Cells.AddRange(CropManager.GetInstance().GetCellsAt(transform, bc.size.x * 0.5f, bc.size.z * 0.5f));
    }

    private void ApplyAction(int iActionID)
    {
        Action action = m_iActions[iActionID];

        CropData cd = null;
        CropManager mgrCrop = CropManager.GetInstance();
        if (action == Action.Sow)
        {
            // Looked up once per action, before the cell loop.
            cd = mgrCrop.GetCropDataByName(m_sDatas[iActionID]);
        }

        // Cut receives these by reference; their values after the call are not used here.
        GameObject spawnPrefab = null;//dummy
        GameObject fxPrefab = null; //dummy

        foreach (CropCell cc in m_Cells)
        {
            switch (action)
            {
                case Action.Cut:
                    cc.OnCropsCutDown(ref spawnPrefab, ref fxPrefab);
                    break;
                case Action.Plow:
                    cc.OnPlowed();
                    break;
                case Action.Shovel:
                    cc.OnShoveled();
                    break;
                case Action.Sow:
                    cc.OnCropsSown(cd);
                    // Sowing is followed by a new time period on the cell, and incremental
                    // crops also refresh their projector.
                    cc.OnNewTimePeriod();
                    if (cd.m_iGrowMode == CropData.GrowMode.Incremental)
                    {
                        cc.FieldProjector.OnCropCellModified(cc);
                    }
                    break;
            }
        }
    }

}
