using System.Collections.Generic;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// Collects the textured quads the SVG entities submit while they render, each with the clip
	/// rectangle in force when it was submitted, and hands them to the engine in batches, one mesh
	/// per run of sprites sharing a material, when the queue is flushed (once a frame, and
	/// whenever text needs the queue empty first).
	///
	/// Sprite corners are in SVG canvas units, centred on the canvas; the clip rectangle is in the
	/// -1..1 space SVGEntity.ApplyClip produces. A sprite wholly outside its clip is dropped.
	/// </summary>
	public class SDSSpriteRenderer
	{
		/// <summary>
		/// One quad: four corners in the order top-left, top-right, bottom-left, bottom-right, the
		/// texture corners for the first and last of them, a tint and a material. The setters copy
		/// what they are given, so callers may reuse their arrays.
		/// </summary>
		public class Sprite
		{
			private Vector3[] m_Verts = new Vector3[4];
			private Vector2[] m_UV = new Vector2[] { new Vector2(0, 0), new Vector2(1, 1) };
			private Color m_Color = Color.white;
			private Material m_Material = null;

			public void SetColor(Color colour)
			{
				m_Color = colour;
			}

			/// <summary>
			/// uv[0] belongs to the first corner and uv[1] to the last; the other two corners take
			/// one coordinate from each.
			/// </summary>
			public void SetTextureUV(Vector2[] uv)
			{
				m_UV[0] = uv[0];
				m_UV[1] = uv[1];
			}

			public void SetVerts(Vector3[] verts)
			{
				for (int i = 0; i < 4; i++)
				{
					m_Verts[i] = verts[i];
				}
			}

			public void SetMaterial(Material material)
			{
				m_Material = material;
			}

			public Material GetMaterial()
			{
				return m_Material;
			}

			public Vector3 GetVert(int i)
			{
				return m_Verts[i];
			}

			public Vector2 GetUV(int i)
			{
				// Corner 1 takes u from the last corner, corner 2 takes v from it.
				switch (i)
				{
				case 0: return m_UV[0];
				case 1: return new Vector2(m_UV[1].x, m_UV[0].y);
				case 2: return new Vector2(m_UV[0].x, m_UV[1].y);
				default: return m_UV[1];
				}
			}

			public Color GetColor()
			{
				return m_Color;
			}
		}

		private struct QueuedSprite
		{
			public Sprite m_Sprite;
			public Vector4 m_Clip;
		}

		/// <summary>
		/// The clip in force when nothing has been pushed: wider than the whole screen.
		/// </summary>
		private static readonly Vector4 NO_CLIP = new Vector4(-2, -2, 2, 2);

		private List<QueuedSprite> m_Queue = new List<QueuedSprite>();
		private Vector4 m_Clip = NO_CLIP;

		private List<Mesh> m_Meshes = new List<Mesh>();

		private List<Vector3> m_Vertices = new List<Vector3>();
		private List<Vector2> m_UVs = new List<Vector2>();
		private List<Color> m_Colours = new List<Color>();
		private List<int> m_Triangles = new List<int>();

		public SDSSpriteRenderer()
		{
		}

		public void SubmitSprite(Sprite sprite)
		{
			QueuedSprite queued;
			queued.m_Sprite = sprite;
			queued.m_Clip = m_Clip;
			m_Queue.Add(queued);
		}

		/// <summary>
		/// Sets the clip rectangle (minX, minY, maxX, maxY) for the sprites submitted after it.
		/// </summary>
		public void ApplyClip(Vector4 clip)
		{
			m_Clip = clip;
		}

		public void FlushQueuedSprites()
		{
			if (m_Queue.Count == 0)
			{
				return;
			}

			Vector2 canvas = MenuRoot.Instance().GetCanvasSize();
			float screenRatio = (float)Screen.height / (float)Screen.width;
			float xRatio = screenRatio / (canvas.y / canvas.x);
			Vector2 toClip = new Vector2(2.0f / canvas.x * xRatio, 2.0f / canvas.y);

			int meshIndex = 0;
			Material batchMaterial = null;
			for (int i = 0; i < m_Queue.Count; i++)
			{
				QueuedSprite queued = m_Queue[i];
				if (IsClippedAway(queued, toClip))
				{
					continue;
				}

				Material material = queued.m_Sprite.GetMaterial();
				if (m_Vertices.Count > 0 && material != batchMaterial)
				{
					DrawBatch(meshIndex++, batchMaterial);
				}
				batchMaterial = material;

				int first = m_Vertices.Count;
				for (int c = 0; c < 4; c++)
				{
					m_Vertices.Add(queued.m_Sprite.GetVert(c));
					m_UVs.Add(queued.m_Sprite.GetUV(c));
					m_Colours.Add(queued.m_Sprite.GetColor());
				}
				m_Triangles.Add(first);
				m_Triangles.Add(first + 1);
				m_Triangles.Add(first + 2);
				m_Triangles.Add(first + 2);
				m_Triangles.Add(first + 1);
				m_Triangles.Add(first + 3);
			}

			if (m_Vertices.Count > 0)
			{
				DrawBatch(meshIndex, batchMaterial);
			}

			m_Queue.Clear();
		}

		private bool IsClippedAway(QueuedSprite queued, Vector2 toClip)
		{
			float minX = float.MaxValue, minY = float.MaxValue;
			float maxX = float.MinValue, maxY = float.MinValue;
			for (int c = 0; c < 4; c++)
			{
				Vector3 v = queued.m_Sprite.GetVert(c);
				float x = v.x * toClip.x;
				float y = v.y * toClip.y;
				minX = Mathf.Min(minX, x);
				minY = Mathf.Min(minY, y);
				maxX = Mathf.Max(maxX, x);
				maxY = Mathf.Max(maxY, y);
			}

			Vector4 clip = queued.m_Clip;
			return maxX < clip.x || minX > clip.z || maxY < clip.y || minY > clip.w;
		}

		private void DrawBatch(int meshIndex, Material material)
		{
			while (m_Meshes.Count <= meshIndex)
			{
				m_Meshes.Add(new Mesh());
			}

			Mesh mesh = m_Meshes[meshIndex];
			mesh.Clear();
			mesh.vertices = m_Vertices.ToArray();
			mesh.uv = m_UVs.ToArray();
			mesh.colors = m_Colours.ToArray();
			mesh.triangles = m_Triangles.ToArray();

			Graphics.DrawMesh(mesh, Matrix4x4.identity, material, 0);

			m_Vertices.Clear();
			m_UVs.Clear();
			m_Colours.Clear();
			m_Triangles.Clear();
		}
	}
}
