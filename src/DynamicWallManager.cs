using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Jet;

/// <summary>
/// Connects walls that sit on adjacent location IDs and chooses which walls show gates along each
/// straight run.
/// </summary>
public class DynamicWallManager : Singleton<DynamicWallManager> {
	
	private DynamicWallManager(){
		
	}
	
	public void Reset()
	{
		m_Walls.Clear();
		m_WallMap.Clear();
	}
	
	public void Update()
	{	
		// Rebuilding happens at most once per frame however many walls were registered, moved or
		// removed since the last one.
		if(m_WallsDirty)
		{
			m_WallsDirty = false;
			
			// connect walls up
			m_WallMap.Clear();
			
			if(m_Walls.Count > 0)
			{
				for(int i = 0; i < m_Walls.Count; i++)
				{
					DynamicWall wall = m_Walls[i];
					// The map must be complete before neighbour lookups, so it is built in a
					// separate pass first.
					m_WallMap[wall.GetLocationID()] = wall;
				}
				
				for(int i = 0; i < m_Walls.Count; i++)
				{
					DynamicWall wall = m_Walls[i];
					
					DynamicWall neighbor_plusx = GetWall(wall.GetLocationIDPlusXAxis());
					DynamicWall neighbor_plusz = GetWall(wall.GetLocationIDPlusZAxis());	
					
					wall.SetNeighbors(neighbor_plusx, neighbor_plusz);
					
					// by default expect this module to also update gates.
					wall.GateRefreshDirtyX = true; 
					wall.GateRefreshDirtyZ = true; 
				}
				
				// gate refresh
				GateRefresh();
			}
		}
	}
	
	/// <summary>
	/// Refresh which walls should have gates, grouping walls into chains, so that we can be sure that full-chains have an equal number of walls
	/// </summary>
	public void GateRefresh()
	{
		// refresh X chains
		for(int i = 0; i < m_Walls.Count; i++)
		{
			DynamicWall wallRoot = m_Walls[i];
			// Walls already handled as part of an earlier chain are skipped, so each X run is
			// processed once.
			if(!wallRoot.GateRefreshDirtyX)
			{
				continue;
			}
			
			// get linear chain
			List<DynamicWall> wallChain = new List<DynamicWall>();
			wallChain.Add(wallRoot);
			
			DynamicWall wallStart = wallRoot;
			DynamicWall wallEnd = wallRoot;
			
			DynamicWall pivotLeft;
			while(true)
			{
				pivotLeft = GetWall(wallStart.GetLocationIDMinusXAxis());
				if(pivotLeft != null)
				{
					wallStart = pivotLeft;
					wallChain.Insert(0, wallStart);
				}
				else
				{
					break;
				}
			}
			
			DynamicWall pivotRight;
			while(true)
			{
				pivotRight = GetWall(wallEnd.GetLocationIDPlusXAxis());
				if(pivotRight != null)
				{
					wallEnd = pivotRight;
					wallChain.Add(wallEnd);
				}
				else
				{
					break;
				}
			}
			
			// apply gates to walls
			int pivotIndex = -1;
			
			// Runs of 1 or 2 get no gate. For 3 to 6 the gate sits near the middle: 5 walls gives
			// index 1, 6 gives index 2.
			if(wallChain.Count >= 3)
			{
				if(wallChain.Count <= 6)
				{
					pivotIndex = (wallChain.Count/2) -1;
				}
				else // 7+, just do gates every 5 walls
				{
					// From 7 walls the first wall is a gate and then every fifth: 12 walls gives
					// gates at 0, 5 and 10.
					pivotIndex = 0;
				}
			}
			
			for(int j = 0; j < wallChain.Count; j++)
			{
				wallChain[j].GateRefreshDirtyX = false;
				wallChain[j].SetIsGateX((j == pivotIndex) || (j > 0 && j % 5 == 0));
			}
		}
		
		
		// refresh Z chains
		for(int i = 0; i < m_Walls.Count; i++)
		{
			DynamicWall wallRoot = m_Walls[i];
			// Same chain search and gate placement as the X pass, along the Z axis.
			if(!wallRoot.GateRefreshDirtyZ)
			{
				continue;
			}
			
			// get linear chain
			List<DynamicWall> wallChain = new List<DynamicWall>();
			wallChain.Add(wallRoot);
			
			DynamicWall wallStart = wallRoot;
			DynamicWall wallEnd = wallRoot;
			
			DynamicWall pivotLeft;
			while(true)
			{
				pivotLeft = GetWall(wallStart.GetLocationIDMinusZAxis());
				if(pivotLeft != null)
				{
					wallStart = pivotLeft;
					wallChain.Insert(0, wallStart);
				}
				else
				{
					break;
				}
			}
			
			DynamicWall pivotRight;
			while(true)
			{
				pivotRight = GetWall(wallEnd.GetLocationIDPlusZAxis());
				if(pivotRight != null)
				{
					wallEnd = pivotRight;
					wallChain.Add(wallEnd);
				}
				else
				{
					break;
				}
			}
			
			// apply gates to walls
			int pivotIndex = -1;
			
			if(wallChain.Count >= 3)
			{
				if(wallChain.Count <= 6)
				{
					pivotIndex = (wallChain.Count/2) -1;
				}
				else // 7+, just do gates every 5 walls
				{
					pivotIndex = 0;
				}
			}
			
			for(int j = 0; j < wallChain.Count; j++)
			{
				wallChain[j].GateRefreshDirtyZ = false;
				wallChain[j].SetIsGateZ((j == pivotIndex) || (j > 0 && j % 5 == 0));
			}
		}
	}
	
	public DynamicWall GetWall(string locationID)
	{	
		if(m_WallMap.ContainsKey(locationID))
		{
			return m_WallMap[locationID];
		}
		return null;
	}
	
	public void OnWallMoved(DynamicWall wall)
	{
		// Moving does not reconnect immediately; the next Update rebuilds the map and all
		// neighbour links.
		m_WallsDirty = true; // pending an update cycle, all walls will be connected automatically
	}
	
	public void RegisterWall(DynamicWall wall)
	{
		// Duplicate registrations and removals of unknown walls leave the list and dirty flag
		// unchanged.
		if(!m_Walls.Contains(wall))
		{
			m_Walls.Add(wall); 
			m_WallsDirty = true; 
		}
	}
	
	public void DeRegisterWall(DynamicWall wall)
	{
		if(m_Walls.Contains(wall))
		{
			m_Walls.Remove(wall);
			m_WallsDirty = true;
		}
	}
    

  	
	bool m_WallsDirty = false;
	List<DynamicWall> m_Walls = new List<DynamicWall>(); 	// all walls in local game instance
	Dictionary<string, DynamicWall> m_WallMap = new Dictionary<string, DynamicWall>();	// maps from (location id)->(wall)
}
