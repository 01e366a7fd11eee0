/*
 * Handles a held item that puts a floor, wallpaper or roof material onto a Paintable the camera is
 * looking at. A brush strike casts a ray from the camera, checks that the target supports the
 * current mode and that enough uses remain, then stores the target and forces FlooringActivity on
 * the player. ApplyFlooringToTarget later applies the cached material, charges the target's usage
 * cost and clears the stored target, so it relies on a strike having set TargetPaintable first.
 * Materials are loaded by name from Resources and cached, and the primary one is also shown on the
 * item's own renderers.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloorChanger : Item
{
    /// <summary>
    /// The mode picks which support check, speech key and Apply call are used; _MAX matches no
    /// branch, so a brush set to it does nothing on strike or apply.
    /// </summary>
    public enum ApplyMode
    {
          Floor          = 0,
          Wallpaper      = 1,
          Roof           = 2,
          _MAX
    };

    [SerializeField]
    private ApplyMode       m_iApplyMode;
    [SerializeField]
    private string          m_sMaterialName         = "";
    [SerializeField]
    private string[]        m_sAlternativeMaterialNames = null;
    [SerializeField]
    private AudioClip[]     m_StrikeSounds    = null;

    [SerializeField]
    private LayerMask       m_LayerMask;

    [SerializeField]
    private Renderer[]      m_Renderers;

    /// <summary>
    /// Parallel to m_Renderers: entry i is the material slot replaced on renderer i, so it needs at
    /// least as many entries.
    /// </summary>
    [SerializeField]
    private int[]           m_iMatIDs;

    private AudioSource     m_AS;

    private float           _radius = 1.2f;

    private Material        m_DownloadedMaterial = null;
    private Material[]      m_DownloadedAlternativeMaterials = null;

    private Camera                      m_Camera;
    private AudioSource                 _audioSource;
    private PaintBrushHoldingBehaviour  _brushHoldingBehaviour;

    /// <summary>
    /// Holds the last closest hit only when that hit belonged to a Paintable; otherwise it keeps
    /// its previous value.
    /// </summary>
    private RaycastHit m_ResultHit;

    public Paintable TargetPaintable { get; set; }

    // ----------------------------------------------------------------

    public override System.Type ItemHoldingBehaviourType => typeof(PaintBrushHoldingBehaviour);

    // ----------------------------------------------------------------

    public override void OnEquipped()
    {
        base.OnEquipped();

        // OnBrushStrike plays sounds through m_AS, so it depends on OnEquipped having run first.
        m_Camera            = CameraController.Instance.GetComponent<Camera>();
        m_AS                = GetComponentInChildren<AudioSource>();

        // Loaded before RefreshVisuals, which writes m_DownloadedMaterial into the renderer slots.
        DownloadMaterial();

        RefreshVisuals();
    }

    // ----------------------------------------------------------------

    public override void Use()
    {
        // While ShouldUseDamage is set, Use returns without calling base.Use and leaves the flag
        // unchanged; otherwise the flag is cleared after base.Use.
        if (ShouldUseDamage)
            return;

        base.Use();

        ShouldUseDamage = false;
    }

    // ----------------------------------------------------------------

    protected override void InitializeEquipped()
    {
        base.InitializeEquipped();
    }

    // ----------------------------------------------------------------

    public void OnBrushStrike()
    {
        Paintable target;

        target = CheckPaintableCollision(ref m_ResultHit);

        if (target != null)
        {
            if ((target.IsFlooringSupported() && m_iApplyMode == ApplyMode.Floor) ||
                (target.IsWallpaperSupported() && m_iApplyMode == ApplyMode.Wallpaper) ||
                (target.IsRoofingSupported() && m_iApplyMode == ApplyMode.Roof))
            {
                m_AS.PlayOneShot(m_StrikeSounds[Random.Range(0, m_StrikeSounds.Length)]);

                if (m_iApplyMode == ApplyMode.Floor)
                {
                    // Remaining uses are UsesBeforeBreak minus m_iUseCount: with 10 and 4 used, 6
                    // remain, so a target costing 6 passes and one costing 7 triggers the speech
                    // line.
                    if (ItemData.UsesBeforeBreak - m_iUseCount >= target.GetFlooringWallpaperUsage())
                    {
                        // Stored before the activity is forced, because ApplyFlooringToTarget
                        // reads it later.
                        TargetPaintable = target;
                        Player.Instance.ForceSetActivity(typeof(FlooringActivity), gameObject);
                    }
                    else
                        Player.Instance.SpeakAbility.Speak("DLC_1_NotEnoughFlooring");
                }
                else if (m_iApplyMode == ApplyMode.Wallpaper)
                {
                    if (ItemData.UsesBeforeBreak - m_iUseCount >= target.GetFlooringWallpaperUsage())
                    {
                        TargetPaintable = target;
                        Player.Instance.ForceSetActivity(typeof(FlooringActivity), gameObject);
                    }
                    else
                        Player.Instance.SpeakAbility.Speak("DLC_1_NotEnoughWallpaper");
                }
                else if (m_iApplyMode == ApplyMode.Roof)
                {
                    if (ItemData.UsesBeforeBreak - m_iUseCount >= target.GetFlooringWallpaperUsage())
                    {
                        TargetPaintable = target;
                        Player.Instance.ForceSetActivity(typeof(FlooringActivity), gameObject);
                    }
                    else
                        Player.Instance.SpeakAbility.Speak("DLC_1_NotEnoughRoofing");
                }
            }
        }
    }

    // ----------------------------------------------------------------

    public void ApplyFlooringToTarget()
    {
        // TargetPaintable must be non-null here; it is cleared at the end, so each strike leads to
        // at most one application.
        if (m_iApplyMode == ApplyMode.Floor)
        {
            DownloadMaterial();
            TargetPaintable.ApplyFlooring(m_DownloadedMaterial);

            // 청소기로 Damaging Use처럼 처리한다.
            OnForcedDamagingUsage(TargetPaintable.GetFlooringWallpaperUsage());
        }
        else if (m_iApplyMode == ApplyMode.Wallpaper)
        {
            DownloadMaterial();
            TargetPaintable.ApplyWallpaper(m_DownloadedMaterial);

            // 청소기로 Damaging Use처럼 처리한다.
            OnForcedDamagingUsage(TargetPaintable.GetFlooringWallpaperUsage());
        }
        else if (m_iApplyMode == ApplyMode.Roof)
        {
            DownloadMaterial();

            // Variant 0 uses the primary material; variant 2, for example, uses
            // m_DownloadedAlternativeMaterials[1].
            int iUseMatType = TargetPaintable.MaterialVariantToUse;

            if (iUseMatType == 0)
                TargetPaintable.ApplyRoofing(m_DownloadedMaterial);
            else
                TargetPaintable.ApplyRoofing(m_DownloadedAlternativeMaterials[iUseMatType - 1]);

            // 청소기로 Damaging Use처럼 처리한다.
            OnForcedDamagingUsage(TargetPaintable.GetFlooringWallpaperUsage());
        }

        TargetPaintable = null;
    }

    // ----------------------------------------------------------------

    private Paintable CheckPaintableCollision(ref RaycastHit resultHit)
    {
        RaycastHit[] hits;
        // The ray starts at the camera controller and goes 2 units along its forward axis over
        // masked layers, with triggers ignored; RaycastAll returns hits unsorted.
        hits = Physics.RaycastAll(CameraController.Instance.transform.position, CameraController.Instance.transform.forward, 2.0f, m_LayerMask.value, QueryTriggerInteraction.Ignore);

        if (hits.Length == 0)
            return null;

        List<RaycastHit>    availableHits = new List<RaycastHit>();
        Paintable           pntble;

        foreach (RaycastHit hit in hits)
        {
            // A Paintable counts whether it sits on the hit collider itself or on one of its
            // parents.
            pntble = hit.collider.GetComponent<Paintable>();

            if (pntble == null)
                pntble = hit.collider.GetComponentInParent<Paintable>();

            if (pntble != null)
                availableHits.Add(hit);
        }

        // Returns early when no hit carries a Paintable, so the closest-hit search is skipped.
        if (availableHits.Count == 0)
            return null;

        // All hits take part in choosing the closest, so a closer non-Paintable collider in the
        // mask blocks the Paintables behind it.
        RaycastHit      closestHit = Utils.GetClosestRaycastHit(ref hits);

        pntble = closestHit.collider.GetComponent<Paintable>();

        if (pntble == null)
            pntble = closestHit.collider.GetComponentInParent<Paintable>();

        // resultHit is written only when the closest hit is a Paintable; otherwise null is
        // returned.
        if (pntble != null)
            resultHit = closestHit;

        return pntble;
    }

    // ----------------------------------------------------------------

    private void DownloadMaterial()
    {
        // Unity's bool test treats a null or destroyed material as false; the alternatives are
        // reloaded together with the primary material whenever it reloads.
        if (!m_DownloadedMaterial)
        {
            m_DownloadedMaterial = Resources.Load<Material>("FloorsWallpapers/" + m_sMaterialName);

            m_DownloadedAlternativeMaterials = new Material[m_sAlternativeMaterialNames.Length];

            for (int i = 0; i < m_sAlternativeMaterialNames.Length; i++)
                m_DownloadedAlternativeMaterials[i] = Resources.Load<Material>("FloorsWallpapers/" + m_sAlternativeMaterialNames[i]);
        }
    }

    // ----------------------------------------------------------------

    private void RefreshVisuals()
    {
        for (int i = 0; i < m_Renderers.Length; i++)
        {
            // sharedMaterials returns a copy of the array, so the slot is changed on the copy,
            // which is then assigned back.
            Material[] mats = m_Renderers[i].sharedMaterials;
            mats[m_iMatIDs[i]] = m_DownloadedMaterial;
            m_Renderers[i].sharedMaterials = mats;
        }
    }

    // ----------------------------------------------------------------

    public Texture GetSampleTex()
    {
        DownloadMaterial();

        // Floor returns _MainTex and Roof returns null; Wallpaper and any other mode fall through
        // to _WallpaperTex.
        if (m_iApplyMode == ApplyMode.Floor)
            return m_DownloadedMaterial.GetTexture("_MainTex");
        else if (m_iApplyMode == ApplyMode.Roof)
            return null;

        return m_DownloadedMaterial.GetTexture("_WallpaperTex");
    }

    // ----------------------------------------------------------------

    public override void PostLoad()
    {
        base.PostLoad();

        // Check if the item is in Dynamics
        if (transform.GetComponentInParent<DynamicsHolder>() != null)
        {
            DownloadMaterial();
            RefreshVisuals();
        }
    }
}
