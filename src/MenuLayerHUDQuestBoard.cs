/*
 * Runs a slide-out quest board that lists quests as cards in a scroll panel, animates cards out
 * when they are claimed, discarded or replaced, and turns menu events into claim, discard and hint
 * actions. Instance binds card nodes to SVG entities, finds the scroll panel and subscribes to the
 * "qstref" event, whose handler only sets a refresh flag. EnterPage clears the static quest list
 * and asks QuestManager to refresh, and each focused Process call then advances removal
 * animations, lays cards out and rebuilds the list once no removal is running. Discarding goes
 * through a popup: the chosen index is stored in m_DiscardQuest and read back by
 * DiscardSelectedQuest when the player confirms. The quest list is static, so GetSortedQuests
 * hands other code the same live entries that carry the animation state.
 */
using System;
using System.Collections.Generic;
using Jet.SVG;
using UnityEngine;

public class MenuLayerHUDQuestBoard : MenuLayerSlideOutMenu
{
    /// <summary>
    /// Caps how many card nodes Instance tries to bind, and matches the fifteen members in each
    /// Claim, Discard and Hint group of MenuAction.
    /// </summary>
    public const int MAX_DISPLAYABLE_QUESTS = 15;// if you need more than 20 or so, you should rework the nodes
    /// <summary>
    /// Each group's members are consecutive, so subtracting the group's first value gives the
    /// on-screen slot: eDiscard3 is 2023, and 2023 - 2020 = 3.
    /// </summary>
    public enum MenuAction
    {
        eExit = 1001,
        eClaim0 = 1010,
        eClaim1,
        eClaim2,
        eClaim3,
        eClaim4,
        eClaim5,
        eClaim6,
        eClaim7,
        eClaim8,
        eClaim9,
        eClaim10,
        eClaim11,
        eClaim12,
        eClaim13,
        eClaim14,
        eDiscard0 = 2020,
        eDiscard1,
        eDiscard2,
        eDiscard3,
        eDiscard4,
        eDiscard5,
        eDiscard6,
        eDiscard7,
        eDiscard8,
        eDiscard9,
        eDiscard10,
        eDiscard11,
        eDiscard12,
        eDiscard13,
        eDiscard14,
        eHint0 = 3030,
        eHint1,
        eHint2,
        eHint3,
        eHint4,
        eHint5,
        eHint6,
        eHint7,
        eHint8,
        eHint9,
        eHint10,
        eHint11,
        eHint12,
        eHint13,
        eHint14,
    }

    /// <summary>
    /// Data index of the quest picked for discard, written when the warning popup is queued and
    /// read later by the popup's Discard callback.
    /// </summary>
    private int m_DiscardQuest;

    /// <summary>
    /// One card per SVG entity found by Instance, in slot order.
    /// </summary>
    private List<QuestCard>         m_QuestNodes = new List<QuestCard>();
    private Jet.Menus.MenuScrollPanel m_ScrollPanel;
    private bool                    m_IsOpen;
    /// <summary>
    /// Set by EnterPage and by the quest refresh event; Process clears it by calling RefreshQuests,
    /// though while open it waits until no card is flagged for removal.
    /// </summary>
    private bool                    m_ListRefreshRequired;
    private List<int>               m_LockoutTimers = new List<int>();

    /// <summary>
    /// While empty, every menu action is handled; once it has entries, any other action is dropped
    /// and its event cleared.
    /// </summary>
    private List<MenuAction>        m_MenuActionWhitelist = new List<MenuAction>();

    /// <summary>
    /// Static, so it is shared by every instance and returned by GetSortedQuests; each entry keeps
    /// its removal and offset ratios alongside the quest.
    /// </summary>
    private static List<MenuOptionQuestCard.Data> m_Quests = new List<MenuOptionQuestCard.Data>();

    /// <summary>
    /// Filled once, on the first refresh with the cheat on, and reused after that while it is
    /// non-empty.
    /// </summary>
    private List<QuestType>         m_DebugAllQuests = new List<QuestType>();


