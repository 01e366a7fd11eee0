/*
 * Models one square ground cell on a fixed grid of side ms_fSize. It tracks soil state, fertility,
 * and either sown crops driven by a CropData or a planted GrowingPlantObject. Game events change
 * its state and call CropManager to rebuild or dirty the crop patches that render it: sowing,
 * planting, plowing, shoveling, fluids, time ticks, new periods and new years. For rendering it
 * prepares randomized plant points, a tilted normal, material IDs and a mesh variant, which the
 * getters expose by index. GetSaveData and SetupFromData write and read one colon- and
 * bar-separated line, and static helpers convert between world coordinates and grid indices.
 */
using UnityEngine;
using System.Collections.Generic;
using AwesomeTechnologies;

public class CropCell
{
    /// <summary>
    /// Cell edge length in world units; grid index i sits at i * ms_fSize plus ms_vWorldOffset on
    /// each horizontal axis.
    /// </summary>
    public static float ms_fSize = 0.66666f;
    public static Vector3 ms_vWorldOffset = new Vector3(-0.15f, 0.0f, 0.24f);

    public enum State
    {
        Barren, Plowed, Harrowed, Shoveled, _MAX
    }

    public enum GrowthType
    {
        None, Crops, Plants, _MAX
    }

    /// <summary>
    /// Rebuilds the three plant points from scratch, so the layout is random on each call and is
    /// regenerated after sowing and after loading. Needs m_Data set, since the variances and the
    /// material count come from it.
    /// </summary>
    public void PreparePoints()
    { 
        m_vPlantPoints.Clear();
        m_iPlantMatIDs.Clear();

        Vector3 vAt = GetPosition();
        // The first point sits at the cell centre; the other two sit a quarter and three quarters
        // across in x, each at a random depth between a quarter and three quarters of the cell.
        m_vPlantPoints.Add(vAt + Vector3.right * 0.5f * ms_fSize + Vector3.forward * 0.5f * ms_fSize);
        m_vPlantPoints.Add(vAt + Vector3.right * 0.25f * ms_fSize + Vector3.forward * Random.Range(0.25f,0.75f) * ms_fSize);
        m_vPlantPoints.Add(vAt + Vector3.right * 0.75f * ms_fSize + Vector3.forward * Random.Range(0.25f,0.75f) * ms_fSize);

        float fVarianceH = m_Data.m_fVarianceH;
        float fVarianceV = m_Data.m_fVarianceV;

        for (int i = 0; i < m_vPlantPoints.Count; ++i)
        {
                // Horizontal jitter is up to plus or minus m_fVarianceH cell widths; vertical
                // jitter only sinks the point, by up to m_fVarianceV world units, without scaling
                // by cell size.
                m_vPlantPoints[i] += Vector3.right * Random.Range(-fVarianceH, fVarianceH) * ms_fSize;
                m_vPlantPoints[i] += Vector3.forward * Random.Range(-fVarianceH, fVarianceH) * ms_fSize;
                m_vPlantPoints[i] += Vector3.up * Random.Range(-fVarianceV, 0.0f);
        }

        // Nudges x and z by up to 0.1 each before normalizing, so the normal stays close to
        // straight up.
        m_vPlantNormal = Vector3.up;
        m_vPlantNormal.x += Random.Range(-0.1f, 0.1f);
        m_vPlantNormal.z += Random.Range(-0.1f, 0.1f);
        m_vPlantNormal = Vector3.Normalize(m_vPlantNormal);

        m_bPlantUVFlipped = Utils.Chance(50);
        // m_iPlantMatIDs is cleared with m_vPlantPoints, so index i maps to the IDs of this call.
        for (int i = 0; i < m_vPlantPoints.Count; ++i)
            m_iPlantMatIDs.Add(Random.Range(0, m_Data.m_Materials.Length));

        // Random.Range with ints excludes the upper bound, so the ID falls in 0 to
        // ms_iMeshVariantCount - 1, matching the variants CropData.Init builds.
        m_iMeshVariantID = Random.Range(0, CropData.ms_iMeshVariantCount);
    }

    /// <summary>
    /// Resets all growth progress and drops the CropData; it leaves state, fertility, the mask flag
    /// and any growing plant object untouched.
    /// </summary>
    private void ClearGrowth()
    {
        m_iGrowthType = GrowthType.None;
        m_iHoursGrowing = 0;
        m_fTimeGrowing = 0;
        m_fProgress = 0.0f;
        m_bDead = false;
        m_Data = null;
    }

