using System.Collections.Generic;
using UnityEngine;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerHUDBase : MenuLayer
{
	protected bool m_AutoConsumeTouch = true;
	protected bool m_AllowPopupVisible = true;

	private SVGEntity m_Root;

	protected float m_HeaderVisibleTimer = 0f;
	protected float m_HeaderHideTimer = 0f;
	
	bool m_AutoFadeEnabled = false;
	float m_AutoFadeRatio;	// 0-1
	float m_AutoFadeTarget = 0f;

	Dictionary<SVGEntity, bool>		m_VisibilityFadeTargets = new Dictionary<SVGEntity, bool>();

	public override bool Instance()
	{
		bool result = base.Instance();
		
		m_Root = GetSVGResource().Find("Root");

		// If we have no in animation on this menu, enable auto fade. Fixes all animation empty menus
		if (m_InAnimation == null)
		{
			m_AutoFadeEnabled = true;
		}

		return result;
	}

    public override void EnterPage()
    {
        base.EnterPage();
        // Starting at 0.25 gives ModifyOpacityForPopups a ratio of 1, so the root shows at full
        // opacity on entry.
        m_HeaderHideTimer = 0.25f;
        
        if (m_AutoFadeEnabled)
        {
            m_AutoFadeTarget = 1;
        }
    }

	public override bool Animate()
	{
		if (m_AutoFadeEnabled)
		{
			if (m_AutoFadeTarget != m_AutoFadeRatio)
			{
				if (m_AutoFadeTarget > m_AutoFadeRatio)
				{
					// Steps toward the target at the configured speed and clamps so it never
					// overshoots.
					m_AutoFadeRatio = Mathf.Min(m_AutoFadeTarget, m_AutoFadeRatio + Time.deltaTime * GameConfig.HUD_MENU_FADE_SPEED);
				}
				else
				{
					m_AutoFadeRatio = Mathf.Max(m_AutoFadeTarget, m_AutoFadeRatio - Time.deltaTime * GameConfig.HUD_MENU_FADE_SPEED);
				}
			}
			SetViewOpacity(m_AutoFadeRatio);
		}
		
		ProcessVisibilityFade();

		return base.Animate();
	}

	/// <summary>
	/// Returning false keeps the page exiting, so this is called again each frame until the
	/// fade-out reaches 0; a next menu that also uses this layer keeps it opaque instead.
	/// </summary>
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		// return early if it hasn't been set to exiting yet
		if (!base.ExitPage(action))
		{
			return false;
		}
		
		if (m_AutoFadeEnabled)
		{
			bool nextMenuIsChild = false;
			
			MenuPage nextMenu = MenuRoot.Instance().GetNextMenu();
			if( nextMenu != null &&
				nextMenu.HasMenuLayer( this ))
			{
				nextMenuIsChild = true;
			}

			if (!nextMenuIsChild)
			{
				m_AutoFadeTarget = 0;
				
				if (m_AutoFadeRatio != m_AutoFadeTarget)
				{
					return false;
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Uses the Menu Layer's Fade In / Out functions to handle enabling / disabling the entity's visibility.
	/// If fade is false, this is identical to calling SetVisible on the entity, except cleaner =)
	/// </summary>
	public void SetEntityVisibilty(SVGEntity entity, bool visible, bool fade = true)
	{
		if (!fade)
		{
			entity.SetVisible(visible);
			if (m_VisibilityFadeTargets.ContainsKey(entity))
			{
				m_VisibilityFadeTargets.Remove(entity);
			}
		}
		else
		{
			// The entry stays in the dictionary after the fade finishes; only a call with fade
			// false removes it.
			m_VisibilityFadeTargets[entity] = visible;
		}
	}

	private void ProcessVisibilityFade()
	{
		foreach (KeyValuePair<SVGEntity, bool > entry in m_VisibilityFadeTargets)
		{
			SVGEntity entity = entry.Key;
			float targetOpacity = 1f;
			float currentOpacity = entity.GetOpacity();

			// if our visibility doesn't match our userdata visibility...
			if (entity.IsVisible() != entry.Value)
			{
				if (entry.Value == true)
				{
					// if we have to go visible, we need to set it visible right away 
					// then go back down to zero opacity
					
					entity.SetOpacity(0);
					entity.SetVisible(true);
					
					// make sure our target is 1 so we proceed to process it correctly
					targetOpacity = 1f;
				}
				else
				{
					// if we have to make the menu invisible, keep going until we hit 0 opacity,
					// with quick out on 0 opacity, and then set it invisible

					targetOpacity = 0f;
					
					// once we reach our target, set our visibility off
					if (targetOpacity == currentOpacity)
					{
						entity.SetVisible(false);
					}
				}
			}

			if (targetOpacity != currentOpacity)
			{
				if (targetOpacity > currentOpacity)
				{
					currentOpacity = Mathf.Min(targetOpacity, currentOpacity + Time.deltaTime * GameConfig.HUD_MENU_FADE_SPEED);
				}
				else
				{
					currentOpacity = Mathf.Max(targetOpacity, currentOpacity - Time.deltaTime * GameConfig.HUD_MENU_FADE_SPEED);
				}
				
				entity.SetOpacity(currentOpacity);
			}
		}
	}

	public override void Process()
	{
		base.Process();
		
		if (m_AutoConsumeTouch)
		{
			if( HasAMenuOptionGotFocus())
			{
				CameraController.GetInstance().SetMenusHasTouch();
			}
		}
		
		// The letterbox fade takes precedence over popup dimming.
		if( MenuLayer2DSpotlight.GetInstance().IsLetterboxVisible() )
		{
			m_Root.SetOpacity( 1.0f-MenuLayer2DSpotlight.GetInstance().GetLetterboxInterpRatio() );
		}
		else if( m_AllowPopupVisible )
		{
			ModifyOpacityForPopups();
		}
	}

	protected virtual void ModifyOpacityForPopups()
	{
		if( MenuRoot.Instance().IsPopupShown(null) )
		{
			m_HeaderVisibleTimer += Time.deltaTime;
			// The root fades out over 0.25 seconds while a popup shows.
			m_Root.SetOpacity(1 - m_HeaderVisibleTimer / 0.25f);
			
			m_HeaderHideTimer = 0;
		}
		else
		{
			m_HeaderHideTimer += Time.deltaTime;
			float ratio = m_HeaderHideTimer / 0.25f;
			if (ratio > 1f) { ratio = 1f; }
			
			m_Root.SetOpacity(ratio);
			
			// We are visible, so reset timers
			m_HeaderVisibleTimer = 0;
		}
	}

	protected void PlayTouchAudio()
	{
		AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
		// Plays the press sound 0.055 seconds after the touch-down sound.
		AudioManager.Instance().PlayDelayedSX("SFX_ButtonPress", 0.055f);
	}


	public void SetAutoFadeEnable(bool enable)
	{
		m_AutoFadeEnabled = enable;
	}
	
	/// <summary>
	/// Pop-in scale for 0..1: eases up to 1.3 at ratio 0.8, then falls back linearly to 1. For
	/// example, ratio 0.9 gives Lerp(1.3, 1, 0.5) = 1.15.
	/// </summary>
	public float GetScalePop(float ratio)
	{
		if (ratio <= 0)
		{
			return 0F;
		}
		else if (ratio >= 1f)
		{
			return 1F;
		}
		else
		{
			float REACTION_TIME = 0.8F;
			float MAX_SCALE = 1.3f;
			
			if (ratio <= REACTION_TIME)
			{
				return MathUtils.Easing.EaseIn(ratio / REACTION_TIME, MathUtils.EasingType.Quadratic) * MAX_SCALE;
			}
			else
			{
				ratio -= REACTION_TIME;
				return Mathf.Lerp(MAX_SCALE, 1f, ratio / (1 - REACTION_TIME));
			}
		}
	}
}
