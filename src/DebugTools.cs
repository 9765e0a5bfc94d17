// ----------------------
// "Best" debug tools
// ----------------------

using System;
using UnityEngine;
using Jet;

/// <summary>
/// Unity component that draws an on-screen debug label. The label holds a frame-rate readout
/// refreshed every 16 frames, an optional version line, render stats, text queued through
/// AddDebugText, and counters read from Jet.SVG.SVGMetrics. Start publishes the instance through
/// s_DebugTools.
/// </summary>
public class DebugTools : MonoBehaviour
{
	public static DebugTools s_DebugTools = null;
	
	public bool m_ShowFPSCounter = true;
	public bool m_ShowVersionNumber = false;
	public string m_VersionNumber = String.Empty;
	public bool m_ShowRenderStats = true;
	
	public	GUISkin	m_Skin = null;

	/// <summary>
	/// The width is read from Screen.width once, when the component is created.
	/// </summary>
	Rect m_TextBounds = new Rect(10, 10, Screen.width, 100);
	
	float m_FPSFrames = 0.0f;
	float m_FPSCounter = 0.0f;
	string m_FPSCounterText = "FPS:";
	
	static string s_DebugText = String.Empty;
	static string s_RenderStats = String.Empty;
	
	bool m_RenderRegistered = false;
	
	/// <summary>
	/// Appends without adding a newline. The text appears on the next draw only, because OnGUI
	/// empties it afterwards.
	/// </summary>
	public void AddDebugText( string text )
	{
		s_DebugText+= text;
	}
	
	void Start()
	{
		if( m_Skin == null )
		{
			m_Skin = new GUISkin();
		}
		
		m_Skin.label.clipping = TextClipping.Overflow;

		s_DebugTools = this;
	}

	void Update()
	{
		if( !m_RenderRegistered )
		{
			m_RenderRegistered = true;
		}

		m_FPSCounter += Time.deltaTime;
		m_FPSFrames++;
		
		// Averages over 16 frames: if they took 0.4 s in total, the frame time is 0.025 s, shown
		// as FPS:40 and MS:25.
		if( m_FPSFrames > 15 )
		{
			float fpsPerFrame = m_FPSCounter / m_FPSFrames;
			float fps = 1.0f / fpsPerFrame;
			
			m_FPSCounterText = "FPS:" + fps.ToString( "###.#" ) + "\n" +
							   "MS:" + (fpsPerFrame * 1000.0f).ToString( "###.#" );
			
			m_FPSFrames = 0.0f;
			m_FPSCounter = 0.0f;
			
			if( m_Skin != null )
			{
				// The label turns red when the averaged rate falls below 30 and black otherwise,
				// and the colour stays until the next 16-frame average.
				if( fps < 30.0f )
				{
					m_Skin.label.normal.textColor = Color.red;
				}
				else
				{
					m_Skin.label.normal.textColor = Color.black;
				}
			}
		}
	}
	
	void OnGUI()
	{
		// Nothing is drawn unless the frame-rate or version flag is set. The render-stats flag and
		// the SVG counters only add lines to a label that is already being drawn.
		if( m_ShowFPSCounter || m_ShowVersionNumber )
		{
			if( m_Skin != null )
			{
				GUI.skin = m_Skin;
			}

			// In Unity's GUI a lower depth draws on top, so the smallest int keeps this label
			// above other OnGUI scripts.
			GUI.depth = int.MinValue;
			
			string strDebugText = String.Empty;
			
			if( m_ShowVersionNumber )
			{
				strDebugText += m_VersionNumber + "\n";
			}
			
			if( m_ShowFPSCounter )
			{
				strDebugText += m_FPSCounterText + "\n";
			}
			
			if( m_ShowRenderStats )
			{
				strDebugText += s_RenderStats + "\n";
			}
			
			strDebugText += s_DebugText;

			// SVG Performance
			strDebugText += "SVG NodesTraversed: " + Jet.SVG.SVGMetrics.NodesTraversed + "\n";
			strDebugText += "SVG NodesRendered: " + Jet.SVG.SVGMetrics.NodesRendered + "\n";

			strDebugText += "SVG QuadsRendered: " + Jet.SVG.SVGMetrics.QuadsRendered + "\n";

			strDebugText += "SVG BoundsUpdated: " + Jet.SVG.SVGMetrics.BoundsUpdated + "\n";
			strDebugText += "SVG NodesTouched: " + Jet.SVG.SVGMetrics.NodesTouched + "\n";

			strDebugText += "SVG WorldMatrixCalculated: " + Jet.SVG.SVGMetrics.WorldMatrixCalculated + "\n";

			strDebugText += "SVG AnimationTraversals: " + Jet.SVG.SVGMetrics.AnimationTraversals + "\n";
			strDebugText += "SVG AnimationTime (ms): " + (Jet.SVG.SVGMetrics.AnimationTime * 1000.0).ToString("F3") + "\n";
			strDebugText += "SVG RenderTime (ms): " + (Jet.SVG.SVGMetrics.RenderTime * 1000.0).ToString("F3") + "\n";
			strDebugText += "SVG MenuTime (ms): " + (Jet.SVG.SVGMetrics.MenuTime * 1000.0).ToString("F3") + "\n";
			strDebugText += "SVG LoadTime (ms): " + (Jet.SVG.SVGMetrics.LoadTime * 1000.0).ToString("F3") + "\n";

			strDebugText += "SVG FindCalls: " + Jet.SVG.SVGMetrics.FindCalls + "\n";
			strDebugText += "SVG FindTime (ms): " + (Jet.SVG.SVGMetrics.FindTime * 1000.0).ToString("F3") + "\n";
			strDebugText += "SVG FindTraversals: " + Jet.SVG.SVGMetrics.FindTraversals + "\n";

			GUI.Label( m_TextBounds, strDebugText );
		}

		// Clear for next frame.
		s_DebugText = String.Empty;
	}
}