    /// <summary>
    /// Handles the yearly rollover. The growing plant gets its own callback first, shoveled cells
    /// stay unchanged, plowed cells revert to barren and repaint the terrain, and a masked-out cell
    /// releases its vegetation mask. Returns false for shoveled or plowed cells; otherwise it
    /// returns true unless the growing plant is every-year cyclic.
    /// </summary>
    public bool OnNewYear()
    {
        if (m_GrowingPlant != null)
            m_GrowingPlant.OnNewYear();

        if (m_iState == State.Shoveled)
        {
            return false;
        }
        if (m_iState == State.Plowed)
        {
            m_iState = State.Barren;
            OnBarrened();
            return false;
        }
        if (m_bMaskedOut)
        {
            m_bMaskedOut = false;
            if (_baseMaskArea != null)
            {
                // The mask is removed from the manager before Dispose, and the reference is
                // cleared so a later ForceVSPRemovalNow creates a fresh one.
                AwesomeTechnologies.VegetationStudio.VegetationStudioManager.Instance.Instance_RemoveVegetationMask(_baseMaskArea);
                _baseMaskArea.Dispose();
                _baseMaskArea = null;
            }
            return !IsEveryYearCyclic();
        }

        return !IsEveryYearCyclic();
    }

    /// <summary>
    /// Year-based crops copy progress from their CropData, which holds whatever
    /// CropData.OnNewTimePeriod last computed, and rebuild every patch only when that value moved.
    /// Incremental crops are marked dead once the current period reaches m_iKillMonthID, e.g.
    /// period 10 with kill month 10.
    /// </summary>
    public void OnNewTimePeriod()
    {
        int iCurrentMonth = TimeController.Instance.CurrentTimePeriodID;

        if (m_Data != null && m_iGrowthType == GrowthType.Crops)
        {
            if (m_Data.m_iGrowMode == CropData.GrowMode.YearBased)
            {
                m_fProgress = m_Data.GetYearBasedProgress();
                if (m_Data.IsAnnualProgressChange())
                    CropManager.GetInstance().ForceCropPatchRebuildAll();
            }
            else
            {
                if (iCurrentMonth >= m_Data.m_iKillMonthID)
                {
                    OnDead();
                    CropManager.GetInstance().ForceCropPatchRebuildAll();
                }
            }
        }

        if (m_GrowingPlant != null)
        {
            m_GrowingPlant.OnNewTimePeriod();
        }
    }

    /// <summary>
    /// Incremental crops gain one growth hour each time accumulated time reaches 3600. The counter
    /// then restarts at zero, so any excess over 3600 in that call is not carried over. Progress is
    /// hours / m_iHoursToFullyGrown, e.g. 45 of 90 gives 0.5. Hours keep counting after full growth
    /// until IsFaded, at 90 + 30 = 120 with the defaults, and then stop. Patch rebuilds happen only
    /// while the crop is still growing.
    /// </summary>
    public void OnTimePassed(float fTime)
    {
        if (m_iGrowthType == GrowthType.Crops)
        {
            if (m_Data != null && m_Data.m_iGrowMode == CropData.GrowMode.Incremental)
            {
                m_fTimeGrowing += fTime;
                if (m_fTimeGrowing >= 3600f)
                {
                    m_fTimeGrowing = 0;

                    if (!IsFaded() && !IsDead())
                    {
                        ++m_iHoursGrowing;
                        m_fProgress = Mathf.Clamp01((float)m_iHoursGrowing / (float)m_Data.m_iHoursToFullyGrown);
                    }

                    if (m_iHoursGrowing < m_Data.m_iHoursToFullyGrown)
                        CropManager.GetInstance().ForceCropPatchRebuildNoRefresh(this);
                }
            }
        }
        else if (m_iGrowthType == GrowthType.Plants)
        {
            if (m_GrowingPlant != null)
                m_GrowingPlant.OnTimePassed(fTime);
        }
    }

    public void OnModified()
    {
        FieldProjector.OnCropCellModified(this);
    }

