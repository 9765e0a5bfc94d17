/*
 * Builds and draws one combined mesh of textured quads scattered over the terrain for the current
 * season. Update waits for the game world and texture pages and restarts a short frame delay
 * whenever the season changes. It then runs GenerateSeasonalDecals as a coroutine, which clears
 * the list and places decals from the decal database. Adding or removing a decal sets m_Dirty, and
 * the next Update outside generation rebuilds the mesh through UpdateDecalMeshData and draws it
 * with the first texture page's material.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class DecalManager : MonoBehaviour 
{
	public static DecalManager s_DecalManager;

	/// <summary>
	/// One quad with four world-space corners. The constructor needs s_DecalManager with its
	/// texture pages already found in Start, because it gets its atlas UVs through GetUVRange.
	/// </summary>
	public class Decal
	{
		public bool m_vertical = false;
		public Vector3 m_CentrePos;
		public Vector2 m_size;
		private Vector3 m_Orientation;
		public bool m_Visible = true;

		public Vector3[] m_pos = new Vector3[4];
		
		public Vector2[] m_uvs = new Vector2[4];
		
		private Vector4 m_uvRange = new Vector4();
		
		public Decal(Vector3 centre, Vector2 size, string texture, Vector3 orientation, bool vertical )
		{
			// The range holds the offset in x,y and the size in z,w; the corners go round from the
			// bottom-left. An unknown texture gives a zero vector, which collapses all four UVs to
			// (0,0).
			m_uvRange = s_DecalManager.GetUVRange(texture);
			m_uvs[0] = new Vector2(m_uvRange.x			, m_uvRange.y);
			m_uvs[1] = new Vector2(m_uvRange.x + m_uvRange.z, m_uvRange.y);
			m_uvs[2] = new Vector2(m_uvRange.x + m_uvRange.z, m_uvRange.y + m_uvRange.w);
			m_uvs[3] = new Vector2(m_uvRange.x		 	, m_uvRange.y + m_uvRange.w);
			
			// Stored as half extents, so a size of (2,1) puts the corners at ±1 and ±0.5.
			size = size * 0.5f;
			m_CentrePos = centre;
			m_size = size;
			m_vertical = vertical;
			m_Orientation = orientation;

			GenerateVerts(m_Orientation);
		}
		
		public void GenerateVerts()
		{
			GenerateVerts(m_Orientation);
		}
		/// <summary>
		/// LookRotation turns the quad's local XY plane to face along orientation. A random spin is
		/// added about Z (within the quad plane) for flat decals and about Y for vertical ones.
		/// Each call picks a new angle.
		/// </summary>
		public void GenerateVerts(Vector3 orientation)
		{
			Quaternion q = Quaternion.LookRotation(orientation);
			
			Quaternion ry = Quaternion.identity;
			
			if(m_vertical)
			{
				ry = Quaternion.Euler(0,UnityEngine.Random.Range(0f,360f),0);
			}
			else
			{
				ry = Quaternion.Euler(0,0,UnityEngine.Random.Range(0f,360f));
			}
			
			Vector2 size = m_size;
			
			m_pos[0] = m_CentrePos + q *  ry  * new Vector3(-size.x,-size.y,0f); 
			m_pos[1] = m_CentrePos + q *  ry  * new Vector3(size.x,-size.y,0f) ; 
			m_pos[2] = m_CentrePos + q *  ry  * new Vector3(size.x,size.y,0f) ; 
			m_pos[3] = m_CentrePos + q *  ry  * new Vector3(-size.x,size.y,0f) ; 
			
					
		}
	}
	
	private List<Decal> m_Decals = new List<Decal>();
	
	private TexturePageLoader m_TexturePages;
	
	public Material m_mat;
	
	private bool m_Dirty = false;
	
	private Mesh m_Mesh;
	
	
	/// <summary>
	/// Buffers reused across rebuilds; they only grow, and only the first m_Count*4 entries
	/// (m_Count*6 for indices) reach the mesh.
	/// </summary>
	protected List<Vector3> m_Normals;
	protected List<Vector3> m_Vertices;
	protected List<int> m_TriIndices;
	protected List<Vector2> m_UVs;
	
	/// <summary>
	/// Starts as eUnknown; Update stores the latest season here, and the coroutine reads it again
	/// after its first frame.
	/// </summary>
	WeatherManager.Season m_Season = WeatherManager.Season.eUnknown;
	
	private int m_Count = 0;
	/// <summary>
	/// Frames left before generation starts.
	/// </summary>
	private int m_DelayFrames = 5;
	private bool m_SeasonGenerationActive = false;
	
	/// <summary>
	/// Looks up a texture's atlas rectangle; returns a zero vector when the name has no mapping.
	/// </summary>
	public Vector4 GetUVRange(string billboardTextureName)
	{
		TexturePageLoader.TextureMapping textureMapping = m_TexturePages.GetTextureMapping(billboardTextureName); 
		if(textureMapping == null)
		{
			return new Vector4(); // return zero vec
		}
		return textureMapping.m_UVRange;
	}
	
	/// <summary>
	/// Decal corners are in world space and drawn with this transform's matrix, so the transform is
	/// forced to the origin with no rotation.
	/// </summary>
	void Awake () 
	{
		// ensure we are at proper world pos
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
				
		if(s_DecalManager != null)
		{
			Jet.Debug.LogError("There should only be one DecalManager instance");
		}
		
		s_DecalManager = this;
		
		m_Normals = new List<Vector3>();
		m_Vertices = new List<Vector3>();
		m_UVs= new List<Vector2>();
		m_TriIndices = new List<int>();
		

		
		// The children act as location markers that GenerateSeasonalDecals finds by name and reads
		// for position, scale and rotation, so their renderers are hidden.
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		
		foreach(Renderer renderer in renderers)
		{
			renderer.enabled = false;
		}
	}
	

	
	public void AddDecal(Decal b)
	{
		m_Decals.Add(b);
		m_Dirty = true;
	}
	
	public void RemoveDecal(Decal b)
	{
		m_Decals.Remove(b);
		m_Dirty = true;
	}
	
	public void ClearDecals()
	{
		m_Decals.Clear();
		m_Dirty = true;
	}

	/// <summary>
	/// Runs as a coroutine, with m_SeasonGenerationActive true until it ends, so Update neither
	/// rebuilds the mesh nor starts another run. The old mesh keeps drawing until then.
	/// </summary>
	public IEnumerator GenerateSeasonalDecals()
	{
		m_SeasonGenerationActive = true;

		ClearDecals();
		
		int yieldCounter = 0;
		
		yield return null; // must wait atleast one frame for particle system to update in GetCurrentSeason()
		m_Season = WeatherManager.Instance().GetCurrentSeason();
			
		// lets put them in a square somewhere around the backpack!
		float DECAL_MIN_X = SettingsDatabase.Instance().GetFloatSetting("DECAL_MIN_X");
		float DECAL_MAX_X = SettingsDatabase.Instance().GetFloatSetting("DECAL_MAX_X");
		float DECAL_MIN_Z = SettingsDatabase.Instance().GetFloatSetting("DECAL_MIN_Z");
		float DECAL_MAX_Z = SettingsDatabase.Instance().GetFloatSetting("DECAL_MAX_Z");	
			  
		List<DecalDatabase.DecalData> decalDataList = DecalDatabase.Instance().GetDecalData();
			
		foreach(DecalDatabase.DecalData currentData in decalDataList)
		{
			
			int numReq = 0;
			
			switch(m_Season)
			{
			case WeatherManager.Season.eSpring:
				numReq = currentData.m_SpringCount;
				break;
			case WeatherManager.Season.eSummer:
				numReq = currentData.m_SummerCount;
				break;
			case WeatherManager.Season.eAutumn:
				numReq = currentData.m_AutumnCount;
				break;
			case WeatherManager.Season.eWinter:
				numReq = currentData.m_WinterCount;
				break;
			case WeatherManager.Season.eUnknown:
			default:
				Debug.LogError("Cant generate decals for unknown season");
				m_SeasonGenerationActive = false;
				// An unknown season ends the run with the list already cleared.
				yield break; // exit coroutine, dont throw exception, we are ok to continue
			}
			
			// Budget of rejected attempts per entry: after 1001 rejections the entry stops, even
			// if decals are still owed.
			int loopCatcher = 1000;
			float miny = -100.0f;
			float maxy = 1000.0f;
			Transform locationMarker = null;
			Vector3 locationSize = new Vector3();
			Vector3 locationOrigin = new Vector3();
			float locationYRot = 0; 
			// A null or empty location ID scatters over the DECAL_MIN/MAX rectangle; a named child
			// that can't be found skips the entry.
			if(currentData.m_LocationID != null)
			{
				if(currentData.m_LocationID != string.Empty)
				{
					locationMarker = this.gameObject.transform.FindChild(currentData.m_LocationID);
					if(null == locationMarker){
						continue;
					}
					locationSize = locationMarker.localScale;
					locationOrigin = locationMarker.position;
					locationYRot = locationMarker.localRotation.eulerAngles.y;

					// Marker scale.y sets the accepted height band: origin y 5 with scale y 2
					// accepts terrain from 3 to 7.
					miny = locationOrigin.y - locationSize.y;
					maxy = locationOrigin.y + locationSize.y;
					
					yield return null; // wait for next frame to ensure scale is set
				}
			}
			while(numReq > 0)
			{
				float x = UnityEngine.Random.Range(DECAL_MIN_X, DECAL_MAX_X);
				float z = UnityEngine.Random.Range(DECAL_MIN_Z, DECAL_MAX_Z);

				// standard foliage
				if(locationMarker != null)
				{
					float angle = UnityEngine.Random.Range(0f,360f); // pick random horizontal angle
					// A random point up to 0.5 units from the centre, in a random horizontal
					// direction, in the marker's local space.
					Vector3 pos = Quaternion.Euler(0,angle,0) * (new Vector3(UnityEngine.Random.Range(-0.5f,0.5f) ,0,0)); // pick random pos in local distance/direction

					// The Vector3 becomes a Vector4 with w of 0, so the matrix applies rotation
					// and scale but no translation; that is why the origin is added next. A marker
					// with a world scale of 4 spreads points up to 2 units out.
					pos = locationMarker.localToWorldMatrix * pos;// move into world space with parents rotation
					
					pos+= locationOrigin;// move to world origin
					
					x = pos.x;
					z = pos.z;
				}

				float testWidth = currentData.m_Size.x * 0.5f;
				Vector3 normal;
				float y = GameWorld.GetInstance().GetTerrainHeight(x,z,out normal);
				bool blocked = false;
				
				if(y > maxy || y < miny)
				{
					blocked = true;
				}

				// A threshold of 100 or more turns the slope test off. Otherwise, samples at ±half
				// width in x and ±0.1 in z must each be within m_SlopeThresh of the centre height.
				if(!blocked && currentData.m_SlopeThresh < 100)
				{
					float yu = GameWorld.GetInstance().GetTerrainHeight(x + testWidth,z + 0.1f);
					float yd = GameWorld.GetInstance().GetTerrainHeight(x - testWidth,z + 0.1f);
					float yl = GameWorld.GetInstance().GetTerrainHeight(x + testWidth,z - 0.1f);
					float yr = GameWorld.GetInstance().GetTerrainHeight(x - testWidth,z - 0.1f);					
					if(Mathf.Abs(y-yu) > currentData.m_SlopeThresh
					|| Mathf.Abs(y-yd) > currentData.m_SlopeThresh
					|| Mathf.Abs(y-yl) > currentData.m_SlopeThresh
					|| Mathf.Abs(y-yr) > currentData.m_SlopeThresh)
					{
						blocked = true;
					}
				}
				
				// Heights of 0.5 or below are rejected along with blocked spots, and each
				// rejection spends loopCatcher.
				if(y > 0.5f && !blocked)
				{
					numReq--;
					Vector3 facing = new Vector3(0,1,0);
					
					if(currentData.m_AllignWithTerrain)
					{
						facing = normal;
					}
					
					// Vertical decals ignore terrain alignment, face along world x and are raised
					// by half their height so the bottom edge sits on the ground.
					if(currentData.m_Vertival)
					{
						facing = new Vector3(1,0,0);
						
						y = y + (currentData.m_Size.y * 0.5f);
					}
					else
					{
						y = y + 0.01f; // fix z fighting
					}
					
					Decal newDecal = new Decal(new Vector3(x,y,z),currentData.m_Size,currentData.m_Image,facing,currentData.m_Vertival);
					AddDecal(newDecal);
					
					yieldCounter++;
					
					// Counts across all entries: the coroutine yields a frame after every 1001
					// placed decals.
					if(yieldCounter > 1000) // spread the work over several frames
					{
						yieldCounter = 0;
						yield return null; // give frames back temporarily
					}
				}
				else
				{
					loopCatcher--;
					
					if(loopCatcher < 0)
					{
						break;
					}
				}	
			}
		}

		m_SeasonGenerationActive = false;
	}

	// Use this for initialization
	void Start () 
	{
		m_TexturePages = GetComponent<TexturePageLoader>();
	}
	
	void OnDestroy()
	{
		s_DecalManager = null;
	}
	
	/// <summary>
	/// Packs each visible decal into slot m_Count, reusing list entries where the slot exists and
	/// appending otherwise. Triangle indices depend only on the slot number, so they are added once
	/// per new slot and stay valid on reuse. All normals point straight up. If there is no camera
	/// it returns early and leaves m_Count unchanged.
	/// </summary>
	public void UpdateDecalMeshData()
	{
		if(CameraController.GetInstance() == null)
		{
			return;
		}
		
		Camera camera = CameraController.GetInstance().GetCamera();
		
		if(camera == null)
		{
			return;
		}
		
		if(camera.transform == null)
		{
			return;
		}
		
		Vector3 cameraPos = camera.transform.position;

		
		float zoomRatio = CameraController.GetInstance().GetZoomRatio();

		m_Count = 0;
		
		Vector3 normal = new Vector3(0,1,0);
		

		
		foreach(Decal b in m_Decals)
		{
			if(b.m_Visible == false) // skip decals set to invisible
			{
				continue;
			}
			

			if(m_Count*4 < m_Vertices.Count)
			{
				m_Vertices[m_Count * 4 + 0] = b.m_pos[3];
			
				m_Vertices[m_Count * 4 + 1] = b.m_pos[2];
			
				m_Vertices[m_Count * 4 + 2] = b.m_pos[1];
			
				m_Vertices[m_Count * 4 + 3] = b.m_pos[0];
				
				m_UVs[m_Count * 4 + 0] = b.m_uvs[3];
			
				m_UVs[m_Count * 4 + 1] = b.m_uvs[2];
			
				m_UVs[m_Count * 4 + 2] = b.m_uvs[1];
			
				m_UVs[m_Count * 4 + 3] = b.m_uvs[0];
				
				m_Normals[m_Count * 4 + 0] = normal;

				m_Normals[m_Count * 4 + 1] = normal;

				m_Normals[m_Count * 4 + 2] = normal;

				m_Normals[m_Count * 4 + 3] = normal;
			}
			else
			{
				m_Vertices.Add(b.m_pos[3]);
			
				m_Vertices.Add(b.m_pos[2]);
			
				m_Vertices.Add(b.m_pos[1]);
			
				m_Vertices.Add(b.m_pos[0]);
				
				m_Normals.Add(normal);

				m_Normals.Add(normal);

				m_Normals.Add(normal);

				m_Normals.Add(normal);
				
				m_UVs.Add(b.m_uvs[3]);
			
				m_UVs.Add(b.m_uvs[2]);
			
				m_UVs.Add(b.m_uvs[1]);
			
				m_UVs.Add(b.m_uvs[0]);
					
				// Two triangles, 0-3-2 and 0-2-1, over the slot's four vertices.
				m_TriIndices.Add(m_Count * 4 + 0);
	            m_TriIndices.Add(m_Count * 4 + 3);
	            m_TriIndices.Add(m_Count * 4 + 2);
				
	            m_TriIndices.Add(m_Count * 4 + 0);
	            m_TriIndices.Add(m_Count * 4 + 2);
	            m_TriIndices.Add(m_Count * 4 + 1);
				
			}
			
			m_Count ++;
		}
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		// if game is stil initialising, wait
		if(GameWorld.GetInstance() == null)
		{
			// Each waiting condition resets the countdown to 3, so generation starts on the third
			// frame in a row where all conditions pass.
			m_DelayFrames = 3;
			return;
		}
		
		// wait for all texture pages to load
		if(m_TexturePages.AreAnyTexturePagesLoaded() == false)
		{
			// Loading is requested every frame until any page reports loaded.
			m_TexturePages.LoadTexturePages();
			m_DelayFrames = 3;
			return;
		}

		// Check state to see if it changed since last time
		if(m_Season != WeatherManager.Instance().GetCurrentSeason() )
		{
			m_Season = WeatherManager.Instance().GetCurrentSeason();
			m_DelayFrames = 3; // recalc following delay
			return;
		}

		if(m_SeasonGenerationActive)
		{
			// coroutine editing decals, wait while active
			return;
		}
		
		//decrement delay frames
		if(m_DelayFrames > 0)
		{
			m_DelayFrames--;
			
			// Once the countdown reaches 0 it stays there, so generation runs once per reset.
			if(m_DelayFrames <= 0)
			{
				StartCoroutine(GenerateSeasonalDecals());
				m_SeasonGenerationActive = true; // avoid  race condition with time code
				return;
			}
		}
	
		// Rebuilds only when the list changed and a camera exists; the material is taken from the
		// first texture page on each rebuild.
		if(m_Dirty && CameraController.GetInstance() != null && CameraController.GetInstance().GetCamera() != null)
		{
			if(m_Mesh == null)
			{
				m_Mesh = new Mesh();
			}
			
			UpdateDecalMeshData();
			
			m_Mesh.Clear();

			m_mat = m_TexturePages.GetFirstTexturePage().m_Material;
			
			// Only the first m_Count slots are used; buffer entries left over from an earlier,
			// larger set are ignored.
			m_Mesh.vertices = m_Vertices.GetRange(0,m_Count*4).ToArray();

			m_Mesh.normals = m_Normals.GetRange(0,m_Count*4).ToArray();

			m_Mesh.uv = m_UVs.GetRange(0,m_Count*4).ToArray();
			
			m_Mesh.triangles = m_TriIndices.GetRange(0,m_Count*6).ToArray();
			
			m_Dirty = false;
		}
		
		if(m_Mesh != null && m_mat != null)
		{
			// Issued every frame, because Graphics.DrawMesh draws for one frame only.
			Graphics.DrawMesh(m_Mesh, transform.localToWorldMatrix, m_mat, gameObject.layer);
		}
		
	}
}
