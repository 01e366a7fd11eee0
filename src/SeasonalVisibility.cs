/*
 * Switches an object's seasonal look whenever a new time period starts or an area finishes
 * loading. OnNewTimePeriod asks IsProperSeason, which rejects spots under a roof and otherwise
 * matches the current season against the list. On a match it loads a seasonal prefab
 * asynchronously, swaps renderer materials and can enable the object; otherwise it undoes each of
 * these. m_RR and m_bModelLoaded together ensure that at most one load is pending and one model is
 * held.
 */
using UnityEngine;

public class SeasonalVisibility : MonoBehaviour
{
    [Tooltip("Seasons on this list will make this object appear.")]
    [SerializeField]
    private TimePeriodPreset.Season[] m_iSeasons;

    [Tooltip("What material should be applied during season")]
    [SerializeField]
    private Material m_SeasonalMat;

    [SerializeField]
    private Material m_OriginalMat;

    [Tooltip("What renderers should change their materials")]
    [SerializeField]
    private Renderer[] m_Renderers;

    [Tooltip("What model from resources should be loaded. Snow caps, etc.")]
    [SerializeField]
    private string m_sModelName = "";

    [Tooltip("Make a boxcast check to see if under a roof or not")]
    [SerializeField]
    private bool m_bCheckIfUnderRoof;

    [SerializeField]
    private Vector3 m_vCheckHalfExtents = Vector3.one;

    [SerializeField]
    private bool m_bWorkOnMyself;

    private ResourceRequest m_RR;

    private bool m_bModelLoaded;
    private GameObject m_LoadedModel;

    void Start()
    {
        // The handlers are plain delegates, so they keep firing while the object is inactive; that
        // is what lets m_bWorkOnMyself switch the object back on.
        TimeController.Instance.OnNewTimePeriod += OnNewTimePeriod;

        MultiSceneManager.Instance.OnAreaLodingDoneEvent += OnNewTimePeriod;
    }

    void OnDestroy()
    {
        // A new delegate for the same method and target matches the one added in Start, so -=
        // does detach it.
        TimeController.Instance.OnNewTimePeriod -= OnNewTimePeriod;

        MultiSceneManager.Instance.OnAreaLodingDoneEvent -= OnNewTimePeriod;
    }

    void OnDrawGizmosSelected()
    {
        if (m_bCheckIfUnderRoof)
        {
            // The two lines mark the right and left sides of the roof-check box footprint, running
            // along the object's forward axis.
            Gizmos.DrawLine(transform.position + transform.right * m_vCheckHalfExtents.x + transform.forward * m_vCheckHalfExtents.z, 
                transform.position + transform.right * m_vCheckHalfExtents.x - transform.forward * m_vCheckHalfExtents.z);

            Gizmos.DrawLine(transform.position - transform.right * m_vCheckHalfExtents.x + transform.forward * m_vCheckHalfExtents.z,
                transform.position - transform.right * m_vCheckHalfExtents.x - transform.forward * m_vCheckHalfExtents.z);
        }
    }

    private void OnNewTimePeriod()
    {
        var season = TimeController.Instance.CurrentTimePeriod.PeriodSeason;

        if (IsProperSeason(season))
        {
            // A load starts only when no model exists, no request is pending and a model name is
            // set, so repeated period events do not stack loads.
            if (!m_bModelLoaded && m_RR == null && m_sModelName != "")
            {
                LoadSnowModelFromResourcesAsync();
            }

            if (m_SeasonalMat != null)
            {
                ApplyMaterials(true);
            }

            if (m_bWorkOnMyself)
            {
                gameObject.SetActive(true);
            }
        }
        else
        {
            if (m_bModelLoaded)
            {
                DestroyLoadedModel();
            }

            if (m_SeasonalMat != null)
            {
                ApplyMaterials(false);
            }

            if (m_bWorkOnMyself)
            {
                gameObject.SetActive(false);
            }
        }
       

    }

    private bool IsProperSeason(TimePeriodPreset.Season season)
    {
        // The roof test runs first, so a covered object never counts as in season, whatever the
        // list holds.
        if (m_bCheckIfUnderRoof && IsUnderRoof())
        {
            return false;
        }

        // An empty season list means the object is never in season.
        var ii_len = m_iSeasons.Length;
        for (int ii = 0; ii < ii_len; ii++)
        {
            if (m_iSeasons[ii] == season)
            {
                return true;
            }
        }

        return false;
    }

    private void LoadSnowModelFromResourcesAsync()
    {
        m_RR = Resources.LoadAsync<GameObject>("Winter/Prefabs/" + m_sModelName);
        m_RR.completed += OnSnowModelLoaded;
    }

    private void OnSnowModelLoaded(AsyncOperation aop)
    {
        var prefab = m_RR.asset as GameObject;

        // The model is parented to this object with zero local position and rotation, so it
        // follows the object's pivot.
        m_LoadedModel = Instantiate(prefab);
        m_LoadedModel.transform.parent = transform;
        m_LoadedModel.transform.localPosition = m_LoadedModel.transform.localEulerAngles = Vector3.zero;

        // Clearing the request lets a later season trigger a new load once this model is
        // destroyed.
        m_RR = null;

        m_bModelLoaded = true;
    }

    private void DestroyLoadedModel()
    {
        Destroy(m_LoadedModel);
        m_LoadedModel = null;
        m_bModelLoaded = false;
    }

    private void ApplyMaterials(bool bSeasonal)
    {
        int iLen = m_Renderers.Length;
        for (int i = 0; i < iLen; i++)
        {
            // Assigning sharedMaterial swaps the renderer's material reference without creating a
            // per-renderer copy.
            m_Renderers[i].sharedMaterial = bSeasonal ? m_SeasonalMat : m_OriginalMat;
        }
    }

    private bool IsUnderRoof()
    {
        // The box starts half a unit above the pivot and sweeps 10 units upward against physical
        // layers, ignoring triggers.
        var hits = Physics.BoxCastAll(transform.position + Vector3.up * 0.5f, m_vCheckHalfExtents, Vector3.up, transform.rotation,
            10f, Utils.ms_iLayerMask_Physical, QueryTriggerInteraction.Ignore);

        // One hit is not enough; two or more hits count as a roof, so a hits.Length of 1 returns
        // false.
        if (hits.Length > 1)
        {
            return true;
        }

        return false;

    }
}
