using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tracks stroke progress toward a colour and swaps renderer materials, also covering flooring,
/// wallpaper and roofing and their save data.
/// </summary>
public class Paintable : MonoBehaviour, ISaveObject
{
    //====================================================================================
    public class PaintMaterialData
    {
        public Renderer m_Renderer;
        public Material[] m_OriginalMaterials;

        public PaintMaterialData(Renderer r)
        {
            m_Renderer = r;
            // Records the materials present at setup so a Clear paint can bring them back.
            m_OriginalMaterials = r.sharedMaterials;
        }
    }

    //====================================================================================
    public enum ApplyMode
    {
        Default,
        MeshCombineEvent,
        PerMaterialID,
    }
    //====================================================================================
    public enum PaintMode
    {
        /// <summary>
        /// These numbers are written to saves, so reordering them breaks existing saves.
        /// </summary>
        Clear,  // 0
        White,  // 1
        Red,    // 2
        Blue,   // 3
        Green,  // 4
        Orange, // 5
        Any,    // 6
    }
    //------------------------------------------------------------------------------------
    [SerializeField]
    int m_iStrokeCount = 3;

    [SerializeField]
    ApplyMode m_iApplyMode = ApplyMode.Default;
    
    [SerializeField]
    Renderer[] m_Renderers = null;

    [SerializeField]
    bool m_bApplySelective = false;

    [SerializeField]
    Material[] m_SelectiveMaterials = null;

    [SerializeField]
    int[] m_MaterialIDs = null;

    List<PaintMaterialData> m_PaintDatas = new List<PaintMaterialData>();
    
    [SerializeField]
    PaintMode m_iAutoApplyPaint = PaintMode.Clear;

    [SerializeField]
    bool m_bSupportFlooring = false;

    [SerializeField]
    int m_iFlooringWallpaperUsage = 4;

    [SerializeField]
    int[] m_Flooring_MatIDs = null;

    [SerializeField]
    bool m_bSupportWallpapers = false;

    [SerializeField]
    int[] m_Wallpaper_MatIDs = null;

    [SerializeField]
    bool m_bSupportRoofing = false;

    [SerializeField]
    int m_iMaterialVariantToUse = 0;

    [SerializeField] 
    GameObject m_CallOnPaint = null; // Usually a parent

    [SerializeField]
    private DLCManager.DLCID m_iRequiredDLC = DLCManager.DLCID.None;

    [SerializeField]
    private List<Paintable> p_Claster = new List<Paintable>();
    
    //====================================================================================
    // Accecible
    public PaintMode CurrentMode = PaintMode.Clear;
    public PaintMode TargetMode = PaintMode.Clear;
    public int StrokesApplied = 0;

    //====================================================================================
    // Hidden
    Building m_Building;

