/*
 * Drives the settings page layered over the HUD, where the player toggles audio, minimal UI,
 * analytics, notification categories and Facebook login, and opens credits, terms, language select
 * and C4 mail login or registration. Instance looks up the SVG elements once and sizes several
 * button labels to their backgrounds. EnterPage fills in the version, login, flag and notification
 * labels on each visit. Process runs every frame while the page has focus: it tracks login
 * changes, handles one pending menu event from the shared MenuVars, and resets each on/off pair to
 * match the current settings. ExitPage requests an autosave on leaving.
 */
using UnityEngine;

public class MenuLayerHUDSettings : MenuLayerYZMenu
{
    /// <summary>
    /// Menu event codes read from MenuVars.MenuEvent, with 0 meaning no event. Values count up from
    /// each explicit one, so eFBlogin is 1302 through eAnalytics at 1308, and eBuild is 1310
    /// through eMinimalUI at 1317, with eIdle at 1399.
    /// </summary>
    private enum MenuAction
    {
        eExit = 1301,
        eFBlogin,
        eFBlogout,
        eSFX,
        eMusic,
        eCredits,
        eTermsAndConditions,
        eAnalytics,
        eBuild = 1310,
        eUpgrade,
        eCraft,
        eHarvest,
        eC4Login,
        eC4Register,
        eLanguageSelect,
        eMinimalUI, 
        eIdle = 1399

    };

    /// <summary>
    /// Login state from the last check; Process compares it with the live state to spot a login or
    /// logout made while the page is open.
    /// </summary>
    private bool m_IsLoggedIn;

    private Jet.SVG.SVGEntity m_FBLogin;
    private Jet.SVG.SVGEntity m_FBLogout;
    private Jet.SVG.SVGText m_FBUsername;
    private Jet.SVG.SVGText m_VersionText;

    private Jet.SVG.SVGEntity m_MusicOn;
    private Jet.SVG.SVGEntity m_MusicOff;

    private Jet.SVG.SVGEntity m_SFXOn;
    private Jet.SVG.SVGEntity m_SFXOff;

    /// <summary>
    /// Stays true until Facebook returns a non-empty username, so the name label keeps being
    /// refreshed each frame while the name is still loading.
    /// </summary>
    private bool m_RefreshUserName = true;

	/// <summary>
	/// Each On/Off pair is shown as exact opposites by Process, so only one of the two is visible
	/// at a time.
	/// </summary>
	Jet.SVG.SVGEntity	m_MinimalUIOn;
	Jet.SVG.SVGEntity	m_MinimalUIOff;

	Jet.SVG.SVGEntity	m_AnalyticsOn;
	Jet.SVG.SVGEntity	m_AnalyticsOff;

	Jet.SVG.SVGText		m_BuildButton;
	Jet.SVG.SVGText		m_UpgradeButton;
	Jet.SVG.SVGText		m_CraftButton;
	Jet.SVG.SVGText		m_HarvestButton;
    Jet.SVG.SVGText     m_IdleButton;

	Jet.SVG.SVGEntity	m_C4Mail;

	Jet.SVG.SVGImage	m_Flag;

    Jet.SVG.SVGText     m_LogOutText;
    Jet.SVG.SVGText     m_LogInText;


