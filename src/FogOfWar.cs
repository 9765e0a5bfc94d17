/*
 * Fades a fog overlay in and out each frame and scrolls its texture while it is meant to be
 * visible. Visibility comes from the player's XP level, then a camera credits override, then a
 * static tutorial flag, with each later check able to hide it at a faster fade speed. The fade
 * alpha drives the material colour, the renderer and the collider together. The scroll offset is
 * static, so every instance adds its own step to the same offset each frame.
 */
using UnityEngine;


public class FogOfWar : MonoBehaviour
{
	public static bool s_TutorialHideFog = false;

	public int m_UnlockXPLevel = 5;
	public int m_MinXPLevel;

	private Renderer m_Renderer;
	private Collider m_Collider;
	private Material m_Mat;
	
	/// <summary>
	/// Current fade alpha, kept in [0,1]; starting at 1 makes the fog fully visible on the first
	/// frame.
	/// </summary>
	private float m_Interp = 1.0f;
	private float m_ScrollSpeed = 0.05f;
	private static Vector2 m_offset;
	public Vector2 m_ScrollDir = new Vector2();
	
	void Start()
	{
		m_Collider = GetComponent<Collider>();
		
		m_Renderer = GetComponent<Renderer>();
		
		m_Mat = m_Renderer.material;

		// Random unit direction; a zero-length vector would make normalized return zero, so
		// scrolling would stop.
		m_ScrollDir = new Vector2( Random.Range( -1.0f, 1.0f ), Random.Range( -1.0f, 1.0f ) ).normalized;
	}

	void Update()
	{
		float interpSpeed = 0.5f;
		bool show = true;
		if( Jet.Singleton<Economy>.IsInstanced() )
		{
			// Fog shows only between the two levels: with m_MinXPLevel 2 and m_UnlockXPLevel 5,
			// levels 2 to 4 show it.
			if( Jet.Singleton<Economy>.Instance().XpLevelTruncated >= m_UnlockXPLevel )
			{
				show = false;
			} 
			else
			{
				show = Jet.Singleton<Economy>.Instance().XpLevelTruncated >= m_MinXPLevel;
			}
			if( !show )
			{
				// Hiding is slower: at 0.5 a full fade takes two seconds, at 0.1 ten seconds.
				interpSpeed = 0.1f;
			}
		}

		if( CameraController.GetInstance() != null )
		{
			if( CameraController.GetInstance().GetCreditsOverride() )
			{
				show = false;
				interpSpeed = 10.0f;
			}
		}

		// Checked last, so its speed of 25 wins over the credits speed of 10.
		if( s_TutorialHideFog )
		{
			show = false;
			interpSpeed = 25.0f;
		}

		float newAlpha = m_Interp;
		if( show )
		{
			newAlpha += Time.deltaTime*interpSpeed;
		}
		else
		{
			newAlpha -= Time.deltaTime*interpSpeed;
		}

		newAlpha = Mathf.Clamp( newAlpha, 0, 1.0f );
		// Once alpha is clamped at 0 or 1, nothing is rewritten on later frames.
		if( newAlpha != m_Interp )
		{
			m_Interp = newAlpha;
			if( m_Interp > 0 )
			{
				m_Mat.color = new Color( 1.0f, 1.0f, 1.0f, m_Interp );
				m_Renderer.enabled = true; 
				// The collider stays on while alpha is above 0.25, even during a fade-out; below
				// that it follows show.
				m_Collider.enabled = m_Interp > 0.25f ? true : show;
			}
			else
			{
				m_Renderer.enabled = false;
			}
		}

		if( show )
		{            
			m_offset = m_offset + (m_ScrollDir * m_ScrollSpeed * Time.deltaTime);
			
			// Wrapping keeps each axis within [-1,1], so 1.02 becomes 0.02.
			if( m_offset.x > 1.0f )
			{
				m_offset.x -= 1.0f;
			}
			
			if( m_offset.x < -1.0f )
			{
				m_offset.x += 1.0f;
			}
			
			if( m_offset.y > 1.0f )
			{
				m_offset.y -= 1.0f;
			}
			
			if( m_offset.y < -1.0f )
			{
				m_offset.y += 1.0f;
			}
			
			m_Mat.mainTextureOffset = m_offset;
			
			m_ScrollDir = (Quaternion.Euler( 0f , 1f * Time.deltaTime , 0f ) * m_ScrollDir);        
		}        
	}
}
