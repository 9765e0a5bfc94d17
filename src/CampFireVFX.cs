/*
 * Drives a campfire effect in two layers: particle prefabs swapped to match the level data
 * returned for the player's current wellbeing, and an optional procedural flame mesh drawn each
 * frame. Update polls the level data, eases the flame values toward it and watches XP gains to
 * fire a boost effect. It then alternates between uploading the mesh arrays and advancing
 * ProcessVerts. ProcessVerts spreads one pass over several frames and sets m_Dirty when the pass
 * is done, so the next Update uploads the arrays instead of working further.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static MathUtils;

public class CampFireVFX : MonoBehaviour 
{
	public bool m_UseWellBeingData = true;

	public Material m_mat;

	public float m_Height;
	public float m_Variance;
	public float m_SideBySide;
	
	public bool m_EnableWind;
	public float m_WindScale;
	
	public Color m_BaseColour = Color.red;
	public Color m_TopColour = Color.yellow;
	
	public Vector3 m_WindDir = new Vector3(1.0f,0.0f,1.0f);
	
	private string m_CurrentParticlePrefabID;
	private GameObject m_CurrentParticleInstance;
	
	private GameObject m_PreviousParticleInstance;

	private GameObject m_BoostVFX;
	private GameObject m_SmallBoost;

	/// <summary>
	/// Set by the most recent Awake and cleared by any instance's OnDestroy.
	/// </summary>
	public static CampFireVFX s_CampFireVFX;

	protected Mesh m_Mesh;

	private const int c_GridWidth = 22;
	private Vector2 m_Size = new Vector2(1.2f,1.2f);

	/// <summary>
	/// Sized for a 23 by 23 grid, the count the inclusive 0..1.2 loops in Awake aim for (23 * 23 =
	/// 529); every per-vertex array and the ProcessVerts loop use it.
	/// </summary>
	private const int c_MaxVerts = 529;
	private const int c_MaxIndices = 1587;
	private float m_UVTile = 4;
	
	/// <summary>
	/// Targets from the wellbeing level data; ProcessVariablesBlend eases m_Height, m_Variance and
	/// m_SideBySide toward them.
	/// </summary>
	private float m_DesiredHeight = 2.0f;
	private float m_DesiredVariance = 1.5f;
	private float m_DesiredSideBySide = 2.0f;
	
	
	/// <summary>
	/// Rest positions of the flat grid; ProcessVerts takes x and z for in-range vertices from
	/// these.
	/// </summary>
	private Vector3[] m_CleanVerts = new Vector3[c_MaxVerts];
	private Vector3[] m_Verts = new Vector3[c_MaxVerts];
	/// <summary>
	/// Horizontal distance from the mesh centre, computed once in Awake; it sets both flame height
	/// and colour.
	/// </summary>
	private float[] m_DistFromCentre = new float[c_MaxVerts];
	private Vector2[] m_UV = new Vector2[c_MaxVerts];
	
	private Color[] m_VColour = new Color[c_MaxVerts];
	
	private Vector3[] m_Normals = new Vector3[c_MaxVerts];
	private int[] m_Indices;
	
	private bool m_Dirty = true;
	
	/// <summary>
	/// Index where the next ProcessVerts call resumes; it goes back to 0 once all 529 vertices are
	/// done.
	/// </summary>
	private int m_VertsProcessed = 0;
	
	private int m_LastPollXPTime = -1;

	private int m_LastPollXP = 0;
	
	/// <summary>
	/// Gates every mesh step: the grid build in Awake, ResetColour, ProcessVerts, the blend, and
	/// the upload and draw in Update.
	/// </summary>
	private bool m_MeshAnimEnabled = false;
	
	void Awake() 
	{
		if (s_CampFireVFX != null)
		{
			Jet.Debug.LogError("There should only be one CampFireVFX instance  " + this);
		}
		s_CampFireVFX = this;

		if(m_MeshAnimEnabled)
		{
			// reset the initial colour
			ResetColour();
		
			m_Mesh = new Mesh();
		
			float gridSize = (float)c_GridWidth;
			float step = m_Size.x / gridSize;
			
			float uvstep = step * 0.25f;
			
			int index = 0;
		
			// Shifts the grid, laid out from 0 to 1.2 on x and z, so it is centred on the object's
			// origin at -0.6 to 0.6.
			Vector3 halfW = new Vector3(m_Size.x,0,m_Size.y) * -0.5f;
			for(float x = 0; x <= m_Size.x; x+= step)
			{
				for(float z = 0; z <= m_Size.y; z+= step)
				{
					m_CleanVerts[index] = new Vector3(x,0,z) + halfW;
				
					m_Verts[index] = m_CleanVerts[index];
					m_DistFromCentre[index] = (m_Verts[index]).magnitude;
				
					// UVs span 0..4 across the grid, so the material tiles four times in each
					// direction.
					m_UV[index] = new Vector2(x/m_Size.x,z/m_Size.y) * m_UVTile;
				
					index++;
				}
			}
		
			List<int> indexList = new List<int>();
	
			for(int i = 0; i <= 21; i++)
			{
				for(int j = 0; j <= 21; j++)
				{
	
					// Each cell becomes two triangles that share the TopLeft-BottomRight diagonal;
					// i and j run 0..21, giving 22 * 22 cells and 2904 indices.
					int TopLeft=(( i * c_GridWidth) + j );
		            int TopRight=((i * c_GridWidth) + j + 1);
		            int BottomLeft=((( i + 1) * c_GridWidth) + j);
		            int BottomRight=((( i + 1) * c_GridWidth) + (j  + 1));
		            
		            indexList.Add(TopRight);
		            indexList.Add(BottomRight);
		            indexList.Add(TopLeft);
		
		            indexList.Add(BottomRight);
		            indexList.Add(BottomLeft);
		            indexList.Add(TopLeft);
				}
			}
		
			m_Indices = indexList.ToArray();
			
			m_Mesh.vertices = m_Verts;
			m_Mesh.colors = m_VColour;
			m_Mesh.triangles = m_Indices;
			m_Mesh.normals = m_Normals;
		}
	}
	
	// isolated so that colours can reset separately
	public void ResetColour()
	{
		if(m_MeshAnimEnabled)
		{
			// reset the initial colour
			for (int i = 0; i < c_MaxVerts; i++)
			{
				m_VColour[i] = Color.white;
				m_VColour[i].a = 0.0f;
			}
			
			// Makes the next Update upload the reset colours before ProcessVerts runs again.
			m_Dirty = true;
		}
	}
	
	void Start() 
	{
		// fire VFX needs updating at startup
		m_Dirty = true;
	}
	
	void OnDestroy()
	{
		s_CampFireVFX = null;
	}
	

	void ProcessVerts()
	{
		if(m_MeshAnimEnabled == false)
		{
			return;
		}
		
		int loopTimeout = 0;
		
		// Flame footprint radius: 1.2 * 0.45 = 0.54, so the grid corners, about 0.85 from the
		// centre, fall outside it.
		float maxDist = m_Size.x * 0.45f;
		
		for(int i = m_VertsProcessed; i < c_MaxVerts; i++)
		{
			loopTimeout++;
			
			// Caps work at 250 vertices per call; 529 vertices take three calls (250, 250, 29),
			// each resuming from m_VertsProcessed.
			if(loopTimeout > 250) // do more work next frame
			{
				return;
			}
			
			m_VertsProcessed++;
		
			// t is 1 at the centre and 0 at or beyond maxDist; a vertex 0.27 from the centre gets
			// t = 0.5 before easing.
			float t = 1.0f - Mathf.Clamp(m_DistFromCentre[i] / (maxDist),0.0f,1.0f);
			
			float eased = Easing.EaseInOut(t,EasingType.Quadratic);
			
			float height = Mathf.Lerp(0,m_Height,eased);
			
			float noise = Mathf.Abs(Mathf.Sin(i + Time.realtimeSinceStartup));
			
			float per = Mathf.PerlinNoise(noise,Time.realtimeSinceStartup);
			
			// Vertices outside the footprint are dropped 0.25 below the base and keep their
			// previous x and z.
			if(m_DistFromCentre[i] > maxDist)
			{
				m_Verts[i].y = -0.25f;
			}
			else
			{
				m_Verts[i].y = (height) + (eased * per * m_Variance);
				// Sway is scaled by t, so the centre moves most and the rim not at all; dividing
				// the index by 529 spreads the vertices along the noise input.
				m_Verts[i].x = m_CleanVerts[i].x + (t * m_SideBySide * Perlin(Time.realtimeSinceStartup * (i / (float)c_MaxVerts),Time.realtimeSinceStartup));
				m_Verts[i].z = m_CleanVerts[i].z + (t * m_SideBySide * Perlin(Time.realtimeSinceStartup * (i/ (float)c_MaxVerts),-Time.realtimeSinceStartup));
			}
						
			if(m_EnableWind)
			{
				m_Verts[i] += m_WindDir * (m_WindScale * (eased) * Mathf.PerlinNoise(Time.realtimeSinceStartup,Time.realtimeSinceStartup));
			}
			
			m_Normals[i] = m_Verts[i].normalized;
				
			
			// Colour is m_TopColour where eased is 0 and m_BaseColour where eased is 1.
			m_VColour[i] = Color.Lerp(m_TopColour,m_BaseColour,eased);
		}
		
		// mark as completed
		m_VertsProcessed = 0;
		// Only a finished pass resets the index and sets m_Dirty, so Update uploads whole passes.
		m_Dirty = true;
	}
	
	private float Perlin(float x, float y)
	{
		// Moves Mathf.PerlinNoise from about 0..1 to about -1..1, so the sway goes both ways.
		return (Mathf.PerlinNoise(x,y) - 0.5f) * 2.0f;
	}

	/// <summary>
	/// Runs every frame. When the prefab ID changes, the current effect becomes
	/// m_PreviousParticleInstance with emission off, so its live particles can fade, and any older
	/// previous effect is destroyed. Null level data changes nothing.
	/// </summary>
	private void PollWellbeingState()
	{
		CampFireDatabase.CampFireLevel levelData = CampFireDatabase.Instance().GetLevelData(StatsManager.Instance().GetWellBeing());
		
		if(levelData != null)
		{
			m_DesiredHeight = levelData.m_FlamesHeight;
			m_DesiredVariance = levelData.m_FlamesVariance;
			m_DesiredSideBySide = levelData.m_FlamesSideBySide;
			
			if(levelData.m_ParticlePrefab != m_CurrentParticlePrefabID)
			{
				m_CurrentParticlePrefabID = levelData.m_ParticlePrefab;
				
				if(m_PreviousParticleInstance != null)
				{
					Destroy(m_PreviousParticleInstance);
					m_PreviousParticleInstance = null;
				}
				
				if(m_CurrentParticleInstance != null)
				{
					m_PreviousParticleInstance = m_CurrentParticleInstance;
				}
				
				GameObject particlePrefab = Resources.Load(m_CurrentParticlePrefabID) as GameObject; 

				if(particlePrefab != null)
				{
					m_CurrentParticleInstance = GameObject.Instantiate(particlePrefab) as GameObject;
					m_CurrentParticleInstance.transform.parent = this.transform;
					m_CurrentParticleInstance.transform.localPosition = Vector3.zero; // reset in case of parenting change
				}
				
				if(m_PreviousParticleInstance != null)
				{
					// turn off the emission on the previous, until destruction
					ParticleSystem[] systems = m_PreviousParticleInstance.GetComponentsInChildren<ParticleSystem>();
					foreach(ParticleSystem system in systems)
					{
						ParticleSystem.EmissionModule em = system.emission;
						em.enabled = false;
					}
				}
			}
		}
	}
	
	private void ProcessVariablesBlend()
	{
		if(m_MeshAnimEnabled == false)
		{
			return;
		}
		
		if(m_UseWellBeingData)
		{
			// Lerp by deltaTime closes a fraction of the remaining gap each frame: at 0.02 s per
			// frame, a height of 1.0 heading to 2.0 becomes 1.02.
			m_Height = Mathf.Lerp(m_Height,m_DesiredHeight,Time.deltaTime);
		
			m_Variance = Mathf.Lerp(m_Variance,m_DesiredVariance,Time.deltaTime);
		
			m_SideBySide = Mathf.Lerp(m_SideBySide,m_DesiredSideBySide,Time.deltaTime);
		}
	}
	
	void Update ()
	{
		PollWellbeingState();
		ProcessVariablesBlend();
			

		if(Input.GetKeyDown(KeyCode.Minus))
		{
			TriggerSmallBoostVFX();
		}
		if(Input.GetKeyDown(KeyCode.Equals))
		{
			TriggerBoostVFX();
		}
				
		// Without an economy, both the XP check and the mesh draw below are skipped this frame.
		if(Economy.Instance() == null)
		{
			return;	
		}
		
		int gameTime = PlayerProfile.Instance().GetGameTime();
		
		// First sample, or game time still at 0: record a baseline instead of comparing.
		if(m_LastPollXPTime <= 0)
		{
			m_LastPollXPTime = gameTime;
			m_LastPollXP = Economy.Instance().Xp;
		}
		else if(gameTime - m_LastPollXPTime > 5) // 5 sec poll 
				
		{
			// Once more than 5 units of game time have passed, the XP gained is compared with 10%
			// of the current level's XP span. With levels at 1000 and 2000 XP the threshold is
			// 100, so a gain of 150 fires the boost.
			float currentLevelXP = Economy.Instance().GetXpForLevel(Economy.Instance().XpLevelTruncated);
			float nextLevelXP = Economy.Instance().GetXpForLevel(Economy.Instance().XpLevelTruncated + 1);
				
			float xpForLevel = nextLevelXP - currentLevelXP;
				
			int xpDelta = Economy.Instance().Xp - m_LastPollXP;
			
			if(xpDelta > xpForLevel * 0.1f) // 10% of the xp needed for the level
			{
				TriggerBoostVFX();
			}

			m_LastPollXPTime = gameTime;		
			m_LastPollXP = Economy.Instance().Xp;
		}		
		
		if(m_MeshAnimEnabled)
		{
			// One frame uploads the finished arrays and the next three advance ProcessVerts, so a
			// full cycle takes four frames.
			if(m_Dirty)
			{
				m_Mesh.colors = m_VColour;

				m_Mesh.vertices = m_Verts;

				m_Mesh.normals = m_Normals;
				m_Dirty = false;
			}
			else
			{
				ProcessVerts();
			}
			
			// Graphics.DrawMesh renders for one frame only, so it is issued every Update.
			Graphics.DrawMesh(m_Mesh, transform.localToWorldMatrix, m_mat,gameObject.layer);

		}
		
	}
	
	
	/// <summary>
	/// Replaces any running boost with a fresh instance parented at the fire's origin; does nothing
	/// if the prefab fails to load.
	/// </summary>
	public void TriggerBoostVFX()
	{
		GameObject particlePrefab = Resources.Load("Prefabs/Effects/CampFire/VFX_CampFireParticlesBoost") as GameObject;
				
		if(particlePrefab != null)
		{
			// remove exisiting
			if(m_BoostVFX != null)
			{
				Destroy(m_BoostVFX);
				m_BoostVFX = null;
			}
			
			// add instance
			m_BoostVFX = GameObject.Instantiate(particlePrefab) as GameObject;
			m_BoostVFX.transform.parent = this.transform;
			m_BoostVFX.transform.localPosition = Vector3.zero; // reset in case of parenting change	
		}
				
	}
	
	/// <summary>
	/// Same replace-and-parent pattern as TriggerBoostVFX, with its own slot so both effects can
	/// play at once.
	/// </summary>
	public void TriggerSmallBoostVFX()
	{
		GameObject particlePrefab = Resources.Load("Prefabs/Effects/CampFire/VFX_ActionComplete") as GameObject; 
				
		if(particlePrefab != null)
		{
			// remove exisiting
			if(m_SmallBoost != null)
			{
				Destroy(m_SmallBoost);
				m_SmallBoost = null;
			}
			
			// add instance
			m_SmallBoost = GameObject.Instantiate(particlePrefab) as GameObject;
			m_SmallBoost.transform.parent = this.transform;
			m_SmallBoost.transform.localPosition = Vector3.zero; // reset in case of parenting change	
		}
				
	}
}