    /// <summary>
    /// Sowing resets growth, binds the CropData and builds fresh plant points. For incremental
    /// crops it warns when growth would not finish before the kill month: period 7 plus 90 / 24
    /// (integer division, so 3) gives 10, which reaches kill month 10 and warns. Fertility drops
    /// with each sowing and is floored at zero.
    /// </summary>
    public void OnCropsSown(CropData cd)
    {
        ClearGrowth();

        m_Data = cd;
        m_iGrowthType = GrowthType.Crops;

        PreparePoints();

        //no extra watering, no extra growing
        if (cd.m_iGrowMode == CropData.GrowMode.Incremental)
        {
            if (TimeController.Instance.CurrentTimePeriodID + m_Data.m_iHoursToFullyGrown / 24 >= m_Data.m_iKillMonthID)
                CropManager.GetInstance().OnTooLateToSowWarning();

            m_iFertility -= CropManager.ms_iFertilityLossPerPlanting;
            if (m_iFertility < 0)
                m_iFertility = 0;
        }
    }

    /// <summary>
    /// Reapplies growth data without rebuilding plant points, then runs OnNewTimePeriod so
    /// year-based progress or the kill check takes effect immediately.
    /// </summary>
    public void OnRestore(CropData cd, GrowthType iGrowthType, State iState)
    {
        ClearGrowth();

        m_Data = cd;
        m_iGrowthType = iGrowthType;
        m_iState = iState;

        OnNewTimePeriod();
    }

    /// <summary>
    /// Binds the plant object to this cell, randomizes it and sets up weeds before the growth type
    /// switches to Plants; the fertility loss is the same as for sowing.
    /// </summary>
    public void OnPlanted(GrowingPlantObject gpo, bool bInitWeeds)
    {
        m_GrowingPlant = gpo;
        m_GrowingPlant.SetAt(this);
        m_GrowingPlant.Randomize();
        m_GrowingPlant.InitWeeds(bInitWeeds);

        m_iFertility -= CropManager.ms_iFertilityLossPerPlanting;
        if (m_iFertility < 0)
            m_iFertility = 0;

        m_iGrowthType = GrowthType.Plants;

        m_bDead = false;
    }

    /// <summary>
    /// Plowing and shoveling both destroy growth as a deliberate player action before setting the
    /// new state; shoveling also queues removal of surface vegetation.
    /// </summary>
    public void OnPlowed()
    {
        OnDestroyed(true);

        m_iState = State.Plowed;
    }

    public void OnShoveled()
    {
        OnDestroyed(true);
        OnVSPFoilageRemoved();

        m_iState = State.Shoveled;
    }

    /// <summary>
    /// Paints terrain layer 6 at the splat-map texel under the cell centre, on the terrain found at
    /// that centre; coordinates are floored to whole texels.
    /// </summary>
    public void OnBarrened()
    {
        int wantedFlatLayerIdx_ALT = 6;

        Vector3 vCenter = GetCenter();
        Terrain terrain = TerrainManager.Instance.GetTerrainAt(vCenter);
        Vector3 pt = Utils.ConvertToSplatMapCoordinate(ref vCenter, ref terrain);
        int offsX = Mathf.FloorToInt(pt.x);
        int offsZ = Mathf.FloorToInt(pt.z);
        TerrainManager.Instance.PaintTerrain(terrain, offsX, offsZ, wantedFlatLayerIdx_ALT, true);
    }

    /// <summary>
    /// Plants are destroyed unless they are every-year cyclic, except that a deliberate action also
    /// destroys cyclic plants that are not AppletreeGrowing. A cell marked Plants without a plant
    /// object just resets to None. Incremental crops are always cleared, year-based ones only on a
    /// deliberate action, and a cleared cell is reported dirty to CropManager.
    /// </summary>
    public void OnDestroyed(bool bPlayerActionOnPurpose)
    {
        if (m_iGrowthType == GrowthType.Plants)
        {
            if (m_GrowingPlant != null)
            {
                if (!m_GrowingPlant.IsEveryYearCyclic() || ((m_GrowingPlant == null || m_GrowingPlant.GetType() != typeof(AppletreeGrowing)) && bPlayerActionOnPurpose))
                {
                    GameObject.Destroy(m_GrowingPlant.gameObject);
                    m_GrowingPlant = null;
                    m_iGrowthType = GrowthType.None;
                }
            }
            else
                m_iGrowthType = GrowthType.None;
        }
        else if (m_iGrowthType == GrowthType.Crops)
        {
            // Crops whose data is missing are always cleared.
            if (m_Data == null || m_Data.m_iGrowMode == CropData.GrowMode.Incremental || (m_Data.m_iGrowMode == CropData.GrowMode.YearBased && bPlayerActionOnPurpose))
            {
                ClearGrowth();
                CropManager.GetInstance().OnCropCellDirty(this);
            }
        }
    }

    public void OnDead()
    {
        m_bDead = true;
    }

