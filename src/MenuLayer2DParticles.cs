/*
 * Shows 2D weather particles in a menu layer. Initialize creates an SVG particle system under the
 * layer's SVG root and registers it with the live editor. Each Process call compares the current
 * weather's 2D effect name with the last one seen, then loads the new system or disables all
 * emitters when the name is empty. The other overrides pass straight through to the base.
 */
using System;
using UnityEngine;

using Jet;
using Jet.Menus;
using Jet.SVG;


public class MenuLayer2DParticles : MenuLayer
{
	private static MenuLayer2DParticles s_Instance;

	private SVGParticleSystem 	m_WeatherParticleSystem;

	string           			m_CurrentWeather2DVFX = String.Empty;
	
	static MenuLayer2DParticles()
	{
	}


	public override bool Instance()
	{
		bool result = base.Instance();

		return result;
	}
	
	 public override bool Initialize()
	{
		bool result = base.Initialize();

		if(result == false)
		{
			return false;
		}

		s_Instance = this;

		m_WeatherParticleSystem = new SVGParticleSystem();
		GetSVGResource().GetHierarchy().GetRoot().AddChild(m_WeatherParticleSystem);

		Singleton<LiveEditor>.Instance().RegisterObject(m_WeatherParticleSystem, "Weather 2D Particles", m_WeatherParticleSystem.LiveEditorCallback);

		return result;
	}

	public override void EnterPage()
	{
		base.EnterPage();
	}

	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action))
		{
			return false;
		}
		
		return true;
	}

	public override bool Animate()
	{
		bool result = base.Animate();

		return result;
	}
	
	public override void Process()
	{
		if(Singleton<WeatherManager>.IsInstanced())
		{
			WeatherDatabase.WeatherEvent currWeather = Singleton<WeatherManager>.Instance().GetCurrentWeather();
			// Comparing against the cached name means LoadSystem runs only when the effect
			// changes. While there is no WeatherManager instance or no current weather, the
			// previous effect keeps playing.
			if(currWeather != null && m_CurrentWeather2DVFX != currWeather.m_2DVFX)
			{
				m_CurrentWeather2DVFX = currWeather.m_2DVFX;

				if(m_CurrentWeather2DVFX == String.Empty)
				{
				   m_WeatherParticleSystem.EnableAllEmitters(false);
				}
				else
				{
                    m_WeatherParticleSystem.LoadSystem(m_CurrentWeather2DVFX);
				}
			}
		}
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
