/*
 * Batches every registered billboard quad into one dynamic mesh and draws it each frame with the
 * material of the first texture page. A single manager instance is reached through the static
 * field. Billboard objects read their UV sub-rectangle from it when they are built, and are then
 * added to its list. Each Update first waits for texture pages. It then ages and animates each
 * billboard, turns some toward the camera and drops expired ones. Finally it copies the visible
 * quads into shared vertex, UV, colour and index lists, which are sliced into one of two
 * alternating meshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BillboadManager : MonoBehaviour
{
	public static BillboadManager s_BillboadManager;

	private TexturePageLoader m_TexturePages;
	private Material m_mat;
	
	protected Mesh m_Mesh;
	/// <summary>
	/// Number of meshes cycled by Update, so the mesh filled in one frame is not the one filled in
	/// the frame before.
	/// </summary>
	const int c_NumMeshBuffers = 2;

	private List<Mesh> m_Meshes = new List<Mesh>();
	private int m_currentMesh = 0;
	
	
	/// <summary>
	/// Shared buffers with four entries per quad slot in the vertex, UV and colour lists and six in
	/// the index list. They only grow; slots beyond m_Count quads keep stale data and are cut off
	/// by the GetRange calls in Update.
	/// </summary>
	protected List<Vector3> m_Vertices;
	protected List<int> m_TriIndices;
	protected List<Vector2> m_UVs;
	protected List<Color> m_VColour;
	/// <summary>
	/// Number of visible quads written by the last completed UpdateBillboardMeshData pass.
	/// </summary>
	private int m_Count;
	
	/// <summary>
	/// One textured quad with a lifetime, optional sprite-sheet animation and corner data that the
	/// manager copies into the batched mesh each frame.
	/// </summary>
	public class Billboard
	{
		/// <summary>
		/// World-space corners ordered bottom-left, bottom-right, top-right, top-left in the quad's
		/// local plane, matched index for index by m_uvs and m_VColour.
		/// </summary>
		public Vector3[] m_pos = new Vector3[4];
		public bool m_Visible = true;
		public Vector2[] m_uvs = new Vector2[4];
		public Color[] m_VColour = new Color[4];
		public float m_LifeTime = 1.0f;
		public float m_LifeSpan = 1.0f;
		private Quaternion m_OrientationQuat;
		private bool m_UseOrientationQuat;
		private List<Vector2[]> m_UVFrames;
		private int m_NumUVFrames;
		private int m_NumFramesX = 1;
		private int m_NumFramesY = 1;
		public bool m_Looping;
		public bool m_CanMove;
		public bool m_AutoBillboard;
		public Color m_Colour = Color.white;
		public Vector3 m_CentrePos;
		public Vector2 m_size; // half size vector
		private Vector3 m_Orientation;
		public float m_yAxisDirectionScale = 1.0f;
		public bool m_AllowZoomScale = true;
		/// <summary>
		/// Extra scale multiplier that the manager raises by 2.5 per second until it reaches 1; at
		/// the default of 1 there is no growth.
		/// </summary>
		public float m_SpawnScaleAnim = 1.0f;
		/// <summary>
		/// Only x and y are read, as the Lerp ends picked by the camera zoom ratio.
		/// </summary>
		public Vector3 m_BillboardZoomScale = new Vector2(1.0f, 2.0f); // x min scale, y max scale.

		/// <summary>
		/// Sub-rectangle of the texture page: x,y is the minimum UV corner and z,w are the width
		/// and height.
		/// </summary>
		private Vector4 m_uvRange = new Vector4();


		public Billboard(Vector3 centre, Vector2 size, 
			string texture,
			float lifeTime,
			int numFramesX,
			int numFramesY,
			Vector3 orientation,
			bool looping,
			Color colour)
		{
			m_Colour = colour;
			// Requires the manager singleton to exist with its texture loader already fetched in
			// Start; an unknown texture name yields an all-zero range.
			m_uvRange = BillboadManager.s_BillboadManager.GetUVRange(texture);

				m_uvs[0] = new Vector2(m_uvRange.x, m_uvRange.y );
				m_uvs[1] = new Vector2(m_uvRange.x + m_uvRange.z, m_uvRange.y);
				m_uvs[2] = new Vector2(m_uvRange.x + m_uvRange.z, m_uvRange.y + m_uvRange.w);
				m_uvs[3] = new Vector2(m_uvRange.x, m_uvRange.y + m_uvRange.w);
							
			// The stored size is a half extent, so a 2 by 1 size puts the corners at ±1 and ±0.5
			// from the centre.
			size *= 0.5f;
			m_CentrePos = centre;
			m_size = size;
			m_Orientation = orientation;
			GenerateVerts(m_Orientation, 1.0f);
		
			m_LifeTime = lifeTime;
			m_LifeSpan = lifeTime;
			
			
			m_NumFramesX = numFramesX;
			m_NumFramesY = numFramesY;
			
			m_Looping = looping;
				
			// Frames must be built after the frame counts and m_uvRange are set, and before
			// GenerateUVs picks one of them.
			BuildUVFrames();
			GenerateUVs();
		}

		/// <summary>
		/// Once set, the quaternion replaces the orientation vector in every later GenerateVerts
		/// call, including the camera-facing path in the manager.
		/// </summary>
		public void OverrideOrientation(Quaternion orient)
		{
			m_OrientationQuat = orient;
			m_UseOrientationQuat = true;
		}

		public void GenerateVerts()
		{
			GenerateVerts(m_Orientation, 1.0f);
		}
		
		/// <summary>
		/// Rotates the four half-size offsets in the local XY plane so the plane faces along the
		/// given orientation, then adds the centre. It also copies m_Colour into all four vertex
		/// colours, so a colour change shows on the next call.
		/// </summary>
		public void GenerateVerts(Vector3 orientation, float scaleMod)
		{
			Quaternion look;
			if(m_UseOrientationQuat)
			{
				look = m_OrientationQuat;
			}
			else
			{
				look = Quaternion.LookRotation(orientation);
			} 
			
			Vector2 size = m_size * scaleMod;
			
			m_pos[0] = m_CentrePos + look * new Vector3(-size.x, -size.y, 0);
			m_pos[1] = m_CentrePos + look * new Vector3(size.x, -size.y, 0);
			m_pos[2] = m_CentrePos + look * new Vector3(size.x, size.y, 0);
			m_pos[3] = m_CentrePos + look * new Vector3(-size.x, size.y, 0);
			m_VColour[0] = m_Colour;
			m_VColour[1] = m_Colour;
			m_VColour[2] = m_Colour;
			m_VColour[3] = m_Colour;
		}
		
	
		
		/// <summary>
		/// Projects the corners to screen space and tests the point against their bounding
		/// rectangle, so a rotated quad is hit anywhere in its screen-aligned bounds; points
		/// exactly on the edge count as misses.
		/// </summary>
		public bool HitTest(Vector2 screenPos, Camera cam)
		{
			Vector2 min;
			Vector2 max;
			min = cam.WorldToScreenPoint(m_pos[0]);
			max = cam.WorldToScreenPoint(m_pos[0]);
			
			for(int i = 1; i < m_pos.Length; ++i)
			{
				Vector2 screenP = cam.WorldToScreenPoint(m_pos[i]);
				
				if(screenP.x < min.x)
				{
					min.x = screenP.x;
				}
				if(screenP.x > max.x)
				{
					max.x = screenP.x;
				}				
				if(screenP.y < min.y)
				{
					min.y = screenP.y;
				}
				if(screenP.y > max.y)
				{
					max.y = screenP.y;
				}				
			}
			
			
			if( screenPos.x > min.x && screenPos.y > min.y && screenPos.x < max.x && screenPos.y < max.y)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Picks the sprite-sheet frame from elapsed time. Example: a 1 s lifespan with 4x2 frames
		/// gives 8 frames of 0.125 s each; with 0.6 s left, elapsed is 0.4 and frame 3 is used.
		/// </summary>
		public void GenerateUVs()
		{
			if(m_NumFramesX <= 1 && m_NumFramesY <= 1)
			{
				// single frame
				return;
			}
			
			float framePeriod = m_LifeSpan / m_NumUVFrames;
			
			float timeElapsed = m_LifeSpan - m_LifeTime;
			
			// Once lifetime goes negative, elapsed is clamped to the lifespan. That yields an
			// index equal to the frame count, which falls back to frame 0 below.
			if(timeElapsed > m_LifeSpan)
			{
				timeElapsed = m_LifeSpan;
			}
			
			int FrameIndex = Mathf.FloorToInt(timeElapsed / framePeriod);
			
			if(FrameIndex >= m_UVFrames.Count)
			{
				FrameIndex = 0;
			}
			
			Vector2[] uvSet = m_UVFrames[FrameIndex];
			
			// Each frame stores only its minimum and maximum corners, so all four corners are
			// rebuilt here in the same order as m_pos.
			m_uvs[0] = new Vector2(uvSet[0].x, uvSet[0].y);
			m_uvs[1] = new Vector2(uvSet[1].x, uvSet[0].y);
			m_uvs[2] = new Vector2(uvSet[1].x, uvSet[1].y);
			m_uvs[3] = new Vector2(uvSet[0].x, uvSet[1].y);
		}
		
		/// <summary>
		/// Splits the UV range into a grid of frames, taken row by row from the highest V row
		/// downward and left to right within a row. Example: range (0,0,1,1) with 2x2 frames gives
		/// 0.5 cells, and frame 0 spans (0,0.5) to (0.5,1).
		/// </summary>
		private void BuildUVFrames()
		{
			if(m_NumFramesX <= 1 && m_NumFramesY <= 1)
			{
				// single frame
				return;
			}
			
			m_UVFrames = new List<Vector2[]>();
			
			float fX = 1.0f / (float)(m_NumFramesX);
			float fY = 1.0f / (float)(m_NumFramesY);
			
			// frame bottom left is [0][0] in the sheet.
			
			Vector2 UVMin = new Vector2(m_uvRange.x, m_uvRange.y);
			// This holds the range width and height, not a corner, so UVDist is the size of one
			// frame cell.
			Vector2 UVMax = new Vector2(m_uvRange.z, m_uvRange.w);
			
			Vector2 UVDist = new Vector2(UVMax.x * fX, UVMax.y * fY);
			
			
			for(float y = m_NumFramesY - 1; y >= 0; y-- )
			{
				float YMin = UVMin.y + UVDist.y * y;
				for(float x = 0; x < m_NumFramesX; x++ )
				{
					float XMin = UVMin.x + UVDist.x * x;
					
					Vector2 minUV = new Vector2(XMin, YMin);
					
					m_UVFrames.Add(new Vector2[]{
						minUV,
						minUV + UVDist
					});
				}
			}
			
			m_NumUVFrames = m_UVFrames.Count;
			
			
		}
		
		/// <summary>
		/// Stores the value directly as the half extent, unlike the constructor, which halves its
		/// size; it takes effect on the next GenerateVerts.
		/// </summary>
		public void SetSize(Vector2 size)
		{
			m_size = size;
		}
		
		
	}
	
	/// <summary>
	/// Every live billboard in insertion order. UpdateBillboardMeshData walks it backwards so that
	/// RemoveAt does not skip entries.
	/// </summary>
	private List<Billboard> m_Billboards = new List<Billboard>(200);

	public Vector4 GetUVRange(string billboardTextureName)
	{
		TexturePageLoader.TextureMapping TM = m_TexturePages.GetTextureMapping(billboardTextureName);
		
		if(TM == null)
		{
			return(new Vector4());
		}
		
		return TM.m_UVRange;
	}

	void Awake()
	{
		// A second instance only logs an error, then replaces the static reference.
		if (s_BillboadManager!=null)
		{
			Jet.Debug.LogError( "There should only be one BillboadManager instance" );
		}
		
		s_BillboadManager=this;
		
		
		// Quad corners are already in world space, so an identity transform keeps
		// localToWorldMatrix in DrawMesh from moving them.
		transform.position = Vector3.zero; // forced to world origin.
		transform.rotation = Quaternion.identity;
	
		m_VColour = new List<Color>();
		m_Vertices = new List<Vector3>();
		m_UVs = new List<Vector2>();
		m_TriIndices = new List<int>();
	}
	
	public Billboard AddBillboard(Billboard b)
	{
		m_Billboards.Add(b);
		return b;
	}
	
	public void RemoveBillboard(Billboard b)
	{
		m_Billboards.Remove(b);
	}
	
	// Use this for initialization
	void Start() 
	{
		// GetUVRange depends on this field, so billboards must be constructed after this runs. The
		// loader must also sit on the same GameObject.
		m_TexturePages = GetComponent<TexturePageLoader>();
	}
	
	void OnDestroy()
	{
		s_BillboadManager = null;
	}
	
	/// <summary>
	/// Advances every billboard by one frame and rebuilds the shared buffers. With no camera it
	/// returns before touching either, leaving the previous buffers and m_Count as they were.
	/// </summary>
	public void UpdateBillboardMeshData()
	{
		// null camera
		if(CameraController.GetInstance() == null)
		{
			return;
		}
		Camera cam = CameraController.GetInstance().GetCamera();
		if(cam == null)
		{
			return;
		}
		if(cam.transform == null)
		{
			return;
		}
		Vector3 camPos = cam.transform.position;
		float zoodRatio = CameraController.GetInstance().GetZoomRatio();

		for(int i = m_Billboards.Count - 1; i >= 0 ; --i ) 
		{
			Billboard b = m_Billboards[i];
			
			b.m_LifeTime -= Time.deltaTime;
			
			b.GenerateUVs();

			if(b.m_SpawnScaleAnim < 1.0f)
			{
				// At 2.5 per second, a billboard starting at 0 reaches full size after 0.4 s.
				b.m_SpawnScaleAnim += Time.deltaTime * 2.5f;
				if(b.m_SpawnScaleAnim > 1.0f)
				{
					b.m_SpawnScaleAnim = 1.0f;
				}
			}
			
			if(b.m_AutoBillboard)
			{
				// Points the quad's normal at the camera. Scaling y flattens the tilt; at 0 the
				// quad stays upright.
				Vector3 normal = (camPos - b.m_CentrePos).normalized;
				normal.y *= b.m_yAxisDirectionScale;
				if(b.m_AllowZoomScale)
				{
					// Example: a zoom scale of (1,2) at ratio 0.5 gives 1.5 times the half size.
					float sizeMod = Mathf.Lerp(b.m_BillboardZoomScale.x, b.m_BillboardZoomScale.y, zoodRatio);
					b.GenerateVerts(normal, sizeMod * b.m_SpawnScaleAnim);
				}
				else
				{
					b.GenerateVerts(normal, b.m_SpawnScaleAnim);
				}
			}
			else if(b.m_CanMove)
			{
				// Movable billboards that do not face the camera keep their stored orientation at
				// scale 1, so the spawn and zoom scales do not apply to them.
				b.GenerateVerts();
			}
			
			// Expiry is checked after the UV and vertex updates, so an expiring billboard is still
			// drawn this frame with frame 0.
			if( b.m_LifeTime < 0 )
			{
				if(b.m_Looping)
				{
					b.m_LifeTime = b.m_LifeSpan;
				}
				else
				{
					m_Billboards.RemoveAt(i);
				}
			}
		}
		
		
		// Visible billboards fill consecutive slots; invisible ones take no slot.
		m_Count = 0;
		
		foreach(Billboard b in m_Billboards)
		{
			if(!b.m_Visible)
			{
				continue;
			}

			// An existing slot is overwritten in place. Its triangle indices were added when the
			// slot was created and depend only on the slot number, so they stay valid.
			if(m_Count*4 < m_Vertices.Count)
			{
				// Corners are written in reverse, so slot vertex 0 is the quad's top-left corner.
				m_Vertices[(m_Count*4)+0] = b.m_pos[3];
				m_Vertices[(m_Count*4)+1] = b.m_pos[2];
				m_Vertices[(m_Count*4)+2] = b.m_pos[1];
				m_Vertices[(m_Count*4)+3] = b.m_pos[0];

				m_UVs[(m_Count*4)+0] = b.m_uvs[3];
				m_UVs[(m_Count*4)+1] = b.m_uvs[2];
				m_UVs[(m_Count*4)+2] = b.m_uvs[1];
				m_UVs[(m_Count*4)+3] = b.m_uvs[0];

				// colour
				m_VColour[(m_Count*4)+0] = b.m_VColour[3];
				m_VColour[(m_Count*4)+1] = b.m_VColour[2];
				m_VColour[(m_Count*4)+2] = b.m_VColour[1];
				m_VColour[(m_Count*4)+3] = b.m_VColour[0];				
			}
			
			else
			{
			
				// vertices
				m_Vertices.Add(b.m_pos[3]);
				m_Vertices.Add(b.m_pos[2]);
				m_Vertices.Add(b.m_pos[1]);
				m_Vertices.Add(b.m_pos[0]);
			
	
				//  UVs
				m_UVs.Add(b.m_uvs[3]);				
				m_UVs.Add(b.m_uvs[2]);
				m_UVs.Add(b.m_uvs[1]);
				m_UVs.Add(b.m_uvs[0]);

				// colour
				m_VColour.Add(b.m_VColour[3]);
				m_VColour.Add(b.m_VColour[2]);
				m_VColour.Add(b.m_VColour[1]);
				m_VColour.Add(b.m_VColour[0]);

				
				//	tri verts
				m_TriIndices.Add((m_Count*4)+0);
				m_TriIndices.Add((m_Count*4)+3);
				m_TriIndices.Add((m_Count*4)+2);
				m_TriIndices.Add((m_Count*4)+0);
				m_TriIndices.Add((m_Count*4)+2);
				m_TriIndices.Add((m_Count*4)+1);
			}
			
			m_Count++;
		}
	
	}
	
	
	// Update is called once per frame
	void Update() 
	{
		if(!m_TexturePages.AreAnyTexturePagesLoaded())
		{
			m_TexturePages.LoadTexturePages();
			return;
		}

		// Both meshes are created on the first frame after texture pages load.
		if(m_Meshes.Count < c_NumMeshBuffers)
		{
			while(m_Meshes.Count < 2)
			{
				m_Meshes.Add(new Mesh());
			}
			
		}
		// The first frame uses mesh 0, the next mesh 1, then mesh 0 again.
		m_Mesh = m_Meshes[m_currentMesh];
		m_currentMesh++;
		if(m_currentMesh >= m_Meshes.Count)
		{
			m_currentMesh = 0;
		}
		
		// create a mesh
		UpdateBillboardMeshData();		
		
		
		// Clearing first stops the new vertex arrays from clashing with the old triangle list when
		// the quad count shrinks.
		m_Mesh.Clear();
		m_mat = m_TexturePages.GetFirstTexturePage().m_Material;

		// Only the first m_Count quads are taken; later entries are left over from frames that had
		// more visible billboards.
		m_Mesh.vertices = m_Vertices.GetRange(0, m_Count * 4).ToArray();
		m_Mesh.colors = m_VColour.GetRange(0, m_Count * 4).ToArray();
		m_Mesh.uv = m_UVs.GetRange(0, m_Count * 4).ToArray();
		m_Mesh.triangles = m_TriIndices.GetRange(0, m_Count * 6).ToArray();
		
		Graphics.DrawMesh(m_Mesh, transform.localToWorldMatrix, m_mat, gameObject.layer);

	}
}
