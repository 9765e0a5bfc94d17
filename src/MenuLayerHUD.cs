/*
 * Drives the in-game HUD overlay. Instance binds fields to named SVG elements once, and nothing
 * else runs safely before it. Each focused Process call then refreshes the currency, XP and people
 * readouts, the weather, offers and the selection donut. While the HUD is the current visible
 * menu, Process also polls touches for the compass, the notification widget and the alert popout,
 * and dispatches the HUD's button events. ApplyUIMask ends every Process call, and also runs when
 * focus is lost, to pick which element groups show from the current or next menu, popups and
 * quest-driven visibility. Notification counts are recomputed by event callbacks, either at once
 * or through a dirty flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Globalization;
using Jet.SVG;
using Jet.Menus;
using Jet;

public class MenuLayerHUD : MenuLayerHUDBase
{
	/// <summary>
	/// Caches every HUD element by its SVG name and passes through the base result; the update
	/// methods use most of these fields with no null check, so each name looked up here must exist
	/// in the SVG resource.
	/// </summary>
	public override bool Instance()
	{
		bool ret = base.Instance();
		
		// The selection donut is the one element built in code rather than found by name; it is
		// added to the hierarchy root so UpdateSelectionDonut can place it anywhere under the
		// touch.
		m_SelectionTimerDonut = new SVGDonut();
		GetSVGResource().GetHierarchy().GetRoot().AddChild( m_SelectionTimerDonut );
		
		m_Wallet = GetSVGResource().Find("Wallet_Null");
		
		m_CrossPromotionButton = GetSVGResource().Find("CrossPromotionButton");
		
		m_XPProgress = GetSVGResource().Find("XPProgress") as Jet.SVG.SVGPanel;
		
		m_XPText = GetSVGResource().FindText("VAR:XP");
		// The XP text receives the formatted XP template, whose length varies with the numbers, so
		// it uses the fit text box type.
		m_XPText.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
		
		m_XPLevelText = GetSVGResource().FindText("VAR:LevelNumber");
		
		m_CoinText = GetSVGResource().FindText("VAR:Coins");
		
		m_PremiumText = GetSVGResource().FindText("VAR:Premium");
		
		m_PeopleText = GetSVGResource().FindText("VAR:People");
		
		m_CurrentWeatherText = GetSVGResource().FindText("HUDCurrentWeather");
		
		m_WeatherTimerText = GetSVGResource().FindText("HUDTimeUntilNextEvent");
		
		m_AlertTitle = GetSVGResource().FindText("Alert_Title");
		
		m_AlertBody = GetSVGResource().FindText("Alert_Message");
		
		//Top left widget
		m_NotificationsWidgetMain = GetSVGResource().Find("Notifications_Button");
		m_InboxOption = GetSVGResource().Find("Inbox_Button");
		m_AchievementsOption = GetSVGResource().Find("Achievements_Button");
		m_SettingsOption = GetSVGResource().Find("Settings_Button");
		
		m_Compass = GetSVGResource().Find("Compass_Null");
		
		m_CompassImage = GetSVGResource().FindImage("compass");
		
		m_EditModeText = GetSVGResource().FindText("EditMode");
		
		m_WeatherNull = GetSVGResource().Find("WeatherNull");
		
		m_XP_Null = GetSVGResource().Find("XP_Null");
		m_Premium_Null = GetSVGResource().Find("Premium_Null");
		m_TaskMenuButton = GetSVGResource().Find("TaskMenuButton");
		m_Coins_Null = GetSVGResource().Find("Coins_Null");
		m_Season_Null = GetSVGResource().Find("SeasonPips_NULL");
		m_People_Null = GetSVGResource().Find("People_Null");
		m_Settings_Null = GetSVGResource().Find("Settings_NULL");
		m_Achievments_Null = GetSVGResource().Find("Achievements_NULL");
		m_Inbox_Null  = GetSVGResource().Find("Inbox_NULL");
		m_Notifications_Null = GetSVGResource().Find("Alerts_NULL");
		m_Alert_Null = GetSVGResource().Find("Notifications_NULL");
		m_HUD_notificationBG = GetSVGResource().Find("HUD_notificationBG");
		
		//Buy people button
		m_BuyPeopleButton = GetSVGResource().Find("BuyPeopleButton");
		
		m_Premium_IAPButton = GetSVGResource().Find("Premium_IAPButton");
		m_CoinStoreButton = GetSVGResource().Find("CoinStoreButton");
		m_OfferWallButton = GetSVGResource().Find( "OfferWallButton" );
		
		m_OfferNull = GetSVGResource().Find( "OfferNull" );
		m_OfferTimeText = GetSVGResource().FindText("OfferTimeLimit");
		
		m_SaleStamp = GetSVGResource().Find("SaleStamp");
		
		m_PremiumIcon = GetSVGResource().Find("PremiumIcon");
		m_CoinIcon = GetSVGResource().Find("CoinIcon");
		
		// Builds the names "PipSlot01" to "PipSlot07" and "Pip01" to "Pip07"; list index 0 holds
		// the element numbered 01, and the single "0" prefix only works for one-digit numbers.
		for(int i=1; i<=7; ++i)
		{
			m_DayPipSlots.Add(GetSVGResource().Find(string.Concat("PipSlot0", i)));
			m_DayPips.Add(GetSVGResource().Find(string.Concat("Pip0", i)));
		}
		
		// With day pips disabled, all fourteen pip and slot elements are hidden here, and
		// UpdateHudNumbers also skips pip updates.
		if( m_EnableDayPips == false )
		{
			for(int i=0; i<m_DayPipSlots.Count; i++)
			{
				m_DayPips[i].SetVisible(false);
				m_DayPipSlots[i].SetVisible(false);
			}
		}
		
		// Each counter pairs a root group, shown or hidden by count, with the text that holds the
		// number.
		m_TotalNotifications.m_Root = GetSVGResource().Find("NotificationsCounter_NULL");
		m_TotalNotifications.m_Count = GetSVGResource().FindText("NotificationsCount");
		
		m_InboxNotifications.m_Root = GetSVGResource().Find("InboxCounter_NULL");
		m_InboxNotifications.m_Count = GetSVGResource().FindText("InboxCount");
		
		m_AchivementNotifications.m_Root = GetSVGResource().Find("AchievementsCounter_NULL");
		m_AchivementNotifications.m_Count = GetSVGResource().FindText("AchievementsCount");
		
		//subscribe to notification events
		EventManager.Instance().RegisterForEvent( OnNotificaionUpdate, "fbreciv");
		// All five notification events share one handler, which either recounts at once or marks
		// the counters dirty.
		EventManager.Instance().RegisterForEvent( OnNotificaionUpdate, "fbremv");
		EventManager.Instance().RegisterForEvent( OnNotificaionUpdate, "achvrep");
		EventManager.Instance().RegisterForEvent( OnNotificaionUpdate, "achvload");
		EventManager.Instance().RegisterForEvent( OnNotificaionUpdate, "achClaim");
		
		// A language change only cuts short the open alert; see OnLanguageChanged.
		EventManager.Instance().RegisterForEvent( OnLanguageChanged, "langSel");
		
		// Debug items play the alert animations without queuing a real alert.
		Singleton<DebugMenu>.Instance().AddDebugMenuItem("HUD","Show alert",DBGShowAlert);
		Singleton<DebugMenu>.Instance().AddDebugMenuItem("HUD","Show alert right",DBGShowAlertRight);

		return ret;
	}

	/// <summary>
	/// Enter this page
	/// </summary>
	public override void EnterPage()
	{
		// The base runs first; after it, this entry rechecks offers, clears the cross promo flag
		// so Process recomputes the button once the world is fully loaded, and scales the layout
		// for iPad aspect.
		base.EnterPage();
		
		// refresh the list of offers to see if changes were made in the previous screen (consumed offers)
		Singleton<AdvertisingManager>.Instance().PollOfferWallRewards( false );
		
		// reset cross promo init, but include a check for if the game is loaded.
		// if the game is not loaded at this point, flag for cross promo being initialised so that
		// we can check when the game has loaded.
		m_CrossPromoInit = false;
		
		// On iPad aspect, five alignment groups are scaled to 0.8.
		if( MenuRoot.Instance().IsIPadAspect() == true )
		{
			((Jet.SVG.GeNode)GetSVGResource().Find("Left:AlignTop")).SetScale(0.8f);
			((Jet.SVG.GeNode)GetSVGResource().Find("Left:Align")).SetScale(0.8f);
			((Jet.SVG.GeNode)GetSVGResource().Find("Right:AlignBottom")).SetScale(0.8f);
			((Jet.SVG.GeNode)GetSVGResource().Find("Right:AlignTop")).SetScale(0.8f);
			((Jet.SVG.GeNode)GetSVGResource().Find("Left:AlignBottom")).SetScale(0.8f);
		}
		
		// The template is read on each entry and is filled by string.Format with the XP gained
		// this level and the XP span of the level; before the first entry it is empty, so the XP
		// text stays blank.
		m_XPTemplate = Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("XPThisLevel");
		
		// Each entry starts with the notification widget closed and no option focused.
		m_NotificationWidgetOpen = false;
		m_InboxFocused = false;
		m_AchievementsFocused = false;
		m_SettingsFocused = false;
	}

	/// <summary>
	/// Exit this page
	/// </summary>
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		// The exit is refused while the base refuses or the notification widget animation is still
		// playing, so the widget cannot be cut off mid-animation.
		if (!base.ExitPage(action)) return false;
		if (!GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).Finished()) return false;
		return true;
	}
	
	/// <summary>
	/// Applies the shared pulse scale that ProcessPulse advances in Process.
	/// </summary>
	public override bool Animate()
	{
		bool ret = base.Animate();
		
		float scale;
		
		if(m_OfferAvailable == true)
		{
			// With pulse bounds 0.95 to 1.15, the sale stamp swings between 0.7125 and 0.8625.
			scale = GetPulseScale()*0.75f;
			m_SaleStamp.SetScale(scale);
		}
		
		if (QuestTypeTutorialBuyPeople.ShouldPulseOnHUD() == true)
		{
			scale = GetPulseScale();
			m_BuyPeopleButton.SetScale(scale);
		}
		else
		{
			// The buy people button is forced back to 1.0 on every frame it is not pulsing, so it
			// never stays stuck at a pulse size.
			m_BuyPeopleButton.SetScale(1.0f);
		}
		
		return ret;
	}

	/// <summary>
	/// Updates the HUD's debug items.
	/// </summary>
	private void UpdateDebugItems()
	{
		// The compass and weather groups both follow the static toggle; the edit mode label
		// follows Game.IsEditModeActive.
		if(s_ShowCompassAndWeather)
			m_Compass.SetVisible(true);
		else
			m_Compass.SetVisible(false);
		
		if(s_ShowCompassAndWeather)
			m_WeatherNull.SetVisible(true);
		else
			m_WeatherNull.SetVisible(false);
		
		m_EditModeText.SetVisible(Game.IsEditModeActive());
	}

	/// <summary>
	/// Sets the HUD's number values.
	/// </summary>
	private void UpdateHudNumbers()
	{
		// Returns early until the camera, the economy and a fully loaded world all exist; the
		// cached values start at -1, so the first full pass writes every readout.
		if (CameraController.GetInstance() == null) return;

		if(Singleton<Economy>.Instance() == null) return;

		if (GameWorld.GetInstance() == null || !GameWorld.GetInstance().IsFullyLoaded()) return;
		
		if(m_CoinsValue != Singleton<Economy>.Instance().Coins)
		{
			// "N0" with the invariant culture always groups with commas, for example 12345 becomes
			// "12,345", whatever the device locale.
			m_CoinText.SetText(Singleton<Economy>.Instance().Coins.ToString("N0", CultureInfo.InvariantCulture));
			m_CoinsValue = Singleton<Economy>.Instance().Coins;
		}
		
		if(m_PremiumValue != Singleton<Economy>.Instance().Premium)
		{
			m_PremiumValue = Singleton<Economy>.Instance().Premium;
			m_PremiumText.SetText(Singleton<Economy>.Instance().Premium.ToString("N0", CultureInfo.InvariantCulture));
		}
		
		// The XP texts and bar are rebuilt only when raw XP changes. For example, Xp 1500,
		// previous level 1000 and next level 2000 give "500" and "1,000" in the template.
		if(m_xpValue != Singleton<Economy>.Instance().Xp)
		{
			int xpThisLevel	= Singleton<Economy>.Instance().Xp - Singleton<Economy>.Instance().XpForPreviousLevel;
			int xpNextLevel	= Singleton<Economy>.Instance().XpForNextLevel - Singleton<Economy>.Instance().XpForPreviousLevel;
			m_XPText.SetText( string.Format( m_XPTemplate, xpThisLevel.ToString("N0", CultureInfo.InvariantCulture), xpNextLevel.ToString("N0", CultureInfo.InvariantCulture) ) );
			
			m_XPLevelText.SetText(Singleton<Economy>.Instance().XpLevelTruncated.ToString());
			
			// XpLevel carries the fraction through the current level, so 4.37 fills the bar to
			// 0.37 while the level text shows the truncated level.
			float xpPercentToNext = Singleton<Economy>.Instance().XpLevel - Mathf.FloorToInt(Singleton<Economy>.Instance().XpLevel);
			m_XPProgress.SetHorizontalFillCrop( xpPercentToNext );
			
			m_xpValue = Singleton<Economy>.Instance().Xp;
		}
		
		int availablePop = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
		int totalPop = GameWorld.GetInstance().GetPeopleManager().GetPopulationCount();
		// The text is rewritten only when the available count changes, so a change in the total
		// alone shows at the next change in available people.
		if(m_PeopleValue != availablePop)
		{
			m_PeopleValue = availablePop;
			
			m_PeopleText.SetText(availablePop + " / " + totalPop);
		}
		
		//update bearing info
		float bearing = CameraController.GetInstance().GetViewBearing();
		// The camera bearing is in degrees and SetRotation takes radians.
		m_Compass.SetRotation(bearing*Mathf.Deg2Rad);
		
		//update day pips
		if(m_EnableDayPips == true && Singleton<WeatherManager>.IsInstanced())
		{
			int newSeasonDays = Singleton<WeatherManager>.Instance().GetDaysElapedInCurrentSeason();
			
			if(m_LastUpdateSeasonDays != newSeasonDays)
			{
				for(int i=0; i < m_DayPips.Count; ++i)
				{
					// Each index shows exactly one of pip or slot. For example, 2 days elapsed
					// shows pips 0 to 2 and slots 3 to 6.
					m_DayPips[i].SetVisible((newSeasonDays >= i));
					m_DayPipSlots[i].SetVisible((newSeasonDays < i));
				}
			}
		}
	}

	/// <summary>
	/// Updates the HUD compass.
	/// </summary>
	private void UpdateCompass()
	{
		// Touch handling here runs only while the compass is enabled, but the tap timer and tap
		// counter live across frames.
		if(s_ShowCompassAndWeather == true)
		{
			
			TouchData[] touches = CameraController.GetInstance().GetTouchData();
			int touchCount = CameraController.GetInstance().GetNumTouches();
			// Holding one finger on the compass claims the touch from the camera and turns the
			// view toward north every frame. The first frame of a touch opens a 0.25 s window for
			// a double tap.
			if (touchCount == 1)
			{
				if (m_Compass.HitTest(GetSVGPos(0)))
				{
					if (touches[0].touchThisFrame || m_TouchingCompass == true)
					{
						if (touches[0].touchThisFrame == true)
						{
							m_CompassDoubleTapTimer = 0.25f;
						}
						
						m_TouchingCompass = true;
						
						CameraController.GetInstance().SetMenusHasTouch();
	
						CameraController.GetInstance().RotateTowardsNorth( Time.deltaTime, 0.5f );
					}
				
				}
				else
				{
					m_TouchingCompass = false;
				}
			}
			else
			{
				// Any frame without exactly one touch counts as a release. A release that ends a
				// compass touch inside the window counts a tap and widens the window to 0.5 s. For
				// example, down at 0, up at 0.1, down at 0.3 and up at 0.4 gives two taps and
				// resets the bearing.
				if(m_TouchingCompass == true && m_CompassDoubleTapTimer > 0.0f)
				{
					++m_CompassTaps;
					m_CompassDoubleTapTimer = 0.5f;
					if(m_CompassTaps >= 2)
					{
						CameraController.GetInstance().ResetCameraBearing();
					}
				}
				m_TouchingCompass = false;
			}
			
			
			//remove time from compas timer
			m_CompassDoubleTapTimer -= Time.deltaTime;
			
			//reset Compass taps if we wait too long between touches
			if(m_CompassDoubleTapTimer < 0)
			{
				// Taps are cleared only when the window runs out, so a third quick tap after a
				// reset resets the bearing again.
				m_CompassTaps = 0;
			}
		}
		
		// This check sits outside the enabled block, so a compass hold still owns the touch for
		// the frame the compass is switched off.
		if(m_TouchingCompass == true)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}
	}

	/// <summary>
	/// Updates the HUD weather.
	/// </summary>
	private void UpdateWeather()
	{
		// Unlike UpdateHudNumbers, this calls the weather manager instance without an IsInstanced
		// check; nothing is shown unless a current weather exists.
		if(s_ShowCompassAndWeather == true)
		{
			if(Singleton<WeatherManager>.Instance().GetCurrentWeather() != null)
			{
				m_CurrentWeatherText.SetText(Singleton<WeatherManager>.Instance().GetCurrentWeather().m_ID);
				
				// During an active event the countdown shows the time left in red; otherwise it
				// counts to the next event.
				if(Singleton<WeatherManager>.Instance().IsWeatherEventActive() == true)
				{
					m_WeatherTimerText.SetFillColour(Color.red);
					m_WeatherTimerText.SetNumber(Mathf.CeilToInt(Singleton<WeatherManager>.Instance().GetTimeLeftOfCurrentWeatherEvent()), SVGTextNumberFormat.SVGTextNumberFormat_hHmMsS);
				}
				else
				{
					// The seconds are rounded up, so 59.2 shows as 60 and stays green; below 60
					// the text turns orange, set as RGBA 255,103,0,255.
					int timeUntilNextWeatherSeconds = Mathf.CeilToInt(Singleton<WeatherManager>.Instance().GetTimeUntilNextWeatherEvent());
					m_WeatherTimerText.SetNumber(timeUntilNextWeatherSeconds, SVGTextNumberFormat.SVGTextNumberFormat_hHmMsS);
					if(timeUntilNextWeatherSeconds < 60)
						m_WeatherTimerText.SetFillColour(MathUtils.ColorFromRGBA(255,103,0,255));
					else
						m_WeatherTimerText.SetFillColour(Color.green);
				}
			}
		}
	}
	
	private void UpdateSelectionDonut()
	{
		if(CameraController.GetInstance() == null)
		{
			return;
		}
		
		if(m_SelectionTimerDonut == null)
			return;

		// Hold ratios up to 0.1 show nothing; above that, the range 0.1 to 1 is remapped to a 0 to
		// 1 fill, so 0.55 gives 0.45 / 0.9 = 0.5.
		const float c_SelectThreshold = 0.1f;
		float camHoldPercent = CameraController.GetInstance().GetDragSelectionRatio();
		if(camHoldPercent > c_SelectThreshold)
		{
			float percentB = camHoldPercent - c_SelectThreshold;
			percentB /= (1.0f - c_SelectThreshold);
			m_SelectionTimerDonut.SetVisible(true);
			m_SelectionTimerDonut.SetPosition(GetSVGPos(0));
			m_SelectionTimerDonut.SetFillPercent(percentB);
		}
		else
		{
			// Hiding takes two frames: the first drops the fill to zero, the next hides the donut.
			if(m_SelectionTimerDonut.GetFillPercent() > 0.0f)
			{
				m_SelectionTimerDonut.SetFillPercent(0.0f);
			}
			else
			{
				m_SelectionTimerDonut.SetVisible(false);
			}
		}
	}
	
	/// <summary>
	/// Button input polling to make the notification widget work.
	/// </summary>
	private void UpdateNotificationWidget()
	{
		if(CameraController.GetInstance() == null)
		{
			return;
		}
		
		TouchData[] touches = CameraController.GetInstance().GetTouchData();
		int touchCount = CameraController.GetInstance().GetNumTouches();
		
		bool selectInput = false;
		bool preventInput = false;
		
		// While the widget is open the notification group fades out at 3 units per second, about a
		// third of a second from full. It fades back in once the widget is closed.
		if(m_NotificationWidgetOpen == true)
		{
			float apha = m_Notifications_Null.GetOpacity();
			if(apha > 0.0f)
			{
				apha -= Time.deltaTime*3.0f;
				m_Notifications_Null.SetOpacity(apha);
			}
		}
		else
		{
			float apha = m_Notifications_Null.GetOpacity();
			if(apha < 1.0f)
			{
				apha += Time.deltaTime*3.0f;
				m_Notifications_Null.SetOpacity(apha);
			}
		}
		
		// Only single-finger input drives the widget. Two or more fingers neither open, select nor
		// trigger an option.
		if(touchCount == 1)
		{
			if(m_NotificationWidgetOpen == false)
			{
				if(touches[0].touchThisFrame == true)
				{
					if(m_Notifications_Null.IsVisible() == true)
					{
						// Opening needs a new touch on the main button while the notifications
						// group is visible. After clearing, the open sequence is queued unless the
						// queue is non-empty and it is already playing.
						if(m_NotificationsWidgetMain.HitTest(GetSVGPos(0)) == true)
						{
							CameraController.GetInstance().SetMenusHasTouch();
							m_NotificationWidgetOpen = true;
							GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).ClearSequenceQueue();
							
							if(GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).GetQueueLength() == 0 ||
							   GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).GetCurrentSequence().GetName() != "Notifications_Open")
							{
								GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Open");
							}
						}
					}
				}
			}
			else
			{
				// While open, any new touch closes the widget unless the same frame moves focus
				// onto an option, which sets this back to false.
				selectInput = touches[0].touchThisFrame;
				//open up
				if(m_NotificationsWidgetMain.HitTest(GetSVGPos(0)) == false || 
					GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).Finished() == true)
				{
					// Moving onto an option focuses it, with its select animation and touch sound.
					// Moving off it plays the deselect animation; each option is handled the same
					// way.
					if(m_InboxOption.HitTest(GetSVGPos(0)))
					{
						if(m_InboxFocused == false)
						{
							m_InboxFocused = true;
							selectInput = false;
							GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Messages).PlaySequence("NotOption1_Select");
							AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
						}
					}
					else
					{
						if(m_InboxFocused == true)
						{
							m_InboxFocused = false;
							GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Messages).PlaySequence("NotOption1_DeSelect");
						}
					}
					
					if(m_AchievementsOption.HitTest(GetSVGPos(0)))
					{
						if(m_AchievementsFocused == false)
						{
							m_AchievementsFocused = true;
							selectInput = false;
							GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Achievements).PlaySequence("NotOption2_Select");
							AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
						}
					}
					else
					{
						if(m_AchievementsFocused ==	true)
						{
							m_AchievementsFocused = false;
							GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Achievements).PlaySequence("NotOption2_DeSelect");
						}
					}
					
					if(m_SettingsOption.HitTest(GetSVGPos(0)))
					{
						if(m_SettingsFocused == false)
						{
							m_SettingsFocused = true;
							selectInput = false;
							GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Settings).PlaySequence("NotOption3_Select");
							AudioManager.Instance().PlaySFX("SFX_ButtonTouchDown");
						}
					}
					else
					{
						if(m_SettingsFocused ==	true)
						{
							m_SettingsFocused = false;
							GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidgetSelect_Settings).PlaySequence("NotOption3_DeSelect");
						}
					}
				}
				if(selectInput == true)
				{
					GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Close");
					m_NotificationWidgetOpen = false;
					preventInput = true;
				}
			}
		}
		else if(touchCount < 1 && m_NotificationWidgetOpen == true)
		{
			if(m_InboxFocused == true)
			{
				GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Close");
				m_NotificationWidgetOpen = false;
				preventInput = true;
				MenuRoot.Instance().StartMenu("Inbox", false);
				AudioManager.Instance().PlaySFX("SFX_ButtonPress");
			}
			else if(m_AchievementsFocused == true)
			{
				GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Close");
				m_NotificationWidgetOpen = false;
				preventInput = true;
				MenuRoot.Instance().StartMenu("Achievements", false);
				AudioManager.Instance().PlaySFX("SFX_ButtonPress");
			}
			else if(m_SettingsFocused == true)
			{
				GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).QueueSequence("Notifications_Close");
				m_NotificationWidgetOpen = false;
				preventInput = true;
				MenuRoot.Instance().StartMenu("Settings", false);
				AudioManager.Instance().PlaySFX("SFX_ButtonPress");
			}
		}
		
		if(m_NotificationWidgetOpen == true)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}
		// Counters marked dirty while the HUD was current are recomputed here, on a frame when the
		// HUD is current and visible.
		if(m_NotificationCounterDirty == true)
		{
			UpdateNotificationCounters();
		}
		
		// The per-option counters show while the widget is open, on the frame it closes, and while
		// the close sequence is still playing; each also needs a count above zero. This overrides
		// the visibility UpdateNotificationCounters set.
		bool showCounters = m_NotificationWidgetOpen || preventInput || (GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).GetCurrentSequence().GetName() == "Notifications_Close" && (GetSubAnimationPlayer((int)AnimationPlayer.eNotificationWidget).Finished() == false));
		m_Alert_Null.SetShouldFlushText(showCounters);
		m_InboxNotifications.m_Root.SetVisible(showCounters && m_InboxNotices > 0);
		m_AchivementNotifications.m_Root.SetVisible(showCounters && m_AchievementNotices > 0);
	}
	
	/// <summary>
	/// Shows alerts when they are on the queue.
	/// </summary>
	private void UpdateAlerts(bool onCorrectMenu = true)
	{
		// Off the HUD, an open alert drains three extra units a second on top of the one below, 4
		// in all, so the 4 s alert closes after 1 s.
		if(onCorrectMenu == false &&
		   m_AlertsOpen == true &&
		   GetSubAnimationPlayer((int) AnimationPlayer.eAlertPopout).Finished() == true &&
		   m_NotificationWidgetOpen == false)
		{
			m_AlertTimer -= Time.deltaTime*3.0f;
			if(m_AlertTimer < 0.0f)
			{
				CloseAlert();
			}
		}
		
		if(m_AlertsOpen == true)
		{
			// The timer only runs once the popout animation has finished and while the widget is
			// closed, so an alert stays up for 4 s plus its in-animation.
			if(GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).Finished() == true && 
				m_NotificationWidgetOpen == false)
			{
				m_AlertTimer -= Time.deltaTime;
				
				if(m_AlertTimer < 0.0f)
				{
					CloseAlert();
				}
			}
			
			if(m_CurrentAlert != null)
			{
				if(m_NotificationWidgetOpen == false)
				{
					TouchData[] touches = CameraController.GetInstance().GetTouchData();
					int touchCount = CameraController.GetInstance().GetNumTouches();
					
					// A new single tap on the alert background, but not on the widget button, acts
					// on the alert. It selects the alert's building, or with no building clears
					// the selection and tracks the camera to the target. Then it closes the alert
					// and claims the touch.
					if(touchCount == 1 && 
					   touches[0].touchThisFrame == true && 
					   m_HUD_notificationBG.HitTest(GetSVGPos(0)) &&
					   m_NotificationsWidgetMain.HitTest(GetSVGPos(0)) == false)
					{
						if (m_CurrentAlert.m_Building != null)
						{
							GameWorld.GetInstance().SelectBuilding(m_CurrentAlert.m_Building, true);
						}
						else
						{
							GameWorld.GetInstance().CancelCurrentSelection();
							CameraController.GetInstance().CameraTrackTransform(m_CurrentAlert.m_TargetPos);
						}
						
						CloseAlert();
						CameraController.GetInstance().SetMenusHasTouch();
					}
				}
			}
		}
		else
		{
			// New alerts are taken only on the HUD, with the widget closed and the popout idle.
			// The first alert is removed from the manager's shared queue, so each alert shows
			// once.
			if(onCorrectMenu == true)
			{
				List<GameAlertManager.Alert> alertQueue = Singleton<GameAlertManager>.Instance().GetHUDAlertQueue();
				if(alertQueue.Count > 0 && m_NotificationWidgetOpen == false && GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).Finished() == true)
				{
					m_AlertsOpen = true;
					// The popout side depends on whether the alert element is visible for the
					// quest: visible uses the left sequence, otherwise the right one.
					GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).PlaySequence(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Alert) ? "NotificationAlert_In" : "NotificationAlert_In_Right");
					m_CurrentAlert = alertQueue[0];
					SetAlertText(m_CurrentAlert);
					alertQueue.RemoveAt(0);
					m_AlertTimer = 4.0f;
				}
			}
		}
	}
	
	/// <summary>
	/// Clears the alert state first, so UpdateAlerts can take the next queued alert once the out
	/// animation finishes. The side is chosen with the same visibility test used on entry.
	/// </summary>
	private void CloseAlert()
	{
		m_CurrentAlert = null;
		m_AlertsOpen = false;
		GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).PlaySequence(QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Alert) ? "NotificationAlert_Out" : "NotificationAlert_Out_Right");
	}
	
	/// <summary>
	/// Cound how many messages and how may achievements need notifying.
	/// </summary>
	public void UpdateNotificationCounters()
	{
		// The dirty flag is cleared up front; any event raised during the recount marks it dirty
		// again.
		m_NotificationCounterDirty = false;

		//achievements
		//we need to count the achievements to show a notification count.
		m_AchievementNotices = 0;
		ReadOnlyCollection<AchievementData> ach = AchievementsDatabase.Instance().GetAchievements();
		for (int i = 0; i < ach.Count; i++)
		{
			//if the player can claim a star
			if (ach[i].IsWaitingToClaimStar())
			{
				m_AchievementNotices++;
			}
		}
		
		//count messages from friends
		//we need to count these messages to show a notificaion count
		m_InboxNotices = FacebookManager.Instance().GetMessagesForCurrentUser().Count;
		
		// The total shown on the main button is the sum of inbox messages and claimable
		// achievements. For example, 2 messages and 3 achievements show 5.
		m_TotalNotices = m_InboxNotices + m_AchievementNotices;
				
		m_TotalNotifications.m_Count.SetText(m_TotalNotices.ToString());
		m_InboxNotifications.m_Count.SetText(m_InboxNotices.ToString());
		m_AchivementNotifications.m_Count.SetText(m_AchievementNotices.ToString());
		
		m_TotalNotifications.m_Root.SetVisible(m_TotalNotices        > 0);
		m_InboxNotifications.m_Root.SetVisible(m_InboxNotices        > 0);
		m_AchivementNotifications.m_Root.SetVisible(m_AchievementNotices > 0);
	}
	
	private void SetAlertText(GameAlertManager.Alert alert)
	{
		// If the title is a dictionary key it is set as a text tag, so the text localises;
		// otherwise the raw string is shown. The message is handled the same way.
		if(Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(alert.m_Title) != null)
		{
			m_AlertTitle.SetTextTag(alert.m_Title);
		}
		else
		{
			m_AlertTitle.SetText(alert.m_Title);
		}
		
		if(Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase(alert.m_Message) != null)
		{
			m_AlertBody.SetTextTag(alert.m_Message);
		}
		else
		{
			m_AlertBody.SetText(alert.m_Message);
		}
	}
	
	/// <summary>
	/// Applies the UI mask.
	/// </summary>
	private void ApplyUIMask()
	{
		// While menus are changing, the next menu name is used, so the mask already matches the
		// destination menu.
		string menuName = MenuRoot.Instance().GetCurrentMenuName();
		
		if(MenuRoot.Instance().IsChangingMenu() == true)
		{
			menuName = MenuRoot.Instance().GetNextMenuName();
		}

		// hudShowing needs the HUD as target, no menu change and no popup. The buy people button
		// also needs a truncated XP level of at least 2.
		bool hudShowing = ( ( menuName == "HUD" ) ? true : false );
		hudShowing &= ! MenuRoot.Instance().IsChangingMenu();
		hudShowing &= ! MenuRoot.Instance().IsPopupShown();
		m_BuyPeopleButton.SetVisible(hudShowing == true &&
			(Singleton<Economy>.Instance().XpLevelTruncated >= 2));
		
		// Despite its name, this flag ignores only popups; it is false during a menu change.
		bool hudShowingIgnoreChangingMenu = ( ( menuName == "HUD" ) ? true : false );
		hudShowingIgnoreChangingMenu &= ! MenuRoot.Instance().IsChangingMenu();
		
		bool defaultVisibility = true;
		// The task button also needs premium HUD visibility and at least one building in progress.
		SetEntityVisibilty( m_TaskMenuButton, hudShowingIgnoreChangingMenu && QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Premium) && GameWorld.GetInstance().GetInProgressBuildings().Count > 0 && ! MenuRoot.Instance().IsChangingMenu(), false );
		
		if (QuestTypeTutorialTaskMenu.ShouldPulseOnHUD() == true)
		{
			// The task button shares the pulse scale while its tutorial asks for it.
			m_TaskMenuButton.SetScale(GetPulseScale());
		}
		else
		{
			m_TaskMenuButton.SetScale(1.0f);
		}
		
		if( Singleton<AdvertisingManager>.Instance().IsOfferWallAvailable() == true )
		{
			SetEntityVisibilty( m_OfferWallButton, hudShowingIgnoreChangingMenu && QuestManager.Instance().GetElementVisibility(UIElement.eHUD_Premium) && ! MenuRoot.Instance().IsChangingMenu(), false );
		}
		else
		{
			m_OfferWallButton.SetVisible(false);
		}
		
		// These quest-driven defaults are set first, and the layout branches below may override
		// them. The people group follows the XP element's visibility.
		SetEntityVisibilty(m_XP_Null			,QuestManager.Instance().GetElementVisibility( UIElement.eHUD_XP ), defaultVisibility );
		SetEntityVisibilty(m_Premium_Null		,QuestManager.Instance().GetElementVisibility( UIElement.eHUD_Premium ), defaultVisibility );
		SetEntityVisibilty(m_Coins_Null			,QuestManager.Instance().GetElementVisibility( UIElement.eHUD_Coins ), defaultVisibility );
		SetEntityVisibilty(m_Notifications_Null	,QuestManager.Instance().GetElementVisibility( UIElement.eHUD_Notifications ), defaultVisibility );
		SetEntityVisibilty(m_Season_Null		,QuestManager.Instance().GetElementVisibility( UIElement.eHUD_SeasonPips ), defaultVisibility );
		SetEntityVisibilty(m_People_Null		,QuestManager.Instance().GetElementVisibility( UIElement.eHUD_XP ), defaultVisibility );
		SetEntityVisibilty(m_Alert_Null			,QuestManager.Instance().GetElementVisibility( UIElement.eHUD_Alert ), defaultVisibility );
		// The three option groups show only while the notifications group is above 0.9 opacity, so
		// they vanish as it fades while the widget is open.
		SetEntityVisibilty(m_Achievments_Null	,(m_Notifications_Null.GetOpacity() > 0.9f) && QuestManager.Instance().GetElementVisibility( UIElement.eHUD_Achievements ), defaultVisibility );
		SetEntityVisibilty(m_Settings_Null		,(m_Notifications_Null.GetOpacity() > 0.9f) && QuestManager.Instance().GetElementVisibility( UIElement.eHUD_Settings ), defaultVisibility );
		SetEntityVisibilty(m_Inbox_Null			,(m_Notifications_Null.GetOpacity() > 0.9f) && QuestManager.Instance().GetElementVisibility( UIElement.eHUD_Inbox ), defaultVisibility );

		// always show wallet by default.
		SetEntityVisibilty( m_Wallet, true, true );

		// shouldShowOnHUD starts as hudShowing and may be cleared by the layout branches; after
		// that it only gates the cross promotion button.
		bool shouldShowOnHUD = hudShowing;
		m_Premium_IAPButton.SetVisible( shouldShowOnHUD == true );
		m_CoinStoreButton.SetVisible( shouldShowOnHUD == true );

		if ( shouldShowOnHUD == true )
		{
			m_OfferNull.SetVisible(m_OfferAvailable);
		}
		else
		{
			m_OfferNull.SetVisible(false);
		}
		
		// MENU LAYOUT
		if(m_LeftMenu.Contains(menuName) || MenuLayerHUDBuildMenu.IsOpen() == true)
		{
			SetEntityVisibilty(m_XP_Null		,false, false);
			SetEntityVisibilty(m_People_Null	,false, false);
			shouldShowOnHUD = false;
			SetEntityVisibilty(m_TaskMenuButton	,false, false);
		}
		else if(m_RightMenu.Contains(menuName))
		{
			SetEntityVisibilty(m_Coins_Null		,MenuRoot.Instance().IsPopupShown(), true);
			SetEntityVisibilty(m_Premium_Null	,MenuRoot.Instance().IsPopupShown(), true);
			SetEntityVisibilty(m_TaskMenuButton	,false, false);
			SetEntityVisibilty(m_Alert_Null		,false, true);
			SetEntityVisibilty(m_Settings_Null	,false, false);
			SetEntityVisibilty(m_Inbox_Null		,false, false);
			SetEntityVisibilty(m_Achievments_Null,false, false);
			SetEntityVisibilty(m_Notifications_Null,false, true);
			shouldShowOnHUD = false;
		}
		else if(menuName == "Tasks" || menuName == "GetPeople")
		{
			SetEntityVisibilty(m_Alert_Null		,false, true);
			SetEntityVisibilty(m_TaskMenuButton	,false, false);
			SetEntityVisibilty(m_Settings_Null	,false, false);
			SetEntityVisibilty(m_Inbox_Null		,false, false);
			SetEntityVisibilty(m_Achievments_Null,false, false);
			SetEntityVisibilty(m_Notifications_Null,false, true);
			shouldShowOnHUD = false;
		}
		// displaying popup
		else if(MenuRoot.Instance().IsPopupShown() == true)
		{
			m_ShouldHideWallet =
				!MenuRoot.Instance().GetCurrentMenu().HasLayerMessageBoxWithName("MenuLayerExchangePopup") &&
				!MenuRoot.Instance().GetCurrentMenu().HasLayerMessageBoxWithName("MenuLayerSpeedUpPopup");
			
			shouldShowOnHUD = false;
			SetEntityVisibilty(m_XP_Null			,false, true);
			SetEntityVisibilty(m_People_Null		,false, true);
			SetEntityVisibilty(m_Alert_Null			,false, true);
			SetEntityVisibilty(m_Notifications_Null	,false, true);
			SetEntityVisibilty(m_Inbox_Null			,false, true);
			SetEntityVisibilty(m_Achievments_Null	,false, true);
			SetEntityVisibilty(m_Settings_Null		,false, true);
			SetEntityVisibilty(m_Alert_Null			,false, true);
			SetEntityVisibilty(m_Wallet				,!m_ShouldHideWallet, true);
			SetEntityVisibilty(m_TaskMenuButton		,false, false);

		}
		
		// cross promotion button handling
		if( m_CrossPromotionButtonDesired == true && shouldShowOnHUD != false )
		{
			SetEntityVisibilty( m_CrossPromotionButton, shouldShowOnHUD, true );
		}
		else
		{
			SetEntityVisibilty( m_CrossPromotionButton, false, false );
		}
	}
	
	//callback for when a notification happens.
	private void OnNotificaionUpdate(object o)
	{
		// On the HUD the recount waits for the next UpdateNotificationWidget; on other menus it
		// runs at once.
		if (MenuRoot.Instance().GetCurrentMenuName() == "HUD")
		{
			m_NotificationCounterDirty = true;
		}
		else
		{
			UpdateNotificationCounters();
		}
	}
			
	private void OnLanguageChanged(object data)
	{
		// Zeroing the timer makes UpdateAlerts close the open alert at its next timer check, so no
		// alert stays up in the old language.
		if( m_AlertsOpen )
		{
			m_AlertTimer = 0;
		}
	}
	
	public override void Process()
	{
		// Without focus only the mask is applied, so numbers, pulses, input and button events all
		// pause.
		base.Process();

		if(HasFocus() == false)
		{
			// apply UI mask for when we lose focus (e.g. background blur popup)
			ApplyUIMask();
			return;
		}

		Singleton<AdvertisingManager>.Instance().PollOfferWallRewards( false );

		ProcessPulse();

		// Cross promotion is decided once per world load and redone after EnterPage or after the
		// URL is opened. Amazon and unknown vendors hide the button; elsewhere it needs the
		// configured minimum level and an unused promotion.
		if( m_CrossPromoInit == false && GameWorld.GetInstance() != null && GameWorld.GetInstance().IsFullyLoaded() == true )
		{
			// cross promo
			switch( MobilePlatform.GetCurrentVendor() )
			{
				// no cross promo on these platforms
				case MobilePlatform.Vendor.eAmazon:
				case MobilePlatform.Vendor.eUnknown:
					m_CrossPromotionButton.SetVisible( false );
					break;
				default:
					// optionally gate cross promotion by player level
					int xpLevelRequired = SettingsDatabase.Instance().GetIntSetting( "CrossPromotionMinXPLevel" );
					m_CrossPromotionButtonDesired = Singleton<Economy>.Instance().XpLevelTruncated >= xpLevelRequired;
					m_CrossPromotionButtonDesired &= ! PlayerProfile.Instance().CrossPromotionUsed;
					break;
			}
			
			m_CrossPromoInit = true;
		}
		
		UpdateDebugItems();
		UpdateHudNumbers();
		UpdateWeather();
		UpdateOffers();
		UpdateSelectionDonut();

		// Maps the XP group to a world point: its SVG position goes to normalised screen space,
		// then to pixels. For example, (0.1, 0.9) on 1920x1080 becomes (192, 972), 20 units deep.
		if( m_XP_Null != null )
		{
			Vector2 xpCollectPos = m_XP_Null.GetWorldPosition();
			
			Vector3 xpSCPos = SVGSpaceToScreenSpace( xpCollectPos );
			
			Camera cam = CameraController.GetInstance().GetCamera();
			
			//move the vector from normalised space into pixels for the screen to world calculation
			xpSCPos.x *= cam.pixelWidth;
			xpSCPos.y *= cam.pixelHeight;
			xpSCPos.z = 20; //push the vector into the scene
			
			s_XPCollectWorldPos = cam.ScreenToWorldPoint( xpSCPos );
		}
		
		// Touch widgets, alerts and button events run only while the HUD is the current visible
		// menu.
		if(	MenuRoot.Instance().GetCurrentMenuName() == "HUD" && MenuRoot.Instance().IsVisible() == true)
		{
			UpdateCompass();
			UpdateNotificationWidget();
			
			UpdateAlerts();
			
			// MenuEvent holds a raw int; the handled cases run from 101 to 107. Each handled case
			// resets it to none so the action runs once, while other values are left in place.
			int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
			if (menuEvent != (int)eMenuAction.eAction_None) 
			{
				MenuAction action = (MenuAction)menuEvent;

				Building building;
				
				string url;
				
				switch(action)
				{
				case MenuAction.eNotificationButton:
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
					break;

				case MenuAction.eIAP:
					MenuRoot.Instance().StartMenu("IAP");
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
					break;

				case MenuAction.ePeople:
					// Opens the people tab, selects the sleeping shelter if one exists, then
					// starts the GetPeople menu.
					MenuLayerHUDCampStatus.OpenMenu(MenuLayerHUDCampStatus.Tab.ePeople);
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
					
					building = SleepingShelter.GetInstance();
					if(building != null)
					{
						GameWorld.GetInstance().SelectBuilding(building, false);
					}

					MenuRoot.Instance().StartMenu("GetPeople");
					break;

				case MenuAction.eTaskMenu:
					MenuRoot.Instance().StartMenu("Tasks");
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
					break;
				
				case MenuAction.eCoinStore:
					MenuRoot.Instance().StartMenu("CoinStore");
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
					break;
										
				case MenuAction.eOfferWallButton:
					Singleton<AdvertisingManager>.Instance().ShowOfferWall();
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
					break;

				case MenuAction.eCrossPromotion:
					// The editor uses the iOS URL. With no URL nothing happens except clearing the
					// event.
					url = string.Empty;
					switch( MobilePlatform.GetCurrentVendor() )
					{
						case MobilePlatform.Vendor.eUnknown:		break;
						case MobilePlatform.Vendor.eUnityEditor:	url = SettingsDatabase.Instance().GetStringSetting( "CrossPromotionURLIOS" );		break;
						case MobilePlatform.Vendor.eApple:			url = SettingsDatabase.Instance().GetStringSetting( "CrossPromotionURLIOS" );		break;
						case MobilePlatform.Vendor.eGoogle:			url = SettingsDatabase.Instance().GetStringSetting( "CrossPromotionURLGoogle" );		break;
						case MobilePlatform.Vendor.eAmazon:			break;
					}
					
					if( string.IsNullOrEmpty( url ) == false )
					{
						// The promotion is marked used and saved before the URL opens. The init
						// flag is cleared so the next check hides the button.
						PlayerProfile.Instance().CrossPromotionUsed = true;
						GameWorld.GetInstance().ForceSaveNow();
						Application.OpenURL( url );
						m_CrossPromoInit = false; // redo cross promo check on HUD entry
					}
					
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
					break;
				}
			}
		}
		else
		{
			// Off the HUD, alerts only drain faster and no new alert starts.
			UpdateAlerts(false);
		}
		
		ApplyUIMask();
		
		// Publishes the premium and coin icon world positions every frame for other code.
		s_PremiumIconPos = m_PremiumIcon.GetWorldPosition();
		s_CoinIconPos = m_CoinIcon.GetWorldPosition();
		
	}
	
	private void UpdateOffers()
	{
		// An offer counts as available whenever the economy returns a non-null offer list; its
		// remaining seconds show in a format with at most two units.
		m_OfferAvailable = (Singleton<Economy>.Instance().GetCurrentOffers() != null);
		
		if(m_OfferAvailable == true)
		{
			int timeLeft = Singleton<Economy>.Instance().GetSecondsLeftOffers();
			
			m_OfferTimeText.SetNumber(timeLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
		}
	}
	
	/// <summary>
	/// Left empty, so the base popup opacity change is not applied to this layer.
	/// </summary>
	protected override void ModifyOpacityForPopups()
	{
	}

	/// <summary>
	/// Plays the popout with its out sequence queued, but sets no alert text or alert state.
	/// </summary>
	public void DBGShowAlert()
	{
		GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).PlaySequence("NotificationAlert_In");
		GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).QueueSequence("NotificationAlert_Out",0, 1.0f, false,5.0f);
	}
	
	public void DBGShowAlertRight()
	{
		GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).PlaySequence("NotificationAlert_In_Right");
		GetSubAnimationPlayer((int)AnimationPlayer.eAlertPopout).QueueSequence("NotificationAlert_Out_Right",0, 1.0f, false,5.0f);
	}

	/// <summary>
	/// Bounces the pulse ratio between 0 and 1 at 0.75 per second, about 1.33 s each way, flipping
	/// at each end and clamping any overshoot.
	/// </summary>
	private void ProcessPulse()
	{
		if(m_PulseRatio >= 1.0f)
		{
			m_PulseDirection = -1.0f;
		}
		else if(m_PulseRatio <= 0.0f)
		{
			m_PulseDirection = 1.0f;
		}

		m_PulseRatio += m_PulseScalePerSec * Time.deltaTime * m_PulseDirection;

		m_PulseRatio = Mathf.Clamp(m_PulseRatio, 0.0f, 1.0f);
	}

	/// <summary>
	/// Maps the eased ratio onto 0.95 to 1.15. For example, an eased value of 0.5 gives 0.95 + 0.2
	/// × 0.5 = 1.05.
	/// </summary>
	public float GetPulseScale()
	{
		double easingValue = MathUtils.Easing.EaseInOut(m_PulseRatio, MathUtils.EasingType.Quadratic);
		
		float scale = m_PulseMin + (m_PulseMax - m_PulseMin)*(float)easingValue;
		return scale;
	}

	const float m_PulseScalePerSec = 0.75f;
	float m_PulseRatio = 0.0f;
	
	/// <summary>
	/// Cast to int to pick a sub-animation player.
	/// </summary>
	enum AnimationPlayer
	{
		eNotificationWidget,
		eNotificationWidgetSelect_Messages,
		eNotificationWidgetSelect_Achievements,
		eNotificationWidgetSelect_Settings,
		eAlertPopout
	}
	
	/// <summary>
	/// Compared against the int in MenuRoot's MenuEvent; these values run from 101 to 107.
	/// </summary>
	enum MenuAction
	{
		eNotificationButton = 101,
		eIAP = 102,
		ePeople = 103,
		eCrossPromotion = 104,
		eTaskMenu = 105,
		eCoinStore = 106,
		eOfferWallButton = 107
	}
	
	private SVGEntity m_NotificationsWidgetMain;
	private SVGEntity m_InboxOption;
	private SVGEntity m_AchievementsOption;
	private SVGEntity m_SettingsOption;

	private bool m_InboxFocused;
	private bool m_AchievementsFocused;
	private bool m_SettingsFocused;
	private bool m_NotificationWidgetOpen;
	
	private SVGDonut m_SelectionTimerDonut;
	
	private SVGEntity m_Wallet;
	private SVGPanel m_XPProgress;
	
	private SVGText m_XPText;
	private SVGText m_XPLevelText;
	private SVGText m_CoinText;
	private SVGText m_PremiumText;
	private SVGText m_PeopleText;
	
	private SVGText m_CurrentWeatherText;
	private SVGText m_WeatherTimerText;
	private SVGEntity m_WeatherNull;
	
	//debug text for edit mode
	private SVGText m_EditModeText;
	
	private SVGEntity m_Compass;
	private SVGImage m_CompassImage;
	
	private bool m_TouchingCompass;
	
	/// <summary>
	/// Seconds left to count a tap as part of a double tap; it keeps dropping below zero between
	/// taps.
	/// </summary>
	private float m_CompassDoubleTapTimer;
	private float m_CompassTaps;
	/// <summary>
	/// Starts at -1, so any elapsed day count differs from it.
	/// </summary>
	private int m_LastUpdateSeasonDays = -1;
	private List<SVGEntity> m_DayPips = new List<SVGEntity>();
	
	private List<SVGEntity> m_DayPipSlots = new List<SVGEntity>();
	
	private bool m_EnableDayPips = false;
	
	//alerts
	private bool m_AlertsOpen = false;
	/// <summary>
	/// Seconds left to show the alert, set to 4 when an alert opens.
	/// </summary>
	private float m_AlertTimer;
	
	private SVGText m_AlertTitle;
	private SVGText m_AlertBody;

	// cross promotion
	private SVGEntity m_CrossPromotionButton;
	private bool m_CrossPromotionButtonDesired;
	/// <summary>
	/// False until Process has decided cross promotion for the loaded world.
	/// </summary>
	private bool m_CrossPromoInit;

	/// <summary>
	/// Static, so it is shared by every HUD instance; it gates the compass and weather display and
	/// input.
	/// </summary>
	public static bool s_ShowCompassAndWeather = false;
	
	/// <summary>
	/// Set every focused frame from the XP group's screen position.
	/// </summary>
	public static Vector3 s_XPCollectWorldPos = new Vector3();
	public static Vector2 s_PremiumIconPos = new Vector2();
	public static Vector2 s_CoinIconPos = new Vector2();

	//notifications
	private class NotificationCounter
	{
		public SVGEntity m_Root;
		public SVGText m_Count;
	}
	private NotificationCounter m_TotalNotifications = new NotificationCounter();
	private NotificationCounter m_InboxNotifications = new NotificationCounter();
	private NotificationCounter m_AchivementNotifications = new NotificationCounter();

	/// <summary>
	/// Starts dirty, so counts are computed the first time the widget updates on the HUD.
	/// </summary>
	private bool m_NotificationCounterDirty = true;
	
	/// <summary>
	/// Menus that take the left side of the screen, hiding the XP, people and task groups.
	/// </summary>
	private List<string> m_LeftMenu = new List<string>()
	{
		"Upgrade",
	};
	
	/// <summary>
	/// Menus that take the right side of the screen, hiding the right-side groups.
	/// </summary>
	private List<string> m_RightMenu = new List<string>()
	{
		"Crafting",
		"StoreHouse",
		"ToolShed",
		"Quests",
		"CampStatus",
	};

	private SVGEntity m_XP_Null;
	private SVGEntity m_Premium_Null;
	private SVGEntity m_TaskMenuButton;
	private SVGEntity m_Coins_Null;
	private SVGEntity m_Season_Null;
	private SVGEntity m_People_Null;
	private SVGEntity m_Settings_Null;
	private SVGEntity m_Achievments_Null;
	private SVGEntity m_Inbox_Null;
	private SVGEntity m_Notifications_Null;
	private SVGEntity m_Alert_Null;

	private SVGEntity m_HUD_notificationBG;

	private SVGEntity m_BuyPeopleButton;

	private int m_AchievementNotices = 0;
	private int m_InboxNotices = 0;
	private int m_TotalNotices = 0;
	private bool m_ShouldHideWallet = false;

	private SVGEntity m_Premium_IAPButton;
	private SVGEntity m_CoinStoreButton;
	private SVGEntity m_OfferWallButton;
	
	private SVGEntity m_OfferNull;
	private SVGText m_OfferTimeText;
	private bool m_OfferAvailable = false;
	private SVGEntity m_SaleStamp;
	private SVGEntity m_PremiumIcon;
	private SVGEntity m_CoinIcon;

	private GameAlertManager.Alert m_CurrentAlert;
	
	/// <summary>
	/// Last values written to the readouts; -1 forces the first write.
	/// </summary>
	private int m_xpValue = -1;
	private int m_CoinsValue = -1;
	private int m_PremiumValue = -1;
	private int m_PeopleValue = -1;

	private float m_PulseDirection = 1.0f;
	/// <summary>
	/// Pulse scale bounds used by GetPulseScale.
	/// </summary>
	private float m_PulseMax = 1.15f;
	private float m_PulseMin = 0.95f;

	private string m_XPTemplate = string.Empty;
}
