/*
 * Unity component used as a scene-wide singleton. Awake records the instance and creates an
 * EngineComponents object parented under it, and Instance asserts that Awake has already run.
 */
using UnityEngine;
using Jet;

public class Engine : MonoBehaviour
{
	private static Engine m_Instance;
	GameObject m_GameObject;
	
	static Engine()
	{
	}
	
	public static Engine Instance()
	{
		Jet.Debug.Assert( m_Instance != null, "Engine not instantiated - have you added it to the scene?" );
		
		return m_Instance;
	}
	
	public void Awake()
	{
		Jet.Debug.Log( "Engine Awake" );
		
		m_Instance = this;
		m_GameObject = new GameObject("EngineComponents");
		
		// Ensure the Engine components are not destroyed in the unity scene transitions
		m_GameObject.transform.parent = transform;
	}
	
	public void Start()
	{
		Jet.Debug.Log( "Engine Start" );
	}
	
	public void Update()
	{
	}
}
