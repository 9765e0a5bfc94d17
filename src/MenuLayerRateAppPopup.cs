/*
 * Drives a rate-the-app popup with two steps. The player picks one to five stars and presses
 * Submit. Four or more stars reveals the rate section through an animation, while fewer stars
 * records a never choice and closes. Process reads the shared MenuEvent value from the menu root
 * vars and dispatches it to star selection, the Never, Remind-me and Rate choices, or dismissal,
 * logging each choice as an analytics event. Instance must run before EnterPage, because it caches
 * the star and button nodes.
 */
using UnityEngine;
using System.Xml.Xsl;
using System.Collections.Generic;
using Jet;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerRateAppPopup : MenuLayerMessageBox
{
    //-----------------------------------------------------------------------------------------
    // Data:
    //-----------------------------------------------------------------------------------------

    int m_NumStars = 0;

    /// <summary>
    /// The five star entities in order from one to five stars. SetStars relies on this index order.
    /// </summary>
    List<SVGEntity> m_StarImages = new List<SVGEntity>();
    SVGText m_Message = null;
    SVGText m_Perk = null;
    SVGImage m_Icon = null;

    /// <summary>
    /// The rate section node. It is hidden on every entry and shown once four or more stars are
    /// submitted.
    /// </summary>
    SVGEntity m_RateNull = null;
    /// <summary>
    /// The submit button node, visible only while at least one star is selected.
    /// </summary>
    SVGEntity m_SubmitButton_NULL = null;

    /// <summary>
    /// Menu event ids read from MenuVars.MenuEvent. eNone means that no event is pending.
    /// </summary>
    private enum MenuAction : int
    {
        eNone = 0,
        eDismissX = 10000,
        eSetStar1 = 10001,
        eSetStar2 = 10002,
        eSetStar3 = 10003,
        eSetStar4 = 10004,
        eSetStar5 = 10005,
        eNeverButton = 10006,
        eRemindMeButton = 10007,
        eRateButton = 10008,
        eSubmitButton = 10009,
    }
    
    //---------------------------------------------------------------------------------
    //
    //---------------------------------------------------------------------------------
    public MenuLayerRateAppPopup()
    {
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override bool Instance()
    {
        bool bRes = base.Instance();

        // The star nodes are added in the order 1Star to 5Star, so list index i stands for i+1
        // stars.
        m_StarImages.Add(GetSVGResource().Find("1Star"));
        m_StarImages.Add(GetSVGResource().Find("2Star"));
        m_StarImages.Add(GetSVGResource().Find("3Star"));
        m_StarImages.Add(GetSVGResource().Find("4Star"));
        m_StarImages.Add(GetSVGResource().Find("5Star"));

        m_SubmitButton_NULL = GetSVGResource().Find("SubmitButton_NULL");
        m_RateNull = GetSVGResource().Find("RateNull");

        SVGText submitText = GetSVGResource().FindText("Submit");
        submitText.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
        submitText.Touch();

        return bRes;
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override void EnterPage()
    {
        base.EnterPage();

        // Every entry clears the previous selection: all stars show, the submit button hides and
        // the rate section hides.
        SetStars(0);
        m_RateNull.SetVisible(false);
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }
        return true;
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override bool Animate()
    {
        bool bRes = base.Animate();
        return bRes;
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override void Process()
    {
        base.Process();
        // Events are handled only while this popup has focus. Otherwise MenuEvent keeps its value
        // until a focused layer reads it.
        if (!HasFocus())
        {
            return;
        }
        CameraController.GetInstance().SetMenusHasTouch();

        

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent != (int)MenuAction.eNone)
        {
            // Every handled case sets MenuEvent back to eNone so the same tap is not handled again
            // next frame. Ids that no case matches are left in place.
            switch (menuEvent)
            {
                case (int)MenuAction.eDismissX:
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    // The X dismissal is logged before the popup closes, and nothing is stored on
                    // the player profile.
                    SendDeceisionAnalytic("DismissX");
                    Dismiss();
                    break;
                case (int)MenuAction.eSetStar1:
                    SetStars(1);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
                case (int)MenuAction.eSetStar2:
                    SetStars(2);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
                case (int)MenuAction.eSetStar3:
                    SetStars(3);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
                case (int)MenuAction.eSetStar4:
                    SetStars(4);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
                case (int)MenuAction.eSetStar5:
                    SetStars(5);
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
                case (int)MenuAction.eNeverButton:
                    // The profile choice is stored first, then logged, then the popup closes.
                    // Remind-me and Rate follow the same order.
                    PlayerProfile.Instance().RateAppNever();
                    SendDeceisionAnalytic("RateAppNever");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    Dismiss();
                    break;
                case (int)MenuAction.eRemindMeButton:
                    PlayerProfile.Instance().RateAppRemindLater();
                    SendDeceisionAnalytic("RateAppRemindLater");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    Dismiss();
                    break;
                case (int)MenuAction.eRateButton:
                    PlayerProfile.Instance().RateAppConfirm();
                    SendDeceisionAnalytic("RateAppConfirm");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    Dismiss();
                    break;
                case (int)MenuAction.eSubmitButton:
                    // The submit case does not dismiss by itself. SubmitStars either closes the
                    // popup or moves on to the rate section.
                    SubmitStars();
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
                default:
                    break;
            }
        }
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    private void SendDeceisionAnalytic(string choice)
    {
        // Records one "rateAppChoice" event whose "action" parameter holds the button chosen.
        AnalyticsEvent evt = new AnalyticsEvent("rateAppChoice");
        evt.SetParameter("action", choice);
        Singleton<Analytics>.Instance().RecordEvent(evt);
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    private void SetStars(int stars)
    {
        // Star i is visible when more than i stars are selected, or all stars are visible when the
        // count is zero or less. For example, 3 shows indexes 0 to 2 and hides 3 and 4, while 0
        // shows all five and hides the submit button.
        m_NumStars = stars;

        m_SubmitButton_NULL.SetVisible(stars > 0);

        for (int i = 0; i < m_StarImages.Count; ++i)
        {
            m_StarImages[i].SetVisible(m_NumStars > i || stars <= 0);
        }

    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    private void SubmitStars()
    {
        // The star count is logged for every submission, including low ratings.
        AnalyticsEvent evt = new AnalyticsEvent("rateAppStars");
        evt.SetParameter("rateNumStars", m_NumStars);
        Singleton<Analytics>.Instance().RecordEvent(evt);

        // Four or more stars keeps the popup open and plays the transition into the rate section.
        if (m_NumStars >= 4)
        {
            m_RateNull.SetVisible(true);
            GetSubAnimationPlayer(0).PlaySequence("RateTransition", 0, 1, false);
        }
        else
        {
            // A rating under four stores the same profile choice as the Never button but logs no
            // rateAppChoice event, then closes.
            PlayerProfile.Instance().RateAppNever();
            Dismiss();
        }
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public void Dismiss()
    {
        // Removes the popup by name and clears any pending menu event.
        MenuRoot.Instance().RemovePopup("MenuLayerRateAppPopup");
        MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
    }


    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