    //------------------------------------------------------------------------------------
    public Renderer[] GetRenderers => m_Renderers;
    public int MaterialVariantToUse => m_iMaterialVariantToUse;
    //------------------------------------------------------------------------------------
    void Awake()
    {
       // MeshCombineEvent objects get their renderers only after the building fires OnCombineMesh.
       if(m_iApplyMode == ApplyMode.Default || m_iApplyMode == ApplyMode.PerMaterialID)
        {
            // Renderers should be gathered manually. Not combined for the purpose of optimization
            if(m_Renderers == null || m_Renderers.Length == 0)
            {
                m_Renderers = new Renderer[1];
                m_Renderers[0] = GetComponent<Renderer>();
            } 

            RefreshPaintMaterialData();
        }
        else if(m_iApplyMode == ApplyMode.MeshCombineEvent)
        {
            // We need ot subcribe to building, if any, to know when it calls etc.
            Building bID = GetComponent<Building>();
            
            if(bID == null)
                bID = GetComponentInParent<Building>();

            if(bID)
            {
                m_Building = bID;
                m_Building.OnCombineMesh += OnBuildingMeshCombined;
            }
        }
        
        // Auto-applied paint sets the mode only; strokes stay at zero.
        if(m_iAutoApplyPaint != PaintMode.Clear)
        {
            CurrentMode = m_iAutoApplyPaint;
            ApplyNow();
        }       
    }
    //------------------------------------------------------------------------------------
    public void RefreshPaintMaterialData() // Can!! be called from outside if we change materials manually
    {
        // Clearing first keeps the list one-to-one with m_Renderers.
        m_PaintDatas.Clear();

        for(int i = 0; i < m_Renderers.Length; ++i)
        {
            m_PaintDatas.Add( new PaintMaterialData( m_Renderers[i] ) );
        }
    }
    //------------------------------------------------------------------------------------
    public bool Paint( PaintMode pm, bool calledFromOtherObject = false)
    {
        // Check for dlc
        if(IsDLCLocked())
            return false;

        // BRush calls this on this object, ale we might have claster objects also:
        if(!calledFromOtherObject)
        {
            // Cluster members get the same stroke but do not pass it on further, so there is no
            // loop.
            foreach(Paintable clusterMember in p_Claster)
            {
                clusterMember.Paint(pm, true);
            }  
         }
       
        // Check pre-requirements
        if(m_Renderers == null || m_Renderers.Length == 0 || m_PaintDatas.Count == 0)
            return false;
        
        // Check for possibility to find building with BuildingManager. If there is one, check if its build (repaired)
        BuildingManager bm = GetComponent<BuildingManager>();

        if(bm == null)
            bm = GetComponentInParent<BuildingManager>();

        if(bm != null)
        {
            // Unrepaired buildings refuse paint and the player says why.
            if(!bm.Repaired) // We want the object to be built first
            {
                Player.Instance.SpeakAbility.Speak("Paint_NotBuiltYet");
                return false;
            }
        }


        // Calculate strokes number applied
        if(pm != TargetMode)
            StrokesApplied = 1;
        else
        {   
            StrokesApplied++;

            if(StrokesApplied > m_iStrokeCount)
                StrokesApplied = m_iStrokeCount;
        }
            
        TargetMode = pm;

        // With 3 strokes, the third matching stroke applies the colour; later ones apply it again.
        if(StrokesApplied == m_iStrokeCount)
        {
            CurrentMode = TargetMode;
            ApplyNow();

            // We should check if the object is painted in case if there is a quest to do that:
            QuestManager.Instance.OnPaintablePainted( this );
        }
            
    
        return true;
    }
    //------------------------------------------------------------------------------------
    bool ShouldSkipMaterial( string sMaterialName ) // Usually biulding has a structure, we want it skipped
    {
    
        if(!m_bApplySelective)
            return false;

        foreach(Material mat in m_SelectiveMaterials)
        {
            if(mat.name == sMaterialName)
                return false;
        }

        return true; // We should skip this one
    }
    //------------------------------------------------------------------------------------
    // This sequence prevents the collider from being un-paintable
    public void OnBuildingMeshCombined()
    {
        // Renderers are added to m_PaintDatas without clearing it, so repeated combines add
        // entries again.
        List<GameObject> buildinggo = m_Building.GetGOWithMeshAfterCombine();
        List<Renderer> renderers = new List<Renderer>();

        foreach(GameObject building in buildinggo)
        {
            Renderer[] render = building.GetComponentsInChildren<Renderer>();

            if(render != null && render.Length != 0)
                renderers.AddRange( render );
        }

        if(renderers.Count > 0)
        {
            m_Renderers = new Renderer[renderers.Count];
           
            for(int i = 0; i < m_Renderers.Length; ++i)          
                m_Renderers[i] = renderers[i];

            for(int i = 0; i < m_Renderers.Length; ++i)          
                m_PaintDatas.Add( new PaintMaterialData( m_Renderers[i] ) ); // Calculate what material is original

        }
    }
    //--------------------------------------------------   ----------------------------------
    public void ApplyNow()
    {
        // Reset so a painted state is saved with no floor or wallpaper names.
        m_sFlooringMatName = m_sWallpaperMatName = "None"; 


        PaintMaterialData pmd;
        Renderer rend;
        string sOrigName;

        for(int i = 0; i < m_PaintDatas.Count; ++i)
        {
            pmd = m_PaintDatas[i];
            rend = pmd.m_Renderer;
            Material[] newMats = new Material[ pmd.m_OriginalMaterials.Length ];
            // Read before assignment so slots outside the chosen ID keep what they show now.
            Material[] prevMats = pmd.m_Renderer.sharedMaterials;

            for(int j = 0; j < pmd.m_OriginalMaterials.Length; ++j)
            {
                // unless object has prefab skin, materials will have an " (Instance)" attached so we need to remove it
                sOrigName = pmd.m_OriginalMaterials[j].name.Replace(" (Instance)","");
                
                if(CurrentMode == PaintMode.Clear) // Applying original mats if cleared
                {
                    if(m_iApplyMode == ApplyMode.PerMaterialID )
                    {
                        // PerMaterialID needs one entry in m_MaterialIDs per renderer, indexed the
                        // same way.
                        if(j == m_MaterialIDs[i])
                        {
                            newMats[j] = pmd.m_OriginalMaterials[j];
                        }
                        else
                        {
                            newMats[j] = prevMats[j];
                        }
                    }
                    else
                    {
                        newMats[j] = pmd.m_OriginalMaterials[j];
                    }
                }
                else
                {
                    if(m_iApplyMode == ApplyMode.PerMaterialID)
                    {
                        if(j == m_MaterialIDs[i])
                        {
                            // Looks up Resources/Painting/<mode>/<name>_<mode>; if it is missing
                            // the original is kept and logged.
                            string path = $"Painting/{CurrentMode}/{sOrigName}_{CurrentMode}";                           
                            newMats[j] = Resources.Load(path) as Material;

                            if(newMats[j] == null)
                            {
                                newMats[j] = pmd.m_OriginalMaterials[j]; // Just use normal ref
                                Debug.Log("Error: no mat  " + path + ", name: " + name);
                            }
                        }
                        else
                        {
                            newMats[j] = prevMats[j];
                        }
                    }
                    else if ( ShouldSkipMaterial( sOrigName ) )
                    {
                        // Restore as it is
                        newMats[j] = rend.materials[j];
                    }
                    else
                    {
                        // We don't care about per-renderer differentiaton here
                        string path = $"Painting/{CurrentMode}/{sOrigName}_{CurrentMode}";
                        newMats[j] = Resources.Load(path) as Material;

                        if(newMats[j] == null)
                        {
                            newMats[j] = pmd.m_OriginalMaterials[j]; // Just use normal ref
                            Debug.Log("Error: no mat  " + path + ", name: " + name);
                        }
                    }
                }            
            }

            // Setting materials makes per-renderer instances, which is why names may carry "
            // (Instance)".
            rend.materials = newMats; // Apply materials back to the renderer, excluding what needs to be skipped
        }


        // Send volunteer message
		if(m_CallOnPaint)
			m_CallOnPaint.SendMessage( "OnPaintApplied",this, SendMessageOptions.DontRequireReceiver);
    }
    //------------------------------------------------------------------------------------
    public float GetProgress()
    {
        // With 3 strokes and 2 applied this is 0.67.
        return StrokesApplied / (float)m_iStrokeCount;
    }
    public bool IsFlooringSupported()
    {
        return m_bSupportFlooring;
    }
    public bool IsWallpaperSupported()
    {
        return m_bSupportWallpapers;
    }
    public bool IsRoofingSupported()
    {
        return m_bSupportRoofing;
    }
    public int GetFlooringWallpaperUsage()
    {
        return m_iFlooringWallpaperUsage;
    }
    public void ApplyFlooring( Material floorMat )
    {
        m_sFlooringMatName = floorMat.name;

        // Since GetComponentsInChildren() doesn't scan parent, we will do it per each object
        for(int i = 0; i < m_Renderers.Length; ++i)
        {
            // m_Flooring_MatIDs needs one entry per renderer; only that slot is swapped.
            Material[] newMats = new Material[ m_Renderers[i].sharedMaterials.Length ];

            for(int j = 0; j < m_Renderers[i].sharedMaterials.Length; ++j)
            {
                if(j == m_Flooring_MatIDs[i])
                {
                    newMats[j] = floorMat;   
                }
                else
                {
                    newMats[j] = m_Renderers[i].sharedMaterials[j];
                }
            }
            
            m_Renderers[i].sharedMaterials = newMats;
        }
    }

