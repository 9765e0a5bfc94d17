/*
 * Runs the opening tutorial as a state machine that Process steps through once per call. After the
 * world loads it handles language selection, sends all AI to the rocks, holds a timed celebration,
 * then walks them to the quest focal point and claims the quest. The camera follows the first
 * person's AI character except during the language check. Init turns the loading display on, and
 * the start-up phase turns it off.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;


class QuestTypeTutorialIntro : QuestTypeTutorial
{
  /// <summary>
  /// Message durations passed to QueueMessage: the long one is used for three story lines and the
  /// camp objective, the short one for the last story line.
  /// </summary>
  private const float m_MsgTimeLong = 6.0f;
  private const float m_MsgTimeShort = 3.0f;
  
  enum Phase
  {
    eStartUp,
    eCheckLangauge,
    eShowLanguage,
    eWaitForLanguage,
    eMoveAIToRocks,
    eTrackAIToRocks,
    eWaitForAI,
    eMoveAIToCamp,
    eTrackAIToCamp,
    eFinish
  }

  /// <summary>
  /// Process handles only the current case on each call, so a phase change takes effect on the next
  /// call.
  /// </summary>
  Phase m_Phase = Phase.eStartUp;
  float m_PhaseTimer = 0.0f;
  /// <summary>
  /// Camera target for the tracking phases. Only this character's travel is checked before moving
  /// on, not the other AI.
  /// </summary>
  AICharacter m_CharacterToFollow = null;
  bool m_LanguageMenuOpened = false;
  List<AICharacter> m_AllAI = new List<AICharacter>();

  public override void Process()
  {
    base.Process();
    // This runs before the load check, so autosave stays off on every call until eFinish,
    // including calls that return early.
    GameWorld.GetInstance().AutoSave = (m_Phase == Phase.eFinish);

    // Continues when the world is fully loaded or a scene load is in progress, and otherwise waits
    // for a later call.
    if(!GameWorld.GetInstance().IsFullyLoaded() && !Game.Instance().IsLoadingScene()) return;

    if (m_CharacterToFollow == null)
    {
      // Indexes the first person without checking the count, so the people list must not be empty
      // here.
      m_CharacterToFollow = GameWorld.GetInstance().GetPeopleManager().GetAllPeople()[0].GetAICharacter();
    }
    if (m_CharacterToFollow == null) return;
    //Don't move camera on language select
    if (m_Phase != Phase.eCheckLangauge)
    {
      CameraController.GetInstance().SetFocusOnCharacter(m_CharacterToFollow);
    }
    
    bool reachedCharacter = CameraController.GetInstance().FocusOnCharacterReached();

    switch (m_Phase)
    {
      case Phase.eStartUp:
        //During loading tutorial text is visible
        MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();

        // The letterbox follows whether the IAP warning has been seen, and eMoveAIToRocks sets it
        // again once that is true.
        MenuLayer2DSpotlight.GetInstance().SetLetterBox(PlayerProfile.Instance().HasSeenIAPWarning());
        
        //On first load, move some AI to cactus, busy sitting watching the sunset
        List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
        int i;

        for (i = 0; i < people.Count; i++)
        {
          m_AllAI.Add(people[i].GetAICharacter());
        }

        // Because the test is i <= middleIndex, the middle AI joins the first group. For example,
        // 5 AI gives middleIndex 2, so indices 0-2 go to the first spot and 3-4 to the second.
        int middleIndex = Mathf.FloorToInt((float)m_AllAI.Count * 0.5f);

        for (i = 0; i < m_AllAI.Count; i++)
        {
          if (i == 0)
            m_CharacterToFollow = m_AllAI[i];

          if (i <= middleIndex)
          {
            m_AllAI[i].TeleportToLocation(new Vector3(GetFuzzyFloat(14.4f, 0.15f), 4.2f, GetFuzzyFloat(29.0f, 0.15f)));

          }
          else
          {
            m_AllAI[i].TeleportToLocation(new Vector3(GetFuzzyFloat(-12.1f, 0.15f), 3.7f, GetFuzzyFloat(-23.4f, 0.15f)));
          }
        }
        QuestManager.Instance().SetShouldShowLoading(false);

        CameraController.GetInstance().SetFocusOnCharacter(m_CharacterToFollow);

        SendStepCompleteAnalytic("StartUp");
        m_Phase = Phase.eCheckLangauge;
        break;

      case Phase.eCheckLangauge:
        if (GameWorld.GetInstance().IsFullyLoaded())
        {
          //Set for screenshot on menu
          CameraController.GetInstance().GetCamera().transform.position = new Vector3(13.2f, 30.0f, 52.9f);

          // Both branches wait until the LanguageSelect menu is no longer current. An unset
          // language goes through the menu, while a set one goes straight to the rocks walk.
          if (PlayerProfile.Instance().GetLanguage() == PlayerProfile.Language.eNotSet)
          {
            if (MenuRoot.Instance().GetCurrentMenuName() != "LanguageSelect")
            {
              m_Phase = Phase.eShowLanguage;
              SendStepCompleteAnalytic("CheckLangauge");
            }
          }
          else
          {
            if (MenuRoot.Instance().GetCurrentMenuName() != "LanguageSelect")
            {
              m_Phase = Phase.eMoveAIToRocks;
              SendStepCompleteAnalytic("CheckLangauge");
            }
          }
        }

        break;

      case Phase.eShowLanguage:
        if (GameWorld.GetInstance().IsFullyLoaded() && MenuLayerLoadScreen.GetInstance().IsFullyHidden())
        {
          MenuRoot.Instance().StartMenu("LanguageSelect", false);
          m_Phase = Phase.eWaitForLanguage;
        }
        break;

      case Phase.eWaitForLanguage:
        if (PlayerProfile.Instance().GetLanguage() != PlayerProfile.Language.eNotSet)
        {
          m_Phase = Phase.eMoveAIToRocks;
        }

        break;

      case Phase.eMoveAIToRocks:
        // The quest stays in this phase until the IAP warning has been seen, so the letterbox call
        // below always receives true.
        if (!PlayerProfile.Instance().HasSeenIAPWarning()) break;
        
        MenuLayer2DSpotlight.GetInstance().SetLetterBox(PlayerProfile.Instance().HasSeenIAPWarning());
        
        for (i = 0; i < m_AllAI.Count; i++)
        {
          m_AllAI[i].MoveToLocation(new Vector3( GetFuzzyFloat(16.78f,0.15f),3.25f,GetFuzzyFloat(-6.64f,0.15f)));
        }

        MenuLayerMessage.QueueMessage(Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("Story1_1"), MenuLayerMessage.Location.eNarrator, m_MsgTimeLong);
        MenuLayerMessage.QueueMessage(Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("Story1_2"), MenuLayerMessage.Location.eNarrator, m_MsgTimeLong);
        MenuLayerMessage.QueueMessage(Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("Story1_3"), MenuLayerMessage.Location.eNarrator, m_MsgTimeLong);
        MenuLayerMessage.QueueMessage(Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("Story1_4"), MenuLayerMessage.Location.eNarrator, m_MsgTimeShort);
        SendStepCompleteAnalytic("MoveAIToRocks");
        m_Phase = Phase.eTrackAIToRocks;
        break;

      case Phase.eTrackAIToRocks:
        CameraController.GetInstance().SetFocusOnCharacter(m_CharacterToFollow);
        if (!m_CharacterToFollow.IsTravelling())
        {
          AICharacter.SetGlobalCelebration(true);
          m_Phase = Phase.eWaitForAI;
          // The celebration lasts 5 seconds, counted down by frame time in eWaitForAI.
          m_PhaseTimer = 5.0f;
          SendStepCompleteAnalytic("TrackAIToRocks");
        }
        break;

      case Phase.eWaitForAI:
        m_PhaseTimer -= Time.deltaTime;
        if (m_PhaseTimer <= 0.0f)
        {
          AICharacter.SetGlobalCelebration(false);
          m_Phase = Phase.eMoveAIToCamp;
          SendStepCompleteAnalytic("WaitForAI");
        }
        break;

      case Phase.eMoveAIToCamp:
        for (i = 0; i < m_AllAI.Count; i++)
        {
          // Sends every AI to the base quest's m_FocalPoint. Only x and z go through
          // GetFuzzyFloat.
          m_AllAI[i].MoveToLocation(new Vector3( GetFuzzyFloat(m_FocalPoint.x, 0.2f) ,m_FocalPoint.y, GetFuzzyFloat(m_FocalPoint.z, 0.2f)));
        }
        MenuLayerMessage.QueueMessage(Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("Story1_5"), MenuLayerMessage.Location.eObjective, m_MsgTimeLong);
        SendStepCompleteAnalytic("MoveAIToCamp");
        m_Phase = Phase.eTrackAIToCamp;
        break;

      case Phase.eTrackAIToCamp:
        CameraController.GetInstance().SetFocusOnCharacter(m_CharacterToFollow);
        // Needs both the leader's arrival and an empty message queue, so the queued story and
        // objective text is gone before the finish.
        if (!m_CharacterToFollow.IsTravelling() && MenuLayerMessage.GetMessageQueueCount() < 1)
        {
          SendStepCompleteAnalytic("TrackAIToCamp");
          m_Phase = Phase.eFinish;
        }
        break;

      case Phase.eFinish:
        CameraController.GetInstance().SetFocusOnCharacter(null);

        MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
        GameWorld.GetInstance().AutoSave = true;

        m_State = QuestState.Claimed;
        break;
      default:
        break;
    }   
  }

  public override void Init (QuestData data, int createdAtLevel)
  {
    base.Init (data, createdAtLevel);

    QuestManager.Instance().SetShouldShowLoading(true);
  }

  public override void DeSerialize(JToken data)
  {
    base.DeSerialize(data);

    // A quest loaded as already complete hides the loading display here, as eStartUp would
    // otherwise do.
    if (IsComplete())
    {
      QuestManager.Instance().SetShouldShowLoading(false);
    }
  }
  
}