    /// <summary>
    /// Only the first call while unmasked queues a delayed removal with CropManager and returns
    /// true; later calls return false until OnNewYear clears the flag.
    /// </summary>
    public bool OnVSPFoilageRemoved()
    {
        if (!m_bMaskedOut)
        {
            m_bMaskedOut = true;
            CropManager.GetInstance().AddDelayedVSPRemoval(this);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Registers a grass-only circle mask at the cell centre; the radius 1.415 * 0.66666 * 0.6 is
    /// about 0.566 world units. It sets m_bMaskedOut without checking it, so the caller decides
    /// when this runs.
    /// </summary>
    public void ForceVSPRemovalNow()
    {
        m_bMaskedOut = true;
        float fAreaRadius = 1.415f * CropCell.ms_fSize * 0.6f;
        _baseMaskArea = new CircleMaskArea { Radius = fAreaRadius, Position = GetCenter(), VegetationItemID = "" };
        _baseMaskArea.Init();
        _baseMaskArea.RemoveTrees = false;
        _baseMaskArea.RemoveObjects = false;
        _baseMaskArea.RemoveLargeObjects = false;
        _baseMaskArea.RemovePlants = true;
        _baseMaskArea.VegetationType = AwesomeTechnologies.VegetationSystem.VegetationType.Grass;
        AwesomeTechnologies.VegetationStudio.VegetationStudioManager.AddVegetationMask(_baseMaskArea);
    }

    /// <summary>
    /// Writes harvest results to the caller's refs only for crops. Faded or dead crops yield the
    /// faded prefab and the last FX entry. Otherwise, progress of 0.95 or more gives the ripe
    /// prefab and 0.5 up to 0.95 the unripe one. Below 0.5, spawnPrefab is left as the caller
    /// passed it, while FX follows the current phase. The cell is cleared and marked dirty in every
    /// crop case.
    /// </summary>
    public void OnCropsCutDown(ref GameObject spawnPrefab, ref GameObject fxPrefab)
    {
        if (m_iGrowthType == GrowthType.Crops)
        {
            // Crops whose data is missing give nothing and are only cleared.
            if (m_Data != null && (IsFaded() || IsDead()))
            {
                spawnPrefab = m_Data.m_FadedHarvestPrefab;
                fxPrefab = m_Data.m_FXPrefabs[m_Data.m_FXPrefabs.Length - 1];
            }
            else if (m_Data != null)
            {
                if (m_fProgress >= 0.95f)
                {
                    spawnPrefab = m_Data.m_RipeHarvestPrefab;
                }
                else if (m_fProgress >= 0.5f)
                {
                    spawnPrefab = m_Data.m_NotRipeHarvestPrefab;
                }
                fxPrefab = m_Data.m_FXPrefabs[GetPhase()];
            }
            ClearGrowth();
            CropManager.GetInstance().OnCropCellDirty(this);
        }
    }

    /// <summary>
    /// Ignores notifications about any plant object other than the one bound here.
    /// </summary>
    public void OnPlantDestroyed(GrowingPlantObject gpo)
    {
        if (m_GrowingPlant != null && m_GrowingPlant == gpo)
        {
            m_GrowingPlant = null;
            m_iGrowthType = GrowthType.None;
        }
    }

    /// <summary>
    /// Each fluid affects only empty soil: manure sets fertility to 100, while compost adds 50 and
    /// ash adds 25, both capped at 100, e.g. 70 plus compost gives 100. Other fluid types do
    /// nothing.
    /// </summary>
    public void OnFluidInfluence(Fluid.Type fluidType)
    {
        switch (fluidType)
        {
            case Fluid.Type.Manure:
                if (m_iGrowthType != CropCell.GrowthType.None)
                    return;
                m_iFertility = 100;
                break;
            case Fluid.Type.Compost:
                if (m_iGrowthType != CropCell.GrowthType.None) //only make it possible to influence on empty soil
                    return;
                m_iFertility += 50;
                if (m_iFertility > 100)
                    m_iFertility = 100;
                break;
            case Fluid.Type.Ash:
                if (m_iGrowthType != CropCell.GrowthType.None) //only make it possible to influence on empty soil
                    return;
                m_iFertility += 25;
                if (m_iFertility > 100)
                    m_iFertility = 100;
                break;
        }
    }

    /// <summary>
    /// Scales the amount by a random factor from 0.8 to 1.1 and clamps progress to the range 0 to
    /// 1.
    /// </summary>
    public void Grow(float fAmount)
    {
        m_fProgress += fAmount * UnityEngine.Random.Range(0.8f, 1.1f);
        m_fProgress = Mathf.Clamp01(m_fProgress);
    }

    public void SetProgress(float fProgress)
    {
        m_fProgress = fProgress;
    }

    /// <summary>
    /// Maps progress to a phase slot: with 4 phase UVs, progress 0.6 gives floor(2.4) = 2, and
    /// progress 1.0 gives 4, clamped to the last slot 3. Requires m_Data.
    /// </summary>
    public Vector4 GetPhaseUV()
    {
        int iPhase = Mathf.FloorToInt(m_fProgress * m_Data.GetPhaseCount());

        if (iPhase >= m_Data.m_vPhasesUVs.Length)
            iPhase = m_Data.m_vPhasesUVs.Length - 1;

        return m_Data.m_vPhasesUVs[iPhase];
    }

    public int GetPhase()
    {
        int iPhase = Mathf.FloorToInt(m_fProgress * m_Data.GetPhaseCount());

        if (iPhase >= m_Data.m_vPhasesUVs.Length)
            iPhase = m_Data.m_vPhasesUVs.Length - 1;

        return iPhase;
    }

    /// <summary>
    /// Caches the display strings later read by GetStatusName and GetStatusInfo. Crop text shows
    /// dead first, then faded, then remaining hours clamped to 0 through 1000, then ready to
    /// harvest. Empty soil shows the localized state name and the fertility percentage; shoveled
    /// cells show no info.
    /// </summary>
    public void RefreshStatusInfo()
    {
        m_sStatusInfo = m_sStatusName = "";

        if (m_iGrowthType == GrowthType.Crops && m_Data != null)
        {
            m_sStatusName = LocalizedTexts.Get(m_Data.name);
            m_sStatusInfo = "";
            if (IsDead())
            {
                m_sStatusInfo = LocalizedTexts.Get("CropsDead");
            }
            else if (IsFaded())
            {
                m_sStatusInfo = LocalizedTexts.Get("CropsFaded");
            }
            else if (m_iHoursGrowing < m_Data.m_iHoursToFullyGrown)
            {
                m_sStatusInfo = Mathf.Clamp(m_Data.m_iHoursToFullyGrown - m_iHoursGrowing, 0, 1000) + " " + LocalizedTexts.Get("Hours");
            }
            else
            {
                m_sStatusInfo = LocalizedTexts.Get("ReadyToHarvest");
            }
        }
        else if (m_iGrowthType == GrowthType.Plants)
        {
            m_sStatusName = m_GrowingPlant.GetStatusName();
            if (m_GrowingPlant != null)
                m_sStatusInfo = m_GrowingPlant.GetStatusInfo();
            else
                m_sStatusInfo = "No plant here (error)";
        }
        else if(m_iState == State.Shoveled)
        {
            m_sStatusInfo = "";
        }
        else
        {
            m_sStatusInfo = LocalizedTexts.Get("SoilState") + ": " + LocalizedTexts.Get(m_iState + "") + "<br>" +
                            LocalizedTexts.Get("SoilFertility") + ": " + m_iFertility + "%";
        }
    }

    
    public string GetStatusInfo()
    {
        return m_sStatusInfo;
    }

    public string GetStatusName()
    {
        return m_sStatusName;
    }

    /// <summary>
    /// Width and height lerp from start to end size by progress, then scale by the growth curve at
    /// the same progress.
    /// </summary>
    public float GetCurrentWidth()
    {
        return Mathf.Lerp(m_Data.m_fStartWidth, m_Data.m_fEndWidth, m_fProgress) * m_Data.GetGrowthMul(m_fProgress);
    }

    public float GetCurrentHeight()
    {
        return Mathf.Lerp(m_Data.m_fStartHeight, m_Data.m_fEndHeight, m_fProgress) * m_Data.GetGrowthMul(m_fProgress);
    }

    public float GetCurrentPosVariation()
    {
        // The allowed position jitter grows from 5% of the start width to 12% of the end width.
        return Mathf.Lerp(0.05f * m_Data.m_fStartWidth, 0.12f * m_Data.m_fEndWidth, m_fProgress);
    }

    /// <summary>
    /// Returns the grid corner of the cell in world space; GetCenter adds half a cell on x and z.
    /// </summary>
    public Vector3 GetPosition()
    {
        return new Vector3(ToFloat(m_iX), m_fHeight, ToFloat(m_iZ)) + ms_vWorldOffset;
    }

    public Vector3 GetCenter()
    {
        return GetPosition() + Vector3.right * 0.5f * ms_fSize + Vector3.forward * 0.5f * ms_fSize;
    }

    public int GetPlantPointsCount()
    {
        return m_vPlantPoints.Count;
    }

    public Vector3 GetPlantPoint(int idx)
    {
        return m_vPlantPoints[idx];
    }

    public Vector3 GetPlantNormal()
    {
        return m_vPlantNormal;
    }

    /// <summary>
    /// Dead takes priority over faded; cells without data render white.
    /// </summary>
    public Color GetColor()
    {
        if (m_Data == null)
            return Color.white;

        if (IsDead())
            return m_Data.m_DeadColor;
        if (IsFaded())
            return m_Data.m_FadedColor;

        return m_Data.m_HealthyColor;
    }

    public int GetPlantMatID(int idx)
    {
        return m_iPlantMatIDs[idx];
    }

    public float GetProgress()
    {
        return m_fProgress;
    }


    public bool HasCrops()
    {
        return m_iGrowthType == GrowthType.Crops && m_Data != null;
    }

    /// <summary>
    /// All four bounds are inclusive.
    /// </summary>
    public bool IsWithin(int iMinX, int iMaxX, int iMinZ, int iMaxZ)
    {
        return m_iX >= iMinX &&  m_iX <= iMaxX && m_iZ >= iMinZ && !(m_iZ > iMaxZ);
    }

    public bool IsAt(int x, int z)
    {
        return x == m_iX && z == m_iZ;
    }

    public bool IsState(State s)
    {
        return m_iState == s;
    }

    public bool IsReadyForPlantingOrSowing()
    {
        return IsState(State.Plowed) && m_iGrowthType == GrowthType.None;
    }

    /// <summary>
    /// Crops fade once hours reach hours-to-grow plus hours-to-fade; plants defer to the plant
    /// object's rot state. Missing data or a missing plant is logged and reported as not faded.
    /// </summary>
    public bool IsFaded()
    {
        if (m_iGrowthType == GrowthType.Crops)
        {
            if (m_Data == null)
            {
                Debug.Log("Exception: Cropcell, m_Data = null");
                return false;
            }
            return m_iHoursGrowing >= (m_Data.m_iHoursToFullyGrown + m_Data.m_iHoursToFade);
        }
        else if (m_iGrowthType == GrowthType.Plants)
        {
            if (m_GrowingPlant == null)
            {
                Debug.Log("Exception: Cropcell, m_GrowingPlant = null");
                return false; 
            }
            return m_GrowingPlant.IsRotten();
        }
        return false;
    }

    public bool IsDead()
    {
        return m_bDead;
    }

    public bool IsEveryYearCyclic()
    {
        return m_GrowingPlant != null && m_GrowingPlant.IsEveryYearCyclic();
    }

    /// <summary>
    /// True for barren cells that hold no vegetation mask.
    /// </summary>
    public bool ShouldBeDestroyed()
    {
        return !m_bMaskedOut && m_iState == State.Barren;
    }

    public bool IsPlantUVFlipped()
    {
        return m_bPlantUVFlipped;
    }

    public int GetMeshVariantID()
    {
        return m_iMeshVariantID;
    }


    /// <summary>
    /// Plain division with no offset, e.g. 1.2 / 0.66666 = 1.8 rounds to 2; used by the
    /// position-based constructor.
    /// </summary>
    public static int ToInt(float f)
    {
        return Mathf.RoundToInt(f / ms_fSize);
    }

    /// <summary>
    /// Inverse of GetCenter: x = 1.51665, the centre of cell 2, gives (1.51665 + 0.15 - 0.33333) /
    /// 0.66666 = 2.
    /// </summary>
    public static int ToIntX(float x)
    {
        return Mathf.RoundToInt((x - ms_vWorldOffset.x - ms_fSize * 0.5f) / ms_fSize);
    }

    public static int ToIntZ(float z)
    {
        return Mathf.RoundToInt((z - ms_vWorldOffset.z - ms_fSize * 0.5f) / ms_fSize);
    }

    public static float ToFloat(int i)
    {
        return i * ms_fSize;
    }

    /// <summary>
    /// Snaps a point to the nearest cell corner and keeps its height, e.g. x = 1.0 gives
    /// round(1.725) = 2, so 1.33332 - 0.15 = 1.18332.
    /// </summary>
    public static Vector3 ToGridPosition(Vector3 vPoint)
    {
        int iX = Mathf.RoundToInt((vPoint.x - ms_vWorldOffset.x) / ms_fSize);
        int iZ = Mathf.RoundToInt((vPoint.z - ms_vWorldOffset.z) / ms_fSize);

        return new Vector3(ToFloat(iX), vPoint.y, ToFloat(iZ)) + ms_vWorldOffset;
    }

    public void Test_ToggleRenderers()
    {
        if (m_GrowingPlant != null)
            m_GrowingPlant.Test_ToggleRenderers();
    }

    public bool IsAutoGenerated()
    {
        if (m_Data != null && m_Data.m_iGrowMode == CropData.GrowMode.YearBased)
            return true;

        return false;
    }

    /// <summary>
    /// Copies all persistent state and hands over the same plant object, rebinding its cell to this
    /// one. Plant points and material IDs are appended in step, so their indices stay paired.
    /// Status strings are blanked until RefreshStatusInfo runs.
    /// </summary>
    public void Copy(CropCell source)
    {
        m_iState = source.m_iState;
        m_iGrowthType = source.m_iGrowthType;
        m_bMaskedOut = source.m_bMaskedOut;
        m_bDead = source.m_bDead;

        m_iFertility = source.m_iFertility;
        m_iX = source.m_iX;
        m_iZ = source.m_iZ;
        m_fHeight = source.m_fHeight;
        m_Data = source.m_Data;
        m_GrowingPlant = source.m_GrowingPlant;
        if (m_GrowingPlant != null)
            m_GrowingPlant.m_CropCell = this;

        m_fProgress = source.m_fProgress;
        m_fTimeGrowing = source.m_fTimeGrowing;
        m_iHoursGrowing = source.m_iHoursGrowing;

        m_vPlantNormal = source.GetPlantNormal();
        for(int i = 0; i < source.GetPlantPointsCount(); ++i)
        {
            m_vPlantPoints.Add(source.GetPlantPoint(i));
            m_iPlantMatIDs.Add(source.GetPlantMatID(i));
        }
        m_bPlantUVFlipped = source.IsPlantUVFlipped();
        m_iMeshVariantID = source.GetMeshVariantID();

        m_sStatusName = "";
        m_sStatusInfo = "";
    }

    /// <summary>
    /// Scans the enum names in order and returns _MAX when nothing matches.
    /// </summary>
    private static State StateFromString(string stateName)
    {
        for (State state = State.Barren; state < State._MAX; ++state)
        {
            if (state.ToString() == stateName)
                return state;
        }

        return State._MAX;
    }

    private static GrowthType GrowthTypeFromString(string growthTypeName)
    {
        for (GrowthType type = GrowthType.None; type < GrowthType._MAX; ++type)
        {
            if (type.ToString() == growthTypeName)
                return type;
        }

        return GrowthType._MAX;
    }

    /// <summary>
    /// Clears the shared builder and writes twelve colon-separated fields: x, z, height, state,
    /// growth type, progress, time growing, hours, mask flag, dead flag, fertility, and the crop
    /// data name or "0". After a bar comes "0", or "1:" followed by the plant's own save data.
    /// </summary>
    public string GetSaveData(System.Text.StringBuilder builder)
    {
        builder.Clear();
        builder.Append(m_iX + ":" + m_iZ + ":" + m_fHeight + ":");
        builder.Append(m_iState + ":" + m_iGrowthType + ":");
        builder.Append(m_fProgress + ":" + m_fTimeGrowing + ":" + m_iHoursGrowing + ":");
        builder.Append(m_bMaskedOut ? "1:" : "0:");
        builder.Append(m_bDead ? "1:" : "0:");
        builder.Append(m_iFertility + ":");
        builder.Append(m_Data != null ? m_Data.name : "0");
        builder.Append("|");
        if (m_GrowingPlant != null)
        {
            builder.Append("1:" + m_GrowingPlant.GetSaveData());
        }
        else
        {
            builder.Append("0");
        }

        return builder.ToString();
    }

    /// <summary>
    /// Parses the GetSaveData layout by fixed position, so split0 must hold at least twelve fields
    /// and a bar must be present. The plant segment's second token names the prefab to clone, and
    /// the whole segment, including its leading flag, goes to the plant's SetupFromData.
    /// </summary>
    public void SetupFromData(string sData)
    {
        sData = sData.Replace("C>", ""); //trimming object ID

        string[] s1 = sData.Split('|');

        string[] split0 = s1[0].Split(':');
        m_iX = int.Parse(split0[0]);
        m_iZ = int.Parse(split0[1]);
        m_fHeight = Utils.GetFloat(split0[2]);
        m_iState = StateFromString(split0[3]);
        m_iGrowthType = GrowthTypeFromString(split0[4]);
        m_fProgress = Utils.GetFloat(split0[5]);
        m_fTimeGrowing = Utils.GetFloat(split0[6]);
        m_iHoursGrowing = int.Parse(split0[7]);
        m_bMaskedOut = split0[8] == "1" ? true : false;
        m_bDead = split0[9] == "1" ? true : false;
        m_iFertility = int.Parse(split0[10]);

        if (split0[11] != "0")
        {
            m_Data = CropManager.GetInstance().GetCropDataByName(split0[11]);
            if (m_Data == null)
                Debug.Log("Exception: CropCell, m_Data not found! '" + split0[11] + "'");
        }

        if (s1[1].Contains(":"))
        {
            string[] split1 = s1[1].Split(':');
            if (split1[0] != "0")
            {
                GrowingPlantObject gpo = CropManager.GetInstance().GetGrowingPlantObjectByName(split1[1]);
                if (gpo != null)
                {
                    GameObject plantObject = GameObject.Instantiate(gpo.gameObject);
                    plantObject.name = gpo.name;
                    m_GrowingPlant = plantObject.GetComponent<GrowingPlantObject>();
                    m_GrowingPlant.SetAt(this);
                    m_GrowingPlant.Randomize();
                    m_GrowingPlant.transform.SetParent(CropManager.GetInstance().GetGrowingParent()); //trick to enforce future load
                    m_GrowingPlant.SetupFromData(s1[1]);
                }
                else
                {
                    Debug.Log("Warning: CropCell, plant prefab not found in CropManager! '" + split1[1] + "'");
                }
            }
        }

        //restore
        if (m_iGrowthType == GrowthType.Crops && m_Data != null)
        {
            PreparePoints();
        }
        if (m_iGrowthType == GrowthType.Plants && m_GrowingPlant == null)
        {
            m_iGrowthType = GrowthType.None;
        }
        if (m_iState == State.Plowed || m_iState == State.Shoveled)
        {
            m_bMaskedOut = true;
        }
    }

    public CropCell(int x, int z, float fHeight)
    {
        m_iX = x;
        m_iZ = z;
        m_fHeight = fHeight;
    }

    /// <summary>
    /// Derives indices with ToInt, which applies no world offset.
    /// </summary>
    public CropCell(Vector3 vPos, State state)
    {
        m_iX = ToInt(vPos.x);
        m_iZ = ToInt(vPos.z);
        m_fHeight = vPos.y;
        m_iState = state;
    }

    public CropCell(int x, int z, float fHeight, State state, FieldProjector fp)
    {
        m_iX = x;
        m_iZ = z;
        m_fHeight = fHeight;
        m_iState = state;
        FieldProjector = fp;
    }

    public CropCell(string sData)
    {
        SetupFromData(sData);
    }

    public FieldProjector FieldProjector { get; set; }

    public State m_iState;
    public GrowthType m_iGrowthType;

    /// <summary>
    /// Set once vegetation under the cell has been queued or masked; it blocks ShouldBeDestroyed
    /// and triggers mask release on a new year.
    /// </summary>
    public bool m_bMaskedOut;
    public bool m_bDead;

    public int m_iX, m_iZ;
    public float m_fHeight;
    /// <summary>
    /// Percentage from 0 to 100; planting lowers it and fluids raise it.
    /// </summary>
    public int m_iFertility = 100;
    public CropData m_Data;

    public GrowingPlantObject m_GrowingPlant;

    public bool m_bRestorable;


    /// <summary>
    /// Growth from 0 to 1; drives phase, size and harvest choice.
    /// </summary>
    private float m_fProgress;
    private float m_fTimeGrowing;
    private int m_iHoursGrowing;


    private List<Vector3> m_vPlantPoints = new List<Vector3>();
    private Vector3 m_vPlantNormal = Vector3.forward;
    /// <summary>
    /// One material index per plant point, in the same order.
    /// </summary>
    private List<int> m_iPlantMatIDs = new List<int>();
    private bool m_bPlantUVFlipped;
    private int m_iMeshVariantID;

    private string m_sStatusName = "";
    private string m_sStatusInfo = "";

    /// <summary>
    /// Created by ForceVSPRemovalNow and released in OnNewYear.
    /// </summary>
    private BaseMaskArea _baseMaskArea = null;
}
