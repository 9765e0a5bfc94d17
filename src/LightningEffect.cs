/*
 * Draws procedural lightning bolts as one triangle mesh that is rebuilt every frame. While the
 * weather calls for lightning, Update runs bursts every few seconds: the effect moves to the
 * terrain under a random screen point, turns toward the camera, flashes the sky, shakes the
 * camera, plays delayed thunder and then fires a few strikes. Each strike is a jagged polyline
 * made by repeated midpoint displacement and turned into quads, and it is stored with its forks as
 * short-lived sections. UpdateMeshData ages the sections, drops expired ones and packs the rest
 * into shared vertex lists, which Update copies into the mesh and draws with this transform.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightningEffect : MonoBehaviour 
{
    /// <summary>
    /// Size of the ring of meshes that Update cycles through; with 1, the same mesh is rewritten
    /// every frame.
    /// </summary>
    private const int c_NumMeshBuffers = 1;
    
    /// <summary>
    /// One bolt or fork: non-indexed triangle vertices and UVs in local space, its remaining
    /// lifetime in seconds and its peak opacity.
    /// </summary>
    public class LightningSection
    {
        public Color m_Colour = new Color(1f, 1f, 1f, 1f);
        public List<Vector3> m_pos = new List<Vector3>();
        public List<Vector2> m_uvs = new List<Vector2>();
        public float m_TimeLeft = 0.3f;
        public float m_Opacity = 1f;
    }
    
    public Material m_Material;
    public Mesh m_Mesh;
    private int m_currentMesh = 0;
    private List<Mesh> m_Meshes = new List<Mesh>();

    /// <summary>
    /// These lists are reused across frames. They grow to the largest vertex count seen and never
    /// shrink, and m_VertexCount marks how much of them is current.
    /// </summary>
    private List<Vector3> m_Vertices;
	private List<int> m_TriIndices;
	private List<Vector2> m_UVs;
    private List<Color> m_Color;
    private int m_VertexCount = 0;
    
    /// <summary>
    /// With these starting values, up to five strikes fire in the first moments, before the first
    /// burst at 5 s.
    /// </summary>
    private int m_numStrikes = 5;
    private float m_Timer = 0f;
    private float m_BurstTimer = 5f;
   
    private List<LightningSection> m_LightningSections = new List<LightningSection>(200);
    
    private void Awake()
    {
        m_Vertices = new List<Vector3>();
		m_UVs = new List<Vector2>();
		m_TriIndices = new List<int>();
		m_Color = new List<Color>();
    }
    
    private void Start()
    {
    }

    private void OnDestroy()
    {
    }
    
    /// <summary>
    /// Example with numDivisions 4: the points go 2 → 3 → 5 → 9 → 17, giving 16 segments. The
    /// displacement cap starts at 20% of the bolt length and halves on each pass.
    /// </summary>
    public LightningSection AddLightning(Vector3 startPos, Vector3 endPos, int numForks, float currentOpacity, int numDivisions = 4, float width = 0.25f)
    {
        List<Vector3> positions = new List<Vector3>();
        positions.Add(startPos);
        positions.Add(endPos);

        // Displacement runs perpendicular to the bolt within the local XY plane, so the whole bolt
        // stays flat in that plane.
        Vector3 dir = Vector3.Cross(new Vector3(0f, 0f, 1f), (endPos - startPos).normalized);

        float dist = (endPos - startPos).magnitude;
        float dispMax = dist * 0.2f;

        for (int i = 0; i < numDivisions; i++)
        {
            positions = AddMiddPointDisplacements(dispMax, positions, dir);
            dispMax *= 0.5f;
        }

        LightningSection lsection = new LightningSection();
        lsection.m_Opacity = currentOpacity;
        lsection.m_TimeLeft = Random.Range(0.1f, 0.3f);

        Vector3 v0 = new Vector3();
        Vector3 v1 = new Vector3();
        Vector3 v2 = new Vector3();
        Vector3 v3 = new Vector3();

        Vector2 uv0 = new Vector2(0f, 1f);
        Vector2 uv1 = new Vector2(0f, 0f);
        Vector2 uv2 = new Vector2(1f, 1f);
        Vector2 uv3 = new Vector2(1f, 0f);

        // Each segment becomes a quad made of triangles (v0,v2,v1) and (v2,v3,v1). The next quad
        // starts from this quad's far edge, so the joints have no gaps.
        for (int i = 0; i < positions.Count - 1; i++)
        {
            Vector3 widthDir = Vector3.Cross(new Vector3(0f, 0f, 1f), positions[i + 1] - positions[i]);
            widthDir = widthDir.normalized * width;

            if (i == 0)
            {
                // The start edge spans width in total, interior joints span twice width, and the
                // last end is halved back to width; a 0.25 bolt is therefore 0.25 wide at both
                // ends and 0.5 wide at its joints.
                v0 = positions[i] + widthDir * 0.5f;
                v1 = positions[i] - widthDir * 0.5f;
            }
            else
            {
                v0 = v2;
                v1 = v3;
            }

            if (i == positions.Count - 2)
            {
                widthDir *= 0.5f;
            }

            v2 = positions[i + 1] + widthDir;
            v3 = positions[i + 1] - widthDir;

            lsection.m_pos.Add(v0);
            lsection.m_pos.Add(v2);

            lsection.m_pos.Add(v1);
            lsection.m_pos.Add(v2);
            lsection.m_pos.Add(v3);

            lsection.m_pos.Add(v1);

            // U runs from 0 to 1 along every segment and V runs across it, so the texture repeats
            // once per segment.
            lsection.m_uvs.Add(uv0);
            lsection.m_uvs.Add(uv2);

            lsection.m_uvs.Add(uv1);
            lsection.m_uvs.Add(uv2);
            lsection.m_uvs.Add(uv3);

            lsection.m_uvs.Add(uv1);
        }
        
        // The parent is added before its forks, and each fork call appends itself to the same
        // list.
        m_LightningSections.Add(lsection);

        if (numForks > 0)
        {
            float forkOpacity = currentOpacity * 0.7f;
            for (int i = 0; i < numForks; i++)
            {
                // Integer Random.Range excludes the maximum, so forkIdx + 1 is always a valid
                // index. With 17 points, forks start at indices 4 to 14, which skips the first
                // quarter of the bolt.
                int forkIdx = Random.Range(positions.Count / 4, positions.Count - 2);
                Vector3 forkSectionStart = positions[forkIdx];

                // The fork direction is blended 70% of the way from the perpendicular toward the
                // local segment direction. Its length is a quarter of the parent's length, then
                // scaled by a random factor of 1 to 2.
                Vector3 forkDir = Vector3.Lerp(dir, (positions[forkIdx + 1] - forkSectionStart).normalized, 0.7f) * (dist * 0.25f);
                // Forks get no forks of their own, half the divisions, half the width and 70% of
                // the opacity. They share the parent's lifetime, so they vanish with it.
                LightningSection forkSection = AddLightning(forkSectionStart, forkSectionStart + forkDir * Random.Range(1f, 2f), 0, forkOpacity, numDivisions / 2, width * 0.5f);
                forkSection.m_TimeLeft = lsection.m_TimeLeft;
            }
        }
        return lsection;
    }

    /// <summary>
    /// Doubles the segment count: it keeps the first point, then emits each segment's displaced
    /// midpoint followed by the segment's end.
    /// </summary>
    public List<Vector3> AddMiddPointDisplacements(float maxDisp, List<Vector3> positions, Vector3 dir)
    {
        List<Vector3> newpositions = new List<Vector3>();

        for (int i = 0; i < positions.Count - 1; i++)
        {
            Vector3 middlepos = Vector3.Lerp(positions[i + 1], positions[i], 0.5f);

            // The cap only ever tightens. Once a short segment lowers maxDisp to a quarter of its
            // length, every later segment in this pass keeps the lower cap.
            maxDisp = Mathf.Min(maxDisp, (positions[i + 1] - positions[i]).magnitude * 0.25f);
            middlepos += dir * (maxDisp * Random.Range(-1f, 1f));

            if (i == 0)
            {
                newpositions.Add(positions[i]);
            }

            newpositions.Add(middlepos);
            newpositions.Add(positions[i + 1]);
        }

        return newpositions;
    }

    public void UpdateMeshData()
    {
        // The loop walks backwards so that RemoveAt does not skip the element that shifts into the
        // removed slot.
        for (int i = m_LightningSections.Count - 1; i >= 0; i--)
        {
            m_LightningSections[i].m_TimeLeft -= Time.deltaTime;
            if (m_LightningSections[i].m_TimeLeft <= 0f)
            {
                m_LightningSections.RemoveAt(i);
            }
        }

        m_VertexCount = 0;

        for (int i = 0; i < m_LightningSections.Count; i++)
        {
            LightningSection sect = m_LightningSections[i];
            
            Color c = Color.white;
            c.a = sect.m_Opacity;
            // Alpha fades linearly over the last 0.1 s; for example, 0.05 s left at opacity 1
            // gives 0.5.
            if (sect.m_TimeLeft < 0.1f)
            {
                c.a *= sect.m_TimeLeft / 0.1f;
            }

            for (int p = 0; p < sect.m_pos.Count; p++)
            {
                // Existing slots are overwritten before the lists are appended to. Slots beyond
                // m_VertexCount keep stale data, but no triangle index reaches them.
                if (m_Vertices.Count > m_VertexCount)
                {
                    m_Vertices[m_VertexCount] = sect.m_pos[p];
                    m_UVs[m_VertexCount] = sect.m_uvs[p];
                    m_Color[m_VertexCount] = c;
                }
                else
                {
                    m_Vertices.Add(sect.m_pos[p]);
                    m_UVs.Add(sect.m_uvs[p]);
                    m_Color.Add(c);
                }

                m_VertexCount++;
            }
        }

        m_TriIndices.Clear();
        // The vertices are already separate triples, so the indices are simply 0 to n-1.
        for (int i = 0; i < m_VertexCount; i++)
        {
            m_TriIndices.Add(i);
        }
    }

    private void ProcessStrikes()
    {
        m_Timer -= Time.deltaTime;
        if (m_Timer < 0f && m_numStrikes > 0f)
        {
            m_numStrikes --;
            // Each strike runs in local space from 30 units above the origin down to the origin,
            // with four forks; the draw call's localToWorldMatrix places it in the world.
            AddLightning(new Vector3(0f, 30f, 0f), new Vector3(), 4, 1.0f, 4, 0.25f);
            m_Timer = Random.Range(0.05f, 0.1f);
        }

        m_BurstTimer -= Time.deltaTime;
        if (m_BurstTimer < 0f)
        {
            m_BurstTimer = Random.Range(3f, 6f);
            // The maximum is excluded, so each burst has 2 or 3 strikes, spaced 0.05 to 0.1 s
            // apart.
            m_numStrikes = Random.Range(2, 4);
            m_Timer = Random.Range(0.05f, 0.1f);
            if (GameWorld.GetInstance() != null)
            {
                Vector2 hitPos = new Vector2(Random.Range(Screen.width * 0.2f, Screen.width * 0.8f), Random.Range(Screen.height * 0.3f, Screen.height * 0.9f));
                transform.position = GameWorld.GetInstance().GetTerrainPosUnderTouch(hitPos);

                // Zeroing pitch and roll leaves only yaw. The local Z axis then points at the
                // camera horizontally, so the flat XY bolt faces the viewer.
                Vector3 lookAt = Quaternion.LookRotation((CameraController.GetInstance().transform.position) - transform.position).eulerAngles;
                lookAt.x = 0f;
                lookAt.z = 0f;
                transform.localRotation = Quaternion.Euler(lookAt);
            }
            if (SkyLight.GetInstance() != null)
            {
                SkyLight.GetInstance().TriggerLightning();
            }
            if (CameraController.GetInstance() != null)
            {
                CameraController.GetInstance().TriggerCameraShake(0.15f, 1f, false);
            }

            //play sfx
            if (AudioManager.Instance() != null)
            {
                // Depending on the type, each thunder sound starts after a random delay of between
                // 0.3 and 0.8 s.
                int thunderType = Random.Range(0, 100);
                if (thunderType < 30)
                { //30%
                    AudioManager.Instance().PlayDelayedSX("SFX_Ligtning1", Random.Range(0.3f, 0.6f), 1f);
                }
                else if (thunderType < 60)
                {//30%
                    AudioManager.Instance().PlayDelayedSX("SFX_Ligtning2", Random.Range(0.3f, 0.5f), 1f);
                }
                else
                {//40%
                    AudioManager.Instance().PlayDelayedSX("SFX_Ligtning3", Random.Range(0.5f, 0.8f), 1f);
                }
            }
        }
    }

    private void Update()
    {
        // Only new strikes depend on the weather; existing sections keep fading and drawing after
        // lightning stops.
        if (Jet.Singleton<WeatherManager>.IsInstanced() && Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather() != null && Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather().m_Lightning)
        {
            ProcessStrikes();
        }

        // If UpdateMeshData removes the last sections, this frame still draws, but with zero
        // triangles.
        if(m_LightningSections.Count > 0)
        {
            //Setup Buffers
            if (m_Meshes.Count < c_NumMeshBuffers)
            {
                while (m_Meshes.Count < c_NumMeshBuffers)
                {
                    m_Meshes.Add(new Mesh());
                }
            }
            
            //Update current buffer
            m_Mesh = m_Meshes[m_currentMesh];
            m_currentMesh++;
            if(m_currentMesh >= m_Meshes.Count)
            {
                m_currentMesh = 0;
            }

            UpdateMeshData();
        
            // Clearing first and assigning vertices before triangles matters because Unity checks
            // triangle indices against the mesh's current vertex count.
            m_Mesh.Clear();
    		m_Mesh.vertices = m_Vertices.ToArray();
            m_Mesh.uv = m_UVs.ToArray();
    		m_Mesh.triangles = m_TriIndices.ToArray();
            m_Mesh.colors = m_Color.ToArray();
        
            // DrawMesh draws only for the current frame, so the mesh has to be submitted on every
            // Update while sections remain.
            Graphics.DrawMesh(m_Mesh, transform.localToWorldMatrix, m_Material, gameObject.layer);
        }
	}
}
