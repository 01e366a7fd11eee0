/*
 * Tracks how much of the configured field areas has been plowed and reports completion. Awake
 * registers the singleton and samples each mask into a grid of points. Each AddPlowedPoint records
 * a point, rechecks every sample against all recorded points and updates the plowing objective's
 * percentage text. When a field counts as done, OnFieldPlowed fires and the component disables
 * itself, which stops further checks.
 */
using AwesomeTechnologies;
using AwesomeTechnologies.VegetationSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FieldManager : MonoBehaviour
{
    [SerializeField]
    private VegetationMaskArea[] m_FieldMasks;

    private List<Vector3>[] m_vMaskPointData;
    private float MinimumPercentageToFullyPlowed = 1.0f;
    private List<Vector3> m_vPlowedPoints = new List<Vector3>();
    private float m_fPointSpacing = 0.5f;

    private static FieldManager ms_Instance;
    /// <summary>
    /// Holds the progress of the last mask checked; with several masks each one overwrites it.
    /// </summary>
    public float m_fProgress { get; private set; } = 0.0f;

    public static FieldManager GetInstance()
    {
        return ms_Instance;
    }
    public static bool IsInstance()
    {
        return ms_Instance != null;
    }

    public System.Action OnFieldPlowed { get; set; } = null;

    void Awake()
    {
        ms_Instance = this;
        
        if (m_FieldMasks != null && m_FieldMasks.Length != 0)
        {
            m_vMaskPointData = new List<Vector3>[m_FieldMasks.Length];
            for (int i = 0; i < m_FieldMasks.Length; i++)
            {
                m_vMaskPointData[i] = GetPointDataFor(m_FieldMasks[i]);
            }
        }
    }

    private void RefreshAllFields()
    {
        if (!enabled)
            return;

        for (int i = 0; i < m_FieldMasks.Length; i++)
        {
            int iTotalSampleCount = m_vMaskPointData[i].Count;

            int iPlowedSampleCount = 0;
            for (int iPointID = 0; iPointID < m_vMaskPointData[i].Count; iPointID++)
            {
                if (IsPlowed(m_vMaskPointData[i][iPointID]))
                {
                    iPlowedSampleCount++;
                }
            }

            // Share of samples covered, scaled by a fixed factor; once its rounded percentage
            // reaches 100 the field counts as fully plowed.
            m_fProgress = (float)iPlowedSampleCount / (float)iTotalSampleCount * 3.1f;
            if (Mathf.RoundToInt(m_fProgress * 100) >= 100)
            {
                OnFieldCompletelyPlowed(m_FieldMasks[i]);
            }
        }

    }

    public void AddPlowedPoint(Vector3 vPP)
    {
        m_vPlowedPoints.Add(vPP);

        RefreshAllFields();

        // The objective text still updates after the component is disabled, since only
        // RefreshAllFields checks enabled.
        GameObject objective = GUIObjectives.Instance.GetObjectiveByID(Quests.ID.PlowTheField);
        if (objective)
        {
            int iPercent = Mathf.RoundToInt(m_fProgress * 100.0f);
            objective.GetComponent<Text>().text = LocalizedTexts.Get("Obj_PlowTheField") + " (" + iPercent + "%)";
        }
    }

    private void OnFieldCompletelyPlowed(VegetationMaskArea fieldMask)
    {
        Debug.Log(fieldMask.name + " is now fully plowed.");

        OnFieldPlowed?.Invoke();

        enabled = false;

    }
    public void MakePlowingQuick()
    {
        MinimumPercentageToFullyPlowed = 0.01f;
    }

    /// <summary>
    /// Completes plowing without checking any samples.
    /// </summary>
    public void CheatDone()
    {
        OnFieldPlowed?.Invoke();
        enabled = false;
    }

    /// <summary>
    /// Samples the mask's bounding rectangle, not its outline: a 10 by 4.2 extent at 0.5 spacing
    /// gives 20 × 8 = 160 points from the minimum corner, at the first node's height, with the far
    /// edges left out by flooring.
    /// </summary>
    private List<Vector3> GetPointDataFor(VegetationMaskArea fieldMask)
    {
        List<Vector3> localPoints = fieldMask.GetWorldSpaceNodePositions();
        List<Vector3> points = new List<Vector3>();

        Vector3 vMin = new Vector3(10000.0f, 0.0f, 10000.0f);
        Vector3 vMax = new Vector3(-10000.0f, 0.0f, -10000.0f);

        foreach (Vector3 point in localPoints)
        {
            if (point.x > vMax.x)
                vMax.x = point.x;
            if (point.x < vMin.x)
                vMin.x = point.x;

            if (point.z > vMax.z)
                vMax.z = point.z;
            if (point.z < vMin.z)
                vMin.z = point.z;
        }
        vMin.y = vMax.y = localPoints[0].y;


        float fExtX = vMax.x - vMin.x;
        float fExtZ = vMax.z - vMin.z;

        int iPointsForX = Mathf.FloorToInt(fExtX / m_fPointSpacing);
        int iPointsForZ = Mathf.FloorToInt(fExtZ / m_fPointSpacing);


        for (int x = 0; x < iPointsForX; x++)
        {
            for (int z = 0; z < iPointsForZ; z++)
            {
                points.Add(vMin + Vector3.right * m_fPointSpacing * x + Vector3.forward * m_fPointSpacing * z);
            }
        }

        return points;
    }

    private bool IsPlowed(Vector3 vCheck)
    {
        foreach (Vector3 point in m_vPlowedPoints)
        {
            // A sample counts as plowed when a recorded point lies within one spacing on both X
            // and Z, a square test; each call scans the whole list.
            if (Mathf.Abs(vCheck.x - point.x) <= m_fPointSpacing
                && Mathf.Abs(vCheck.z - point.z) <= m_fPointSpacing)
            {
                return true;
            }
        }

        return false;
    }
}
