/*
 * Runs the crafting screen for the selected crafting building. It filters and orders that
 * building's recipes into a scrolling list, shows the chosen recipe's ingredient needs, and
 * mirrors the building's crafting tasks into a row of queue slots. Each frame Process first
 * handles any pending menu event (exit, ingredient or tool info, queue slot taps), then runs a
 * touch state machine that lets the player drag a recipe card onto the queue target to spend
 * resources and start crafting. UpdateItems rebuilds the list and then calls UpdateQueue and
 * UpdateSelectedRecipe. Static fields carry the filtered list, slide-in offsets and showing and
 * refresh flags, and other code reads them through static accessors.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerHUDCrafting : MenuLayerSlideOutMenu
{
    /// <summary>
    /// Values are menu event codes that Process reads from the menu vars. The ranges are turned
    /// into slot indices by subtracting eIngredient0 or eQueue0, so members within each range must
    /// stay consecutive.
    /// </summary>
    public enum MenuAction {
        eExit = 801,
        eIngredient0 = 810,
        eIngredient1,
        eIngredient2,
        eIngredient3,
        /// <summary>
        /// eIngredient3 is 813, so this is 815 and leaves 814 without a named action. The
        /// ingredient switch in Process covers only 810 to 813.
        /// </summary>
        eTool = eIngredient3 + 2,
        /// <summary>
        /// Process computes the slot as menuEvent - 820, so eQueue0..eQueue4 must line up with
        /// positions 0..4 of m_QueueCards.
        /// </summary>
        eQueue0 = 820,
        eQueue1,
        eQueue2,
        eQueue3,
        eQueue4,
        eRecipe0 = 830,
        eRecipe1,
        eRecipe2,
        eRecipe3,
        eRecipe4,
    };

    /// <summary>
    /// Holds the SVG parts of one ingredient slot. Instance fills them from an "IngredientN" entity
    /// whose child names carry the same index N.
    /// </summary>
    private class IngredientCard {
        public SVGEntity    m_Root;

        public SVGImage     m_Image;
        public SVGText      m_Title;
        public SVGText      m_Qty;
        public SVGEntity    m_Lozenge;

        // -----------------------------------------------------------------------------
        public void DisableItem()
        {
            m_Title.SetVisible(false);
            m_Qty.SetVisible(false);
            // 0.2 is dimmer than the 0.4 that SetItem uses, which marks the slot as unused. The
            // white tint resets any colour left on the icon.
            m_Lozenge.SetOpacity(0.2f);
            m_Image.SetColour(Color.white);
            m_Image.SetVisible(false);
        }

        // -----------------------------------------------------------------------------
        public void SetItem(string item, int requiredQty)
        {
            m_Title.SetVisible(true);
            m_Qty.SetVisible(true);
            m_Lozenge.SetOpacity(0.4f);
            Jet.Singleton<Economy>.Instance().SetResourceIcon(m_Image, item);
            m_Image.SetVisible(true);
            m_Title.SetTextTag(item);
            int qty = 0;
            if (item == "People") {
                qty = GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount();
            } else {
                qty = Jet.Singleton<Economy>.Instance().GetResourceAmount(item);
            }
            m_Qty.SetText(string.Format("{0} / {1}", qty, requiredQty));
            if (qty < requiredQty && !GameCheats.CRAFTING_IS_FREE) {
                m_Qty.SetFillColour(GameConfig.COLOR_WARNING);
            } else {
                m_Qty.SetFillColour(GameConfig.COLOR_OK);
            }
        }
        
        // -----------------------------------------------------------------------------
        public void HideQuantity()
        {
            m_Qty.SetVisible(false);
        }
    }

    /// <summary>
    /// Represents one crafting slot. m_Task is the task shown, or null when the slot is empty,
    /// locked or hidden. m_Locked marks a slot that has to be bought. UpdateQueue calls SetLocked
    /// on every card first, then SetRecipe or SetAvailable.
    /// </summary>
    private class QueueCard {
        public SVGEntity    m_Root;
        public SVGImage     m_Image;
        public SVGText      m_Time;
        public SVGText      m_QueueReady;
        public SVGText      m_Qty;
        public SVGText      m_Instruction;

        public SVGImage     m_SpeedUpIcon;
        public SVGImage     m_PremiumIcon;
        public SVGText      m_PremiumCost;

        public CraftingTask m_Task;
        public bool         m_Locked;

        // -----------------------------------------------------------------------------
        public void SetLocked(bool isLocked, float cost = 0)
        {
            m_SpeedUpIcon.SetVisible(false);
            m_QueueReady.SetVisible(false);
            m_Time.SetVisible(false);
            m_Qty.SetVisible(false);
            m_Image.SetVisible(!isLocked);
            m_Instruction.SetVisible(!isLocked);

            m_PremiumIcon.SetVisible(isLocked);
            m_PremiumCost.SetVisible(isLocked);
            m_PremiumCost.SetText(cost.ToString());
            m_Locked = isLocked;
            // With the task cleared here, HasRecipe stays false until SetRecipe runs for this slot
            // in the same UpdateQueue pass.
            m_Task = null;
        }

        // -----------------------------------------------------------------------------
        public void SetHidden()
        {
            m_SpeedUpIcon.SetVisible(false);
            m_QueueReady.SetVisible(false);
            m_Time.SetVisible(false);
            m_Qty.SetVisible(false);
            m_Image.SetVisible(false);
            m_Instruction.SetVisible(false);
            m_PremiumIcon.SetVisible(false);
            m_PremiumCost.SetVisible(false);
            m_Task = null;
        }

        // -----------------------------------------------------------------------------
        public void SetRecipe(CraftingTask task)
        {
            m_Instruction.SetVisible(false);
            m_Image.SetVisible(true);
            Jet.Singleton<Economy>.Instance().SetResourceIcon(m_Image, task.m_CraftingData.m_ProductId);
            m_Time.SetVisible(true);
            m_Qty.SetVisible(true);
            m_QueueReady.SetVisible(false);
            m_Qty.SetText("x" + (task.m_CraftingData.m_RewardAmount - task.m_AlreadyClaimed));

            if (task.GetTimeRemaining() > 0 ) {
                m_SpeedUpIcon.SetVisible(true);
                m_Time.SetNumber(task.GetTimeRemaining(), SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
            } else {
                m_SpeedUpIcon.SetVisible(false);
                m_QueueReady.SetVisible(true);
                m_Time.SetVisible(false);
            }

            m_Image.SetOpacity(1.0f);
            // Keeping the task lets the queue-tap handling in Process and the popup callbacks
            // fetch it by slot index.
            m_Task = task;
        }

        // -----------------------------------------------------------------------------
        public void SetAvailable()
        {
            m_SpeedUpIcon.SetVisible(false);
            m_Image.SetVisible(false);
            m_QueueReady.SetVisible(false);
            m_Time.SetVisible(false);
            m_Qty.SetVisible(false);
        }

        // -----------------------------------------------------------------------------
        public CraftingTask GetRecipe()
        {
            return m_Task;
        }

        // -----------------------------------------------------------------------------
        public bool HasRecipe()
        {
            return m_Task != null;
        }

        // -----------------------------------------------------------------------------
        public bool IsLocked()
        {
            return m_Locked;
        }

        // -----------------------------------------------------------------------------
        public bool IsRecipeComplete()
        {
            // Reads m_Task directly, so the caller must check HasRecipe first, as Process does.
            return m_Task.IsWaitingToBeHarvested();
        }

    };

    private enum AnimPlayer {
        eDetails
    };

    /// <summary>
    /// When set and no people are available, UpdateItems empties the recipe list. It takes effect
    /// on the next rebuild.
    /// </summary>
    private bool                                m_TutorialBlocked = false;

    /// <summary>
    /// Set when a drag is dropped on the queue target with the tray open. ExitPage clears it, and
    /// CraftingWasRequestedThisVisit reads it.
    /// </summary>
    private bool                                m_CraftRequestedThisVisit = false;

    /// <summary>
    /// Switches Process between looking for a touch on a recipe card and following an active drag.
    /// </summary>
    private bool                                m_Dragging = false;
    /// <summary>
    /// The drop zone that is hit-tested during a drag and on release.
    /// </summary>
    private SVGEntity                           m_QueueTarget;
    private MenuScrollPanel                     m_ScrollPanel;
    private SVGText                             m_WarningText;

    private SVGText                             m_RecipeName;
    private SVGImage                            m_DragCard;
    private SVGText                             m_Title;
    /// <summary>
    /// Taken from the world selection in EnterPage. While it is null, Process returns straight
    /// after the base call.
    /// </summary>
    private CraftingBuilding                    m_SelectedBuilding = null;
    /// <summary>
    /// Set by touching a recipe card and cleared in ExitPage. It drives the ingredient cards, the
    /// drag card icon and what gets crafted on a drop.
    /// </summary>
    private CraftingData                        m_SelectedRecipe = null;
    private List<RecipeCard>                    m_RecipeCards = new List<RecipeCard>();
    private List<QueueCard>                     m_QueueCards = new List<QueueCard>();
    private List<IngredientCard>                m_IngredientCards = new List<IngredientCard>();
    /// <summary>
    /// The slot of the most recently tapped queue card. OnCancel, OnHarvest, OnSpeedUp,
    /// OnUpdatePremiumPopup and GetSelectedTimeRemaining all read the task from this slot when they
    /// run, not when their popup opened.
    /// </summary>
    private int                                 m_QueueIndex = 0;
    /// <summary>
    /// The offset from the touch point to the card's world position. Adding it to each touch
    /// position keeps the grab point under the finger.
    /// </summary>
    private Vector2                             m_TouchOffset = new Vector2();

    /// <summary>
    /// Filled from the task's remaining time just before the speed-up popup is queued.
    /// </summary>
    private int                                 m_PremiumCost = 0;

    /// <summary>
    /// Records whether the tray-in sequence has been queued. IsShowingTray also requires that
    /// sequence to have finished.
    /// </summary>
    private bool                                m_TrayShown = false;

    /// <summary>
    /// Set once a drag is confirmed as heading for the queue. It disables scroll panel processing
    /// until the touch ends.
    /// </summary>
    private bool                                m_LockScroller = false;
    private Vector2                             m_SelectedFromPosition;

    /// <summary>
    /// Limits the hint auto-scroll to once per visit. EnterPage clears it.
    /// </summary>
    private bool                                m_AutoScrollUsed = false;

    /// <summary>
    /// When non-empty, UpdateItems keeps only recipes whose m_Id is listed.
    /// </summary>
    private List<string>                        m_RecipeWhitelist = new List<string>();

    /// <summary>
    /// When non-empty, Process discards every menu event that is not listed.
    /// </summary>
    private List<MenuAction>                    m_MenuActionWhitelist = new List<MenuAction>();

    /// <summary>
    /// Used as a set of product ids that active, unfinished gather quests need. The bool value is
    /// always true.
    /// </summary>
    private Dictionary<string, bool>            m_RequestedItems = new Dictionary<string, bool>();

    /// <summary>
    /// Static and rebuilt by UpdateItems. Its order is what the scroll panel's virtual indices
    /// refer to, and GetRecipes returns this same list.
    /// </summary>
    private static List<CraftingData>           m_FilteredRecipes = new List<CraftingData>();
    /// <summary>
    /// True from EnterPage until an ExitPage that the base accepts.
    /// </summary>
    private static bool                         m_IsShowing = false;

    /// <summary>
    /// Static so that TagRefreshNeeded can set it. Process also sets it while unfocused and
    /// rebuilds on the first frame that has focus.
    /// </summary>
    private static bool                         m_RefreshRequired = false;

    /// <summary>
    /// Holds a slide-in ratio per list position, from 1 (hidden) down to 0 (in place), read through
    /// GetItemHideRatio. It is cleared on entry so every item animates in again.
    /// </summary>
    private static List<float>                  m_ItemOffsets = new List<float>();

    // -----------------------------------------------------------------------------
    private void RefreshRequestedItems()
    {
        // Rebuilt from scratch so that items from quests finished since the last visit drop out.
        // Two gather quests for the same item collapse into one key.
        m_RequestedItems.Clear();

        // Copies the active quests into a new list and iterates over that copy.
        List<QuestType> quests = new List<QuestType>(QuestManager.Instance().GetActiveQuests());
        for ( int i = 0; i < quests.Count; ++i ) {
            QuestType quest = quests[i];

            if ( quest.IsComplete() ) {
                continue;
            }
            
            // Only gather quests add entries. Other quest types never affect the ordering.
            if ( quest is QuestTypeGather ) {
                QuestTypeGather gather = (QuestTypeGather)quest;

                m_RequestedItems[gather.Data.m_ItemNeeded] = true;
            }
        }
    }

    // -----------------------------------------------------------------------------
    public bool IsItemRequested(string id)
    {
        // Called from the sort in UpdateItems to move requested products to the front.
        return m_RequestedItems.ContainsKey(id);
    }

    // -----------------------------------------------------------------------------
    override public bool Instance()
    {
        // Looks up the SVG elements once. Each card loop probes "Recipe0", "Recipe1" and so on,
        // and stops at the first missing name, so the card count equals the unbroken run of
        // numbered entities.
        bool success = base.Instance();
        
        m_ScrollPanel = FindScrollPanel("Recipes");

        for ( int i = 0; ; ++i) {
            SVGEntity card = GetSVGResource().Find("Recipe" + i);
            if (card != null) {
                RecipeCard recipeCard = new RecipeCard();
                recipeCard.SetMenuData(card);

                m_RecipeCards.Add(recipeCard);
            } else {
                break;
            }
        }

        // Queue cards need all of the named children shown here. Process indexes m_QueueCards with
        // queue event offsets up to 4, so those events need at least five Queue entities.
        for ( int i = 0; ; ++i) {
            SVGEntity card = GetSVGResource().Find("Queue" + i);
            if (card != null) {
                QueueCard queueCard = new QueueCard();
                queueCard.m_Root = card;
                queueCard.m_Instruction = card.Find<SVGText>("CraftInstruction");
                queueCard.m_Image = card.Find(card, "QueueIcon", typeof(SVGImage)) as SVGImage;
                queueCard.m_Qty = card.Find(card, "QueueQty", typeof(SVGText)) as SVGText;
                queueCard.m_Time = card.Find(card, "QueueTime", typeof(SVGText)) as SVGText;
                queueCard.m_Time.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
                queueCard.m_QueueReady = card.Find(card, "QueueReady", typeof(SVGText)) as SVGText;
                queueCard.m_SpeedUpIcon = card.Find(card, "SpeedUpIcon", typeof(SVGImage)) as SVGImage;
                queueCard.m_PremiumIcon = card.Find(card, "PC_Icon", typeof(SVGImage)) as SVGImage;
                queueCard.m_PremiumCost = card.Find(card, "VAR:CraftSlotCost", typeof(SVGText)) as SVGText;
                m_QueueCards.Add(queueCard);
            } else {
                break;
            }
        }

        m_QueueTarget = GetSVGResource().Find("Queue");

        // Child names reuse the card index, for example "IngredientIcon2" inside "Ingredient2".
        // UpdateSelectedRecipe indexes cards 0 to 5, so at least six Ingredient entities are
        // required.
        for ( int i = 0; ; ++i) {
            SVGEntity card = GetSVGResource().Find("Ingredient" + i);
            if (card != null) {
                IngredientCard ingredientCard = new IngredientCard();
                ingredientCard.m_Root = card;
                ingredientCard.m_Image = card.Find(card, "IngredientIcon" + i, typeof(SVGImage)) as SVGImage;
                ingredientCard.m_Qty = card.Find(card, "IngredientQty" + i, typeof(SVGText)) as SVGText;
                ingredientCard.m_Title = card.Find(card, "IngredientTitle" + i, typeof(SVGText)) as SVGText;
                ingredientCard.m_Lozenge = card.Find(card, "IngredientBG" + i, typeof(SVGEntity));
                ingredientCard.m_Qty.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
                m_IngredientCards.Add(ingredientCard);
            } else {
                break;
            }
        }

        m_DragCard = GetSVGResource().FindImage("DragCard");
        m_Title = GetSVGResource().FindText("BuildingName");
        m_Title.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
        m_RecipeName = GetSVGResource().FindText("VAR:ItemName");
        m_WarningText = GetSVGResource().FindText("WarningText");

        GetSVGResource().Find("HUD_BuildMenu_BG").SetShouldFlushText(true);
        GetSVGResource().Find("DialogTitle_BG1").SetShouldFlushText(true);

        return success;
    }

    // -----------------------------------------------------------------------------
    override public void EnterPage()
    {
        base.EnterPage();

        // The hint expires once more than 15 units of game time have passed since SetHintMenuItem
        // stored it.
        if ( PlayerProfile.Instance().GetGameTime() - MenuOptionRecipeCard.m_HintAssignedTime > 15 ) {
            MenuOptionRecipeCard.s_HintMenuItemID = string.Empty;
        }

        RefreshRequestedItems();

        // After this clear, UpdateItems adds a 1.0 offset for every recipe, so the whole list
        // starts hidden and slides in.
        m_ItemOffsets.Clear();
        m_IsShowing = true;

        // The cast gives null when the selection is not a CraftingBuilding. The menu then switches
        // to "HUD" and returns before any setup.
        m_SelectedBuilding = GameWorld.GetInstance().GetSelectedBuilding() as CraftingBuilding;
        
        Jet.Debug.Assert(m_SelectedBuilding != null, "Selected building must not be null!");
        if (m_SelectedBuilding == null)
        {
            MenuRoot.Instance().StartMenu("HUD", false);
            return;
        }

        // Builds the list and queue before the title and animations. It depends on
        // m_SelectedBuilding being set just above.
        UpdateItems();

        m_Title.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("BuildingLevel"), DictionaryManager.Instance().GetDictionary().GetPhrase(m_SelectedBuilding.GetDatabaseID()), m_SelectedBuilding.GetLevel()));
        
        m_Dragging = false;

        // On an iPad aspect ratio, both side panels and the drag card are scaled to 0.8.
        if (MenuRoot.Instance().IsIPadAspect())
        {
            GetSVGResource().Find("Right:TopAlign").SetScale(0.8f);
            GetSVGResource().Find("Right:BottomAlign").SetScale(0.8f);
            GetSVGResource().Find("DragCard").SetScale(0.8f);
        }

        // The tray starts closed and uses the closed-tray out animation. OpenTray later switches
        // to "CraftMenu_Out".
        m_TrayShown = false;

        SetOutAnimation("CraftMenu_Out2");

        GetSubAnimationPlayer(0).PlaySequence("CraftMenu_In", 0, 1.0f, false, 0);
        // Opens the tray at once if the building reports a next task to complete or a finished
        // task, so existing work is visible without a drag.
        if ( m_SelectedBuilding.GetNextTaskToComplete() != null ||
             m_SelectedBuilding.GetFirstCompleteTask() != null ) {
            OpenTray();
        }

        m_AutoScrollUsed = false;
    }

    // -----------------------------------------------------------------------------
    override public bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        // State is reset only when the base layer accepts the exit. Otherwise the screen stays as
        // it is.
        if (!base.ExitPage(action)) {
            return false;
        }

        m_SelectedRecipe = null;
        m_IsShowing = false;

        m_CraftRequestedThisVisit = false;

        // Clearing the hint means a later visit does not auto-scroll unless SetHintMenuItem runs
        // again.
        MenuOptionRecipeCard.s_HintMenuItemID = string.Empty;

        return true;
    }

    // -----------------------------------------------------------------------------
    public override bool Animate()
    {
        return base.Animate();
    }

    // -----------------------------------------------------------------------------
    override public void Process() 
    {
        base.Process();
		
        if (m_SelectedBuilding == null)
        {
            return;
        }

        // While another layer has focus, the frame is skipped but a rebuild is flagged. The list
        // therefore refreshes once on the first focused frame.
        if (!HasFocus())
        {
            m_RefreshRequired = true;
            return;
        }

        if (m_RefreshRequired)
        {
            UpdateItems();
			m_RefreshRequired = false;
        }

        // Staggers the slide-in: item i moves only once item i-1 has dropped below 0.8, and each
        // falls 5 per second, clamped at 0. Example: item 0 goes from 1.0 to 0.8 in 0.04 s, then
        // item 1 starts, and each takes 0.2 s in all.
        if ( GetAnimationPlayer().IsComplete() ) {
            for ( int i = 0; i < m_ItemOffsets.Count; ++i ) {
                if ( i == 0 ||  m_ItemOffsets[i - 1] < 0.8f ) {
                    if ( m_ItemOffsets[i] > 0 ) {
                        m_ItemOffsets[i] -= Time.deltaTime * 5;
                        if ( m_ItemOffsets[i] < 0 ) {
                            m_ItemOffsets[i] = 0;
                        }
                    }
                }
            }
        }

        // Scrolls once to the first filtered recipe whose product matches the hint id. If no
        // recipe matches, it keeps checking every frame.
        if ( !m_AutoScrollUsed && !string.IsNullOrEmpty(MenuOptionRecipeCard.s_HintMenuItemID) ) {
            for ( int i = 0; i < m_FilteredRecipes.Count; ++i ) {
                if ( m_FilteredRecipes[i].m_ProductId == MenuOptionRecipeCard.s_HintMenuItemID ) {
                    m_ScrollPanel.ScrollToIndex(i, 0.5f);
                    m_AutoScrollUsed = true;
                    break;
                }
            }
        }

        m_WarningText.SetVisible(Jet.Singleton<Economy>.Instance().IsStoreFull());

        // MenuEvent is shared across menus. Each handled case writes 0 back so the event is acted
        // on once. Whitelisted values that match no case are left as they are.
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if ( menuEvent != 0 ) {
            MenuAction action = (MenuAction)menuEvent;

            if ( m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(action) ) {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
            } else {
                switch (action) {
                    case MenuAction.eExit:
                        CloseMenu("HUD");
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;  
                        break;

                    case MenuAction.eTool:
                        if ( m_SelectedRecipe != null && !string.IsNullOrEmpty(m_SelectedRecipe.m_ToolId )) {
                            TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ToolId);
                        }
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;  
                        break;

                    case MenuAction.eIngredient0:
                    case MenuAction.eIngredient1:
                    case MenuAction.eIngredient2:
                    case MenuAction.eIngredient3:
                        // Turns the event into an ingredient index. Example: 812 - 810 = 2 selects
                        // ResourceC. An empty resource id opens no popup.
                        switch (menuEvent - (int)MenuAction.eIngredient0) {
                            case 0:
                                if ( m_SelectedRecipe != null && !string.IsNullOrEmpty(m_SelectedRecipe.m_ResourceA) ) {
                                    TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ResourceA);
                                }
                                break;
                            case 1:
                                if ( m_SelectedRecipe != null && !string.IsNullOrEmpty(m_SelectedRecipe.m_ResourceB) ) {
                                    TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ResourceB);
                                }
                                break;
                            case 2:
                                if ( m_SelectedRecipe != null && !string.IsNullOrEmpty(m_SelectedRecipe.m_ResourceC) ) {
                                    TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ResourceC);
                                }
                                break;
                            case 3:
                                if ( m_SelectedRecipe != null && !string.IsNullOrEmpty(m_SelectedRecipe.m_ResourceD) ) {
                                    TechTree.Instance().ShowResourceSourcePopup(m_SelectedRecipe.m_ResourceD);
                                }
                                break;
                        }
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;     
                        break;
                    case MenuAction.eRecipe0:
                    case MenuAction.eRecipe1:
                    case MenuAction.eRecipe2:
                    case MenuAction.eRecipe3:
                    case MenuAction.eRecipe4:
                        // A tap on a recipe card only hides the drag card. Selection comes from
                        // the touch handling further down.
                        m_DragCard.SetVisible(false);
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;  
                        break;
                    case MenuAction.eQueue0:
                    case MenuAction.eQueue1:
                    case MenuAction.eQueue2:
                    case MenuAction.eQueue3:
                    case MenuAction.eQueue4:
                        // Example: event 822 gives slot 2. A finished task is harvested if the
                        // store has room. Otherwise a popup offers Discard through OnCancel. A
                        // running task gets the speed-up popup instead.
                        m_QueueIndex = menuEvent - (int)MenuAction.eQueue0;
                        if ( m_QueueCards[m_QueueIndex].HasRecipe()) {
                            if ( m_QueueCards[m_QueueIndex].IsRecipeComplete()) {
                                if ( Jet.Singleton<Economy>.Instance().GetStoreCapacity() > Jet.Singleton<Economy>.Instance().GetStoreUsed()) {
                                    OnHarvest();
                                    AudioManager.Instance().PlaySFX("SFX_PositiveSmall");
                                } else {
                                    MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
                                    data.m_Title = string.Empty;
                                    data.m_Message = "StoreFull";
                                    data.AddOption("Discard", OnCancel, "SVG/PNG/Lozenge_Button.png");
                                    data.AddOption("Cancel", null, "SVG/PNG/Lozenge_Button.png");

                                    MenuLayerGenericPopup.QueuePopup(data);
                                }
                            } else {
                                // The cost is computed from the remaining time now.
                                // OnUpdatePremiumPopup closes the popup once the task has no time
                                // left.
                                m_PremiumCost = Jet.Singleton<Economy>.Instance().ConvertTimeToPremium(m_QueueCards[m_QueueIndex].GetRecipe().GetTimeRemaining());
                                MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
                                data.m_Title = "Crafting";
                                data.m_Message = "SpeedUpOrCancel";
                                data.m_UpdateCallback = OnUpdatePremiumPopup;
                                data.AddOption("Cancel", null, "SVG/PNG/Lozenge_Button.png");
                                data.AddOption("Discard", OnCancel, "SVG/PNG/Lozenge_Button.png");
                                data.AddOption("SpeedUp", OnRequestSpeedUp, "SVG/PNG/Lozenge_ButtonGreen.png");
                                MenuLayerGenericPopup.QueuePopup(data);
                            }
                        } else if ( m_QueueCards[m_QueueIndex].IsLocked() ) {
                            m_SelectedBuilding.PurchaseCraftingSlot();
                        }
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;     
                        break;            
                }
            }
        }

        // A new touch is hit-tested against each visible recipe card. The check i <
        // m_FilteredRecipes.Count skips cards beyond the list.
        if ( !m_Dragging ) {
            if ( MenuControllers.GetTouchData(0).touchThisFrame ) {
                Vector2 pos = GetSVGPos();
                for ( int i = 0; i < m_RecipeCards.Count; ++i ) {
                    if ( m_RecipeCards[i].m_Image != null && m_RecipeCards[i].m_Image.HitTest(pos) && i < m_FilteredRecipes.Count ) { 

                        OpenTray();

                        // Visible card positions are mapped through the scroll panel's virtual
                        // index to entries in m_FilteredRecipes.
                        int index = m_ScrollPanel.GetVirtualIndex(i);

                        // Touching a locked recipe still selects it, so its ingredients show. A
                        // drag starts only when the option's recipe card is not locked.
                        m_SelectedRecipe = m_FilteredRecipes[index];
                        UpdateSelectedRecipe();

                        m_SelectedFromPosition = GetSVGPos();
                        // The Vector4 difference converts implicitly to Vector2, keeping x and y.
                        m_TouchOffset = m_RecipeCards[i].m_Root.GetWorldPosition() - new Vector4(pos.x, pos.y);

                        MenuOptionRecipeCard option = m_ScrollPanel.GetMenuOptions<MenuOptionRecipeCard>()[i];
                        if ( !option.m_RecipeCard.m_IsLocked ) {
                            m_Dragging = true;
                            m_DragCard.SetVisible(true);
                            m_DragCard.SetPosition(pos + m_TouchOffset);
                            m_DragCard.SetColour(Color.white);

                            PlayTouchAudio();
                        }
                    }
                }
            }
        } else {
            Vector2 pos = GetSVGPos();
            if ( MenuControllers.GetTouchData(0).touchDown ) {
                m_DragCard.SetPosition(pos + m_TouchOffset);

                // Over the target, the card is tinted OK only if the recipe is unlocked, shown and
                // affordable. The tool check does not affect the tint.
                if ( m_QueueTarget.HitTest(pos) ) {
                    m_DragCard.SetColour(RecipeIsUnlocked(m_SelectedRecipe) && RecipeShouldBeShown(m_SelectedRecipe) && RecipeIsAffordable(m_SelectedRecipe) ?  GameConfig.COLOR_OK : GameConfig.COLOR_WARNING);
                } else {
                    m_DragCard.SetColour(Color.white);
                }

                if ( !m_LockScroller ) {
                    // Squared length avoids a square root. 5000 corresponds to about 70.7 SVG
                    // units of travel. A bearing between 190 and 360 degrees locks the scroller
                    // and keeps the drag. Any other bearing cancels the drag so the scroll panel
                    // keeps the gesture.
                    Vector2 diff = GetSVGPos() - m_SelectedFromPosition;
                    float len = diff.sqrMagnitude;
                    if ( len >= 5000 ) {
                        float angle = MathUtils.GetBearing(diff) * Mathf.Rad2Deg;
                        if (angle < 360 && angle > 190) {
                            m_LockScroller = true;
                        } else {
                            m_Dragging = false;
                            m_DragCard.SetVisible(false);
                            m_LockScroller = false;
                        }
                    }
                }
            } else {
                m_Dragging = false;
                m_DragCard.SetVisible(false);
                
                m_LockScroller = false;

                // A release counts only with the tray fully open and over the target. Only the
                // first unlocked, empty slot is used. With no free slot, nothing is crafted, but
                // the visit flag is still set.
                if ( IsShowingTray() && GetSubAnimationPlayer(0).Finished() && m_QueueTarget.HitTest(pos) ) {
                    m_CraftRequestedThisVisit = true;

                    for ( int i = 0; i < m_QueueCards.Count; ++i ) {
                        if ( !m_QueueCards[i].IsLocked() && !m_QueueCards[i].HasRecipe()) {
                            // A damaged or repairing building gets a repair attempt instead of a
                            // craft.
                            if ( m_SelectedBuilding.IsBeingRepaired() || m_SelectedBuilding.IsDestroyed() ) {
                                m_SelectedBuilding.AttemptRepair();        
                            } else if ( PlayerHasTool(m_SelectedRecipe) ) {
                                ResourceBundle resources = new ResourceBundle();
                                // With the free-crafting cheat on, an empty bundle is passed
                                // instead of the recipe cost.
                                if ( !GameCheats.CRAFTING_IS_FREE ) {
                                    resources.PopulateFromCraftData(m_SelectedRecipe);
                                }
                                Jet.Singleton<Economy>.Instance().SpendResources(resources, OnSpendResources);
                                AudioManager.Instance().PlaySFX("SFX_ButtonPress");
                            } else {
                                MenuLayerGenericPopup.PopupData toolMissingPopupData = new MenuLayerGenericPopup.PopupData();
                                toolMissingPopupData.m_Title = "ToolMissing_Title";
                                toolMissingPopupData.m_Message = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("ToolMissing_Msg"), m_SelectedRecipe.m_ToolId);
                                toolMissingPopupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");

                                MenuLayerGenericPopup.QueuePopup(toolMissingPopupData);
                            }
                            m_DragCard.SetVisible(false);
                            break;
                        }
                    }
                }
            }
        }
        
        // Runs every frame so the countdowns and ready states stay current.
        UpdateQueue();
        
        m_ScrollPanel.SetProcessEnabled(!m_LockScroller);
	}

    // -----------------------------------------------------------------------------
	public void OnSpendResources()
	{
		// Runs as the SpendResources callback and crafts whatever m_SelectedRecipe holds at that
		// moment. UpdateItems follows because the changed stock affects affordability and hides
		// any tool now owned.
		m_SelectedBuilding.StartCrafting(m_SelectedRecipe);
		UpdateItems();

		GameWorld.GetInstance().RequestAutoSave();
	}

    // -----------------------------------------------------------------------------
    private bool PlayerHasTool(CraftingData recipe)
    {
        // Requires one unit of the recipe's tool unless the free-crafting cheat is on.
        if ( !GameCheats.CRAFTING_IS_FREE && !Jet.Singleton<Economy>.Instance().HasResources(new ResourceBundle(recipe.m_ToolId, 1)) ) {
            return false;
        }
        return true;
    }

    // -----------------------------------------------------------------------------
    private bool RecipeIsAffordable(CraftingData recipe)
    {
        // Checks the full recipe cost as a bundle, and is bypassed by the free-crafting cheat.
        if ( !GameCheats.CRAFTING_IS_FREE && !Jet.Singleton<Economy>.Instance().HasResources(new ResourceBundle(recipe)) ) {
            return false;
        }
        return true;
    }

    // -----------------------------------------------------------------------------
    private bool RecipeShouldBeShown(CraftingData recipe)
    {
        // Example: a recipe with m_ShowAtXpLevel 5 stays hidden while XpLevelTruncated is 4.
        if ( recipe.m_ShowAtXpLevel > Jet.Singleton<Economy>.Instance().XpLevelTruncated ) {
            return false;
        }

        return true;
    }
    
    // -----------------------------------------------------------------------------
    private bool RecipeIsUnlocked(CraftingData recipe)
    {
        // There are three gates. A prerequisite building must exist with a peak level at or above
        // the requirement, this building's level must reach m_BuildingLevel, and the XP level must
        // reach m_UnlocksAtXpLevel. Example: a recipe needing building level 3 is locked on a
        // level 2 building.
        if ( !string.IsNullOrEmpty(recipe.m_PreReqBuilding) ) {
            if ( TechTree.Instance().GetBuildingCount(recipe.m_PreReqBuilding) < 1 || 
                 TechTree.Instance().GetBuildingPeakLevel(recipe.m_PreReqBuilding) < recipe.m_PreReqBuildingLevel) {
                return false;
            }
        }

        if ( recipe.m_BuildingLevel > m_SelectedBuilding.GetLevel() ) {
            return false;
        }

        if ( recipe.m_UnlocksAtXpLevel > Jet.Singleton<Economy>.Instance().XpLevelTruncated ) {
            return false;
        }

        return true;
    }

    // -----------------------------------------------------------------------------
    private void UpdateItems()
    {
        // All cards are hidden first. The scroll panel refresh below fills the ones needed for the
        // new virtual size.
        for (int i = 0; i < m_RecipeCards.Count; ++i)
        {
            m_RecipeCards[i].SetVisible(false);
        }

        var tools = SettingsDatabase.Instance().GetToolsList();

        m_FilteredRecipes.Clear();
        if (m_SelectedBuilding != null)
        {
            string craftingBuildingType = m_SelectedBuilding.GetEconomyData().m_CraftingBuildingType;
            
            // Recipes are looked up by crafting building type, with the building's database id as
            // a fallback when that gives none. If both are null, the list stays empty and the
            // queue and selection are not refreshed here.
            var items = CraftingDatabase.Instance().GetBuildingRecipes(craftingBuildingType);
            if ( items == null || items.Count <= 0 ) {
                items = CraftingDatabase.Instance().GetBuildingRecipes(m_SelectedBuilding.GetDatabaseID());
            }

            List<CraftingData> shown = new List<CraftingData>();
            List<CraftingData> hiddenByBuildingLevel = new List<CraftingData>();
            List<CraftingData> hiddenByIngredients = new List<CraftingData>();

            if (items != null)
            {
                for (int i = 0; i < items.Count; ++i) {
                    
                    if ( !RecipeShouldBeShown(items[i]) ) {
                        continue;
                    }

                    if ( m_RecipeWhitelist.Count > 0 && !m_RecipeWhitelist.Contains(items[i].m_Id) ) {
                        continue;
                    }

                    // Tools the player already owns are kept but moved to the end of the list.
                    // Soft-capped recipes are dropped entirely, and locked ones go between the
                    // unlocked ones and the owned tools.
                    if ( tools.Contains(items[i].m_ProductId) && Jet.Singleton<Economy>.Instance().GetResourceAmount(items[i].m_ProductId) > 0 ) {
                        hiddenByIngredients.Add(items[i]);
                    } else {
                        if ( TechTree.Instance().IsTechSoftCapped(items[i].m_UnlocksAtXpLevel) ) {
                            continue;
                        }

                        if ( RecipeIsUnlocked(items[i]) ) {
                            shown.Add(items[i]);
                        } else {
                            hiddenByBuildingLevel.Add(items[i]);
                        }
                    }
                    
                }

                m_FilteredRecipes.AddRange(shown);
                m_FilteredRecipes.AddRange(hiddenByBuildingLevel);
                m_FilteredRecipes.AddRange(hiddenByIngredients);

                // The tutorial block empties the list after bucketing while no people are
                // available.
                if ( m_TutorialBlocked && GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount() <= 0 ) {
                    m_FilteredRecipes.Clear();
                }

                // Offsets only ever grow during a visit. Recipes added later start hidden at 1.0,
                // while existing positions keep their ratios.
                while ( m_FilteredRecipes.Count > m_ItemOffsets.Count ) {
                    m_ItemOffsets.Add(1.0f);
                }

                // Writes the bucket order onto the shared CraftingData objects. The sort uses it
                // as the tie-break, which makes the unstable List.Sort deterministic.
                for ( int i = 0; i < m_FilteredRecipes.Count; ++i) {
                    m_FilteredRecipes[i].m_HUDDefaultIndex = i;
                }

                // Requested products come first, and otherwise bucket order is kept. Example: [A,
                // B, C] with only C requested becomes [C, A, B].
                m_FilteredRecipes.Sort((CraftingData x, CraftingData y) => {
                    bool requestedX = IsItemRequested(x.m_ProductId);
                    bool requestedY = IsItemRequested(y.m_ProductId);
                    if ( requestedX == requestedY ) {
                        return x.m_HUDDefaultIndex - y.m_HUDDefaultIndex;
                    }
                    if ( requestedX ) {
                        return -1;
                    }

                    if ( requestedY ) {
                        return 1;
                    }

                    return x.m_HUDDefaultIndex - y.m_HUDDefaultIndex;
                });

                m_ScrollPanel.SetVirtualSize(m_FilteredRecipes.Count);
                m_ScrollPanel.RefreshItems();

                UpdateQueue();

                UpdateSelectedRecipe();
            }
        }
    }
    
    // -----------------------------------------------------------------------------
    public static float GetItemHideRatio(int index)
    {
        // An index past the list returns 0, meaning fully in place.
        if ( m_ItemOffsets.Count > index ) {   
            return m_ItemOffsets[index];
        }

        return 0;
    }

    // -----------------------------------------------------------------------------
    public bool IsFullyOpen()
    {
        // Open means the sub-animation has finished and the last offset has reached 0. Only the
        // last entry is checked. An empty list counts as open.
        if ( !GetSubAnimationPlayer(0).Finished()) {
            return false;
        }

        if ( m_ItemOffsets.Count <= 0 ) {
            return true;
        }

        return m_ItemOffsets[m_ItemOffsets.Count - 1] <= 0;
    }

    // -----------------------------------------------------------------------------
    public bool CraftingWasRequestedThisVisit()
    {
        return m_CraftRequestedThisVisit;
    }

    // -----------------------------------------------------------------------------
    private void UpdateQueue()
    {
        int unlocked = m_SelectedBuilding.CraftingSlotsUnlocked;
        ReadOnlyCollection<CraftingTask> tasks = m_SelectedBuilding.GetCraftingTasks();

        for ( int i = 0; i < m_QueueCards.Count; ++i ) {
            // Slot i is locked when i is at or above the unlocked count. The cost key is 1-based,
            // so slot index 2 reads "CRAFTING_SLOT_PREMIUM_COST_3".
            m_QueueCards[i].SetLocked(i >= unlocked, SettingsDatabase.Instance().GetIntSetting("CRAFTING_SLOT_PREMIUM_COST_" + (i + 1)));
            // Tasks fill slots in collection order. Slots past the task count show as available.
            if ( i < tasks.Count ) {
                m_QueueCards[i].SetRecipe(tasks[i]);
            } else {
                m_QueueCards[i].SetAvailable();
            }
        }
    }

    // -----------------------------------------------------------------------------
    private void UpdateSelectedRecipe()
    {
        // The six ingredient cards are fixed: 0 to 3 for resources A to D, 4 for one person, and 5
        // for the tool.
        if ( m_SelectedRecipe == null ) {
            m_IngredientCards[0].DisableItem();
            m_IngredientCards[1].DisableItem();
            m_IngredientCards[2].DisableItem();
            m_IngredientCards[3].DisableItem();
            m_IngredientCards[4].DisableItem();
            m_IngredientCards[5].DisableItem();
            m_DragCard.SetVisible(false);
            m_RecipeName.SetVisible(false);
        } else {
            Jet.Singleton<Economy>.Instance().SetResourceIcon(m_DragCard, m_SelectedRecipe.m_ProductId);
            m_RecipeName.SetTextTag(m_SelectedRecipe.m_ProductId);
            m_RecipeName.SetVisible(true);

            if (string.IsNullOrEmpty(m_SelectedRecipe.m_ResourceA)) {
                m_IngredientCards[0].DisableItem();
            } else {
                m_IngredientCards[0].SetItem(m_SelectedRecipe.m_ResourceA, m_SelectedRecipe.m_QtyA);
            }

            if (string.IsNullOrEmpty(m_SelectedRecipe.m_ResourceB)) {
                m_IngredientCards[1].DisableItem();
            } else {
                m_IngredientCards[1].SetItem(m_SelectedRecipe.m_ResourceB, m_SelectedRecipe.m_QtyB);
            }
            if (string.IsNullOrEmpty(m_SelectedRecipe.m_ResourceC)) {
                m_IngredientCards[2].DisableItem();
            } else {
                m_IngredientCards[2].SetItem(m_SelectedRecipe.m_ResourceC, m_SelectedRecipe.m_QtyC);
            }
            if (string.IsNullOrEmpty(m_SelectedRecipe.m_ResourceD)) {
                m_IngredientCards[3].DisableItem();
            } else {
                m_IngredientCards[3].SetItem(m_SelectedRecipe.m_ResourceD, m_SelectedRecipe.m_QtyD);
            }
            // Every recipe shows a need for one available person, whatever its data says.
            m_IngredientCards[4].SetItem("People", 1);
            if ( string.IsNullOrEmpty(m_SelectedRecipe.m_ToolId) ) {
                m_IngredientCards[5].DisableItem();
            } else {
                m_IngredientCards[5].SetItem(m_SelectedRecipe.m_ToolId, 1);
                // Replaces the "n / 1" count that SetItem wrote with the tool's text tag. The
                // colour SetItem chose is kept.
                m_IngredientCards[5].m_Qty.SetTextTag(m_SelectedRecipe.m_ToolId);
            }
        }
    }

    // -----------------------------------------------------------------------------
    private void OnRequestSpeedUp(MenuLayerGenericPopup.PopupData data = null)
    {
        // The economy is given OnSpeedUp as the completion callback and GetSelectedTimeRemaining
        // to price the current remaining time.
        Jet.Singleton<Economy>.Instance().SpeedUpTask(OnSpeedUp, GetSelectedTimeRemaining, "SpeedUpCrafting");
    }

    // -----------------------------------------------------------------------------
    private void OnSpeedUp()
    {
        CraftingTask task = m_QueueCards[m_QueueIndex].GetRecipe();
        // Setting elapsed one past the completion time makes the remaining time zero or less
        // before CompleteCrafting runs.
        task.m_TimeElapsed = task.m_TimeToComplete + 1;

        m_SelectedBuilding.CompleteCrafting();        
    }

    // -----------------------------------------------------------------------------
    private void OnCancel(MenuLayerGenericPopup.PopupData data = null)
    {
        // Bound to "Discard" in both the store-full and speed-up popups. It ends the slot's task
        // through FinishCrafting and redraws the queue.
        m_SelectedBuilding.FinishCrafting(m_QueueCards[m_QueueIndex].GetRecipe());

        UpdateQueue();
    }

    // -----------------------------------------------------------------------------
    private void OnHarvest(MenuLayerGenericPopup.PopupData data = null)
    {
        // The economy harvests the slot's task, and the queue is redrawn at once so the card
        // updates before the next frame.
        Jet.Singleton<Economy>.Instance().HarvestCraftingTask(m_SelectedBuilding, m_QueueCards[m_QueueIndex].GetRecipe());

        UpdateQueue();
    }

    // -----------------------------------------------------------------------------
    private void OnUpdatePremiumPopup(MenuLayerGenericPopup.PopupData data)
    {
        // Called while the speed-up popup is open, and force-closes it once the slot's task has no
        // time left.
        if ( m_QueueCards[m_QueueIndex].GetRecipe().GetTimeRemaining() <= 0 ) {
            data.m_ForceClosed = true;
        }
    }

    // -----------------------------------------------------------------------------
    private int GetSelectedTimeRemaining()
    {
        return m_QueueCards[m_QueueIndex].GetRecipe().GetTimeRemaining();
    }

    // -----------------------------------------------------------------------------
    public static bool IsShowing()
    {
        return m_IsShowing;
    }

    // -----------------------------------------------------------------------------
    public static List<CraftingData> GetRecipes()
    {
        return m_FilteredRecipes;
    }

    // -----------------------------------------------------------------------------
    public void WhitelistRecipe(string whitelistedRecipe)
    {
        m_RecipeWhitelist.Add(whitelistedRecipe);
    }

    // -----------------------------------------------------------------------------
    public void ClearRecipeWhitelist()
    {
        m_RecipeWhitelist.Clear();
    }

    // -----------------------------------------------------------------------------
    public void WhitelistMenuAction(MenuAction action)
    {
        m_MenuActionWhitelist.Add(action);
    }

    // -----------------------------------------------------------------------------
    public void ClearMenuActionWhitelist()
    {
        m_MenuActionWhitelist.Clear();
    }
    
    // -----------------------------------------------------------------------------
    public bool IsShowingTray()
    {
        return m_TrayShown && GetSubAnimationPlayer(0).Finished();
    }

    // -----------------------------------------------------------------------------
    public void OpenTray()
    {
        // Runs only once per visit. It swaps in the open-tray out animation and queues the tray-in
        // sequence after the current one.
        if ( !m_TrayShown ) {
            m_TrayShown = true;
            SetOutAnimation("CraftMenu_Out");

            GetSubAnimationPlayer(0).QueueSequence("CraftSlotsMenu_In", 0, 1.0f, false, 0);
            AudioManager.Instance().PlaySFX("SFX_MenuSwipe");
        }
    }

    // -----------------------------------------------------------------------------
    public static void SetHintMenuItem(string buildingID)
    {
        // The stored id is matched against recipe product ids in Process. The game time is saved
        // so that EnterPage can expire the hint after 15 units.
        MenuOptionRecipeCard.s_HintMenuItemID = buildingID;
        MenuOptionRecipeCard.m_HintAssignedTime = PlayerProfile.Instance().GetGameTime();
	}

    // -----------------------------------------------------------------------------
    public static void TagRefreshNeeded()
    {
        // Static, so it can be called without a layer instance. The rebuild happens on the next
        // focused Process frame.
        m_RefreshRequired = true;
    }

    // -----------------------------------------------------------------------------
    public void SetTutorialBlocked(bool blocked)
    {
        m_TutorialBlocked = blocked;
    }
};
