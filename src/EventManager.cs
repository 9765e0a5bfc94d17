/*
 * Lazily created singleton that forwards event registration, deregistration and triggering by
 * string id to one private CallBackManager, so every caller of Instance shares the same subscriber
 * lists.
 */
using System;

public class EventManager
{
	private 	static	EventManager		s_Instance = null;
	private 		CallBackManager 	m_callBacks = new CallBackManager();
	
	private EventManager()
	{
	}
	
	static EventManager()
	{
	}
	
	public static EventManager Instance()
	{
		if( s_Instance == null )
		{
			s_Instance = new EventManager();
		}
		
		return s_Instance;
	}
	
	public void RegisterForEvent( CallBackManager.CallBackDelegate callBack, string eventID )
	{
		m_callBacks.RegisterForCallBack( callBack, eventID );
	}
	
	public void DeRegisterForEvent( CallBackManager.CallBackDelegate callBack, string eventID )
	{
		m_callBacks.DeRegisterForCallBack( callBack, eventID );
	}
	
	/// <summary>
	/// Callbacks receive null as data when none is passed, and an id with no subscribers does
	/// nothing.
	/// </summary>
	public void TriggerEvent( string eventID, System.Object data = null )
	{
		m_callBacks.TriggerCallBack( eventID, data );
	}
	
	/// <summary>
	/// The menu event id (MenuVars.MenuEvent) of a named menu action; 0, no event, for an unknown
	/// name.
	/// </summary>
	public static int GetEventID( string eventName )
	{
		// Maps names onto MenuLayerHUDBuildMenu actions; the match is exact and case-sensitive.
		switch( eventName )
		{
		case "OpenBuildMenu":	return (int)MenuLayerHUDBuildMenu.MenuAction.eOpen;
		case "CloseBuildMenu":	return (int)MenuLayerHUDBuildMenu.MenuAction.eClose;
		}
		return 0;
	}
}
