/*
 * Moves a single boat between its shore mooring and the active fishing spot, one state step per
 * frame. Update waits until the game world is fully loaded and runs Init once. After that it
 * switches on the boat state: the boat leaves when all registered characters are on board, steers
 * through waypoints with MoveTowardsPoint, drifts around the spot, and heads back when no spot is
 * active. A character's position in the registration list sets its seat, boarding location and
 * seat ID. Each frame ends with a bob and roll computed from level time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FishingBoat : MonoBehaviour
{
	/// <summary>
	/// GetSeatID casts a character's list index straight to this enum, so a sixth or later
	/// character gets an unnamed value.
	/// </summary>
	public enum BoatSeat : int
	{
		eRightFront = 0,
		eLeftFront,
		eLeftBack,
		eRightBack,
		eBow
	}
	public enum BoatState : int
	{
		eOnShore,
		eReturningToShore,
		eOnWayToSpot,
		eAtFishingSpot,
		// Moored at its spot on the shore, the one state in which it takes a new crew out: a
		// fishing spot offers its harvest only then.
		AT_SPOT = eOnShore
	}

	/// <summary>
	/// Starts as eOnShore, because that is the enum's zero value.
	/// </summary>
	private BoatState m_State;
	/// <summary>
	/// Set in Start, so the last boat to run Start is the one GetInstance returns.
	/// </summary>
	private static FishingBoat s_Instance = null;
	private bool m_Init;
	/// <summary>
	/// Set by TeleportToNextSpot and cleared at the end of the next Update. It has an effect only
	/// if a spot is active in that frame.
	/// </summary>
	private bool m_ShouldTeleport;
	/// <summary>
	/// Seat offsets are in the boat's local space, in BoatSeat order, and GetSeatLocation converts
	/// them to world space.
	/// </summary>
	private List<Vector3> m_SeatLocations = new List<Vector3>();
	private Vector3 m_DefaultPosition = new Vector3();
	private Quaternion m_DefaultRotation = Quaternion.identity;
	private List<AICharacter> m_Characters = new List<AICharacter>();
	private List<Vector3> m_BoardingLocations = new List<Vector3>();
	private BoatWaypoint m_Waypoint;
	/// <summary>
	/// The waypoint most recently steered toward, which the nearest-waypoint search skips.
	/// </summary>
	private BoatWaypoint m_PrevWP;
	private float m_animRateTimer;
	private Vector3 m_DriftTarget = new Vector3();
	/// <summary>
	/// Counts down only while the boat is within 0.5 of m_DriftTarget.
	/// </summary>
	private float m_DriftIdleTimer;

	public static FishingBoat GetInstance ()
	{
		return s_Instance;
	}

	private void Start ()
	{
		m_SeatLocations.Add (new Vector3 (0.576f, 0.130f, 0.088f));
		m_SeatLocations.Add (new Vector3 (-0.62f, 0.130f, -0.15f));
		m_SeatLocations.Add (new Vector3 (-0.303f, 0.130f, -1.413f));
		m_SeatLocations.Add (new Vector3 (0.55f, 0.130f, -1.29f));
		m_SeatLocations.Add (new Vector3 (-0.25f, 0.19f, 1.7f));
		
		// The pose captured here is the shore mooring that the return trip and the fallback
		// locations use.
		m_DefaultPosition = transform.position;
		m_DefaultRotation = transform.localRotation;

		s_Instance = this;
	}
	
	private void Init ()
	{
		AIVisitMarker[] m = GetComponentsInChildren <AIVisitMarker>();
		if (m.Length > 0) {
			for (int i=0; i<m.Length; i++) {
				Vector3 p = m[i].transform.position;
				// Boarding spots are snapped to the terrain height under each child marker.
				p.y = GameWorld.GetInstance ().GetTerrainHeight (p.x, p.z);
				m_BoardingLocations.Add (p);
			}
		}
		m_Init = true;
	}
	
	private void Update ()
	{
		// Init runs on the first frame the world is loaded, and that frame does no movement.
		if (!m_Init && GameWorld.GetInstance () != null && GameWorld.GetInstance ().IsFullyLoaded ()) {
			Init ();
			return;
		}
		
		if (!m_Init) {
			return;
		}
		
		FishingSpot fs = FishingSpot.GetActiveFishingSpot ();
		
		if (fs != null && m_ShouldTeleport) {
			m_State = BoatState.eAtFishingSpot;
			transform.position = fs.transform.position;
			m_DriftTarget = fs.transform.position;
		}
		
		switch (m_State) {
		case BoatState.eOnShore:
			
			if (fs != null) {
				
				// is everybody on board?
				bool am_onboard = m_Characters.Count>0;
				for (int i=0; i<m_Characters.Count; i++) {
					if (!m_Characters[i].IsOnboardBoat ()) {
						am_onboard = false;
					}
				}
				
				if (am_onboard) {
					m_State = BoatState.eOnWayToSpot;
					// If several shore waypoints exist, the last one in the list wins.
					for (int i=0; i<BoatWaypoint.s_AllWaypoints.Count; i++) {
						if (BoatWaypoint.s_AllWaypoints[i].m_IsShoreWP) {
							m_PrevWP = null;
							m_Waypoint = BoatWaypoint.s_AllWaypoints[i];
						}
					}
				}
			}
			break;
		case BoatState.eReturningToShore:
			
			Vector3 shoreRetPoint = m_DefaultPosition;
			// Height is zeroed because movement ignores y and the bob below overwrites it anyway.
			shoreRetPoint.y = 0;
			
			if (MoveTowardsPoint (shoreRetPoint)) {
				m_State = BoatState.eOnShore;
				transform.position = shoreRetPoint;
			}
			
			break;
			
		case BoatState.eOnWayToSpot:
			
			if (fs == null) {
				m_State = BoatState.eReturningToShore;
			} else {
				Vector3 fsPoint = fs.transform.position;
				fsPoint.y = 0;
				
				if (MoveTowardsPoint (fsPoint)) {
					m_State = BoatState.eAtFishingSpot;
					m_DriftTarget = fs.transform.position;
					m_DriftIdleTimer = 1;
				}
			}
			break;
			
		case BoatState.eAtFishingSpot:
			
			if (fs == null) {
				m_State = BoatState.eReturningToShore;
				m_Waypoint = null;
				m_PrevWP = null;
			} else {
				m_Waypoint = null;
				m_PrevWP = null;
				// drift a little
				Vector3 dt = m_DriftTarget - transform.position;
				
				// Speed grows with distance: 2 units from the target gives (0.01 + 0.1) = 0.11
				// units per second.
				float spd = Time.deltaTime * (0.01f + (dt.magnitude * 0.05f));
				if (dt.magnitude < 0.5f) {
					m_DriftIdleTimer -= Time.deltaTime;
				}
				
				if (spd > dt.magnitude) {
					transform.position = m_DriftTarget;
				} else {
					Vector3 p = transform.position;
					p += dt.normalized * spd;
					transform.position = p;
				}
				
				// The new target lies within ±30% of the spot's grid x size; a grid x of 10 gives
				// ±3. The next pick then comes after 3 to 10 seconds.
				if (m_DriftIdleTimer <= 0) {
					float rng = fs.GetGridSize ().x * 0.3f;
					m_DriftTarget = fs.transform.position + new Vector3 (UnityEngine.Random.Range (-rng, rng), 0f, UnityEngine.Random.Range (-rng, rng));
					m_DriftIdleTimer = UnityEngine.Random.Range (3f, 10f);
				}
			}
			break;
		}
		
		m_ShouldTeleport = false;
		
		Vector3 r = transform.localRotation.eulerAngles;
		// Pitch swings ±7.5 degrees and roll ±3 degrees at twice the frequency. Heading (y) is
		// kept.
		r.x = Mathf.Sin (Time.timeSinceLevelLoad) * 7.5f;
		r.z = Mathf.Sin (Time.timeSinceLevelLoad * 2) * 3.0f;
		transform.localRotation = Quaternion.Euler (r);
		
		Vector3 m = transform.position;
		// Height bobs between 0.1 and 0.4.
		m.y = 0.1f + Mathf.Abs (Mathf.Sin (Time.timeSinceLevelLoad)) * 0.3f;
		transform.position = m;
	}
	
	private bool RotateTowardsTarget (Vector3 target)
	{
		Quaternion r = transform.localRotation;
		Quaternion lr = Quaternion.LookRotation (target - transform.position);
		// A Slerp factor of deltaTime closes part of the remaining turn each frame. The method
		// returns true once the y angles differ by less than 45 degrees.
		transform.localRotation = Quaternion.Slerp (transform.localRotation, lr, Mathf.Clamp (Time.deltaTime, 0, 1));
		float diff = transform.localRotation.eulerAngles.y - lr.eulerAngles.y;
		return Mathf.Abs (diff) < 45;
	}
	
	private bool RotateTowardsShore ()
	{
		// Turns back to the mooring heading three times faster than RotateTowardsTarget turns.
		transform.localRotation = Quaternion.Slerp (transform.localRotation, m_DefaultRotation, Mathf.Clamp (Time.deltaTime * 3, 0, 1));
		float diff = transform.localRotation.eulerAngles.y - m_DefaultRotation.eulerAngles.y;
		return Mathf.Abs (diff) < 45;
	}
	
	/// <summary>
	/// Advances 4 units per second on the horizontal plane. It returns true only when the boat is
	/// within 0.1 of target and facing roughly the right way.
	/// </summary>
	private bool MoveTowardsPoint (Vector3 target)
	{
		float spd = Time.deltaTime * 4.0f;
		
		Vector3 tp = target - transform.position;
		tp.y = 0;
		
		BoatWaypoint prevWP = null;
		
		if (m_Waypoint != null) {
			m_PrevWP = m_Waypoint;
			Vector3 wp = m_Waypoint.transform.position - transform.position;
			wp.y = 0;
			// A waypoint counts as reached when it lies within one frame's step.
			if (wp.magnitude <= spd) {
				prevWP = m_Waypoint;
				m_Waypoint = null;
			}
		}
		
		if (m_Waypoint == null) {
			float dist = tp.magnitude;
			// After reaching a waypoint, prefer the neighbour that lies closer to the target than
			// the boat currently is.
			if (prevWP != null && prevWP.m_ConnectingWaypoints.Length > 0) {
				for (int i=0; i<prevWP.m_ConnectingWaypoints.Length; i++) {
					Vector3 diff = prevWP.m_ConnectingWaypoints[i].transform.position - target;
					diff.y = 0;
					float cdist = diff.magnitude;
					if (cdist < dist) {
						m_Waypoint = prevWP.m_ConnectingWaypoints[i];
						dist = cdist;
					}
				}
			}
			if (m_Waypoint == null) {
				dist = tp.magnitude;
				// Fallback: pick the waypoint nearest the boat that is still closer than the
				// target. Reached and previous waypoints are skipped, and shore waypoints are
				// skipped while returning.
				for (int i=0; i<BoatWaypoint.s_AllWaypoints.Count; i++) {
					if (prevWP == BoatWaypoint.s_AllWaypoints[i]) {
						continue;
					}
					if (m_PrevWP == BoatWaypoint.s_AllWaypoints[i]) {
						continue;
					}
					if (BoatWaypoint.s_AllWaypoints[i].m_IsShoreWP && m_State == BoatState.eReturningToShore) {
						continue;
					}
					Vector3 diff = (BoatWaypoint.s_AllWaypoints[i].transform.position - transform.position);
					diff.y = 0;
					float cdist = diff.magnitude;
					if (cdist < dist) {
						m_Waypoint = BoatWaypoint.s_AllWaypoints[i];
						dist = cdist;
					}
				}
			}
		}
		
		bool rotating = false;
		
		if (m_Waypoint != null) {
			if (RotateTowardsTarget(m_Waypoint.transform.position)) {
				rotating = true;
			}
		} else if (m_State == BoatState.eReturningToShore) {
			if (RotateTowardsShore ()) {
				rotating = true;
			}
		} else if (RotateTowardsTarget (target)) {
			rotating = true;
		}
		
		// While the heading is more than 45 degrees off, the boat only turns in place.
		if (rotating) {
			if (tp.magnitude < 0.1f) {
				return true;
			}
			
			if (m_Waypoint != null) {
				Vector3 p = m_Waypoint.transform.position - transform.position;
				transform.position += p.normalized * spd;
			} else {
				transform.position += tp.normalized * spd;
			}
		}
		
		return false;
	}
	
	
	public void TeleportToNextSpot ()
	{
		m_ShouldTeleport = true;
	}
	
	public BoatState GetState ()
	{
		return m_State;
	}
	
	public void RegisterCharacter (AICharacter ch)
	{
		// Duplicates are ignored, so each character holds exactly one index.
		if (!m_Characters.Contains (ch)) {
			m_Characters.Add (ch);
		}
	}
	
	public void RemoveCharacter (AICharacter ch)
	{
		// Removing a character shifts everyone after it down one index, which changes their seat
		// and boarding spot.
		if (m_Characters.Contains (ch)) {
			m_Characters.Remove (ch);
		}
	}
	
	public Vector3 GetBeachBoardLocation (AICharacter ch)
	{
		for (int i=0; i<m_Characters.Count; i++) {
			if (m_Characters [i] == ch) {
				// With more characters than boarding markers, the extra characters get the mooring
				// position.
				if (m_BoardingLocations.Count > i) {
					return m_BoardingLocations [i];
				}
			}
		}
		return m_DefaultPosition;
	}
	
	public Vector3 GetSeatLocation (AICharacter ch)
	{
		for (int i=0; i<m_Characters.Count; i++) {
			if (m_Characters [i] == ch) {
				if (m_SeatLocations.Count > i) {
					return transform.localToWorldMatrix.MultiplyPoint (m_SeatLocations [i]);
				}
			}
		}
		return m_DefaultPosition;
	}
	
	public BoatSeat GetSeatID (AICharacter ch)
	{
		for (int i=0; i<m_Characters.Count; i++) {
			if (m_Characters [i] == ch) {
				return (BoatSeat)i;
			}
		}
		// An unregistered character gets eBow, the same value as index 4.
		return BoatSeat.eBow;
	}
}