    /// <summary>
    /// Returns base.Instance()'s result unchanged, but runs every lookup and label sizing
    /// regardless of that result.
    /// </summary>
    public override bool Instance()
    {
        bool result = base.Instance();

        m_FBLogin = GetSVGResource().Find("FB_Login");
        m_FBLogout = GetSVGResource().Find("FB_Logout");
        m_FBUsername = GetSVGResource().FindText("Faceboook_UserName");
        m_LogOutText = GetSVGResource().FindText("Log_Out");
        m_LogInText = GetSVGResource().FindText("Log_In");
        m_VersionText = GetSVGResource().FindText("VAR:VersionNumber");

        m_MusicOn = GetSVGResource().Find("Music_On");
        m_MusicOff = GetSVGResource().Find("Music_Off");

        m_SFXOn = GetSVGResource().Find("SFX_On");
        m_SFXOff = GetSVGResource().Find("SFX_Off");

		m_MinimalUIOn = GetSVGResource().Find("MinimalUIOn");
		m_MinimalUIOff = GetSVGResource().Find("MinimalUIOff");

		m_BuildButton = GetSVGResource().FindText("Build_Text");
		m_UpgradeButton = GetSVGResource().FindText("Upgrade_Text");
		m_CraftButton = GetSVGResource().FindText("Craft_Text");
		m_HarvestButton = GetSVGResource().FindText("Harvest_Text");
        m_IdleButton = GetSVGResource().FindText("Idle_Text");

		m_AnalyticsOn = GetSVGResource().FindText("AnalyticsOn");
		m_AnalyticsOff = GetSVGResource().FindText("AnalyticsOff");

		m_C4Mail = GetSVGResource().Find("C4Mail");
		m_Flag = GetSVGResource().FindImage("Flag");

		// Terms and conditions text size
		Jet.SVG.SVGEntity Large_Lozenge_Button = GetSVGResource().Find("Large_Lozenge_Button");
		Jet.SVG.SVGText C4Register_Text = GetSVGResource().FindText("TermsAndConditions");

		Vector2 boundsMin;
		Vector2 boundsMax;

		Large_Lozenge_Button.GetBounds( out boundsMin, out boundsMax );

		// The label is fitted to 90% of its button's bounds; a 200 by 50 button gives a 180 by 45
		// area, passed with the arguments 1 and 55.
		Vector2 boundSize = boundsMax - boundsMin;

		boundSize *= 0.9f;

		C4Register_Text.SetAutoFontSize( boundSize, 1, 55 );
		C4Register_Text.Touch();
		
		// C4Register
		Jet.SVG.SVGEntity C4Register_Button = GetSVGResource().Find("Lozenge_Button_Copy_Copy_Copy_002_Copy");
		Jet.SVG.SVGText C4Register_Button_Text = GetSVGResource().FindText("C4RegisterLabel");

		// The same 90% fitting is applied to the C4 register label inside its own button.
		C4Register_Button.GetBounds( out boundsMin, out boundsMax );

		boundSize = boundsMax - boundsMin;

		boundSize *= 0.9f;

		C4Register_Button_Text.SetAutoFontSize( boundSize, 1, 55 );
		C4Register_Button_Text.Touch();
		
		// C4Login
		Jet.SVG.SVGEntity C4Login_Button = GetSVGResource().Find("Lozenge_Button_Copy_Copy_Copy_002");
		Jet.SVG.SVGText C4Login_Button_Text = GetSVGResource().FindText("C4LoginLabel");

		// The same 90% fitting is applied to the C4 login label inside its own button.
		C4Login_Button.GetBounds( out boundsMin, out boundsMax );

		boundSize = boundsMax - boundsMin;

		boundSize *= 0.9f;

		C4Login_Button_Text.SetAutoFontSize( boundSize, 1, 55 );
		C4Login_Button_Text.Touch();


		// Get Log out and Log in text sizes
		Vector2	minBounds, maxBounds, rectSize;

		Jet.SVG.SVGEntity logOutBounds = GetSVGResource().Find( "Log_Out_Bounds" );
		Jet.SVG.SVGEntity logInBounds = GetSVGResource().Find( "Log_In_Bounds" );

		// The log out and log in labels are fitted to their own bounds boxes rather than button
		// shapes, with 60 in place of 55 and no Touch call afterwards.
		logOutBounds.GetBounds( out minBounds, out maxBounds );
		rectSize = maxBounds - minBounds;
		rectSize *= 0.9f;
		m_LogOutText.SetAutoFontSize( rectSize, 1, 60 );

		logInBounds.GetBounds( out minBounds, out maxBounds );
		rectSize = maxBounds - minBounds;
		rectSize *= 0.9f;
		m_LogInText.SetAutoFontSize( rectSize, 1, 60 );

        return result;
    }

	public override void EnterPage()
	{
		base.EnterPage();
        AudioManager.Instance().PlaySFX("SFX_MenuSwipe", 1f, false);
		
        // The label reads "Version:" followed by BUILD_VERSION, " - " and BUILD_TIME.
        m_VersionText.SetText("Version:" + BuildVersionMarker.BUILD_VERSION + " - " + BuildVersionMarker.BUILD_TIME);

        // Seeds the cached login state so Process only reacts to changes made after the page
        // opened.
        m_IsLoggedIn = FacebookManager.Instance().IsLoggedIn();

        if (m_IsLoggedIn)
        {
            m_RefreshUserName = true;
            m_FBUsername.SetText(FacebookManager.Instance().GetUsername());
        }

        // Notification labels are refreshed on each entry because the categories may have changed
        // since the last visit.
        UpdateNotificationButtons();

		m_C4Mail.SetVisible( PlayerProfile.Instance().IsC4LoginAvailable() );

		m_Flag.SetTexture( PlayerProfile.Instance().GetLanguageFlag() );
		
        // ExitPage passes false, so leaving this page turns secret taps back off.
        Jet.Singleton<Jet.DebugMenu>.Instance().AllowSecretTaps(true);
	}