    //------------------------------------------------------------------------------------
    public void ApplyWallpaper( Material floorMat )
    {
        // Painting is reset to Clear here, but the original materials are only put back by a later
        // ApplyNow.
        CurrentMode = PaintMode.Clear; // Original needs to be applied anyway before wallpaper
        StrokesApplied = 0;
        m_sWallpaperMatName = floorMat.name;

        // Since GetComponentsInChildren() doesn't scan parent, we will do it per each object
        for(int i = 0; i < m_Renderers.Length; ++i)   
        {
            Material[] newMats = new Material[ m_Renderers[i].sharedMaterials.Length ];

            for(int j = 0; j < m_Renderers[i].sharedMaterials.Length; ++j)
            {
                if(j == m_Wallpaper_MatIDs[i])
                {
                    newMats[j] = floorMat;   
                }
                else
                {
                    newMats[j] = m_Renderers[i].sharedMaterials[j];
                }
            }
            
            m_Renderers[i].sharedMaterials = newMats; 

        }
    }
    //------------------------------------------------------------------------------------
    public void ApplyRoofing( Material roofMat )
    {
        m_sRoofingMatName = roofMat.name;
    
        PaintMaterialData pmd;
        Renderer rend;
        string sOrigName;

        for(int i = 0; i < m_PaintDatas.Count; ++i)
        {
            pmd = m_PaintDatas[i];
            rend = pmd.m_Renderer;
            Material[] newMats = new Material[ pmd.m_OriginalMaterials.Length ];

            for(int j = 0; j < pmd.m_OriginalMaterials.Length; ++j)
            {
                // unless object has prefab skin, materials will have an " (Instance)" attached so we need to remove it
                sOrigName = pmd.m_OriginalMaterials[j].name.Replace(" (Instance)","");
                
                if( ShouldSkipMaterial( sOrigName ) )
                {
                    // Restore as it is
                    newMats[j] = rend.materials[j];
                }
                else
                {
                    newMats[j] = roofMat;

                    if(newMats[j] == null)
                    {
                        newMats[j] = pmd.m_OriginalMaterials[j]; // Just use normal ref
                    }
                    else
                    {
                        // The roof becomes the new original, so a later Clear paint restores the
                        // roof.
                        pmd.m_OriginalMaterials[j] = roofMat;
                    }
                }            
            }

            rend.materials = newMats; // Apply materials back to the renderer, excluding what needs to be skipped
        }
    }
    //------------------------------------------------------------------------------------
    public void ForcePaintMode( PaintMode pm)
    {
        CurrentMode = pm;
        TargetMode = pm;
        // Marks the strokes as done so the progress reads full.
        StrokesApplied = m_iStrokeCount;
        ApplyNow();
    }

