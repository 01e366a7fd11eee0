/*
 * Builds crop cells for a field by sampling a grid over the object's renderer bounds. It keeps
 * only the grid points where a downward ray hits the object's own collider and that pass the
 * optional terrain-texture, road and obstacle filters. Init must run first: it finds the terrain
 * below the field and fills the point list. ProjectCells then makes one cell per point, sows a
 * seeded share of them, and records the integer cell extent that later lookups use to reject
 * coordinates early. Cells that differ from their base state are kept in a separate active
 * database, which drives time updates, active gizmos and post-load handling.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This component handles projecting cells onto a plane collider within the game.
/// </summary>
public class FieldProjector : MonoBehaviour
{
	public	bool	m_bDrawAllCells = false;
	public	bool	m_bDrawActiveCells = false;
	[SerializeField]
	private string	m_sCropName = "";
	[SerializeField]
	private int		m_iSowCropsChance = 60;
	[SerializeField]
	private bool	m_bCheckTerrainSplats = false;
	[SerializeField]
	private int[]	m_iPossibleSplatIDs;
	[SerializeField]
	private bool	m_bCheckForRoads;
	[SerializeField]
	private bool	m_bCheckForObstacles;
	[SerializeField]
	private LayerMask	m_ObstaclesLayerMask;
	[SerializeField]
	private int			m_iSeed;
	[SerializeField]
	private CropCell.State	m_iInitCellState;

    private Collider m_Collider = null;
    private Terrain   m_Terrain   = null;
    private Vector3   m_vMin      = Vector3.zero;
    private Vector3   m_vMax      = Vector3.zero;
    private Ray       m_Ray       = new Ray ( Vector3.zero, Vector3.down );
    private RaycastHit    m_Hit;

	private CropManager m_CM;

	/// <summary>
	/// Sentinels that the first projected cell overwrites. Until ProjectCells sees a point, min
	/// stays above max, so MayContainCell and GetCellAt reject every coordinate.
	/// </summary>
	private int m_iMinCellX = 10000;
	private int m_iMaxCellX = -10000;
	private int m_iMinCellZ = 10000;
	private int m_iMaxCellZ = -10000;

    /// <summary>
    /// World points filled by Init (grid x and z, terrain height) and turned into cells by
    /// ProjectCells.
    /// </summary>
    private List<Vector3> m_Points = new List<Vector3>();
	private List<CropCell> m_AllCells = new List<CropCell>();

	/// <summary>
	/// Obstacle rays start 50 units above the grid point so they can hit objects standing on the
	/// ground.
	/// </summary>
	private Vector3 m_vObstaclesCheckOffset = Vector3.up * 50f;

	private EfficientDatabase<CropCell>	m_ActiveCells;		// actual active cells (deviations from base state)
	/// <summary>
	/// Backing array of the active database. Callers read it directly, but only the first
	/// GetNumberOfObjects entries are valid.
	/// </summary>
	private CropCell[]		_activeCellsObjects;
	public CropCell[] GetActiveCellsObjects { get { return _activeCellsObjects; } }

	private bool m_bDeactivated = false;

	/// <summary>
	/// Shared by the terrain and road checks. The obstacle check uses m_TempHits instead.
	/// </summary>
	private RaycastHit[] m_Hits;
	private RaycastHit[] m_TempHits;


	private void OnDrawGizmos ()
	{
		if ( m_bDrawAllCells )
		{
			DrawCellGizmosNow ();
		}

		if ( m_bDrawActiveCells )
		{
			DrawActiveCellGizmosNow ();
		}
	}

    public void Init ( CropManager cm )
    {
        Vector3 vSize = GetComponent <Renderer>().bounds.size;
        // Capacity is the cell count of the world-space footprint plus a margin of 500; e.g. a 20x20
        // footprint with a cell size of 1 gives 400 + 500 = 900 slots. The database rejects additions
        // past this.
        int iMaxNumCells = Mathf.CeilToInt ( vSize.x / CropCell.ms_fSize ) * Mathf.CeilToInt ( vSize.z / CropCell.ms_fSize ) + 500;
		m_ActiveCells = new EfficientDatabase<CropCell> ( iMaxNumCells, "Too many active cells" );
		_activeCellsObjects = m_ActiveCells.GetObjects;

		m_CM = cm;
        m_Collider = GetComponent<Collider> ();

        Bounds bounds = GetComponent <Renderer>().bounds;
        m_vMin = bounds.min;
        m_vMax = bounds.max;

		// The terrain is found by casting down from the top corner of the bounds. Without it, Init
		// exits with no points, and ProjectCells then creates no cells.
		CheckForTerrain ( m_vMax );
		if ( m_Terrain == null )
		{
			Debug.LogError ( "No terrain found for " + name );
			return;
		}

		float	fCellSize = CropCell.ms_fSize;

		// Counts round up so a partial cell at the far edge is still sampled. For example, a width
		// of 10.5 with a cell size of 1 gives 11 columns.
		int iCountX = Mathf.CeilToInt ( ( m_vMax.x - m_vMin.x ) / fCellSize );
		int iCountZ = Mathf.CeilToInt ( ( m_vMax.z - m_vMin.z ) / fCellSize );

		Vector3 vPos = m_vMin;
		// Sampling starts 10 units above the top of the bounds. CheckForSelf's ray is 100 long, so
		// the collider must lie within that reach.
		vPos.y = m_vMax.y + 10.0f;
		for ( int iX = 0; iX < iCountX; iX++ )
		{
			for ( int iZ = 0; iZ < iCountZ; iZ++ )
			{
				vPos.x = m_vMin.x + iX * fCellSize;
				vPos.z = m_vMin.z + iZ * fCellSize;
				// A non-rectangular collider trims the rectangular grid to its own shape.
				if ( CheckForSelf ( vPos ) )
				{
					Vector3 vSplatCoord = ConvertToSplatMapCoordinate ( vPos, m_Terrain );
					int idSplat = -1;
					if ( m_bCheckTerrainSplats )
					{
						// get the strongest alpha texture
						float[,,] alphaMaps = m_Terrain.terrainData.GetAlphamaps ( Mathf.FloorToInt ( vSplatCoord.x ), Mathf.FloorToInt ( vSplatCoord.z ), 1, 1 );
						// The sample is 1x1, so the total element count equals the number of
						// layers.
						int iNumLayers = alphaMaps.Length;
						float fMaxAlpha = 0.0f;
						for ( int i = 0; i < iNumLayers; i++ )
						{
							if ( alphaMaps [ 0, 0, i ] > fMaxAlpha )
							{
								fMaxAlpha = alphaMaps [ 0, 0, i ];
								idSplat = i;
							}
						}
					}

					// Filters run in order: splat, then road, then obstacles. Each one is skipped
					// when its flag is off.
					if ( !m_bCheckTerrainSplats || IsProperSplatID ( idSplat ) )
					{
						if ( !m_bCheckForRoads || !CheckForRoad ( vPos ) )
						{
							if ( !m_bCheckForObstacles || !CheckForObstacles ( vPos ) )
							{
								// SampleHeight is relative to the terrain, so the terrain's world
								// height is added to place the cell in world space.
								vSplatCoord.y = m_Terrain.SampleHeight ( vPos ) + m_Terrain.transform.position.y;
								m_Points.Add ( new Vector3 ( vPos.x, vSplatCoord.y, vPos.z ) );
							}
						}
					}
				}
			}
		}
    }

    /// <summary>
    /// Goes through all available defined cells and uses them for our cell database.
    /// </summary>
    public void ProjectCells()
    {
        var v = m_CM.GetCropDataByName ( m_sCropName );

		// The seed is reset here, and then reseeded from the clock at the end, so only this sowing
		// pass is repeatable.
		Random.InitState ( m_iSeed );

        for (int i = 0; i < m_Points.Count; i++)
        {
            var iCellX = CropCell.ToIntX ( m_Points [ i ].x );
            var iCellZ = CropCell.ToIntZ ( m_Points [ i ].z );
			// Every point becomes a cell, whether or not it is sown.
			var cell = AddCellAtNoCheck( iCellX, iCellZ, m_Points [ i ].y, m_iInitCellState );
			if ( Utils.Chance ( m_iSowCropsChance ) )
			{
				cell.OnCropsSown ( v );
				cell.OnNewTimePeriod ();
				cell.m_bRestorable = true;				// need it here for the sown cells (after restore, it returns to false)
				// In incremental growth mode a sown cell is registered as active, which brings it into
				// time updates and saves.
				if ( v.m_iGrowMode == CropData.GrowMode.Incremental )
				{
					OnCropCellModified ( cell );
				}
			}

			// Grows the inclusive integer extent used by MayContainCell and GetCellAt.
			if ( iCellX < m_iMinCellX )
			{
				m_iMinCellX = iCellX;
			}
			if ( iCellX > m_iMaxCellX )
			{
				m_iMaxCellX = iCellX;
			}
			if ( iCellZ < m_iMinCellZ )
			{
				m_iMinCellZ = iCellZ;
			}
			if ( iCellZ > m_iMaxCellZ )
			{
				m_iMaxCellZ = iCellZ;
			}
		}

		Random.InitState ( System.DateTime.Now.Millisecond );
    }

	/// <summary>
	/// Nothing checks for duplicates. If two points map to the same integer cell, both cells exist,
	/// and lookups return the one added first.
	/// </summary>
	private CropCell AddCellAtNoCheck ( int x, int z, float fHeight, CropCell.State state )
	{
		CropCell cell = new CropCell ( x, z, fHeight, state, this );
		m_AllCells.Add ( cell );
		return ( cell );
	}

    private void CheckForTerrain ( Vector3 vAt )
    {
		// Takes the first hit that has a Terrain component. If no hit has one, m_Terrain is left
		// unchanged.
		m_Hits = Physics.RaycastAll ( vAt, Vector3.down, 1000.0f, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore );
		Terrain t;
		foreach ( RaycastHit hit in m_Hits )
		{
			t = hit.collider.GetComponent <Terrain> ();
			if ( t != null )
			{
				m_Terrain = t;
				return;
			}
		}
    }

    private bool CheckForRoad ( Vector3 vAt )
    {
		m_Hits = Physics.RaycastAll ( vAt, Vector3.down, 1000.0f, Utils.ms_iLayerMask_Terrain, QueryTriggerInteraction.Ignore );
		foreach ( RaycastHit hit in m_Hits )
		{
			if ( hit.collider.name.Contains ( "Road" ) )
			{
				return ( true );
			}
		}

		return ( false );
    }

    private bool CheckForObstacles ( Vector3 vAt )
    {
		// Any hit whose name does not contain Fence, Gate or Wicket counts as an obstacle and
		// blocks the point.
		m_TempHits = Physics.RaycastAll ( vAt + m_vObstaclesCheckOffset, Vector3.down, 1000.0f, (int)m_ObstaclesLayerMask, QueryTriggerInteraction.Ignore );
		string sName;
		for ( int i = 0; i < m_TempHits.Length; i++ )
		{
			sName = m_TempHits [ i ].collider.name;
			if ( !sName.Contains ( "Fence" ) && !sName.Contains ( "Gate" ) && !sName.Contains ( "Wicket" ) )
			{
				return ( true );
			}
		}

		return ( false );
    }

    private bool CheckForSelf ( Vector3 vAt )
    {
		// Reuses one downward ray and only moves its origin.
		m_Ray.origin = vAt;
		return ( m_Collider.Raycast ( m_Ray, out m_Hit, 100.0f ) );

    }

    /// <summary>
    /// Maps world x and z to alphamap texels; y is left at zero. For example, x 25 on a terrain at
    /// x 0 with size 100 and alphamapWidth 512 gives 128.
    /// </summary>
    private Vector3 ConvertToSplatMapCoordinate ( Vector3 worldPosition, Terrain terrain )
    {
        Vector3 splatPosition = new Vector3();

        Vector3 terPosition = terrain.transform.position;
        splatPosition.x = ( ( worldPosition.x - terPosition.x ) / terrain.terrainData.size.x ) * terrain.terrainData.alphamapWidth;
        splatPosition.z = ( ( worldPosition.z - terPosition.z ) / terrain.terrainData.size.z ) * terrain.terrainData.alphamapHeight;

        return ( splatPosition );
    }

	private bool IsProperSplatID ( int id )
	{
		for ( int i = 0; i < m_iPossibleSplatIDs.Length; i++ )
		{
			if ( m_iPossibleSplatIDs [ i ] == id ) return ( true );
		}

		return ( false );
	}

	public CropCell GetCellAt ( int x, int z )
	{
		// The extent test rejects coordinates before the linear scan over all cells.
		if ( x < m_iMinCellX || z < m_iMinCellZ || x > m_iMaxCellX || z > m_iMaxCellZ ) return ( null );

		for ( int i = 0; i < m_AllCells.Count; i++ )
		{
			if ( m_AllCells [ i ].IsAt ( x, z ) )
			{
				return ( m_AllCells [ i ] );
			}
		}

		return ( null );
	}

	/// <summary>
	/// Scans every cell with no extent check and returns a new list.
	/// </summary>
	public List<CropCell> GetAllCells ( int iMinX, int iMaxX, int iMinZ, int iMaxZ )
	{
		List<CropCell> cells = new List<CropCell> ();

		for ( int i = 0; i < m_AllCells.Count; i++ )
		{
			if ( m_AllCells [ i ].IsWithin ( iMinX, iMaxX, iMinZ, iMaxZ ) )
			{
				cells.Add ( m_AllCells [ i ] );
			}
		}

		return ( cells );
	}


	public void DestroyCell ( int X, int Z )
	{
		if ( MayContainCell ( X, Z ) )
		{
			for ( int i = 0; i < m_AllCells.Count; i++ )
			{
				if ( m_AllCells [ i ].IsAt ( X, Z ) )
				{
					// Only the first cell at that position is destroyed.
					m_AllCells [ i ].OnDestroyed ( true );
					return;
				}
			}
		}
	}

	/// <summary>
	/// Visits a (2*iSpread+1) square; for example, spread 1 tries 9 positions. Positions outside
	/// the extent are skipped in DestroyCell.
	/// </summary>
	public void DestroyCells ( int X, int Z, int iSpread )
	{
		for ( int i = X - iSpread; i <= X + iSpread; i++ )
		{
			for ( int j = Z - iSpread; j <= Z + iSpread; j++ )
			{
				DestroyCell ( i, j );
			}
		}
	}


	public bool MayContainCell ( int X, int Z )
	{
		if ( X > m_iMaxCellX || Z > m_iMaxCellZ || X < m_iMinCellX || Z < m_iMinCellZ )
		{
			return ( false );
		} else
		{
			return ( true );
		}
	}

	/// <summary>
	/// Inclusive overlap test between the given range and the recorded cell extent.
	/// </summary>
	public bool MayContainCell ( int iMinX, int iMaxX, int iMinZ, int iMaxZ )
	{
		if ( iMinX > m_iMaxCellX || iMinZ > m_iMaxCellZ || iMaxX < m_iMinCellX || iMaxZ < m_iMinCellZ )
		{
			return ( false );
		} else
		{
			return ( true );
		}
	}

	/// <summary>
	/// These tests are in world space against the renderer bounds captured in Init, not against the
	/// cell extent.
	/// </summary>
	public bool IsWithinBoundsXZ ( Vector3 vMin, Vector3 vMax )
	{
		if ( vMin.x > m_vMax.x || vMin.z > m_vMax.z || vMax.x < m_vMin.x || vMax.z < m_vMin.z )
		{
			return ( false );
		} else
		{
			return ( true );
		}
	}

	public bool IsWithinBoundsXZ ( Vector3 vCheck )
	{
		if ( vCheck.x > m_vMax.x || vCheck.z > m_vMax.z || vCheck.x < m_vMin.x || vCheck.z < m_vMin.z )
		{
			return ( false );
		} else
		{
			return ( true );
		}
	}

	/// <summary>
	/// Treats the radius as a square around the center, not a circle.
	/// </summary>
	public bool IsWithinBoundsXZ ( Vector3 vCenter, float fRadius )
	{
		if ( vCenter.x - fRadius > m_vMax.x || vCenter.z - fRadius > m_vMax.z || vCenter.x + fRadius < m_vMin.x || vCenter.z + fRadius < m_vMin.z )
		{
			return ( false );
		} else
		{
			return ( true );
		}
	}

	public List<CropCell> GetCells ()
	{
		// Returns the live list, so changes by the caller affect this field.
		return ( m_AllCells );
	}


	public EfficientDatabase<CropCell> GetActiveCells ()
	{
		return ( m_ActiveCells );
	}

	public void DrawCellGizmosNow ()
	{
		foreach ( CropCell cell in m_AllCells )
		{
			Vector3 vPos = cell.GetPosition ();
			// Color priority: growth type first, then state, with white as the fallback.
			if ( cell.m_iGrowthType == CropCell.GrowthType.Crops )
			{
				Gizmos.color = ( cell.m_Data != null ) ? Color.yellow : Color.magenta;
			} else if ( cell.m_iGrowthType == CropCell.GrowthType.Plants )
			{
				Gizmos.color = ( cell.m_GrowingPlant != null ) ? Color.green : Color.red;
			} else if ( cell.m_iState == CropCell.State.Plowed )
			{
				Gizmos.color = Color.cyan;
			} else if ( cell.m_iState == CropCell.State.Shoveled )
			{
				Gizmos.color = Color.red;
			} else
			{
				Gizmos.color = Color.white;
			}

			Gizmos.DrawLine ( vPos, vPos + Vector3.right * CropCell.ms_fSize );
			Gizmos.DrawLine ( vPos, vPos + Vector3.forward * CropCell.ms_fSize );
			Gizmos.DrawLine ( vPos, vPos + ( Vector3.forward + Vector3.right ) * CropCell.ms_fSize );

			// Masked-out cells also get the opposite diagonal, forming a cross.
			if ( cell.m_bMaskedOut )
			{
				Gizmos.DrawLine ( vPos, vPos + ( Vector3.forward + Vector3.right ) * CropCell.ms_fSize );
				Gizmos.DrawLine ( vPos + Vector3.right * CropCell.ms_fSize, vPos + Vector3.forward * CropCell.ms_fSize );
			}
		}
	}

	public void DrawActiveCellGizmosNow ()
	{
		// Lifted slightly so active cells stand out when both gizmo sets are drawn.
		Vector3 _vOffsetY = Vector3.up * 0.1f;
		int iNum = m_ActiveCells.GetNumberOfObjects;
		Vector3 vPos;
		CropCell cell;

		for ( int i = 0; i < iNum; i++ )
		{
			cell = _activeCellsObjects [ i ];
			vPos = cell.GetPosition () + _vOffsetY;
			if ( cell.m_iGrowthType == CropCell.GrowthType.Crops )
			{
				Gizmos.color = ( cell.m_Data != null ) ? Color.yellow : Color.magenta;
			} else if ( cell.m_iGrowthType == CropCell.GrowthType.Plants )
			{
				Gizmos.color = ( cell.m_GrowingPlant != null ) ? Color.green : Color.red;
			} else if ( cell.m_iState == CropCell.State.Plowed )
			{
				Gizmos.color = Color.cyan;
			} else if ( cell.m_iState == CropCell.State.Shoveled )
			{
				Gizmos.color = Color.red;
			} else
			{
				Gizmos.color = Color.white;
			}

			Gizmos.DrawLine ( vPos, vPos + Vector3.right * CropCell.ms_fSize );
			Gizmos.DrawLine ( vPos, vPos + Vector3.forward * CropCell.ms_fSize );
			Gizmos.DrawLine ( vPos, vPos + ( Vector3.forward + Vector3.right ) * CropCell.ms_fSize );
			if ( cell.m_bMaskedOut )
			{
				Gizmos.DrawLine ( vPos, vPos + ( Vector3.forward + Vector3.right ) * CropCell.ms_fSize );
				Gizmos.DrawLine ( vPos + Vector3.right * CropCell.ms_fSize, vPos + Vector3.forward * CropCell.ms_fSize );
			}
		}
	}

	public void Restore ( CropCell cc )
	{
		// Non-restorable cells are left untouched. Restored cells get barren crops of this field's
		// type and have their patch rebuilt.
		if ( cc.m_bRestorable )
		{
			CropData v = m_CM.GetCropDataByName ( m_sCropName );
			cc.OnRestore ( v, CropCell.GrowthType.Crops, CropCell.State.Barren );
			CropManager.GetInstance ().ForceCropPatchRebuildNoRefresh ( cc );
		}
	}

	public void OnNewYear ()
	{
		CropData v = m_CM.GetCropDataByName ( m_sCropName );
		for ( int i = 0; i < m_AllCells.Count; i++ )
		{
			// Restoration only happens for cells whose own OnNewYear returns true and that are
			// marked restorable.
			if ( m_AllCells [ i ].OnNewYear () )
			{
				// add to activated
				if ( m_AllCells [ i ].m_bRestorable )
				{
					m_AllCells [ i ].OnRestore ( v, CropCell.GrowthType.Crops, CropCell.State.Barren );
					if ( v.m_iGrowMode == CropData.GrowMode.Incremental )
					{
						OnCropCellModified ( m_AllCells [ i ] );
					}
				}
			}
		}
	}

	public void OnNewTimePeriod ()
	{
		for ( int i = 0; i < m_AllCells.Count; i++ )
		{
			m_AllCells [ i ].OnNewTimePeriod ();
		}
	}

	/// <summary>
	/// Only active cells receive elapsed time. Other cells get just period and year events.
	/// </summary>
	public void OnTimePassed ( float fTime )
	{
		int iNum = m_ActiveCells.GetNumberOfObjects;

		for ( int i = 0; i < iNum; i++ )
		{
			_activeCellsObjects [ i ].OnTimePassed ( fTime );
		}
	}


	#region save_load_stuff

	public void OnCropCellModified ( CropCell cc )
	{
		// The Contains check keeps a cell from being added twice.
		if ( !m_ActiveCells.Contains ( cc ) )
		{
			m_ActiveCells.AddToDatabase ( cc );
		}
	}

	// called when new CropCell was loaded from file
	public bool OnNewCropCellLoaded ( CropCell cc )
	{
		if ( MayContainCell ( cc.m_iX, cc.m_iZ ) )
		{
			for ( int i = 0; i < m_AllCells.Count; i++ )
			{
				if ( m_AllCells [ i ].IsAt ( cc.m_iX, cc.m_iZ ) )
				{
					m_AllCells [ i ].Copy ( cc );
					if ( !m_ActiveCells.Contains ( m_AllCells [ i ] ) )
					{
						m_ActiveCells.AddToDatabase ( m_AllCells [ i ] );
					}
					return ( true );
				}
			}
		}

		return ( false );
	}

	/// <summary>
	/// Clears the mask on each masked-out active cell and forces ForceVSPRemovalNow on it.
	/// </summary>
	public void OnPostLoad ()
	{
		int iNum = m_ActiveCells.GetNumberOfObjects;
		CropCell cc;
		for ( int i = 0; i < iNum; i++ )
		{
			cc = _activeCellsObjects [ i ];
			if ( cc.m_bMaskedOut )
			{
				cc.m_bMaskedOut = false;
				cc.ForceVSPRemovalNow ();
			}
		}
	}

	#endregion


	/// <summary>
	/// Only stores the flag; nothing in this class reads it except IsDeactivated.
	/// </summary>
	public void SetDeactivated ( bool deactivated )
	{
		m_bDeactivated = deactivated;
	}

	public bool IsDeactivated ()
	{
		return ( m_bDeactivated );
	}
}
