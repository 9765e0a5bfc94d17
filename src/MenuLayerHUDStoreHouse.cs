/*
 * Drives the storehouse slide-out page. The page lists stored resources or tools in a scroll panel
 * of three-item rows and lets the player discard a chosen amount of a resource. Each frame,
 * Process passes menu events and touches to HandleMenuActions, animates rows in, and rebuilds the
 * list when a refresh was requested. A tap that lands and lifts on the same recyclable item opens
 * the recycle popout; its plus and minus buttons change the amount and its confirm event deducts
 * that amount from the economy. Display mode, the sorted list, the row offsets and the refresh
 * flag are static, shared by every instance and set through static methods.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Jet;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerHUDStoreHouse : MenuLayerSlideOutMenu {
    /// <summary>
    /// Values start at 401, so the events handled here are 401 to 407; eItems is -1, has no case in
    /// the switch and serves only as a whitelist entry that allows touch selection of items.
    /// </summary>
    public enum MenuAction {
        eExit = 401,
        eTab1,
        eTab2,
        eRecycleMinus,
        eRecyclePlus,
        eRecycleConfirm,
        eRecycleClose,
        eItems = -1
    };

    /// <summary>
    /// Chooses what RefreshItems lists: eInventory shows non-tool resources sorted by amount,
    /// eTools shows the whole tools list.
    /// </summary>
    public enum StorageDisplay {
        eInventory = 1,
        eTools
    }

    /// <summary>
    /// Indexes into the sub-animation players; eRecycle drives the RemoveItem_In and RemoveItem_Out
    /// sequences.
    /// </summary>
    private enum AnimPlayer {
        eTabs,
        eRecycle
    }

    /// <summary>
    /// Hold-to-repeat timing for plus and minus: the first repeat comes 0.5 s after the press, then
    /// one step every 0.125 s, which is eight steps per second while held.
    /// </summary>
    const float m_InitalButtonDelay = 0.5f;
    const float m_ButtonDelay = 0.125f;

    /// <summary>
    /// Per-row hide ratio running from 1 (hidden) down to 0 (shown), one entry per scroll-panel
    /// row; Process lowers it after the page animation ends and GetItemHideRatio exposes it.
    /// </summary>
    static List<float> m_ItemOffsets = new List<float>();

    SVGText m_InventorySpace = null;
    SVGText m_Title = null;
    SVGEntity m_Tabs = null;
    MenuScrollPanel m_ScrollPanel = null;

    bool m_HadFocus = false;
    bool m_Recycling = false;
    bool m_ItemWasSelected = false;

    SVGText m_RecycleCount = null;
    SVGText m_RecycleTitle = null;
    SVGImage m_RecycleItemIcon = null;
    SVGEntity m_PlusButton = null;
    SVGEntity m_MinusButton = null;
    /// <summary>
    /// The button the current press began on; repeats stop once the touch leaves it.
    /// </summary>
    SVGEntity m_ButtonHeld = null;

    Vector2 m_TouchDownPosition = new Vector2();
    string m_SelectedItem = string.Empty;
    /// <summary>
    /// AdjustRecycleAmount keeps this between 1 and the owned amount.
    /// </summary>
    int m_AmountToRecycle = 1;
    /// <summary>
    /// Holds +1, -1, or 0 when no button is held; while nonzero, a new press cannot start until the
    /// touch is released or leaves the button.
    /// </summary>
    int m_RecycleAdjust = 0;

    /// <summary>
    /// These statics persist between openings: SetMode picks the display before entry, ForceRefresh
    /// can be raised without an instance, and SetSortToTop lasts until ExitPage clears it.
    /// </summary>
    static StorageDisplay m_CurrentDisplay = StorageDisplay.eInventory;
    static List<string> m_StoredResources = new List<string>();
    static bool m_ForceRefresh = false;
    static bool m_ShowIntroducedAtText = false;
    static string m_SortToTop = string.Empty;

    /// <summary>
    /// An empty whitelist allows every action; once any entry is added, unlisted menu events, item
    /// touches and plus or minus steps are ignored.
    /// </summary>
    List<MenuAction> m_MenuActionWhitelist = new List<MenuAction>();
    float m_ButtonTimer = m_InitalButtonDelay;

    #region Override Methods

    /// <summary>
    /// Looks up, once, the SVG elements this page drives, after the base class has loaded the
    /// resource; the other methods assume these fields are set.
    /// </summary>
    public override bool Instance() {
        bool result = base.Instance();

        m_Tabs = GetSVGResource().Find("Tabs");
        m_InventorySpace = GetSVGResource().FindText("InventorySpace");
        m_Title = GetSVGResource().FindText("StoreHouse");
        m_ScrollPanel = FindScrollPanel("Items");

        SVGEntity dialogBG = GetSVGResource().Find("DialogTitle_BG1");
        dialogBG.SetShouldFlushText(true);

        m_RecycleTitle = GetSVGResource().FindText("RecycleItem");
        m_RecycleCount = GetSVGResource().FindText("ItemCount");
        m_RecycleItemIcon = GetSVGResource().FindImage("Discard_Icon");

        SVGEntity hudBuildBottomBg = GetSVGResource().Find("HUD_BuildMenu_BG");
        hudBuildBottomBg.SetShouldFlushText(true);

        m_PlusButton = GetSVGResource().Find("ButtonPlus_NULL");
        m_MinusButton = GetSVGResource().Find("ButtonMinus_NULL");

        return result;
    }

    /// <summary>
    /// Returns the hide ratio for a row, or 0 (fully shown) for an index past the list, such as
    /// before RefreshItems has added entries.
    /// </summary>
    public static float GetItemHideRatio(int index) {
        if (m_ItemOffsets.Count > index) {
            return m_ItemOffsets[index];
        }
        return 0.0f;
    }

    /// <summary>
    /// Resets the row animation and recycle state on each entry; clearing m_ItemOffsets before
    /// RefreshItems makes every row refill at 1, so rows slide in again each time the page opens.
    /// </summary>
    public override void EnterPage() {
        base.EnterPage();

        m_ItemOffsets.Clear();

        m_Recycling = false;
        m_AmountToRecycle = 1;
        m_RecycleCount.SetText( m_AmountToRecycle.ToString() );

        RefreshItems();

        // Scales the right-hand aligned groups to 0.8 or 0.95 for the iPad and Pixel C aspect
        // checks; other aspects keep their scale.
        if (MenuRoot.Instance().IsIPadAspect()) {
            GetSVGResource().Find("Right:BottomAlign").SetScale(0.8f);
            GetSVGResource().Find("Right:TopAlign").SetScale(0.8f);
        } else if (MenuRoot.Instance().IsPixelCAspect()) {
            GetSVGResource().Find("Right:BottomAlign").SetScale(0.95f);
            GetSVGResource().Find("Right:TopAlign").SetScale(0.95f);
        }

        EventManager.Instance().TriggerEvent("opnstore", null);
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select) {
        if (!base.ExitPage(action)) {
            return false;
        }

        // A sort-to-top request applies only to the visit it was set for.
        m_SortToTop = string.Empty;

        return true;
    }

    /// <summary>
    /// Input, row animation and refresh all wait while the page lacks focus, so a pending
    /// ForceRefresh runs once focus returns.
    /// </summary>
    public override void Process() {
        base.Process();

        if (!HasFocus()) {
            return;
        }

        HandleMenuActions();

        // Rows reveal in a cascade once the page slide finishes: each ratio falls at 5 per second
        // (0.2 s from 1 to 0), and row i starts only when row i-1 is below 0.8, that is 0.04 s
        // after it began.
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

        // Rebuilding after HandleMenuActions lets a confirm in this same frame show the new
        // amounts at once.
        if (m_ForceRefresh) {
            RefreshItems();
            m_ForceRefresh = false;
        }        
    }

    #endregion //Override Methods

    #region Private Methods

    /// <summary>
    /// Reads the shared menu event. A nonzero event is handled as a button action; only when no
    /// event is pending are touches used for the plus and minus hold and for item selection.
    /// </summary>
    void HandleMenuActions() {
        int action = MenuRoot.Instance().GetMenuVars().MenuEvent;
        // Events 101 and 102 are consumed and treated as no event, so the touch handling below
        // still runs this frame.
        if (action == 101 || action == 102) {
            action = 0;
            MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
        }

        if (action != 0) {

            MenuAction menuAction = (MenuAction)action;

            // A filtered event is cleared so it does not linger in the shared variable.
            if (m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(menuAction)) {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
            } else {
                switch (menuAction) {

                    case MenuAction.eExit:
                        if ( m_Recycling ) {
                            GetSubAnimationPlayer( (int)AnimPlayer.eRecycle ).PlaySequence("RemoveItem_Out", 0);
                        }

                        CloseMenu( "HUD" );
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                    // Plus and minus events are only consumed; the amount changes through the
                    // touch hit tests below, which also handle repeating while held.
                    case MenuAction.eRecyclePlus:
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;

                    case MenuAction.eRecycleMinus:
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;

                    // Acts only while the popout is open: removes the amount from the economy,
                    // logs it, saves the profile, queues a list rebuild for Process, then closes
                    // the popout.
                    case MenuAction.eRecycleConfirm:
                        if ( m_Recycling ) {
                            Economy.Instance().ModifyResourceAmount( m_SelectedItem, -m_AmountToRecycle );
                            AnalyticsEvent itemDiscarded = new AnalyticsEvent( "itemDiscarded" );
                            itemDiscarded.SetParameter( "itemName",   m_SelectedItem );
                            itemDiscarded.SetParameter( "itemAmount", m_AmountToRecycle );
                            Analytics.Instance().RecordEvent( itemDiscarded );

                            PlayerProfile.Instance().Save();
                            ForceRefresh();
                            CloseRecycling();
                        }
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;

                    case MenuAction.eRecycleClose:
                        CloseRecycling();
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                }
            }
        } else {
            // A new press on plus or minus steps once immediately and starts the 0.5 s repeat
            // delay.
            if (m_RecycleAdjust == 0 && MenuControllers.GetTouchData( 0 ).touchThisFrame) {

                if (m_PlusButton.HitTest( GetSVGPos( 0 ) )) {
                    m_RecycleAdjust = 1; 
                    m_ButtonTimer = m_InitalButtonDelay;
                    m_ButtonHeld = m_PlusButton;
                    AdjustRecycleAmount( m_RecycleAdjust );
                } else if (m_MinusButton.HitTest( GetSVGPos( 0 ) )) {
                    m_RecycleAdjust = - 1;
                    m_ButtonTimer = m_InitalButtonDelay;
                    m_ButtonHeld = m_MinusButton;
                    AdjustRecycleAmount( m_RecycleAdjust );
                }

            } else if (m_RecycleAdjust != 0 && MenuControllers.GetTouchData( 0 ).touchDown && m_ButtonHeld != null && m_ButtonHeld.HitTest( GetSVGPos( 0 ) )) {

                // While the same button stays pressed, the timer counts down; adding the delay
                // instead of resetting keeps the rate steady when a frame overshoots, e.g. a timer
                // of -0.01 becomes 0.115.
                m_ButtonTimer -= Time.deltaTime;

                if (m_ButtonTimer <= 0.0f) {
                    m_ButtonTimer += m_ButtonDelay;
                    AdjustRecycleAmount( m_RecycleAdjust );
                }

            } else {
                // Releasing or sliding off ends the hold, so the next press starts a fresh delay.
                m_RecycleAdjust = 0;
            }

            TouchData[] touches = CameraController.GetInstance().GetTouchData();
            int touchCount = CameraController.GetInstance().GetNumTouches();

            if (touchCount > 0) {

                TouchData touch = touches[0];

                // Presses on the tab strip are ignored for selection; the down position is saved
                // to tell taps from drags on release.
                if (touch.touchThisFrame && !m_Tabs.HitTest( GetSVGPos( 0 ) )) {

                    m_TouchDownPosition = touch.position;

                    // Rows are scanned in order, and the scan stops at the first row containing a
                    // hit, whether or not that item is visible.
                    for (int i = 0; i < m_ScrollPanel.GetNumMenuOptions(); ++i) {
                        MenuOptionStoreRow storeRow = m_ScrollPanel.GetMenuOption( i ) as MenuOptionStoreRow;
                        int hitIndex = storeRow.HitTestItems( GetSVGPos( 0 ) );

                        if (hitIndex > -1) {

                            if (storeRow.m_Items[hitIndex].m_Root.IsVisible()) {
                                if (m_MenuActionWhitelist.Count == 0 || m_MenuActionWhitelist.Contains( MenuAction.eItems )) {
                                    m_ItemWasSelected = true;
                                    m_SelectedItem = storeRow.m_Items[hitIndex].ResourceId;

                                    // Selecting an item that cannot be recycled closes any open
                                    // popout; a recyclable one resets the popout title, count and
                                    // icon to that item, but the popout only opens on release.
                                    if (!storeRow.m_Items[hitIndex].m_CanBeRecycled) {
                                        CloseRecycling();
                                    } else {
                                        m_RecycleTitle.SetText( string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase( "RecycleItem" ), DictionaryManager.Instance().GetDictionary().GetPhrase( m_SelectedItem )) );

                                        m_AmountToRecycle = 1;

                                        m_RecycleCount.SetText( m_AmountToRecycle.ToString() );
                                        Economy.Instance().SetResourceIcon( m_RecycleItemIcon, m_SelectedItem );
                                    }

                                    // The touch sound plays only outside tools mode.
                                    if (m_CurrentDisplay != StorageDisplay.eTools) {
                                        PlayTouchAudio();
                                    }
                                }
                            }
                            break;
                        }
                    }
                }

            } else if (touches[0].releaseThisFrame && m_ItemWasSelected) {

                // On release, movement under 5000 squared units (about 70.7 units) counts as a
                // tap, so scrolling does not open the popout; the item under the finger must still
                // be the one selected at press time, with its icon visible, in inventory mode.
                Vector2 diff = new Vector2( touches[0].position.x, touches[0].position.y ) - m_TouchDownPosition;
                if (diff.sqrMagnitude < 5000.0f) {
                    for (int i = 0; i < m_ScrollPanel.GetNumMenuOptions(); ++i) {
                        MenuOptionStoreRow storeRow = m_ScrollPanel.GetMenuOption( i ) as MenuOptionStoreRow;
                        int hitIndex = storeRow.HitTestItems( GetSVGPos( 0 ) );
                        if (hitIndex > -1) {
                            if (m_CurrentDisplay == StorageDisplay.eInventory) {
                                if (storeRow.m_Items[hitIndex].m_Icon.IsVisible() && m_SelectedItem == storeRow.m_Items[hitIndex].ResourceId) {
                                    if (storeRow.m_Items[hitIndex].m_CanBeRecycled) {
                                        OpenRecycling();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// With a whitelist set, a step in a direction whose action is not listed is dropped.
    /// </summary>
    void AdjustRecycleAmount(int adjustBy) {

        if (m_MenuActionWhitelist.Count > 0) {

            if (adjustBy > 0.0f) {

                if (!m_MenuActionWhitelist.Contains( MenuAction.eRecyclePlus )) {
                    return;
                }

            } else if (adjustBy < 0.0f) {

                if (!m_MenuActionWhitelist.Contains( MenuAction.eRecycleMinus )) {
                    return;
                }
            }
        }

        // Clamps to the owned amount, then to at least 1: with 3 owned and 3 chosen, +1 gives
        // min(4,3)=3; with 1 chosen, -1 gives 0, which is raised to 1; if nothing is owned the
        // minimum is 0 and still shows as 1.
        m_AmountToRecycle = System.Math.Min( m_AmountToRecycle + adjustBy, Economy.Instance().GetResourceAmount( m_SelectedItem ) );
        if (m_AmountToRecycle < 1) {
            m_AmountToRecycle = 1;
        }

        m_RecycleCount.SetText( m_AmountToRecycle.ToString() );
    }

    /// <summary>
    /// Rebuilds the page from the economy and settings: title and capacity text, the ordered id
    /// list shared through GetReourcesStored, the panel's row count, and the per-row offsets.
    /// </summary>
    void RefreshItems() {
        if (m_CurrentDisplay == StorageDisplay.eInventory) {
            m_Title.SetText( string.Format(DictionaryManager.GetPhraseFromDefultDictionary( "BuildingLevel" ), DictionaryManager.Instance().GetDictionary().GetPhrase( "Store" ), TechTree.Instance().GetBuildingPeakLevel( "Store" )) );
        } else {
            m_Title.SetText( string.Format(DictionaryManager.GetPhraseFromDefultDictionary( "BuildingLevel" ), DictionaryManager.Instance().GetDictionary().GetPhrase( "ToolShed" ), TechTree.Instance().GetBuildingPeakLevel( "ToolShed" )) );
        }

        // Storage use shows as used / capacity, e.g. 12 / 50, and only in inventory mode.
        m_InventorySpace.SetText( string.Format( "{0} / {1}", Economy.Instance().GetStoreUsed(), Economy.Instance().GetStoreCapacity() ) );
        m_InventorySpace.SetVisible( m_CurrentDisplay == StorageDisplay.eInventory );

        m_StoredResources.Clear();

        List<int> amounts = new List<int>();

        if (m_CurrentDisplay == StorageDisplay.eInventory) {
            ReadOnlyCollection<string> tools = SettingsDatabase.Instance().GetToolsList();

            Dictionary<string, int> storedResources = Economy.Instance().GetAllResources();

            //Sort names by amount
            foreach (KeyValuePair<string, int> kvp in storedResources) {
                int amount = kvp.Value;

                // Skips ids already listed, tools, and amounts of zero or less.
                if (m_StoredResources.Contains( kvp.Key )) {
                    continue;
                }

                if (amount > 0) {
                    if (!tools.Contains( kvp.Key )) {
                        if (amounts.Count <= 0) {
                            amounts.Add( amount );
                            m_StoredResources.Add( kvp.Key );
                        } else {
                            // Insertion sort into descending order, with amounts kept in step with
                            // m_StoredResources: a new amount goes before the first amount it is
                            // at least equal to, so ties put the later entry first; with [5,2], 3
                            // lands at index 1 giving [5,3,2], and 1 reaches the last index and is
                            // appended.
                            for (int i = 0; i < amounts.Count; ++i) {
                                if (amount >= amounts[i]) {
                                    amounts.Insert( i, amount );
                                    m_StoredResources.Insert( i, kvp.Key );
                                    break;
                                } else {
                                    if (i == amounts.Count - 1) {
                                        amounts.Add( amount );
                                        m_StoredResources.Add( kvp.Key );
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Moves the id set by SetSortToTop to the front when it is in the list; amounts is not
            // reordered, but it is not read after this point.
            if (!string.IsNullOrEmpty( m_SortToTop )) {
                int indexOf = m_StoredResources.IndexOf( m_SortToTop );
                if (indexOf > -1) {
                    m_StoredResources.RemoveAt( indexOf );
                    m_StoredResources.Insert( 0, m_SortToTop );
                }
            }

            m_ShowIntroducedAtText = false;

        } else {
            ReadOnlyCollection<string> tools = SettingsDatabase.Instance().GetToolsList();

            // Tools mode lists every tool from settings in settings order, including tools with no
            // stored amount, and replaces the list object instead of filling the cleared one.
            m_StoredResources = new List<string>( tools );
            m_ShowIntroducedAtText = true;
        }

        // Three items per row: 7 ids give ceil(7/3)=3 rows, and an empty list gives 0.
        int numOptions = Mathf.CeilToInt( (float)m_StoredResources.Count / 3.0f );

        m_ScrollPanel.SetVirtualSize( numOptions );

        // Adds a hidden offset only for each new row; existing entries keep their progress and
        // surplus entries stay, so rows already shown stay shown after a refresh within the open
        // page.
        while (numOptions > m_ItemOffsets.Count) {
            m_ItemOffsets.Add( 1.0f );
        }

        // Resets the panel, then has it rebuild its rows from the new list.
        m_ScrollPanel.Reset();
        m_ScrollPanel.RefreshItems();
    }

    /// <summary>
    /// The m_Recycling guard makes the in and out sequences play once per change of state, however
    /// often taps or events repeat.
    /// </summary>
    void OpenRecycling() {
        if (!m_Recycling) {
            GetSubAnimationPlayer( (int)AnimPlayer.eRecycle ).PlaySequence("RemoveItem_In", 0);
            m_Recycling = true;
        }
    }

    void CloseRecycling() {
        if (m_Recycling) {
            m_Recycling = false;
            GetSubAnimationPlayer( (int)AnimPlayer.eRecycle ).PlaySequence("RemoveItem_Out", 0);
        }
    }

    /// <summary>
    /// True once the page animation is complete and the last row's ratio has reached 0; with no
    /// rows, true as soon as the page animation ends.
    /// </summary>
    public bool IsFullyOpen() {

        if (!GetAnimationPlayer().IsComplete()) {
            return false;
        }

        if (m_ItemOffsets.Count <= 0) {
            return true;
        }

        return m_ItemOffsets[m_ItemOffsets.Count - 1] <= 0.0f;
    }

    #endregion //Private Methods

    #region Public Methods

    /// <summary>
    /// Returns the live static list, not a copy, in the order RefreshItems left it; tools mode
    /// replaces the list object on each refresh.
    /// </summary>
    public static List<string> GetReourcesStored() {
        return m_StoredResources;
    }

    /// <summary>
    /// True after a tools-mode refresh, false after an inventory one.
    /// </summary>
    public static bool ShowIntroducedAtText() {
        return m_ShowIntroducedAtText;
    }

    /// <summary>
    /// Only sets a flag; the rebuild happens in the next Process that runs with focus.
    /// </summary>
    public static void ForceRefresh() {
        m_ForceRefresh = true;
    }

    /// <summary>
    /// Takes effect at the next RefreshItems, such as on EnterPage or after ForceRefresh.
    /// </summary>
    public static void SetMode(StorageDisplay display) {
        m_CurrentDisplay = display;
    }

    /// <summary>
    /// Searches the rows the panel currently holds and returns the first matching item's
    /// background, or null if none matches.
    /// </summary>
    public SVGEntity GetResourceCard(string resourceId) {
        List<MenuOptionStoreRow> options = m_ScrollPanel.GetMenuOptions<MenuOptionStoreRow>();

        for (int i = 0; i < options.Count; ++i) {

            MenuOptionStoreRow storeRow = options[i];

            for (int j = 0; j < storeRow.m_Items.Length; ++j) {
                MenuOptionStoreRow.StoreHouseItem item = storeRow.m_Items[j];

                if (item.ResourceId == resourceId) {
                    return item.m_BG;
                }
            }
        }

        return null;
    }

    public string GetSelectedItem() {
        return m_SelectedItem;
    }

    public int GetAmountToRecycle() {
        return m_AmountToRecycle;
    }

    /// <summary>
    /// True only when the popout is open and its sequence has finished playing.
    /// </summary>
    public bool IsShowingRecyclePopout() {
        return m_Recycling && GetSubAnimationPlayer( (int)AnimPlayer.eRecycle ).Finished();
    }

    public static void SetSortToTop(string resourceId) {
        m_SortToTop = resourceId;
    }

    /// <summary>
    /// Entries are added without a duplicate check, and any entry turns filtering on.
    /// </summary>
    public void WhitelistMenuAction(MenuAction action) {
        m_MenuActionWhitelist.Add( action );
    }

    /// <summary>
    /// Emptying the whitelist allows every action again.
    /// </summary>
    public void ClearMenuActionWhitelist() {
        m_MenuActionWhitelist.Clear();
    }

    #endregion //Public Methods
}
