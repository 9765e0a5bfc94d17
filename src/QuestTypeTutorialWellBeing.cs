/*
 * Runs a tutorial that starts when the camp's wellbeing drops below a configured threshold, then
 * guides the player to the camp status screen. Process is called each frame and steps through the
 * phases. It sets stormy weather, selects the campfire, spotlights the context menu's CampStatus
 * button, then highlights the wellbeing value once that screen opens. Each step waits for the
 * message queue to empty before it moves on.
 */
using UnityEngine;
using Jet.SVG;

public class QuestTypeTutorialWellBeing : QuestType
{
    private enum Phase
    {
        eWaitForTrigger,
        eStartWeather,
        eHighlightInfo,
        eHighlightRating,
        HighlightPeople,
        eHighlightPerson,
        eDone,
    };

    public override void Init(QuestData data, int createdAtLevel)
    {
        base.Init(data, createdAtLevel);

        // The setting is treated as a fraction and scaled to the percentage that GetWellBeing is
        // compared with. For example, 0.4 becomes a threshold of 40.
        m_MinWellbeing = SettingsDatabase.Instance().GetFloatSetting("WB_REPAIR_PERCENT_BAND_1") * 100.0f;
    }

    public override void Process()
    {
        base.Process();

        if (m_CampStatus == null)
        {
            m_CampStatus = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDCampStatus") as MenuLayerHUDCampStatus;
        }

        if (m_ContextMenu == null)
        {
            m_ContextMenu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerHUDContext") as MenuLayerHUDContext;
        }

        // Menu touch is forced from the weather phase until the quest reaches eDone.
        if (m_Phase > Phase.eWaitForTrigger && m_Phase != Phase.eDone)
        {
            CameraController.GetInstance().SetMenusHasTouch();
        }

        switch (m_Phase)
        {
            case Phase.eWaitForTrigger:
                // The trigger also waits until the letterbox interpolation is exactly zero, so it
                // does not start while a letterbox transition is running.
                if (m_MinWellbeing > Jet.Singleton<StatsManager>.Instance().GetWellBeing() && 
                    MenuLayer2DSpotlight.GetInstance().GetLetterboxInterpRatio() == 0.0f)
                {
                    QuestManager.Instance().SetElementVisibility(UIElement.eContext_CampFireInfo, true);

                    Jet.Singleton<WeatherManager>.Instance().SetWeather("Storm1");

                    MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
                    MenuLayerMessage.QueueMessage
                    (
                        MenuLayerMessage.GetPhrase("TutorialWellBeing1"),
                        MenuLayerMessage.Location.eTutorialRight,
                        -1.0f
                    );
                    m_Phase = Phase.eStartWeather;
                }
                break;

            case Phase.eStartWeather:
                {
                    if(MenuLayerMessage.GetMessageQueueCount() < 1)
                    {
                        // Selection and the button lookup are repeated each frame until the
                        // context menu is fully open and the CampStatus button exists.
                        GameWorld.GetInstance().SelectBuilding(CampFire.GetInstance(), true);
                        MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
                        m_InfoButton = m_ContextMenu.FindContextButton("CampStatus");
                        if (m_InfoButton != null && m_ContextMenu.IsFullyOpen())
                        {
                            MenuLayer2DSpotlight.GetInstance().ShowSpot2D(m_InfoButton, false);
                            m_Phase = Phase.eHighlightInfo;
                        }
                    }
                }
                break;

            case Phase.eHighlightInfo:
                {
                    // The spotlight follows the button's current position on every frame while the
                    // player is expected to tap it.
                    MenuLayer2DSpotlight.GetInstance().SetDesiredPosition(m_InfoButton.GetWorldPosition());
                    if (MenuLayerMessage.GetMessageQueueCount() < 1 && MenuRoot.Instance().GetCurrentMenuName() == "CampStatus")
                    {
                        SVGEntity wellbeing = m_CampStatus.GetSVGResource().Find("VAR_Wellbeing");
                        MenuLayer2DSpotlight.GetInstance().ShowSpot2D(wellbeing.GetWorldPosition(), 500f, false);

                        MenuLayerMessage.QueueMessage
                        (
                            MenuLayerMessage.GetPhrase("TutorialWellBeing2"),
                            MenuLayerMessage.Location.eTutorialLeft,
                            -1.0f
                        );

                        m_Phase = Phase.eHighlightRating;
                    }
                    else if(MenuRoot.Instance().GetCurrentMenuName() == "HUD")
                    {
                        m_Phase = Phase.eStartWeather;
                    }
                }
                break;

            case Phase.eHighlightRating:
                if (MenuLayer2DSpotlight.GetInstance().IsInPosition() && MenuLayerMessage.GetMessageQueueCount() < 1)
                {
                    MenuLayer2DSpotlight.GetInstance().HideSpot(false, true);
                    m_Phase = Phase.eDone;
                }
                break;

            case Phase.eDone:
                m_State = QuestState.Claimed;
                break;
        }
    }

    private Phase m_Phase = Phase.eWaitForTrigger;
    private MenuLayerHUDCampStatus m_CampStatus = null;
    private MenuLayerHUDContext m_ContextMenu = null;
    private SVGEntity m_InfoButton = null;
    private float m_MinWellbeing = 50f;
}
