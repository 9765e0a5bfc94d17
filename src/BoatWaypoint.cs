/*
 * Registers each waypoint in a shared static list when it starts and removes it when destroyed,
 * hiding its renderer at runtime; each waypoint holds the waypoints it connects to and whether it
 * lies on the shore.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoatWaypoint : MonoBehaviour
{
    public static List<BoatWaypoint> s_AllWaypoints = new List<BoatWaypoint>();

    public BoatWaypoint[] m_ConnectingWaypoints = null;
    public bool m_IsShoreWP = false;

    #region Monobehaviour Functions
    private void Start()
    {
        Renderer r = GetComponent<Renderer>();
        if (r != null)
        {
            r.enabled = false;
        }

        if (!s_AllWaypoints.Contains(this))
        {
            s_AllWaypoints.Add(this);
        }
    }

    private void OnDestroy()
    {
        if (s_AllWaypoints.Contains(this))
        {
            s_AllWaypoints.Remove(this);
        }
    }
   #endregion
}
