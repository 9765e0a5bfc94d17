/*
 * Popup for renaming a VillageSign; the static ShowPopup stores the sign and opens this page only
 * when no other popup is queued or shown. While the on-screen keyboard is open, Process copies its
 * input into the text field, capped at 15 characters. After the keyboard closes, the name is
 * checked once and reverted to the sign's current name if it is empty or all spaces. Menu events
 * close the popup, open the keyboard, or write the name in upper case to the sign and fire a
 * refresh event; ExitPage clears the stored sign and closes the keyboard.
 */
using System;

using Jet.Menus;
using Jet.SVG;

using UnityEngine;

public class MenuLayerCampNamePopup : MenuLayerMessageBox
{
    SVGText m_Text = null;
    /// <summary>
    /// Shared between ShowPopup and the page instance: set before the popup opens and cleared in
    /// ExitPage.
    /// </summary>
    static VillageSign s_Building = null;

    string m_TextContent = "---";

    /// <summary>
    /// False from OpenKeyboard until the first Process after the keyboard closes, so the check runs
    /// once per edit.
    /// </summary>
    bool m_ValidatedName = true;

    int MAX_NAME_LENGTH = 15;
    SVGEntity m_ConfirmButton = null;

    public static void ShowPopup(VillageSign toEdit)
    {
        if (!MenuRoot.Instance().IsPopupQueued() && !MenuRoot.Instance().IsPopupShown())
        {
            s_Building = toEdit;
            MenuRoot.Instance().ShowPopup("MenuLayerCampNamePopup");
        }
    }

    public override bool Instance()
    {

        bool success = base.Instance();
        m_Text = GetSVGResource().FindText("Var:Text");
        m_ConfirmButton = GetSVGResource().Find("ConfirmButton");
        return success;
    }

    public override void EnterPage()
    {
        // Each opening starts from the sign's stored name; without a sign, the previous content
        // stays.
        if(s_Building != null)
        {
            m_TextContent = s_Building.Name;
        }

        m_ValidatedName = true;
        m_Text.SetText(m_TextContent);
        base.EnterPage();
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }
        s_Building = null;

        if (MenuRoot.Instance().GetKeyboard().IsActive())
        {
            MenuRoot.Instance().GetKeyboard().Close();
        }

        return true;
    }

    public override bool Animate()
    {

        bool success = base.Animate();

        return success;
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
        {
            return;
        }

        if(MenuRoot.Instance().GetKeyboard() != null)
        {
            if (MenuRoot.Instance().GetKeyboard().IsActive())
            {
                m_TextContent = MenuRoot.Instance().GetKeyboard().GetInputString();

                // Empty input is shown as a single space, while m_TextContent stays empty for the
                // check below.
                if (m_TextContent.Length == 0)
                {
                    m_Text.SetText(" ");
                }
                else
                {
                    if (m_TextContent.Length > MAX_NAME_LENGTH)
                    {
                        m_TextContent = m_TextContent.Substring(0, MAX_NAME_LENGTH);
                    }

                    m_Text.SetText(m_TextContent);
                }
                
            }

            if (!MenuRoot.Instance().GetKeyboard().IsActive() && !m_ValidatedName)
            {
                bool validName = (m_TextContent.Length > 0);
                if (validName)
                {
                    // String must have at least 1 non-space char
                    bool allSpace = true;
                    for (int i = 0; i < m_TextContent.Length; ++i)
                    {
                        if (m_TextContent[i] != ' ')
                        {
                            allSpace = false;
                            break;
                        }
                    }
                    validName = validName && !allSpace;
                }

                if (!validName)
                {
                    // Reverts to the sign's current name; the confirm path reads m_TextContent, so
                    // an invalid entry is never written to the sign.
                    m_TextContent = s_Building.Name;
                    m_Text.SetText(m_TextContent);
                }

                m_ValidatedName = true;
            }

            // Dimmed to 0.25 while typing, matching the confirm handler below, which ignores
            // presses while the keyboard is open.
            m_ConfirmButton.SetOpacity(!MenuRoot.Instance().GetKeyboard().IsActive() ? 1.0f : 0.25f);
        }

        CameraController.GetInstance().SetMenusHasTouch();

        // Each handled event is reset to eEvent_None so it acts only once.
        switch (MenuRoot.Instance().GetMenuVars().MenuEvent)
        {
            case MenuEvents.eEvent_CampNamePopupClose:
                {
                    MenuRoot.Instance().GetMenuVars().MenuEvent = MenuEvents.eEvent_None;
                    Dismiss();
                    break;
                }
            case MenuEvents.eEvent_CampNamePopupConfirm:
                {
                    MenuRoot.Instance().GetMenuVars().MenuEvent = MenuEvents.eEvent_None;

                    // A confirm pressed during typing is consumed but does nothing.
                    if (!MenuRoot.Instance().GetKeyboard().IsActive())
                    {
                        if (s_Building != null)
                        {
                            s_Building.Name = m_TextContent.ToUpper();
                        }
                        EventManager.Instance().TriggerEvent("MenuOptionPeopleStatusRowRefresh", null);
                        Dismiss();
                    }
                    break;
                }
            case MenuEvents.eEvent_CampNamePopupOpenKeyboard:
                {
                    if (!MenuRoot.Instance().GetKeyboard().IsActive())
                    {
                        OpenKeyboard();
                    }
                    MenuRoot.Instance().GetMenuVars().MenuEvent = MenuEvents.eEvent_None;
                    break;
                }
        }
    }

    public void OpenKeyboard()
    {
        // Clearing the flag makes Process check the text once the keyboard closes.
        MenuRoot.Instance().GetKeyboard().Open(m_TextContent, false, false);
        m_ValidatedName = false;
    }

    public void Dismiss()
    {
        MenuRoot.Instance().RemovePopup("MenuLayerCampNamePopup");
        MenuRoot.Instance().GetMenuVars().MenuEvent = MenuEvents.eEvent_None;
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }
}