    //------------------------------------------------------------------------------------
    public void MakeEasy() // for the tutorial
    {
        // Affects only strokes counted after this call.
        m_iStrokeCount = 1;
    }
    public bool IsDLCLocked()
    {
        if(m_iRequiredDLC == DLCManager.DLCID.None)
            return false;

        return !DLCManager.Instance.IsDLCAvailable(m_iRequiredDLC);
    }
    //------------------------------------------------------------------------------------
    // Save / Load
    private string m_sFlooringMatName = "None";
    private string m_sWallpaperMatName = "None";
    private string m_sRoofingMatName = "None";

    public int SaveID { get; set; }
    public virtual bool IgnoreSave { get; set; }
    public bool LoadedBySave { get; set; }

    /// <summary>
    /// Field order: strokes, current, target, floor, wallpaper, roof; the reader depends on this
    /// order.
    /// </summary>
    public virtual string GiveAdditionalInfoSave() { return $"{StrokesApplied}|{(int)CurrentMode}|{(int)TargetMode}|{m_sFlooringMatName}|{m_sWallpaperMatName}|{m_sRoofingMatName}"; }
    public string GiveCustomName() { return null; }

    public void SendRequestID() { SaveFileManager.Instance.GiveSaveID(this); }

    public void SetLoadedBySave(bool b = true) { LoadedBySave = b; }