    public override bool Instance()
    {
        bool result = base.Instance();

        int maxQuests = MAX_DISPLAYABLE_QUESTS;
        // Stops at the first missing "Quest" + i entity, so slots must be named without gaps and
        // there can be fewer nodes than the maximum.
        for (int i = 0; i < maxQuests; ++i)
        {
            QuestCard node = new QuestCard();
            SVGEntity resource = GetSVGResource().Find("Quest" + i);
            if (resource == null)
            {
                break;
            }
            node.SetMenuData(resource);
            m_QuestNodes.Add(node);
        }

        SVGEntity entity = GetSVGResource().Find("DialogTitle_BG1");
        entity.SetShouldFlushText(true);

        m_ScrollPanel = FindScrollPanel("Quests_Null");
        
        // The handler only raises m_ListRefreshRequired; the rebuild itself happens in Process.
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnQuestsRefreshed), "qstref");

        return result;
    }

    public override void EnterPage()
    {
        base.EnterPage();
        // Clearing here means every card is rebuilt fresh, so no removal state from an earlier
        // visit carries over.
        m_Quests.Clear();
        m_IsOpen = true;
        m_ListRefreshRequired = true;

        QuestManager.Instance().RefreshQuests();
        
        // On iPad-shaped screens both right-hand corner groups are drawn at 80% scale.
        if (MenuRoot.Instance().IsIPadAspect())
        {
            GetSVGResource().Find("Right:TopRight").SetScale( 0.8f);
            GetSVGResource().Find("Right:BottomRight").SetScale(0.8f);
        }

        //show character dialog while the board is open since it is an important component of the gameplay loop systems
        MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20.0f);
    }

    public override bool ExitPage(Jet.Menus.eMenuAction action = Jet.Menus.eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }

        m_IsOpen = false;

        MenuLayerHUDProgressIndicators.SuppressCharacterMessageBubbles(20.0f);

        return true;
    }

    public override void Process()
    {
        base.Process();

        // While another layer has focus, nothing below runs, including refreshes and menu events.
        if (!HasFocus() )
        {
            return;
        }
        if (m_IsOpen)
        {
            //currently displayed quests
            bool allRemovedQuestsGone = false;
            const float  REMOVAL_RATE = 4.0f;
            const float  REMOVE_OTHERS_RATE = 5.0f;
            bool removalRequiresRepack = false;

            const float  NEW_QUEST_SLIDE_RATE = 3.0f;
            float  spacing = m_ScrollPanel.GetSpacing().y;
            float  yOffset = 0;
            
            //process current quests for removal if required
            for (int i = m_Quests.Count-1; i >= 0; --i)
            {
                if ( m_Quests[i].m_ToBeRemoved)
                {
                    removalRequiresRepack = true;
                    m_Quests[i].m_RemovalRatio += Time.deltaTime * REMOVAL_RATE;
                    if (m_Quests[i].m_RemovalRatio >= 1 )
                    {
                        m_Quests[i].m_RemovalRatio = 1;
                        m_Quests[i].m_YOffsetRatio += Time.deltaTime * NEW_QUEST_SLIDE_RATE;
                        if (m_Quests[i].m_YOffsetRatio >= 1.0f )
                        {
                            m_Quests[i].m_YOffsetRatio = 1.0f;
                            allRemovedQuestsGone = true;
                            m_Quests.RemoveAt(i);
                        }

                    }
                }
            }
            //fix position and remove others that are waiting past some threshold
            for (int i = 0; i < m_Quests.Count; ++i)
            {
                m_Quests[i].m_YOffset = -yOffset;
                yOffset += spacing * m_Quests[i].m_YOffsetRatio;

                if ( ! m_Quests[i].m_ToBeRemoved)
                {
                    // Cards left with a removal ratio, such as those set to 1 while the board was
                    // closed, ease back at 5 per second. A card only moves once it is first, or
                    // the card above it is below 0.8 or leaving, so cards return in a
                    // top-to-bottom cascade.
                    if ( m_Quests[i].m_RemovalRatio > 0  &&
                        (i == 0 || m_Quests[i-1].m_RemovalRatio < 0.8f || m_Quests[i-1].m_ToBeRemoved) )//allow shuffle, partial removal for visual appeal
                    {
                        m_Quests[i].m_RemovalRatio -= Time.deltaTime * REMOVE_OTHERS_RATE;
                        if (m_Quests[i].m_RemovalRatio < 0)
                        {
                            m_Quests[i].m_RemovalRatio = 0;
                        }
                    }

                }
            }
            // The panel is resized only after a card is fully gone, so rows do not jump
            // mid-animation.
            if (allRemovedQuestsGone)
            {
                m_ScrollPanel.SetVirtualSize(m_Quests.Count);
                m_ScrollPanel.RefreshItems();
            }
            // A pending rebuild waits until no card is flagged, so new quests are not merged in
            // while removals play.
            if (m_ListRefreshRequired && !removalRequiresRepack )
            {
                RefreshQuests();
            }
        }
        else
        {
            // While closed, the list refreshes at once and every card is parked at removal ratio
            // 1, so on opening the cards cascade back in.
            if (m_ListRefreshRequired)
            {
                RefreshQuests();
            }
            
            for (int i = 0; i < m_Quests.Count; ++i)
            {
                m_Quests[i].m_RemovalRatio = 1.0f;
            }
        }
        if (QuestManager.Instance().IsTutorialQuestBoardQuestActive())
        {
            CameraController.GetInstance().SetMenusHasTouch();
        }
        
        // MenuEvent is a shared slot; each handled case resets it to 0, and a value that matches
        // no case is left as it is.
        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent != 0)
        {
            MenuAction evt = (MenuAction)menuEvent;
            if (m_MenuActionWhitelist.Count > 0 && !m_MenuActionWhitelist.Contains(evt))
            {
                MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
            }
            else
            {
                switch (evt)
                {
                    case MenuAction.eExit:
                        MenuRoot.Instance().StartMenu("HUD");
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                    case MenuAction.eClaim0:
                    case MenuAction.eClaim1:
                    case MenuAction.eClaim2:
                    case MenuAction.eClaim3:
                    case MenuAction.eClaim4:
                    case MenuAction.eClaim5:
                    case MenuAction.eClaim6:
                    case MenuAction.eClaim7:
                    case MenuAction.eClaim8:
                    case MenuAction.eClaim9:
                    case MenuAction.eClaim10:
                    case MenuAction.eClaim11:
                    case MenuAction.eClaim12:
                    case MenuAction.eClaim13:
                    case MenuAction.eClaim14:
                    {
                        // Maps the slot to a data index through the scroll panel; only the upper
                        // bound is checked before indexing.
                        int displayIndex = menuEvent - (int)MenuAction.eClaim0;
                        int dataIndex = m_ScrollPanel.GetVirtualIndex(displayIndex);
                        if (dataIndex < m_Quests.Count)
                        {
                            QuestType quest = m_Quests[dataIndex].m_QuestData;
                            // Only complete quests can be claimed, and the card then animates out;
                            // tapping claim on an incomplete quest just clears the event.
                            if (quest.IsComplete())
                            {
                                quest.Claim();
                                AudioManager.Instance().PlaySFX("SFX_PositiveLarge");
                                m_Quests[dataIndex].m_ToBeRemoved = true;
                            }
                        }
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                    }
                    case MenuAction.eDiscard0:
                    case MenuAction.eDiscard1:
                    case MenuAction.eDiscard2:
                    case MenuAction.eDiscard3:
                    case MenuAction.eDiscard4:
                    case MenuAction.eDiscard5:
                    case MenuAction.eDiscard6:
                    case MenuAction.eDiscard7:
                    case MenuAction.eDiscard8:
                    case MenuAction.eDiscard9:
                    case MenuAction.eDiscard10:
                    case MenuAction.eDiscard11:
                    case MenuAction.eDiscard12:
                    case MenuAction.eDiscard13:
                    case MenuAction.eDiscard14:
                    {
                        int index = menuEvent - (int)MenuAction.eDiscard0;
                        // The index is not range-checked here; DiscardSelectedQuest checks it when
                        // the popup option runs.
                        m_DiscardQuest = m_ScrollPanel.GetVirtualIndex(index);
                        string warning = DictionaryManager.Instance().GetDictionary().GetPhrase("WarnDiscardQuest");
                        // The cooldown setting is divided by 60 with integer division, so 150
                        // becomes 2 before it is formatted into the warning.
                        string fullWarning = String.Format(warning, SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC")/60);
                        var data = new MenuLayerGenericPopup.PopupData();
                        data.m_Title = "WarnDiscardQuestTitle";
                        data.m_Message = fullWarning;
                        data.AddOption("Discard", DiscardSelectedQuest, "SVG/PNG/Lozenge_Button.png");
                        // Cancel has no callback, so choosing it leaves the quest untouched.
                        data.AddOption("Cancel",  null, "SVG/PNG/Lozenge_Button.png");
                        MenuLayerGenericPopup.QueuePopup(data);
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                    }
                    case MenuAction.eHint0:
                    case MenuAction.eHint1:
                    case MenuAction.eHint2:
                    case MenuAction.eHint3:
                    case MenuAction.eHint4:
                    case MenuAction.eHint5:
                    case MenuAction.eHint6:
                    case MenuAction.eHint7:
                    case MenuAction.eHint8:
                    case MenuAction.eHint9:
                    case MenuAction.eHint10:
                    case MenuAction.eHint11:
                    case MenuAction.eHint12:
                    case MenuAction.eHint13:
                    case MenuAction.eHint14:
                    {
                        int displayIndex = menuEvent - (int)MenuAction.eHint0;
                        int dataIndex = m_ScrollPanel.GetVirtualIndex(displayIndex);
                        if (dataIndex < m_Quests.Count)
                        {
                            QuestType quest = m_Quests[dataIndex].m_QuestData;
                            // Hints are offered only for incomplete quests, and the popup shown
                            // depends on the quest's subtype; any other type shows nothing.
                            if (!quest.IsComplete())
                            {
                                if (quest is QuestTypeGather)
                                {
                                    TechTree.Instance().ShowResourceSourcePopup((quest as QuestTypeGather).Data.m_ItemNeeded);
                                }
                                if (quest is QuestTypeUpgrade)
                                {
                                    TechTree.Instance().ShowBuildingSourcePopup((quest as QuestTypeUpgrade).m_TargetBuilding);
                                }
                                if (quest is QuestTypeBuild)
                                {
                                    TechTree.Instance().ShowBuildingSourcePopup((quest as QuestTypeBuild).m_TargetBuilding);
                                }
                                if (quest is QuestTypePopulation)
                                {
                                    TechTree.Instance().ShowPeopleSourcePopup();
                                }
                            }
                        }
                        MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
                        break;
                    }
                }
            }
        }
    }

    public bool IsOpen()
    {
        return m_IsOpen;
    }

    /// <summary>
    /// Returns true only once the animation has finished, the board is open and the last entry's
    /// removal ratio is back at 0; an empty list gives false.
    /// </summary>
    public bool IsFullyOpen()
    {
        if ( ! GetAnimationPlayer().IsComplete())
        {
            return false;
        }

        if ( ! IsOpen())
        {
            return false;
        }
        //make sure removal anims are done on the first quest, which will always be the last to finish
        if (m_Quests.Count > 0 && m_Quests[m_Quests.Count - 1].m_RemovalRatio <= 0.0f)
        {
            return true;
        }
        return false;
    }

    private void RefreshQuests()
    {
        // With the cheat on, the cached list of all quests replaces the active ones, and the sort
        // below reorders that cache in place.
        if (GameCheats.SHOW_ALL_QUESTS_AT_BOARD && m_DebugAllQuests.Count <= 0)
        {
            m_DebugAllQuests = new List<QuestType>(QuestManager.Instance().DBGGetAllQuests());
        }

        m_ListRefreshRequired = false;
        // Copied into a new list so the sort below does not reorder the manager's own collection.
        List<QuestType> visibileQuests = new List<QuestType>(QuestManager.Instance().GetActiveQuests());

        if (GameCheats.SHOW_ALL_QUESTS_AT_BOARD)
        {
            visibileQuests = m_DebugAllQuests;
        }

        List<QuestType> waitQuests = new List<QuestType>();

        // Puts complete quests before incomplete ones. Equal pairs return 0, and List.Sort is not
        // stable, so the order within each group is not guaranteed.
        visibileQuests.Sort(delegate (QuestType c1, QuestType c2)
        {
            if ( c1.IsComplete() !=  c2.IsComplete() )
            {
                return c1.IsComplete() ? -1 : 1;
            }
            return 0;
        }
        );


        int firstExpireWait = -1;
        // Starting the threshold at now plus one cooldown means only wait quests expiring within
        // that window qualify. The loop keeps the earliest expiry, and on a tie the later quest
        // wins because of <=.
        int firstExpireWaitTime = PlayerProfile.Instance().GetGameTime() + SettingsDatabase.Instance().GetIntSetting("QUEST_COOLDOWN_TIME_SEC");
        for (int i = 0; i < visibileQuests.Count; ++i)
        {
            QuestType q = visibileQuests[i];
            if (q is QuestTypeWait)
            {
                waitQuests.Add(q);
                if (q.ExpiresAt <= firstExpireWaitTime )
                {
                    firstExpireWait = waitQuests.Count-1;
                    firstExpireWaitTime = q.ExpiresAt;
                }
            }
            else
            {
                // Only quests not already listed are appended, so existing entries keep their
                // animation state.
                if ( ! HasQuest(q) )
                {
                    MenuOptionQuestCard.Data d = new MenuOptionQuestCard.Data();
                    d.m_QuestData = q;
                    m_Quests.Add(d);
                }
            }
        }

        // A wait quest is shown only as a placeholder when no other card is listed. Otherwise
        // every listed wait card is flagged for removal, as long as more than one card remains in
        // the list.
        if ( m_Quests.Count == 0 && firstExpireWait > -1 )
        {
            if ( ! HasQuest(waitQuests[firstExpireWait]) )
            {
                MenuOptionQuestCard.Data d = new MenuOptionQuestCard.Data();
                d.m_QuestData = waitQuests[firstExpireWait];
                m_Quests.Add(d);
            }
        }
        else
        {
            for (int i = 0; i < m_Quests.Count; ++i)
            {
                if (m_Quests[i].m_QuestData is QuestTypeWait && m_Quests.Count > 1 )//make sure we always keep at least one quest displayed
                {
                    m_Quests[i].m_ToBeRemoved = true;
                }
            }
        }

        // The virtual size counts flagged cards too, since they stay in the list until their
        // removal finishes.
        m_ScrollPanel.SetVirtualSize(m_Quests.Count);
        m_ScrollPanel.RefreshItems();
    }

    /// <summary>
    /// Compares by reference against each listed entry's quest.
    /// </summary>
    public bool HasQuest(QuestType quest)
    {
        for ( int i = 0 ; i < m_Quests.Count; ++i )
        {
            if ( m_Quests[i].m_QuestData == quest)
            {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Returns the live static list, not a copy, so callers see entries being added, flagged and
    /// removed.
    /// </summary>
    public static List<MenuOptionQuestCard.Data> GetSortedQuests()
    {
        return m_Quests;
    }
    public void OnQuestsRefreshed(object data)
    {
        this.m_ListRefreshRequired = true;
    }

    /// <summary>
    /// Popup callback for Discard: it flags the stored entry for animated removal, then cancels the
    /// quest. It does nothing if the index is out of range or the entry has no quest.
    /// </summary>
    private void DiscardSelectedQuest(MenuLayerGenericPopup.PopupData data)
    {
        if (m_Quests != null &&  m_DiscardQuest < m_Quests.Count)
            {
                QuestType q = m_Quests[m_DiscardQuest].m_QuestData;
                if ( q != null)
                {
                    m_Quests[m_DiscardQuest].m_ToBeRemoved = true;
                    q.Cancel();
                }
            }
    }

    /// <summary>
    /// Duplicates are allowed; once anything is added, only listed actions pass the filter in
    /// Process.
    /// </summary>
    public void WhitelistMenuAction( MenuAction action  )
    {
        m_MenuActionWhitelist.Add(  action  );
    }

    public void ClearMenuActionWhitelist()
    {
        m_MenuActionWhitelist.Clear();
    }
}