    public override bool ExitPage( Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select )
    {
        // If the base class refuses to leave, this returns false before saving, so the autosave
        // and the secret-tap change happen only on a real exit.
        if ( !base.ExitPage( action ) )
        {
            return false;
        }

        GameWorld.GetInstance().RequestAutoSave();
        Jet.Singleton<Jet.DebugMenu>.Instance().AllowSecretTaps(false);

        return true;
    }

    public override void Process()
    {
        base.Process();

        // Without focus nothing below runs, so a pending MenuEvent stays set and the toggle
        // visibilities are left as they were.
        if (!HasFocus())
        {
            return;
        }

        bool isLoggedIn = FacebookManager.Instance().IsLoggedIn();

        // With Facebook turned off in GameConfig, the login, logout and name elements are hidden
        // every frame.
        if( GameConfig.FB_ENABLED )
        {
            m_FBLogin.SetVisible( !isLoggedIn );
            m_FBLogout.SetVisible( isLoggedIn );
            m_FBUsername.SetVisible( isLoggedIn );
        }
        else
        {
            m_FBLogin.SetVisible( false );
            m_FBLogout.SetVisible( false );
            m_FBUsername.SetVisible( false );
        }

        // A change in login state updates the name label at once and re-arms the name refresh.
        if (m_IsLoggedIn != isLoggedIn)
        {
            m_IsLoggedIn = isLoggedIn;
            m_FBUsername.SetText(FacebookManager.Instance().GetUsername());
            m_FBUsername.SetVisible(m_IsLoggedIn);
            m_RefreshUserName = true;
        }

        if (m_IsLoggedIn && m_RefreshUserName)
        {
            m_FBUsername.SetText( FacebookManager.Instance().GetUsername() );
            m_FBUsername.SetVisible( m_IsLoggedIn );

            if (FacebookManager.Instance().GetUsername() != string.Empty)
            {
                m_RefreshUserName = false;
            }
        }

        // Every handled case resets MenuEvent to 0, so each tap is acted on in a single frame
        // only.
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;

        if (menuEvent != default(int))
        {
            switch ((MenuAction)(menuEvent))
            {
                case MenuAction.eExit:
                    {
                        Close();
                        MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
                        break;
                    }

                case MenuAction.eFBlogin:
                    {
                        FacebookManager.Instance().Login();
                        MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
                        AnalyticsEvent analyticsEvent = new AnalyticsEvent("options");
                        analyticsEvent.SetParameter("action", "FaceBook");
                        analyticsEvent.SetParameter("option", "LogIn");
                        Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
                        break;
                    }

                case MenuAction.eFBlogout:
                    {
                        FacebookManager.Instance().Logout();
                        MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
                        AnalyticsEvent analyticsEvent = new AnalyticsEvent("options");
                        analyticsEvent.SetParameter("action", "FaceBook");
                        analyticsEvent.SetParameter("option", "LogOut");
                        Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
                        break;
                    }

                case MenuAction.eSFX:
                    {
                        AudioManager.Instance().MuteSFX( !AudioManager.Instance().IsSFXMuted() );
                        MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
                        AnalyticsEvent analyticsEvent = new AnalyticsEvent("options");
                        analyticsEvent.SetParameter("action", "SFX");
                        // The event is built after the toggle, so it records the new state: if
                        // sound effects were muted, they are now unmuted and "ON" is sent.
                        analyticsEvent.SetParameter("option", !AudioManager.Instance().IsSFXMuted() ? "ON" : "OFF");
                        Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
                        break;
                    }

                case MenuAction.eMusic:
                    {
                        AudioManager.Instance().MuteMusic(!AudioManager.Instance().IsMusicMuted());
                        MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
                        AnalyticsEvent analyticsEvent = new AnalyticsEvent("options");
                        analyticsEvent.SetParameter("action", "MUSIC");
                        // As with sound effects, the new music state is what gets recorded.
                        analyticsEvent.SetParameter("option", !AudioManager.Instance().IsMusicMuted() ? "ON" : "OFF");
                        Jet.Singleton<Analytics>.Instance().RecordEvent(analyticsEvent);
                        break;
                    }

                case MenuAction.eCredits:
                    {
                        MenuRoot.Instance().StartMenu("Credits", false);
                        MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
                        break;
                    }
                case MenuAction.eTermsAndConditions:
                    {
                        Application.OpenURL(SettingsDatabase.Instance().GetStringSetting("EXTERNAL_TERMS_AND_CONDITIONS"));
                        MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
                        break;
                    }
                case MenuAction.eAnalytics:
                    {
                        // Flips the stored analytics flag; the AnalyticsOn/Off pair below shows
                        // the new value in this same frame.
                        PlayerProfile.Instance().SetAnalyticsEnabled(!PlayerProfile.Instance().GetAnalyticsEnabled());
                        MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
                        break;
                    }
                case MenuAction.eBuild:
                case MenuAction.eUpgrade: 
                case MenuAction.eCraft:
                case MenuAction.eHarvest: 
                case MenuAction.eIdle:
                    {
                        // All five buttons share one toggle whose new value is the opposite of the
                        // build category's state. For example, with build on and reminders off,
                        // tapping any of them turns all five categories off.
                        bool enabled = !PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eBuild);

                        PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eBuild, enabled);
                        PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eUpgrade, enabled);
                        PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eCraft, enabled);
                        PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eHarvest, enabled);
                        PlayerProfile.Instance().GameNotifications.SetCategoryEnabled(GameNotifications.Category.eReminder, enabled);

                        // Relabels the buttons now, since otherwise they only refresh on the next
                        // EnterPage.
                        UpdateNotificationButtons();
                        MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
                        break;
                    }

				case MenuAction.eC4Login:
				{
					Game.Instance().C4MailLogon();
					MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
					break;
				}

				case MenuAction.eC4Register:
				{
					Game.Instance().C4MailRegister();
					MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
					break;
				}

				case MenuAction.eLanguageSelect:
				{
					// The current menu name is read before StartMenu runs, so the language page is
					// given this page as the one to return to.
					MenuLayerLanguageSelect.SetPreviousMenu( MenuRoot.Instance().GetCurrentMenuName() );
					MenuRoot.Instance().StartMenu("LanguageSelect", false);
					MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
					break;
				}

				case MenuAction.eMinimalUI:
				{
					MenuRoot.Instance().GetMenuVars().MenuEvent = default(int);
					PlayerProfile.Instance().MinimalUI = !PlayerProfile.Instance().MinimalUI;
					break;
				}

            }
        }
		// These visibilities are set on every focused frame, not only after an event here, so the
		// pairs also follow settings changed from elsewhere.
		m_MinimalUIOn.SetVisible( PlayerProfile.Instance().MinimalUI );
		m_MinimalUIOff.SetVisible( !PlayerProfile.Instance().MinimalUI );

        m_MusicOn.SetVisible( !AudioManager.Instance().IsMusicMuted() );
        m_MusicOff.SetVisible( AudioManager.Instance().IsMusicMuted() );

        m_SFXOn.SetVisible( !AudioManager.Instance().IsSFXMuted() );
        m_SFXOff.SetVisible( AudioManager.Instance().IsSFXMuted() );
		
		m_AnalyticsOn.SetVisible( PlayerProfile.Instance().GetAnalyticsEnabled() );
		m_AnalyticsOff.SetVisible( !PlayerProfile.Instance().GetAnalyticsEnabled() );
    }

    /// <summary>
    /// Sets each notification button's text tag to "On" or "Off" from its category; the Idle button
    /// shows the reminder category. It is called on entry and after the shared notification toggle.
    /// </summary>
    public void UpdateNotificationButtons()
    {
        m_BuildButton.SetTextTag( PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eBuild) ? "On" : "Off" );
		m_UpgradeButton.SetTextTag( PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eUpgrade) ? "On" : "Off" );
		m_CraftButton.SetTextTag( PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eCraft) ? "On" : "Off" );
		m_HarvestButton.SetTextTag( PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eHarvest) ? "On" : "Off" );
        m_IdleButton.SetTextTag(PlayerProfile.Instance().GameNotifications.IsCategoryEnabled(GameNotifications.Category.eReminder) ? "On" : "Off");
    }

    /// <summary>
    /// Leaves the settings page by starting the HUD menu, which is also what the exit event does.
    /// </summary>
    public void Close()
    {
        MenuRoot.Instance().StartMenu("HUD", false);
    }

}
