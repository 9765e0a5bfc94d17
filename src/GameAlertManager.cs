/*
 * Collects game alerts into a HUD queue and a session history, with the same Alert object held in
 * both lists. Normal alerts are dropped, not deferred, until a ten-second timer has run out. That
 * timer counts down only in Update calls made while the game world is fully loaded. Priority
 * alerts ignore the timer and go to the front of the queue.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameAlertManager : Jet.Singleton<GameAlertManager>
{
	public class Alert
	{
		public string m_Title = string.Empty;
		public string m_Message = string.Empty;
		/// <summary>
		/// Tap target; a null target is replaced by the camp fire transform when one exists.
		/// </summary>
		public Transform m_TargetPos = null;
		/// <summary>
		/// Set only by the building overload of AddAlert.
		/// </summary>
		public Building m_Building = null;

		public Alert()
		{

		}
		
		public Alert( string title, string message, Transform targerPos, Building building )
		{
			m_Title = title;
			m_Message = message;
			m_TargetPos = targerPos;
			m_Building = building;
		}
	}

	private List<Alert> m_HudAlertQueue = new List<Alert>();
	private List<Alert> m_SessionAlertHistory = new List<Alert>();
	private float m_SuppressionTimer = k_SuppressionTime;
	const float k_SuppressionTime = 10f;

	private GameAlertManager()
	{

	}

	public void Update()
	{
		// Loading time does not use up the suppression window, because the timer pauses until the
		// world is fully loaded.
		if( m_SuppressionTimer > 0f && GameWorld.GetInstance() != null && GameWorld.GetInstance().IsFullyLoaded() )
		{
			m_SuppressionTimer -= Time.deltaTime;
			if( m_SuppressionTimer < 0f )
				m_SuppressionTimer = 0f;
		}
	}

	public void AddPriorityAlert( string title, string message, Transform tapTarget )
	{
		if( tapTarget == null && CampFire.GetInstance() != null )
		{
			tapTarget = CampFire.GetInstance().transform;
		}
		
		var newAlert = new Alert( title, message, tapTarget, null );
		// Inserting at index 0 shows this alert before any queued normal alerts.
		m_HudAlertQueue.Insert( 0, newAlert );
		m_SessionAlertHistory.Add( newAlert );
	}
	
	public void AddAlert( string title, string message, Transform tapTarget = null )
	{
		// Suppressed alerts are discarded and never reach the history either.
		if( m_SuppressionTimer > 0f )
			return;
		if( tapTarget == null && CampFire.GetInstance() != null )
		{
			tapTarget = CampFire.GetInstance().transform;
		}

		var newAlert = new Alert( title, message, tapTarget, null );
		m_HudAlertQueue.Add( newAlert );
		m_SessionAlertHistory.Add( newAlert );
	}
	
	public void AddAlert( string message, Building building )
	{
		if( m_SuppressionTimer > 0f )
			return;
		// The building must not be null, since its ID becomes the title and its transform the
		// target.
		string title = building.GetDatabaseID();
		var newAlert = new Alert( title, message, building.transform, building );
		m_HudAlertQueue.Add( newAlert );
		m_SessionAlertHistory.Add( newAlert );
	}

	public List<Alert> GetAllSessionAlerts()
	{
		// Returns the live list, so callers' changes alter the manager's state.
		return m_SessionAlertHistory;
	}

	public List<Alert> GetHUDAlertQueue()
	{
		return m_HudAlertQueue;
	}
}
