/*
 * Builds a 200 by 125 grid of marker objects under a parent transform and colours each one by
 * whether a 1x1 building can be placed on its cell. LoadGameObjects creates the markers and
 * UnloadGameObjects destroys them. ShowGrid positions and colours the markers, either on the
 * terrain surface or on a flat plane, and does nothing until the markers are loaded. Debug menu
 * entries call these methods, and UpdateDebugEntries keeps the visible menu items in line with the
 * load state.
 */
using UnityEngine;
using Jet;

public class GameWorldGrid
{
    /// <summary>
    /// Grid size in cells: 200 columns along x and 125 rows along z, so one load creates 25,000
    /// markers, each one cell (m_GideSize) wide.
    /// </summary>
    const int GRID_X_SIZE = 200;
    const int GRID_Z_SIZE = 125;

    Transform  m_Parent;
    bool       m_IsLoaded;

    /// <summary>
    /// Menu item handles are kept so that UpdateDebugEntries can hide or show each item when the
    /// load state changes.
    /// </summary>
    DebugMenu.DebugMenuEntry m_DBGLoad;
    DebugMenu.DebugMenuEntry m_DBGUnload;
    DebugMenu.DebugMenuEntry m_DBGContoured;
    DebugMenu.DebugMenuEntry m_DBGOverlay;  

    /// <summary>
    /// The outer arrays exist from construction. LoadGameObjects allocates each column's inner
    /// array and UnloadGameObjects sets it back to null, so markers are held only while the grid is
    /// loaded.
    /// </summary>
    PlotMarker[][] m_Markers = new PlotMarker[GRID_X_SIZE][];
    GameObject[][] m_MarkerObjects = new GameObject[GRID_X_SIZE][];
    
	public GameWorldGrid( Transform parent )
    {
        m_Parent = parent; 
        // The menu items are registered at once, so the grid can be loaded from the debug menu
        // even though no markers exist yet.
        CreateDebugEntries();
	}

    static Vector2 m_GideSize = new Vector2(1,1);
    static Color m_HighlightGood = MathUtils.ColorFromRGBA(126, 255, 0, 255);
    static Color m_HighlightBad  = MathUtils.ColorFromRGBA(255, 0, 156, 255);
    static Color m_HighlightWarning = MathUtils.ColorFromRGBA(245, 141,  37, 255);


    public void LoadGameObjects()
    {
        // An early return when already loaded stops repeated calls from creating a second set of
        // markers.
        if (IsLoaded())
        {
            return;
        }

        for (int x = 0; x < GRID_X_SIZE; x++)
        {
            m_Markers[x] = new PlotMarker[GRID_Z_SIZE];
            m_MarkerObjects[x] = new GameObject[GRID_Z_SIZE];

            for (int z = 0; z < GRID_Z_SIZE; z++)
            {
                CreatePlotMarker(x, z);
            }
        }

        m_IsLoaded = true;
    }

    /// <summary>
    /// Destroys every marker object and drops each column array, so a later LoadGameObjects
    /// rebuilds all markers from the prefab.
    /// </summary>
    public void UnloadGameObjects()
    {
        for (int x = 0; x < GRID_X_SIZE; x++)
        {
            for (int z = 0; z < GRID_Z_SIZE; z++)
            {
                Object.Destroy(m_MarkerObjects[x][z]);
            }

            m_Markers[x] = null;
            m_MarkerObjects[x] = null;
        }

        m_IsLoaded = false;
    }

    /// <summary>
    /// Writes into column x, which LoadGameObjects must already have allocated. If the prefab
    /// cannot be loaded, the slot is left as it was. The marker starts at the parent's origin, and
    /// ShowGrid moves it later.
    /// </summary>
    public void CreatePlotMarker( int x, int z )
    {
        PlotMarker newMarker = null;

        GameObject prefab = Resources.Load("Prefabs/3DUI/PlotMarker") as GameObject;
        if( prefab != null)
        {
            GameObject go = Object.Instantiate(prefab) as GameObject;
            go.transform.parent        = m_Parent;
            go.transform.localPosition = new Vector3();

            newMarker = go.GetComponent<PlotMarker>();

            m_Markers[x][z]           = newMarker; 
            m_MarkerObjects[x][z]     = go;
        }
    }

