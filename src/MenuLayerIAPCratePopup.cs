/*
 * Shows a crate popup that reveals a resource bundle and grants it when dismissed. The static
 * SetData has to be called before the popup is entered, since EnterPage lays out up to five reward
 * slots from that bundle: resources first, then coins, then premium. Process handles tapping the
 * crate, which plays the opening animation and, after a delay, a burst of particles followed by
 * idle particles. The exit action awards the bundle through Economy, invokes the stored callback
 * and removes the popup.
 */
using UnityEngine;
using Jet;
using Jet.SVG;
using Jet.Menus;
using System.Collections.Generic;

public class MenuLayerIAPCratePopup : MenuLayerMessageBox 
{
	public delegate void OnClaimed();

	/// <summary>
	/// Static, so SetData can be called before any instance is entered; every instance reads the
	/// same values.
	/// </summary>
	private static ResourceBundle m_BundleReward;
	private static OnClaimed m_OnClaimed;

	private static EconomyLevelData m_BuildingData;

	/// <summary>
	/// Parallel per-slot lists, indexes 0 to 4, all indexed by the same slot counter in EnterPage.
	/// </summary>
	private List<SVGText>  m_ResourceAmountText	= new List<SVGText>();
	private List<SVGText>  m_ResourceNameText	= new List<SVGText>();
	private List<SVGImage> m_ResourceIcon		= new List<SVGImage>();
	private List<SVGEntity> m_Slot				= new List<SVGEntity>();
	private List<SVGPanel> m_HUD_MedMeterFrame		= new List<SVGPanel>();
	private SVGEntity  m_SlotsAlignNull;

	private SVGParticleSystem m_ParticleSystem;
	private SVGParticleSystem m_IdleParticleSystem;

	/// <summary>
	/// m_CrateOpened is set by the crate tap; m_PlayedOpenVFX once the burst delay has run out.
	/// </summary>
	private bool	m_CrateOpened;
	private bool	m_PlayedOpenVFX;

	/// <summary>
	/// Seconds between opening the crate and the burst, set to 1.1 in EnterPage.
	/// </summary>
	private float	m_VFXTimer;

	private float	m_OnScreenTimer;

	public override bool Instance()
	{
		bool result = base.Instance();

		m_ResourceIcon.Add( GetSVGResource().FindImage( "VAR:Icon" ) );
		m_ResourceNameText.Add( GetSVGResource().FindText( "VAR:Name" ) );
		m_ResourceIcon.Add( GetSVGResource().FindImage( "VAR:Icon02" ) );
		m_ResourceNameText.Add( GetSVGResource().FindText( "VAR:Name02" ) );
		m_ResourceIcon.Add( GetSVGResource().FindImage( "VAR:Icon03" ) );
		m_ResourceNameText.Add( GetSVGResource().FindText( "VAR:Name03" ) );
		m_ResourceIcon.Add( GetSVGResource().FindImage( "VAR:Icon04" ) );
		m_ResourceNameText.Add( GetSVGResource().FindText( "VAR:Name04" ) );
		m_ResourceIcon.Add( GetSVGResource().FindImage( "VAR:Icon05" ) );
		m_ResourceNameText.Add( GetSVGResource().FindText( "VAR:Name05" ) );

		m_ResourceAmountText.Add( GetSVGResource().FindText( "VAR:Amount" ) );
		m_ResourceAmountText.Add( GetSVGResource().FindText( "VAR:Amount02" ) );
		m_ResourceAmountText.Add( GetSVGResource().FindText( "VAR:Amount03" ) );
		m_ResourceAmountText.Add( GetSVGResource().FindText( "VAR:Amount04" ) );
		m_ResourceAmountText.Add( GetSVGResource().FindText( "VAR:Amount05" ) );

		m_HUD_MedMeterFrame.Add( GetSVGResource().Find( "HUD_MedMeterFrame1" ) as SVGPanel );
		m_HUD_MedMeterFrame.Add( GetSVGResource().Find( "HUD_MedMeterFrame2" ) as SVGPanel );
		m_HUD_MedMeterFrame.Add( GetSVGResource().Find( "HUD_MedMeterFrame3" ) as SVGPanel );
		m_HUD_MedMeterFrame.Add( GetSVGResource().Find( "HUD_MedMeterFrame4" ) as SVGPanel );
		m_HUD_MedMeterFrame.Add( GetSVGResource().Find( "HUD_MedMeterFrame5" ) as SVGPanel );

		m_Slot.Add( GetSVGResource().Find( "Slot01_NULL" ) );
		m_Slot.Add( GetSVGResource().Find( "Slot02_NULL" ) );
		m_Slot.Add( GetSVGResource().Find( "Slot03_NULL" ) );
		m_Slot.Add( GetSVGResource().Find( "Slot04_NULL" ) );
		m_Slot.Add( GetSVGResource().Find( "Slot05_NULL" ) );

		m_SlotsAlignNull = GetSVGResource().Find( "SlotsAlignNull" );

		m_ParticleSystem = new SVGParticleSystem();
		GetSVGResource().Find( "VFX_SparkleExplosion_NULL" ).AddChild( m_ParticleSystem );

		m_IdleParticleSystem = new SVGParticleSystem();
		GetSVGResource().Find( "SparkeNull" ).AddChild( m_IdleParticleSystem );

		GetSVGResource().Find( "VFX_Sparkle01_Copy" ).SetVisible( false );
		Singleton<LiveEditor>.Instance().RegisterObject( m_IdleParticleSystem, "IAPCrate Particles", m_IdleParticleSystem.LiveEditorCallback );

		return result;
	}

