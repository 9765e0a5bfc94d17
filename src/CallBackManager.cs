/*
 * Keeps, for each string id, an ordered list of callbacks that take one object argument.
 * TriggerCallBack invokes every live callback under that id in registration order. Deregistering
 * or triggering an unknown id does nothing. Delegates compare by target and method, so registering
 * the same method on the same object twice under one id leaves a single entry.
 */
using System;
using System.Collections.Generic;

public class CallBackManager
{
	public delegate void CallBackDelegate( System.Object data );
	
	private class CallBackData
	{
		public List<CallBackDelegate>	m_CallBacks = new List<CallBackDelegate>();
	}

	/// <summary>
	/// An id's entry is created on its first registration and is kept even after its last callback
	/// is removed.
	/// </summary>
	private Dictionary<string, CallBackData>	m_CallBacks = new Dictionary<string, CallBackData>();
	
	public void RegisterForCallBack( CallBackDelegate callBack, string callBackID )
	{
		if( m_CallBacks.ContainsKey( callBackID ) )
		{
			AddCallBack( m_CallBacks[callBackID].m_CallBacks, callBack );
		}
		else
		{
			m_CallBacks.Add(callBackID, new CallBackData() );
			AddCallBack( m_CallBacks[callBackID].m_CallBacks, callBack );
		}
	}
	
	public void DeRegisterForCallBack( CallBackDelegate callBack, string callBackID )
	{
		if( m_CallBacks.ContainsKey( callBackID ) )
		{
			RemoveCallBack( m_CallBacks[callBackID].m_CallBacks, callBack );
		}
	}
	
	public void TriggerCallBack( string callBackID, System.Object data )
	{
		if( m_CallBacks.ContainsKey( callBackID ) )
		{
			TriggerCallBack( m_CallBacks[callBackID].m_CallBacks, data );
		}	
	}

	private void AddCallBack( List<CallBackDelegate> list, CallBackDelegate deleg )
	{
		if( list.Contains( deleg ) == false )
		{
			list.Add( deleg );
		}
	}
	
	/// <summary>
	/// Iterating over a copy lets dead entries be removed here, and lets callbacks register or
	/// deregister during the loop, without breaking the enumeration.
	/// </summary>
	private void TriggerCallBack( List<CallBackDelegate> list, System.Object data  )
	{
		// Remove any 'dead' callbacks while triggering the live ones.
		foreach( CallBackDelegate deleg in list.ToArray() )
		{
			// A null Target counts as dead only for instance-method delegates; static-method
			// delegates are invoked.
			if( deleg == null || deleg.Method == null || ( deleg.Target == null && !deleg.Method.IsStatic ) )
			{
				list.Remove( deleg );
			}
			else
			{
				deleg( data );
			}
		}
	}

	private void RemoveCallBack( List<CallBackDelegate> list, CallBackDelegate deleg )
	{
		if( list != null && list.Count > 0 )
		{
			if( deleg != null )
			{
				if( list.Contains( deleg ) )
				{
					list.Remove( deleg );
				}
			}
		}
	}
}
