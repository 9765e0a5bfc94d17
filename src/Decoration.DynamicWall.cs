/*
 * Keeps a wall piece's connecting sections in step with its neighbours along X and Z. Callers set
 * neighbours or gate flags, which only mark the wall dirty. The next LateUpdate destroys and
 * re-creates each affected child section from a prefab whose path comes from the wall's database
 * properties. Prefabs are loaded through Resources and cached in a dictionary shared by every
 * wall. The location IDs give floored grid keys for the wall's own cell and its four adjacent
 * cells. Start, OnDestroy and OnBuildingMoved report registration, removal and moves to
 * DynamicWallManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicWall : Decoration
{
    private bool m_IsXGate = false;
    private bool m_IsZGate = false;

    private GameObject m_XAxisSection;
    private GameObject m_ZAxisSection;

    /// <summary>
    /// Gate state the current section was built with; it is compared with m_IsXGate or m_IsZGate to
    /// detect a gate change that needs a rebuild.
    /// </summary>
    private bool m_XAxisSectionIsGate = false;
    private bool m_ZAxisSectionIsGate = false;

    /// <summary>
    /// Keyed by resource path and shared across all walls; an entry can hold null when a load found
    /// nothing, so a missing prefab is looked up only once.
    /// </summary>
    private static Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();

    private DynamicWall m_XAxisNeighbor;
    private DynamicWall m_ZAxisNeighbor;

    /// <summary>
    /// Set by SetNeighbors and the gate setters, so several changes within one frame lead to a
    /// single rebuild pass in LateUpdate.
    /// </summary>
    private bool m_WallSectionsDirty = false;

    /// <summary>
    /// Both start true; this class only exposes them through the GateRefreshDirty properties and
    /// never reads them itself.
    /// </summary>
    private bool m_GateRefreshDirtyX = true;
    private bool m_GateRefreshDirtyZ = true;

    public override void OnBuildingMoved()
    {
        DynamicWallManager.Instance().OnWallMoved(this);

        base.OnBuildingMoved();
    }

    public override void Start()
    {
        DynamicWallManager.Instance().RegisterWall(this);

        base.Start();
    }

    public override void OnDestroy()
    {
        DynamicWallManager.Instance().DeRegisterWall(this);

        base.OnDestroy();
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (m_WallSectionsDirty)
        {
            m_WallSectionsDirty = false;

            // Each axis is decided on its own: its section is rebuilt when a neighbour appears,
            // when a neighbour disappears, or when the gate flag differs from the one the section
            // was built with. An existing section with the same neighbour and the same gate state
            // is left untouched.
            bool refreshXAxis = false;
            bool refreshZAxis = false;

            // X Axis
            //   Wall have changed from non existing to have a neighbor.
            if (m_XAxisSection == null && m_XAxisNeighbor != null)
                refreshXAxis = true;
            //   Wall have taken away neighbor.
            else if (m_XAxisSection != null && m_XAxisNeighbor == null)
                refreshXAxis = true;
            //   The wall changed to/from a gate.
            else if (m_XAxisSectionIsGate != m_IsXGate)
                refreshXAxis = true;

            if (refreshXAxis)
            {
                // The old section is always removed first, so losing a neighbour leaves that axis
                // with no section.
                if (m_XAxisSection != null)
                {
                    GameObject.Destroy(m_XAxisSection);
                    m_XAxisSection = null;
                }

                if (m_XAxisNeighbor != null)
                {
                    string prefab = string.Empty;
                    if (m_IsXGate)
                        prefab = GetDatabaseObjectProperty("XAxisGate").ToString();
                    else
                        prefab = GetDatabaseObjectProperty("XAxis").ToString();

                    // This is recorded even when no prefab loads. A null section that still has a
                    // neighbour then triggers another attempt on the next dirty pass.
                    m_XAxisSectionIsGate = m_IsXGate;

                    if (!string.IsNullOrEmpty(prefab))
                    {
                        GameObject obj = GetPrefab(prefab);
                        if (obj != null)
                        {
                            // Parented to the wall at its local origin, so the section moves along
                            // with the wall.
                            m_XAxisSection = GameObject.Instantiate(obj) as GameObject;
                            m_XAxisSection.transform.parent = transform;
                            m_XAxisSection.transform.localPosition = Vector3.zero;
                        }
                    }
                }
            }

            // Z Axis
            //   Wall have changed from non existing to have a neighbor.
            if (m_ZAxisSection == null && m_ZAxisNeighbor != null)
                refreshZAxis = true;
            //   Wall have taken away neighbor.
            else if (m_ZAxisSection != null && m_ZAxisNeighbor == null)
                refreshZAxis = true;
            //   The wall changed to/from a gate.
            else if (m_ZAxisSectionIsGate != m_IsZGate)
                refreshZAxis = true;

            if (refreshZAxis)
            {
                if (m_ZAxisSection != null)
                {
                    GameObject.Destroy(m_ZAxisSection);
                    m_ZAxisSection = null;
                }

                // Mirrors the X axis but chooses between the ZAxis and ZAxisGate properties.
                if (m_ZAxisNeighbor != null)
                {
                    string prefab = string.Empty;

                    if (m_IsZGate)
                        prefab = GetDatabaseObjectProperty("ZAxisGate").ToString();
                    else
                        prefab = GetDatabaseObjectProperty("ZAxis").ToString();

                    m_ZAxisSectionIsGate = m_IsZGate;
                    GameObject obj = GetPrefab(prefab);
                    if (obj != null)
                    {
                        m_ZAxisSection = GameObject.Instantiate(obj) as GameObject;
                        m_ZAxisSection.transform.parent = transform;
                        m_ZAxisSection.transform.localPosition = Vector3.zero;
                    }
                }
            }
        }
    }

    private GameObject GetPrefab(string path)
    {
        // A cached null is returned as well, so Resources.Load is never repeated for the same
        // path.
        if (s_Prefabs.ContainsKey(path))
            return s_Prefabs[path];

        GameObject obj = Resources.Load(path) as GameObject;

        s_Prefabs[path] = obj;

        return obj;
    }

    /// <summary>
    /// Coordinates are floored and joined with a comma separator, e.g. x=12, z=3 gives
    /// "12,3".
    /// </summary>
    public string GetLocationID()
    {
        int x;
        int z;

        // FloorToInt rounds toward negative infinity, so a position of (-0.5, 3.7) gives "-1,3".
        x = Mathf.FloorToInt(transform.position.x);
        z = Mathf.FloorToInt(transform.position.z);

        return x.ToString() + "," + z.ToString();
    }

    /// <summary>
    /// Same key as GetLocationID for the cell one unit along +X, e.g. x=12, z=3 gives "13,3".
    /// </summary>
    public string GetLocationIDPlusXAxis()
    {
        int x;
        int z;

        x = Mathf.FloorToInt(transform.position.x) + 1;
        z = Mathf.FloorToInt(transform.position.z);

        return x.ToString() + "," + z.ToString();
    }

    /// <summary>
    /// Key of the cell one unit along +Z, e.g. x=12, z=3 gives "12,4".
    /// </summary>
    public string GetLocationIDPlusZAxis()
    {
        int x;
        int z;

        x = Mathf.FloorToInt(transform.position.x);
        z = Mathf.FloorToInt(transform.position.z) + 1;

        return x.ToString() + "," + z.ToString();
    }

    /// <summary>
    /// Key of the cell one unit along -Z, e.g. x=12, z=3 gives "12,2".
    /// </summary>
    public string GetLocationIDMinusZAxis()
    {
        int x;
        int z;

        x = Mathf.FloorToInt(transform.position.x);
        z = Mathf.FloorToInt(transform.position.z) - 1;

        return x.ToString() + "," + z.ToString();
    }

    /// <summary>
    /// Key of the cell one unit along -X, e.g. x=12, z=3 gives "11,3".
    /// </summary>
    public string GetLocationIDMinusXAxis()
    {
        int x;
        int z;

        x = Mathf.FloorToInt(transform.position.x) - 1;
        z = Mathf.FloorToInt(transform.position.z);

        return x.ToString() + "," + z.ToString();
    }

    /// <summary>
    /// Either argument may be null, meaning no neighbour on that axis; that axis's section is then
    /// removed on the next LateUpdate.
    /// </summary>
    public void SetNeighbors(DynamicWall xAxis, DynamicWall zAxis)
    {
        m_XAxisNeighbor = xAxis;
        m_ZAxisNeighbor = zAxis;

        m_WallSectionsDirty = true;
    }

    /// <summary>
    /// Takes effect only on the next LateUpdate. Setting an unchanged value still marks the wall
    /// dirty, but the rebuild check then finds nothing to do.
    /// </summary>
    public void SetIsGateX(bool gate)
    {
        m_IsXGate = gate;
        m_WallSectionsDirty = true;
    }

    public void SetIsGateZ(bool gate)
    {
        m_IsZGate = gate;
        m_WallSectionsDirty = true;
    }

    public bool GateRefreshDirtyX
    {
        get { return m_GateRefreshDirtyX; }
        set { m_GateRefreshDirtyX = value; }
    }

    public bool GateRefreshDirtyZ
    {
        get { return m_GateRefreshDirtyZ; }
        set { m_GateRefreshDirtyZ = value; }
    }
}