	public override void EnterPage()
	{
		base.EnterPage();

		m_OnScreenTimer = 0.0f;

		Jet.Debug.Assert( m_BundleReward != null, "No reward has been set. Did you call SetData?" );

		m_ParticleSystem.LoadSystem( "2DVFX/IAPCrateOpen" );

		m_IdleParticleSystem.LoadSystem( "2DVFX/IAPCrateIdle" );
		// Idle emitters stay off until the crate is opened; Process re-enables them each frame
		// once the burst has played.
		m_IdleParticleSystem.EnableAllEmitters( false );

		// Hides every slot first so unused ones stay hidden; the loop count comes from
		// m_ResourceIcon, so the other lists must be at least as long.
		for( int i=0; i<m_ResourceIcon.Count; i++ )
		{
			m_ResourceIcon[i].SetVisible( false );
			m_ResourceNameText[i].SetVisible( false );
			m_ResourceNameText[i].SetTextBoxType( SVGTextBoxType.SVGTextBox_Fit );
			m_ResourceAmountText[i].SetVisible( false );

			m_Slot[ i ].SetVisible( false );
		}

		if( m_BundleReward != null )
		{
			int r = 0;
			// Resources, coins and premium each take one slot in that order, so together they must
			// not exceed five or the lists are indexed past their end.
			if( m_BundleReward.m_Resources.Count > 0 )
			{
				foreach( KeyValuePair< string, int > pair in m_BundleReward.m_Resources )
				{
					Singleton<Economy>.Instance().SetResourceIcon( m_ResourceIcon[r], pair.Key );

					m_ResourceNameText[r].SetTextTag( pair.Key );

					// Amounts of 1 are hidden, leaving only icon and name.
					if( pair.Value > 1 )
					{
						m_ResourceAmountText[r].SetVisible( true );
						m_ResourceAmountText[r].SetText( pair.Value.ToString() );
					}
					else
					{
						m_ResourceAmountText[r].SetVisible( false );
					}

					m_ResourceIcon[r].SetVisible( true );
					m_ResourceNameText[r].SetVisible( true );

					m_Slot[ r ].SetVisible( true );

					r++;
				}
			}
			
			if( m_BundleReward.m_Coins > 0 )
			{
				m_ResourceIcon[r].SetTexture( "SVG/PNG/ResourceIcon_Coins.png" );
				m_ResourceNameText[r].SetTextTag( "Coins" );
				m_ResourceAmountText[r].SetText( m_BundleReward.m_Coins.ToString() );

				m_ResourceIcon[r].SetVisible( true );
				m_ResourceNameText[r].SetVisible( true );
				m_ResourceAmountText[r].SetVisible( true );

				m_Slot[ r ].SetVisible( true );

				r++;
			}

			if( m_BundleReward.m_Premium > 0 )
			{
				m_ResourceIcon[r].SetTexture( "SVG/PNG/ResourceIcon_Premium.png" );
				m_ResourceNameText[r].SetTextTag( "Premium" );
				m_ResourceAmountText[r].SetText( m_BundleReward.m_Premium.ToString() );

				m_ResourceIcon[r].SetVisible( true );
				m_ResourceNameText[r].SetVisible( true );
				m_ResourceAmountText[r].SetVisible( true );

				m_Slot[ r ].SetVisible( true );

				r++;
			}

			// adjust position based on number drawn
			m_SlotsAlignNull.SetPositionX( 185.0f * ( 5 - r ) );
		}

		for( int i=0; i<m_ResourceNameText.Count; i++ )
		{
			// Runs over every slot, hidden ones included.
			MenuLayerHUDProgressIndicators.HarvestItem.RefreshBG( m_ResourceNameText[i], m_HUD_MedMeterFrame[i] );
		}

		m_CrateOpened = false;
		m_PlayedOpenVFX = false;
		m_VFXTimer = 1.1f;

		GetSubAnimationPlayer(((int) AnimPlayer.eHUD )).PlaySequence( "In" );
		GetSubAnimationPlayer(((int) AnimPlayer.eHUD )).PlaySequence( "Idle_Prompt", -1 );
	}
	
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action))
		{
			return false;
		}

		return true;
	}

	public override void Process()
	{
		// Ensure base updates.
		base.Process();
	
		if(!HasFocus())
		{
			return;
		}

		CameraController.GetInstance().SetMenusHasTouch();
		
		m_OnScreenTimer += Time.deltaTime;

		// Re-evaluated every frame, so idle particles run only once the crate is open and the
		// burst has fired.
		m_IdleParticleSystem.EnableAllEmitters( m_CrateOpened && m_PlayedOpenVFX );
		if( m_CrateOpened && !m_PlayedOpenVFX )
		{
			m_VFXTimer -= Time.deltaTime;
			if( m_VFXTimer <= 0.0f )
			{
				m_PlayedOpenVFX = true;
				m_ParticleSystem.Trigger();
			}
		}

		// Check for button presses.
		int MenuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if (MenuEvent != 0)
		{
			switch ((MenuAction)MenuEvent)
			{
				case MenuAction.eExit:
				{
					GetSubAnimationPlayer(((int) AnimPlayer.eHUD )).PlaySequence( "Out" );
					if( m_BundleReward != null )
					{
						Singleton<Economy>.Instance().AwardResources( m_BundleReward );
						// Called without a null check, so a non-null bundle needs a non-null
						// callback from SetData.
						m_OnClaimed();
					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					MenuRoot.Instance().RemovePopup( "MenuLayerIAPCratePopup" );

					m_IdleParticleSystem.EnableAllEmitters( false );

					break;
				}

				case MenuAction.eCrate:
				{
					// Repeated taps after opening are ignored.
					if( !m_CrateOpened )
					{
						GetSubAnimationPlayer(((int) AnimPlayer.eHUD )).PlaySequence( "In_Items" );
						GetSubAnimationPlayer(((int) AnimPlayer.eHUD )).QueueSequence( "Idle_Open", -1 );

						// The sound is delayed by 1.03 s, close to the 1.1 s burst delay.
						AudioManager.Instance().PlayDelayedSX( "SFX_PositiveLarge", 1.03f );
						m_CrateOpened = true;
					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Call before the popup is shown; also clears m_BuildingData.
	/// </summary>
	public static void SetData(ResourceBundle bundleReward, OnClaimed callback)
	{
		m_BuildingData = null;
		m_BundleReward = bundleReward;
		m_OnClaimed = callback;
	}

	private enum AnimPlayer
	{
		eHUD
	}

	private enum MenuAction
	{
		/// <summary>
		/// eCrate follows as 10001.
		/// </summary>
		eExit = 10000,
		eCrate,
	}
}
