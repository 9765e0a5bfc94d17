/*
 * Drives the tool shed slide-out page, which lists every tool from the settings database in a
 * scroll panel, one tool per panel entry, under a title showing the tool shed's building level.
 * Each frame, Process animates the stored row offsets once the page animation ends, handles the
 * exit event, and rebuilds the list when ForceRefresh was called. The list, the refresh flag and
 * the offsets are static, shared by all instances and read through static accessors.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Jet;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerHUDToolShed : MenuLayerSlideOutMenu {
    /// <summary>
    /// Events start at 401; eExit is the only one acted on, and eDummy can matter only as a
    /// whitelist entry.
    /// </summary>
    public enum MenuAction {
        eExit = 401,
        eDummy
    };

    SVGText m_Title = null;
    MenuScrollPanel m_ScrollPanel = null;

    bool m_HadFocus = false;
    bool m_ItemWasSelected = false;

    Vector2 m_TouchDownPosition = new Vector2();
    string m_SelectedItem = string.Empty;
    List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();

    /// <summary>
    /// These statics outlive a page visit; ForceRefresh sets the flag without an instance, and the
    /// next focused Process clears it.
    /// </summary>
    static List<string> m_StoredResources = new List<string>();
    static bool m_ForceRefresh = false;
    static bool m_ShowIntroducedAtText = false;
    static List<float> m_ItemOffsets = new List<float>();

    #region Override Methods

    public override bool Instance() {
        bool result = base.Instance();

        m_Title = GetSVGResource().FindText("ToolShed");
        m_ScrollPanel = FindScrollPanel("Tools_Null");

        SVGEntity dialogBG = GetSVGResource().Find("DialogTitle_BG1");
        dialogBG.SetShouldFlushText(true);

        SVGEntity hudBuildBottomBg = GetSVGResource().Find("HUD_BuildMenu_BG");
        hudBuildBottomBg.SetShouldFlushText(true);

        return result;
    }

    /// <summary>
    /// Clears the row offsets and rebuilds the list each time the page opens; only the iPad aspect
    /// check scales the right-side groups, to 0.8.
    /// </summary>
    public override void EnterPage() {
        base.EnterPage();

        m_ItemOffsets.Clear();

        RefreshItems();

        if (MenuRoot.Instance().IsIPadAspect()) {
            GetSVGResource().Find("Right:BottomRight").SetScale(0.8f);
            GetSVGResource().Find("Right:TopRight").SetScale(0.8f);
        }

        EventManager.Instance().TriggerEvent("opnstore", null);
    }

    /// <summary>
    /// Returns the stored ratio when the index is in range, otherwise 0, meaning fully shown.
    /// </summary>
    public static float GetItemHideRatio(int index) {
        if (m_ItemOffsets.Count > index) {
            return m_ItemOffsets[index];
        }
        return 0.0f;
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select) {
        if (!base.ExitPage(action)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Input, animation and any pending refresh all wait while the page lacks focus.
    /// </summary>
    public override void Process() {
        base.Process();

        if (!HasFocus()) {
            return;
        }
        // Same cascade as the storehouse: ratios fall at 5 per second, and each waits for the
        // previous one to drop below 0.8.
        if (GetAnimationPlayer().IsComplete()) {
            for (int i = 0; i < m_ItemOffsets.Count; ++i) {
                if (i == 0 || m_ItemOffsets[i-1] < 0.8f) {
                    if (m_ItemOffsets[i] > 0.0f) {
                        m_ItemOffsets[i] -= Time.deltaTime * 5.0f;
                        if (m_ItemOffsets[i] < 0.0f) {
                            m_ItemOffsets[i] = 0.0f;
                        }
                    }
                }
            }
        }

        HandleMenuActions();

        if (m_ForceRefresh) {
            RefreshItems();
            m_ForceRefresh = false;
        }        
    }

    #endregion //Override Methods

    #region Private Methods

    /// <summary>
    /// Events outside a non-empty whitelist are cleared unhandled; eExit closes to the HUD and
    /// clears the event, and any other event is left in place.
    /// </summary>
    void HandleMenuActions() {
        int action = MenuRoot.Instance().GetMenuVars().MenuEvent;

        if (action != 0) {

            MenuAction menuAction = (MenuAction)action;

            if (m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains( menuAction )) {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
            } else {
                switch (menuAction) {

                    case MenuAction.eExit:

                        CloseMenu( "HUD" );
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Unlike the storehouse, the panel size is the tool count itself, one entry per tool, and no
    /// offsets are added.
    /// </summary>
    void RefreshItems() {
        m_StoredResources.Clear();

        m_Title.SetText( string.Format(DictionaryManager.GetPhraseFromDefultDictionary( "BuildingLevel" ), DictionaryManager.Instance().GetDictionary().GetPhrase( "ToolShed" ), TechTree.Instance().GetBuildingPeakLevel( "ToolShed" )) );

        ReadOnlyCollection<string> tools = SettingsDatabase.Instance().GetToolsList();

        // Copies the tool list into a new list, replacing the cleared one.
        m_StoredResources = new List<string>( tools );
        m_ShowIntroducedAtText = true;

        m_ScrollPanel.SetVirtualSize( m_StoredResources.Count );

        m_ScrollPanel.Reset();
        m_ScrollPanel.RefreshItems();
    }

    #endregion //Private Methods

    #region Public Methods

    public static List<string> GetReourcesStored() {
        return m_StoredResources;
    }

    public static bool ShowIntroducedAtText() {
        return m_ShowIntroducedAtText;
    }

    public static void ForceRefresh() {
        m_ForceRefresh = true;
    }

    /// <summary>
    /// Returns the matching item's root entity (the storehouse returns the background), or null
    /// when no built row holds the id.
    /// </summary>
    public SVGEntity GetResourceCard(string resourceId) {
        List<MenuOptionStoreRow> options = m_ScrollPanel.GetMenuOptions<MenuOptionStoreRow>();

        for (int i = 0; i < options.Count; ++i) {

            MenuOptionStoreRow storeRow = options[i];

            for (int j = 0; j < storeRow.m_Items.Length; ++j) {
                MenuOptionStoreRow.StoreHouseItem item = storeRow.m_Items[j];

                if (item.ResourceId == resourceId) {
                    return item.m_Root;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Any entry turns filtering on; an empty whitelist allows every event.
    /// </summary>
    public void WhitelistMenuAction(MenuAction action) {
        m_MenuActionWhitelist.Add( action );
    }

    public void ClearMenuActionWhitelist() {
        m_MenuActionWhitelist.Clear();
    }

    #endregion //Public Methods
}
