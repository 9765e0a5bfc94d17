/*
 * Singleton registry of editable objects, each paired with a name and a GUI delegate. Lookups find
 * entries by reference, and SortObjects orders them by name with LiveEditorObjectSorter when the
 * list is flagged dirty.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Debug = Jet.Debug;



public class LiveEditorObjectSorter : IComparer< LiveEditorObject >
{
	public virtual	int		Compare( LiveEditorObject a, LiveEditorObject b )
	{
		// Culture-sensitive comparison in which a null name sorts before any other.
		return String.Compare( a.m_Name, b.m_Name );
	}
}

public class LiveEditorObject
{
	public LiveEditor.LiveEditorOnGUIDelegate	m_Deleg = null;
	public string 								m_Name = String.Empty;
	public object								m_Object = null;
}

public class LiveEditor : Jet.Singleton<LiveEditor>
{
	/// <summary>
	/// Private so that Jet.Singleton can build the one instance; a public constructor would make
	/// Instance throw.
	/// </summary>
	private LiveEditor()
	{
	}

	public delegate void	LiveEditorOnGUIDelegate();

	public		void				RegisterObject( object ob, string name, LiveEditorOnGUIDelegate callback )
	{
	}

	public 		void				DeRegisterObject( object ob )
	{
	}
	
	public		LiveEditorObject	FindObject( object ob )
	{
		for( int i = 0; i < m_Objects.Count; ++i )
		{
			if( m_Objects[ i ].m_Object == ob )
				return m_Objects[ i ];
		}
		
		return null;
	}
	
	bool m_SortDirty	= false;
	public void	SortObjects()
	{	
		if( m_SortDirty )
		{
			m_Objects.Sort( m_Sorter );
			m_SortDirty = false;
		}
	}

	public		List< LiveEditorObject >	GetObjects()
	{
		// Returns the live list, so changes made by callers alter the registry itself.
		return m_Objects;
	}
	
	// Members
	List< LiveEditorObject >	m_Objects = new List< LiveEditorObject >();
	
	LiveEditorObjectSorter		m_Sorter = new LiveEditorObjectSorter();
}
