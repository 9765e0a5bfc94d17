using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Maps a time ratio from 0 to 1 onto an ordered list of colour frames, spaced evenly and blended
/// linearly between neighbours.
/// </summary>
public class Jet2dParticleGradient {
	public List<Color>	m_ColourFrames = new List<Color>();

	private float		m_Step = 1.0f;
	/// <summary>
	/// Starting at -1 never equals a list count, so the first GetCurrentColour call always caches.
	/// </summary>
	private int		m_FrameCount = -1;

	public Jet2dParticleGradient() {
	}
	
	public Color GetCurrentColour( float timeRatio ) {
		// Recaches whenever frames were added or removed since the last call.
		if ( m_FrameCount != m_ColourFrames.Count ) {
			CacheSettings();
		}
		if ( m_FrameCount <= 0 ) {	// None
			return Color.white;
		}
		if ( m_FrameCount == 1 ) {	// Solid
			return m_ColourFrames[0];
		}
		if ( m_FrameCount == 2 ) {	// Linear
			return MathUtils.QuickLerpColor( m_ColourFrames[0], m_ColourFrames[1], timeRatio );
		}
		
		// 3+ frames
		float index = timeRatio / m_Step;
		int indexFloor = (int)Mathf.Floor( index );
		int indexCeil = (int)Mathf.Ceil( index );
		if ( indexFloor == indexCeil ) {
			return m_ColourFrames[ indexFloor ];
		}

		float t = index - indexFloor;		
		return MathUtils.QuickLerpColor( m_ColourFrames[ indexFloor ], m_ColourFrames[ indexCeil ], t );
	}
	
	public void CacheSettings() {
		m_FrameCount = m_ColourFrames.Count;
		// With two or fewer frames this step is not used by GetCurrentColour.
		m_Step = 1.0f / ( m_FrameCount-1.0f );	// -1 since first time only costs us 1 step
	}
}
