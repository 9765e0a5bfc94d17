/*
 * Drives a repair dialog for one building. The static ShowMenu records the building, the menu that
 * was open and an optional menu to return to, then starts the "Repair" menu. While the dialog has
 * focus, Process closes it once the building is gone or fully healthy. Otherwise it refreshes the
 * cost, people and penalty text from the building and acts on the pending menu event. The building
 * and return menus are static, so they are shared across instances; ExitPage clears the building,
 * and EnterPage falls back to the world's selected building.
 */
using Jet.SVG;
using UnityEngine;

public class MenuLayerHUDRepair : MenuLayerYZMenu
{
    /// <summary>
    /// Process casts the integer MenuEvent to this enum, so these values must match the numbers
    /// placed in MenuEvent.
    /// </summary>
    private enum MenuAction
    {
        eExit = 901,

        eStartRepair = 902,
    }

    private int m_PeopleNeeded = 1;
    private int m_TimeNeeded;
    private bool m_EnoughPeople = false;
    private SVGEntity m_RepairButton;
    private SVGText m_Label;

    private static Building s_Building;
    private SVGText m_TimeCost;
    private SVGText m_PeopleCount;
    private SVGText m_DamagedTaskPenalty;
    private SVGText m_RepairDescription;

    static string m_PreviousMenu = string.Empty;
    static string s_menuOnDismiss = string.Empty;

    public override bool Instance()
    {
        bool success = base.Instance();

        m_TimeCost = GetSVGResource().FindText("Time");
        m_PeopleCount = GetSVGResource().FindText("PeopleCount");
        m_DamagedTaskPenalty = GetSVGResource().FindText("DamagedTaskPenalty");
        m_RepairDescription = GetSVGResource().FindText("RepairDescription");

        m_RepairButton = GetSVGResource().Find("RepairButton");
        m_Label = GetSVGResource().FindText("Label");
        
        return success;
    }


    public static void ShowMenu(Building b, string menuOnDismiss = "")
    {
        // Read before StartMenu switches menus, so it still names the menu that was open when the
        // dialog was requested.
        m_PreviousMenu = MenuRoot.Instance().GetCurrentMenuName();
        s_Building = b;
        s_menuOnDismiss = menuOnDismiss;
        MenuRoot.Instance().StartMenu("Repair", false);
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // Covers openings that did not go through ShowMenu, such as starting the "Repair" menu
        // directly.
        if (s_Building == null)
        {
            s_Building = GameWorld.GetInstance().GetSelectedBuilding();
        }
    }

    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        // Cleared only after the base exit succeeds, so a refused exit keeps the building for the
        // still-open page.
        s_Building = null;

        return true;
    }

    public override bool Animate()
    {
        bool a = base.Animate();

        return a;
    }

    private void Refresh()
    {
        bool bIsDestroyed = s_Building.IsDestroyed();
        m_DamagedTaskPenalty.SetVisible(false);

        if (bIsDestroyed)
        {
            m_RepairDescription.SetTextTag("RepairDescriptionDestroyed");
        }
        else
        {
            m_RepairDescription.SetTextTag("RepairDescription");

            if (s_Building.ShouldApplyProductionPenaltyWhenDamaged())
            {
                m_DamagedTaskPenalty.SetVisible(true);
				string sText = Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("DamagedTaskPenalty");
				// The ratio is turned into a whole percentage for the phrase's placeholder, e.g.
				// 0.25 becomes 25.
				m_DamagedTaskPenalty.SetText(string.Format(sText, Mathf.RoundToInt(s_Building.GetProductionTimePenaltyRatio() * 100f)));
            }
        }



        m_TimeNeeded = s_Building.GetSecondsRequiredForFullRepair();
        m_PeopleNeeded = s_Building.GetNumPeopleRequiredForRepair();

        m_TimeCost.SetNumber(m_TimeNeeded, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

        int availablePeople = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
        // For example, 2 needed with 3 available enables the button; with 1 available the button
        // is drawn at 0.4 opacity, reads "NoPeopleAvailable" and the count shows "1/2".
        m_EnoughPeople = (m_PeopleNeeded <= availablePeople);

        // draw faded 
        m_RepairButton.SetOpacity(m_EnoughPeople ? 1f : 0.4f);

        m_PeopleCount.SetText(availablePeople + "/" + m_PeopleNeeded);

        // Button label
        m_Label.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);

        if (m_EnoughPeople)
        {
            m_Label.SetTextTag("StartRepair");
        }
        else
        {
            m_Label.SetTextTag("NoPeopleAvailable");
        }
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
        {
            return;
        }

        // A full-health building has nothing to repair, so the dialog closes itself, including
        // right after a repair completes.
        if (s_Building == null || s_Building.GetHealthPercent() >= 1.0f)
        {
            Close();
            return;
        }

        // Runs every focused frame so the costs and available people stay current while the dialog
        // is open.
        Refresh();

        int iResult = MenuRoot.Instance().GetMenuVars().MenuEvent;

        if (iResult != 0)
        {
            MenuAction eAction = (MenuAction)iResult;
            switch (eAction)
            {
                case MenuAction.eExit:
                    {
                        if (!string.IsNullOrEmpty(s_menuOnDismiss))
                            MenuRoot.Instance().StartMenu(s_menuOnDismiss, false);
                        else
                            MenuRoot.Instance().StartMenu(m_PreviousMenu, false);

                        // Reset so the same event is not handled again on the next frame.
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                    }
                    break;
                case MenuAction.eStartRepair:
                    {
                        if (m_EnoughPeople)
                        {
                            // Repair starts only when Refresh found enough people this frame.
                            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;

                            MenuRoot.Instance().StartMenu(m_PreviousMenu, false);
                            s_Building.StartRepair();
                        }
                    }                    
                    break;

            }
        }
    }

    public void Close()
    {
        // Always returns to "HUD", not to the stored previous or dismiss menu.
        MenuRoot.Instance().StartMenu("HUD", false);
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);

    }
}