    public virtual string[] ReadAdditionaInfoFromSave(string info) 
    { 
        if(string.IsNullOrEmpty(info))
            return null;

        string[] data = info.Split('|');

        // Three fields or more is the current format; two fields use the older mode|strokes order.
        if(data.Length > 2)
        {       
            StrokesApplied = int.Parse(data[0]);
            CurrentMode = (PaintMode)int.Parse(data[1]);
            TargetMode = (PaintMode)int.Parse(data[2]);

            // Floor and wallpaper are read only when both are present.
            if(data.Length > 4) // Later expansion
            {
                m_sFlooringMatName = data[3];
                m_sWallpaperMatName = data[4];
            }

            if(data.Length > 5) // Later expansion
            {
                m_sRoofingMatName = data[5];
            }

        }
        else
        {
            CurrentMode = (PaintMode)int.Parse(data[0]);
            StrokesApplied = int.Parse(data[1]);
        }

         return null; 
    }


    public string GetCategoryOfObjectDataBase() 
    { 
        return null;
    }

    public virtual void PostLoad()
    {
        // Apply loaded now. In case if there is no fliip/wallind and stutff, we dont' even need to 
        // apply wallpapers flooring etc - since mode will return to a cleared state
        // Paint goes first, as flooring and wallpaper kept in a save were laid over it; ApplyNow
        // clears their names, so they are kept across it.
        string sFlooringMatName = m_sFlooringMatName;
        string sWallpaperMatName = m_sWallpaperMatName;
        if(CurrentMode != PaintMode.Clear)
            ApplyNow();
        m_sFlooringMatName = sFlooringMatName;
        m_sWallpaperMatName = sWallpaperMatName;

        // Floor, wallpaper and roof are restored only when that DLC is present; their names are
        // still kept.
        if(DLCManager.Instance.IsDLCAvailable( DLCManager.DLCID.DLC_1_PimpMyCottage ) ) // We dont' need to slow down the game is there is no DLC
        {
            if(m_bSupportFlooring && m_sFlooringMatName != "None")
            {               
                // A missing floor material is skipped.
                Material mat = Resources.Load<Material>( "FloorsWallpapers/" + m_sFlooringMatName );

                // Apply this mat
                if(mat != null)
                    ApplyFlooring(mat);
            }
        
            if(m_bSupportWallpapers && m_sWallpaperMatName != "None")
            {     
                Material mat = Resources.Load<Material>( "FloorsWallpapers/" + m_sWallpaperMatName );
                if(mat != null)
                    ApplyWallpaper(mat);
            }

            if(m_bSupportRoofing && m_sRoofingMatName != "None")
            {     
                Material mat = Resources.Load<Material>( "FloorsWallpapers/" + m_sRoofingMatName );

                // After removing _House tags if any, we might need to find a similar material with a base name.
                // Reasons: while material like "WallS1_A" might be needed in latter version, in older version 
                // it could be named just "WallS1". This solution should work for materials withotu variations, ex "BrickRed"

                if(mat == null && m_sRoofingMatName.Contains("_House") )
                {
                    // Saved names may carry a _House tag that the asset does not have, so retry
                    // without it.
                    m_sRoofingMatName = m_sRoofingMatName.Replace("_House", "");
                    mat = Resources.Load<Material>( "FloorsWallpapers/" + m_sRoofingMatName );
                }       

                if(mat == null)
                {
                    Debug.LogError("Roofing mat not found: " + m_sRoofingMatName);
                }
                else
                {
                    ApplyRoofing(mat);

                    // The roof is the original that paint goes over, so the loaded paint goes on
                    // it again.
                    if(CurrentMode != PaintMode.Clear)
                        ApplyNow();
                }
            }
        }
    }
}
