/*
 * Runs a step-by-step tutorial that leads the player through upgrading one building, named by the
 * quest data. Process is called each frame and advances a phase state machine. First it makes the
 * build menu pulse, then waits for the upgrade menu to open on that building. It then moves a
 * spotlight across the benefit, items and cost areas, waiting each time for the spotlight to
 * settle and the message queue to empty. If the building is already upgrading or above level 1,
 * the quest skips straight to its end phase.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet.SVG;

public class QuestTypeTutorialUpgrade : QuestType
{
    private enum Phase
    {
        eWaitForUpgradeMenu,
        eHighlightBenifit,
        eHighlightItems,
        eHighlightCost,
        eWaitForConfirm,
        eDone,
    };

    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data, createdAtLevel);

        string building = m_Data.m_Data;
        // The quest data string is compared with "Store" to pick between the Store and ToolShed
        // intro phrases.
        m_IsStore = building == "Store";

        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_XP, true);
        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Premium, true);
        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Coins, true);
        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Alert, true);
        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Settings, true);
        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Inbox, true);
        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_SeasonPips, true);
        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_People, true);
        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Achievements, true);
        QuestManager.Instance().SetElementVisibility(UIElement.eHUD_Notifications, true);
    }

    public override void Process()
    {
        base.Process();

        // Menu layers and the target building are looked up lazily on each Process call until they
        // are found, then cached in fields.
        if (m_BuildMenu == null)
        {
            m_BuildMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDBuildMenu") as MenuLayerHUDBuildMenu;
        }

        if (m_UpgradeMenu == null)
        {
            m_UpgradeMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDUpgrade") as MenuLayerHUDUpgrade;
        }

        if (m_Building == null)
        {
            List<Building> buildings = GameWorld.GetInstance().GetAllBuildings();
            for (int i = 0; i < buildings.Count; ++i)
            {
                // The target is the first building whose database ID equals the quest's data
                // string.
                if (buildings[i].GetDatabaseID() == m_Data.m_Data)
                {
                    m_Building = buildings[i];
                    break;
                }
            }
        }

        // Once past the first phase, camera touch is redirected to the menus on every frame.
        if (m_Phase > Phase.eWaitForUpgradeMenu)
        {
            CameraController.GetInstance().SetMenusHasTouch();
        }

        switch (m_Phase)
        {
            case Phase.eWaitForUpgradeMenu:
                // m_AddedMenuItemPulse makes sure the pulsing item is added only once and not on
                // every frame.
                if(!m_AddedMenuItemPulse)
                {
                    m_BuildMenu.AddPulsingMenuItem(m_Data.m_Data);
                    m_AddedMenuItemPulse = true;
                }

                // The tutorial pulse sequence is restarted whenever it is not playing, so it keeps
                // running during this phase.
                if(!m_BuildMenu.IsPlayingAnimation("BuildButton_TutPulse"))
                {
                    m_BuildMenu.GetSubAnimationPlayer().PlaySequence("BuildButton_TutPulse", -1, 1.0f, false, 0.0f);
                }

                // An upgrade that has already started or finished ends the tutorial at once.
                if(m_Building.IsInBuildOrUpgradeState() || m_Building.GetLevel() > 1)
                {
                    m_Phase = Phase.eDone;
                }
                else if (MenuRoot.Instance().GetCurrentMenuName() == "Upgrade" && m_UpgradeMenu.IsOpen())
                {
                    Building building = GameWorld.GetInstance().GetSelectedBuilding();
                    // The upgrade menu only counts if it was opened for this quest's building.
                    if(building == m_Building)
                    {
                        MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);

                        if (m_IsStore)
                        {
                            MenuLayerMessage.QueueMessage
                            (
                                MenuLayerMessage.GetPhrase("TutorialUpgradeStore1"),
                                MenuLayerMessage.Location.eTutorialRight,
                                -1.0f
                            );
                        }
                        else
                        {
                            MenuLayerMessage.QueueMessage
                            (
                                MenuLayerMessage.GetPhrase("TutorialUpgradeToolShed1"),
                                MenuLayerMessage.Location.eTutorialRight,
                                -1.0f
                            );
                        }

                        SVGEntity benefit = m_UpgradeMenu.GetSVGResource().Find("Benefit");
                        MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
                        MenuLayer2DSpotlight.GetInstance().ShowSpot2D(benefit.GetWorldPosition(), 550f, false);
                        m_Phase = Phase.eHighlightBenifit;
                    }
                }

                break;

            case Phase.eHighlightBenifit:
                // The whitelist is reset to eDummy on every frame in this phase, so the Upgrade
                // action stays blocked until the cost phase.
                m_UpgradeMenu.ClearMenuActionWhitelist();
                m_UpgradeMenu.WhitelistMenuAction(MenuLayerHUDUpgrade.MenuAction.eDummy);
                // Each highlight phase advances only when the spotlight has reached its target and
                // the player has cleared the queued message.
                if (MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    SVGEntity items = m_UpgradeMenu.GetSVGResource().Find("Dialog_BG2");
                    MenuLayer2DSpotlight.GetInstance().ShowSpot2D(items.GetWorldPosition(), 850f, 750f, false);

                    MenuLayerMessage.QueueMessage
                    (
                        MenuLayerMessage.GetPhrase("TutorialUpgrade1"),
                        MenuLayerMessage.Location.eTutorialRight,
                        -1.0f
                    );

                    m_Phase = Phase.eHighlightItems;
                }
                break;

            case Phase.eHighlightItems:
                if (MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    MenuLayerMessage.QueueMessage
                    (
                        MenuLayerMessage.GetPhrase("TutorialUpgrade2"),
                        MenuLayerMessage.Location.eTutorialRight,
                        -1.0f
                    );

                    SVGEntity cost = m_UpgradeMenu.GetSVGResource().Find("Time");
                    MenuLayer2DSpotlight.GetInstance().ShowSpot2D(cost.GetWorldPosition(), 600f, 250f, false);
                    m_Phase = Phase.eHighlightCost;
                }
                break;

            case Phase.eHighlightCost:
                {
                    if (MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1)
                    {
                        m_UpgradeMenu.ClearMenuActionWhitelist();
                        // Only now is the Upgrade action allowed, after every part of the menu has
                        // been shown.
                        m_UpgradeMenu.WhitelistMenuAction(MenuLayerHUDUpgrade.MenuAction.eUpgrade);

                        MenuLayerMessage.QueueMessage
                        (
                            MenuLayerMessage.GetPhrase("TutorialUpgrade3"),
                            MenuLayerMessage.Location.eTutorialRight,
                            5f
                        );
                        m_Phase = Phase.eWaitForConfirm;
                    }
                }
                break;

            case Phase.eWaitForConfirm:
                {
                    if (MenuLayer2DSpotlight.GetInstance().IsInPosition())
                    {
                        MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
                        m_Phase = Phase.eDone;
                    }
                }
                break;

            case Phase.eDone:
                {
                    // Cleanup waits until the player has left the upgrade menu.
                    if (MenuRoot.Instance().GetCurrentMenuName() != "Upgrade")
                    {
                        m_BuildMenu.RemovePulsingMenuItem(m_Data.m_Data);

                        MenuLayerMessage.ClearAllMessages();

                        if (m_Building.IsInBuildOrUpgradeState() || m_Building.GetLevel() > 1)
                        {
                            m_BuildMenu.GetSubAnimationPlayer().StopLooping();
                            m_UpgradeMenu.ClearMenuActionWhitelist();

                            //Force back on for next quest.
                            QuestManager.Instance().SetElementVisibility(UIElement.eMenu_StoreHouse, true);
                            m_State = QuestState.Claimed;
                        }
                        else
                        {
                            // If the player closed the menu without upgrading, the tutorial
                            // restarts from the first phase.
                            m_Phase = Phase.eWaitForUpgradeMenu;
                        }
                    }
                }
                break;
        }
    }

    private Phase m_Phase = Phase.eWaitForUpgradeMenu;
    private MenuLayerHUDUpgrade m_UpgradeMenu = null;
    private MenuLayerHUDBuildMenu m_BuildMenu = null;
    private bool m_IsStore = false;
    private Building m_Building = null;
    private bool m_AddedMenuItemPulse = false;
}