    public void ShowGrid( bool followsContours )
    {
        if (!IsLoaded())
        {
            return;
        }

        int weatherDamageCount = 0;

        // Fixed corner of the grid. From the snapped corner, columns step +1 in x and rows step -1
        // in z, so xPos 3, zPos 2 lands at (corner.x + 3, corner.z - 2).
        Vector3 bottomLeft = new Vector3(-128f, 0, 44f);
        bottomLeft = Building.SnapToGrid(bottomLeft, m_GideSize);

        for (int xPos = 0; xPos < GRID_X_SIZE; xPos++)
        {
            for (int zPos = 0; zPos < GRID_Z_SIZE; zPos++)
            {
                PlotMarker marker = m_Markers[xPos][zPos];

                float xVal = bottomLeft.x + xPos;
                float zVal = bottomLeft.z - zPos;

                float terrainHeight = GameWorld.GetInstance().GetTerrainHeight(xVal, zVal);

                Vector3 pos = new Vector3( xVal, terrainHeight, zVal );

                GameWorld.CanPlaceBuildingResult result =  GameWorld.GetInstance().CanPlaceBuilding(pos, m_GideSize);

                // Only eCanPlace counts as placeable. Every other result colours the cell with
                // m_HighlightBad.
                bool canPlaceBuilding = result == GameWorld.CanPlaceBuildingResult.eCanPlace;

                Color col = canPlaceBuilding ? m_HighlightGood : m_HighlightBad;

                // Contoured mode sets each marker at the terrain height, while overlay mode puts
                // all markers on a flat plane at y 9. In both modes, blocked cells sit 0.001
                // higher than placeable ones.
                if (followsContours)
                {
                    pos.y += canPlaceBuilding ? 0 : 0.001f;
                }
                else
                {
                    pos.y = canPlaceBuilding ? 9.0f : 9.001f;
                }

                marker.SetState(pos, m_GideSize, col);
                marker.SetVisible(true);
            }
        }
    }

    /// <summary>
    /// Returns true only for a cell that is not itself coloured m_HighlightBad and has at least one
    /// m_HighlightBad neighbour among its eight surrounding cells. Neighbours outside the grid are
    /// skipped, so a corner cell such as (0,0) checks only three. The colours come from the last
    /// ShowGrid call.
    /// </summary>
    bool IsTouchingInvalid( int xPos, int zPos )
    {
        PlotMarker marker = m_Markers[xPos][zPos];

        if( marker.GetColor() == m_HighlightBad )
        {
            return false;
        }

        for( int x = -1; x <= 1; x++ )
        {
            for( int z = -1; z <= 1; z++ )
            {
                if( x == 0 && z == 0 )
                {
                    continue;
                }

                if( x + xPos >= GRID_X_SIZE || x + xPos < 0 )
                {
                    continue;
                }

                if( z + zPos >= GRID_Z_SIZE || z + zPos < 0 )
                {
                    continue;
                }

                PlotMarker checkMarker = m_Markers[xPos + x][zPos + z];
                if( checkMarker.GetColor() == m_HighlightBad )
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsLoaded()
    {
        return m_IsLoaded;
    }

    void CreateDebugEntries()
    {
        m_DBGLoad           = Singleton<DebugMenu>.Instance().AddDebugMenuItem("WORLD/Grid", "Load",             DBGLoad);
        m_DBGUnload   = Singleton<DebugMenu>.Instance().AddDebugMenuItem("WORLD/Grid", "Unload",       DBGUnload);
        m_DBGContoured = Singleton<DebugMenu>.Instance().AddDebugMenuItem("WORLD/Grid", "Show Contoured", DBGShowGridContoured);
        m_DBGOverlay = Singleton<DebugMenu>.Instance().AddDebugMenuItem("WORLD/Grid", "Show Overlay",  DBGShowGridOverlay);

        UpdateDebugEntries();
    } 

    /// <summary>
    /// When the grid is loaded, only Unload and the two Show items are visible; when it is
    /// unloaded, only Load is.
    /// </summary>
    void UpdateDebugEntries()
    {
        if( IsLoaded() )
        {
            m_DBGLoad.IsHidden          = true;
            m_DBGUnload.IsHidden        = false;
            m_DBGContoured.IsHidden = false;
            m_DBGOverlay.IsHidden       = false;
        }
        else
        {
            m_DBGLoad.IsHidden          = false;
            m_DBGUnload.IsHidden        = true;
            m_DBGContoured.IsHidden = true;
            m_DBGOverlay.IsHidden       = true;
        }
    }

    /// <summary>
    /// Each menu handler calls UpdateDebugEntries after acting, so the visible items match the new
    /// load state.
    /// </summary>
    void DBGLoad()
    {
        LoadGameObjects();
        UpdateDebugEntries();
    }

    void DBGUnload()
    {
        UnloadGameObjects();
        UpdateDebugEntries();
    }

    void DBGShowGridContoured()
    {
        if( IsLoaded() )
        {
            ShowGrid( true );
        }
        UpdateDebugEntries();
    }

    void DBGShowGridOverlay()
    {
        if( IsLoaded() )
        {
            ShowGrid( false );
        }
        UpdateDebugEntries();
    }
}
