/*
 * Runs the campfire and tutorial quest lists as a lazily created singleton. Each Update pass
 * processes active quests, swaps claimed or canceled campfire quests for a cooldown quest and
 * drops expired ones. When a refresh is flagged, the same pass fills free campfire slots up to
 * GameConfig.MAX_ACTIVE_QUESTS with randomly drawn quests that pass level, prerequisite,
 * single-use and duplicate filters. One shared set of completed ids drives prerequisites, skip
 * rules and tutorial progress. Serialize and DeSerialize write and rebuild both lists, that set,
 * the seen messages and the UI visibility mask, and quest objects are built by reflection from
 * each quest data's type name.
 */
using System;
using Jet;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = Jet.Debug;

public class QuestManager
{  
  /// <summary>
  /// Read by ShouldShowLoading together with m_IsUpdateEnabled; DeSerialize clears it once the
  /// loaded completed set shows the tutorial finished.
  /// </summary>
  private bool m_ShouldShowLoading;

  /// <summary>
  /// Private, so the only instance comes through Instance(); the debug menu items and the
  /// "lvlClose" subscription are therefore registered once, on first access.
  /// </summary>
  private QuestManager()
  {
    CreateDebugEntries();

    EventManager.Instance().RegisterForEvent(OnLevelUpClosed, "lvlClose");
  }

  /// <summary>
  /// Access the singleton instance (will create if needed)
  /// </summary>
  public static QuestManager Instance()
  {
    // The first call builds the instance and so runs the constructor's registrations; later calls
    // return the same object.
    if (s_Instance == null)
    {
      s_Instance = new QuestManager();
    }

    return s_Instance;
  }

  #region Quest Hint
  public void TagMessageSeen(string msgTag)
  {
    // Repeated calls just overwrite the entry with true.
    m_MessagesSeen[msgTag] = true;
  }

  public bool HasMessageBeenSeen(string msgTag)
  {
    // The ContainsKey guard makes unknown tags return false instead of throwing
    // KeyNotFoundException.
    return m_MessagesSeen.ContainsKey(msgTag) && m_MessagesSeen[msgTag];
  }
  #endregion

  /// <summary>
  /// Callback for the "lvlClose" event; the argument is ignored, and only campfire quests are told
  /// about the level-up, not tutorial quests.
  /// </summary>
  public void OnLevelUpClosed(object o = null)
  {
    List<QuestType> questTypes = GetActiveQuests();
    foreach (QuestType questType in questTypes)
    {
      questType.OnLevelUP();
    }
  }

  public void Update()
  {
    // StoryDatabase is updated even while quest updates are disabled or the world is still
    // loading; everything below the guard waits for both.
    StoryDatabase.Instance().Update();

    if (!m_IsUpdateEnabled || !GameWorld.GetInstance().IsFullyLoaded())
    { 
      return;
    }

    // -1 marks "no day recorded" from the field default or DeSerialize; the first running update
    // stamps the current game day so GetDaysSinceLastQuestCompleted counts from here.
    if (m_GameDayLastQuestCompleted < 0)
    {
      m_GameDayLastQuestCompleted = PlayerProfile.Instance().GetGameDay();
    }

    // campfire quests
    for (int index = m_ActiveQuests.Count - 1; index >= 0; --index)
    {
      // The loop walks backwards because OnQuestExpired removes the entry at index, and a forward
      // walk would skip the quest that shifts into it; claimed and canceled quests are replaced in
      // place, so the count is unchanged for them.
      QuestType questType = m_ActiveQuests[index];
      QuestType.QuestState questState = questType.GetState();
      // Active and Complete quests both keep receiving Process calls; only Claimed, Canceled and
      // Expired change the list.
      switch (questState)
      {
        case QuestType.QuestState.Active:
        case QuestType.QuestState.Complete:
          questType.Process();
          break;
        case QuestType.QuestState.Expired:
          OnQuestExpired(index);
          break;
        case QuestType.QuestState.Canceled:
          OnQuestCanceled(index);
          break;
        case QuestType.QuestState.Claimed:
          OnQuestClaimed(index);
          break;
        default:
          Debug.LogWarning("Unhandled QuestState in QuestManager: " + questState);
          break;
      }
    }

    // tutorial quests
    if (GameConfig.TUTORIAL_ENABLED && !Game.IsEditModeActive())
    {
      // Walked backwards for the same reason: OnTutorialClaimed removes the claimed entry and
      // appends follow-up quests past the current index, so those are first processed on the next
      // tick.
      for (int index = m_ActiveTutorialQuests.Count - 1; index >= 0; --index)
      {
        QuestType questType = m_ActiveTutorialQuests[index];
        QuestType.QuestState questState = questType.GetState();
        // Only Active, Complete and Claimed are acted on here; any other state logs a warning each
        // tick and the quest stays in the list.
        switch (questState)
        {
          case QuestType.QuestState.Active:
          case QuestType.QuestState.Complete:
            questType.Process();
            break;
          case QuestType.QuestState.Claimed:
            OnTutorialClaimed(index);
            break;
          default:
            Debug.LogWarning("Unhandled QuestState in QuestManager: " + questState);
            break;
        }
      }

      // An empty tutorial list triggers a top-up, and an auto-save is requested only if a quest
      // was actually added, so a finished tutorial does not request a save every tick.
      if (m_ActiveTutorialQuests.Count == 0)
      {
        if (TopUpTutorialQuests())
        {
          GameWorld.GetInstance().RequestAutoSave();
        }
      }
    }

    // add quest to pool if below max size
    if (m_AllowQuestRefresh)
    {
      // Free slots are the cap minus the current count; e.g. a cap of 3 with 1 active quest asks
      // for 2 quests. Cooldown quests count, since they sit in m_ActiveQuests, and fewer quests
      // than asked may come back.
      int questSlot = GameConfig.MAX_ACTIVE_QUESTS - TotalQuests();

      if (questSlot > 0)
      {
        var availableQuests = GetEligableQuestData(questSlot);
        for (int index = 0; index < availableQuests.Count; index++)
        {
          var newQuest = CreateQuest(availableQuests[index]);
          m_ActiveQuests.Add(newQuest);
        }
      }

      // The event fires and the flag clears even when no slot was free, so each refresh request is
      // consumed by this one pass.
      EventManager.Instance().TriggerEvent("qstref", null);
      m_AllowQuestRefresh = false;
    }
  }

  /// <summary>
  /// Appends every tutorial quest that is currently unlocked and not already active; the return
  /// value tells callers whether anything changed and a save is worthwhile.
  /// </summary>
  private bool TopUpTutorialQuests()
  {
    bool booleanChangeCaptain = false;

    var availableQuests = GetNextTutorialQuests();
    for (int index = 0; index < availableQuests.Count; index++)
    {
      var newQuest = CreateQuest(availableQuests[index]);
      m_ActiveTutorialQuests.Add(newQuest);
      booleanChangeCaptain = true;
    }
    return booleanChangeCaptain;
  }

  public virtual void Serialize(ref JObject saveData)
  {
    JArray activeQuests = new JArray();
    for (int index = 0; index < m_ActiveQuests.Count; index++)
    {
      JObject questObject = new JObject();
      // The id is written before the quest's own fields because DeSerialize needs it to look up
      // the quest data and create the right quest class before restoring those fields.
      questObject[SaveGameFormat.GetOptimisedID("ID")] = m_ActiveQuests[index].Data.m_Id;
      m_ActiveQuests[index].Serialize(ref questObject);
      activeQuests.Add(questObject);
    }

    JArray activeTutorialQuests = new JArray();
    for (int index = 0; index < m_ActiveTutorialQuests.Count; index++)
    {
      JObject questObject = new JObject();
      questObject[SaveGameFormat.GetOptimisedID("ID")] = m_ActiveTutorialQuests[index].Data.m_Id;
      m_ActiveTutorialQuests[index].Serialize(ref questObject);
      activeTutorialQuests.Add(questObject);
    }

    JArray completedQuests = new JArray();
    // Written from a HashSet, so the order of ids in the array carries no meaning.
    foreach (var id in m_CompletedQuests)
    {
      completedQuests.Add(id);
    }

    JArray uiElements = new JArray();
    // The mask is stored sparsely as the indices of visible elements; e.g. elements 0 and 4
    // visible gives [0, 4].
    for (int index = 0; index < m_UIElementVisible.Length; ++index)
    {
      if (m_UIElementVisible[index])
      {
        uiElements.Add(index);
      }
    }

    JArray seenMessages = new JArray();

    // Only keys are saved; TagMessageSeen stores only true values, so reloading the keys restores
    // the same state.
    foreach (var msg in m_MessagesSeen)
    {
      seenMessages.Add(msg.Key);
    }

    // seenMessages and WeatherEnabled use plain keys, and DeSerialize reads them back with plain
    // indexer access to match.
    saveData["seenMessages"] = seenMessages;
    saveData[SaveGameFormat.GetOptimisedID("Active")] = activeQuests;
    saveData[SaveGameFormat.GetOptimisedID("Tutorial")] = activeTutorialQuests;
    saveData[SaveGameFormat.GetOptimisedID("Completed")] = completedQuests;
    saveData[SaveGameFormat.GetOptimisedID("GameDayLastQuestCompleted")] = m_GameDayLastQuestCompleted;
    saveData["UIMask"] = uiElements;
    saveData["WeatherEnabled"] = m_IsTutorialWeatherEventComplete;
  }

  public virtual void DeSerialize(JToken saveData)
  {
    // Loaded entries are appended to the current lists and set without clearing them first, so
    // anything already held stays alongside the loaded data.
    var activeQuests = SaveGameFormat.GetProperty(saveData, "Active");
    if (activeQuests != null)
    {
      var activeQuestArray = activeQuests as JArray;
      for (int index = 0; index < activeQuestArray.Count; index++)
      {
        var questObject = activeQuestArray[index] as JObject;
        if (questObject != null)
        {
          // Read through SaveGameFormat.GetProperty to match the optimised key Serialize wrote.
          string id = SaveGameFormat.GetProperty(activeQuestArray[index], "ID").ToString();
          QuestData questData = QuestDatabase.Instance().GetCampfireQuestById(id);
          if (questData != null)
          {
            // The quest is created at the current level, its saved fields are restored, then Init
            // runs again with the saved data and CreatedAtLevel so the quest reflects the level it
            // was created at.
            var questType = CreateQuest(questData);
            questType.DeSerialize(questObject);
            questType.Init(questType.Data, questType.CreatedAtLevel);
            m_ActiveQuests.Add(questType);
          }
          else if (id == "QuestUnavailableBlurb")
          {
            // The database lookup returned null for this id, so the entry is rebuilt from
            // QuestData.CooldownQuest; any other id missing from the database is skipped.
            questData = QuestData.CooldownQuest;
            var questType = CreateQuest(questData);
            questType.DeSerialize(questObject);
            questType.Init(questType.Data, questType.CreatedAtLevel);
            m_ActiveQuests.Add(questType);
          }
        }
      }
    }

    var activeTutorialQuests = SaveGameFormat.GetProperty(saveData, "Tutorial");
    if (activeTutorialQuests != null)
    {
      var activeQuestArray = activeTutorialQuests as JArray;
      for (int index = 0; index < activeQuestArray.Count; index++)
      {
        var questObject = activeQuestArray[index] as JObject;
        if (questObject != null)
        {
          string id = SaveGameFormat.GetProperty(activeQuestArray[index], "ID").ToString();
          // Ids missing from the tutorial table are skipped; TopUpTutorialQuests at the end can
          // refill the list from current data.
          QuestData questData = QuestDatabase.Instance().GetTutorialQuestById(id);
          if (questData != null)
          {
            var questType = CreateQuest(questData);
            questType.DeSerialize(questObject);
            questType.Init(questType.Data, questType.CreatedAtLevel);
            m_ActiveTutorialQuests.Add(questType);
          }
        }
      }
    }

    var completedQuests = SaveGameFormat.GetProperty(saveData, "Completed");
    if (completedQuests != null)
    {
      var completedQuestsArray = completedQuests as JArray;
      for (int index = 0; index < completedQuestsArray.Count; index++)
      {
        m_CompletedQuests.Add(completedQuestsArray[index].ToString());
      }
    }

    // Reset first so a save without this key leaves the -1 marker, which Update then replaces with
    // the current game day.
    m_GameDayLastQuestCompleted = -1;
    if (SaveGameFormat.GetProperty(saveData, "GameDayLastQuestCompleted") != null)
    {
      m_GameDayLastQuestCompleted = (int)SaveGameFormat.GetProperty(saveData, "GameDayLastQuestCompleted");
    }

    var uiElements = SaveGameFormat.GetProperty(saveData, "UIMask");
    if (uiElements != null)
    {
      var uiElementsArray = uiElements as JArray;
      for (int index = 0; index < uiElementsArray.Count; ++index)
      {
        int uiElement = (int)uiElementsArray[index];
        // A saved index at or past the array length is ignored rather than written out of range.
        if (uiElement < m_UIElementVisible.Length)
        {
          m_UIElementVisible[uiElement] = true;
        }
      }
    }

    // If the key is missing the current value is left unchanged.
    var weatherQuest = saveData["WeatherEnabled"];
    if (weatherQuest != null)
    {
      m_IsTutorialWeatherEventComplete = (bool)weatherQuest;
    }

    var seenMessages = saveData["seenMessages"] as JArray;

    if (seenMessages != null)
    {
      for (int index = 0; index < seenMessages.Count; ++index)
      {
        TagMessageSeen(seenMessages[index].ToString());
      }
    }

    // update the quest pool next update pass
    m_AllowQuestRefresh = true;

    // hack, passing left behind from the v1 tutorial
    if (IsTutorialComplete())
    {
      // IsTutorialComplete reads the completed set loaded above, so this check must stay after
      // that set is read.
      m_ShouldShowLoading = false;
    }

    // always fill out tutorial quests
    TopUpTutorialQuests();
  }

  public void SetUpdatesEnabled(bool isEnabled)
  {
    // Disabling updates also makes ShouldShowLoading return true.
    m_IsUpdateEnabled = isEnabled;
  }

  public void Unload()
  {
    // Stops updates and drops campfire quests; tutorial quests, completed ids and the UI mask are
    // kept.
    m_IsUpdateEnabled = false;
    m_ActiveQuests.Clear();
  }

  public void Reset()
  {
    // Drops campfire quests and flags a refresh so the next enabled Update refills them; completed
    // ids are kept, so single-use and prerequisite history still apply.
    m_ActiveQuests.Clear();
    m_AllowQuestRefresh = true;
  }

  public void ResetTutorial()
  {
    // The completed set also holds campfire ids, so clearing it also wipes campfire single-use and
    // prerequisite history.
    m_CompletedQuests.Clear();
    m_ActiveTutorialQuests.Clear();

    // Hides every element again; GetElementVisibility only consults this mask while the tutorial
    // is on and TutorialKitchenCraftin is not done.
    for (int index = 0; index < m_UIElementVisible.Length; ++index)
    {
      m_UIElementVisible[index] = false;
    }

    // prevent re-serialization of camp fire events
    if (CampFire.GetInstance() != null)
    {
      GameWorld.GetInstance().RemoveBuilding(CampFire.GetInstance());
    }
  }
   
  public void SkipTutorial()
  {
    // Every tutorial id is marked complete before claiming, so the GetNextTutorialQuests call
    // inside each OnTutorialClaimed finds nothing to add and the list ends empty.
    ReadOnlyCollection<QuestData> questDatas = QuestDatabase.Instance().GetTutorialQuests();
    for (int index = 0; index < questDatas.Count; index++)
    {
      m_CompletedQuests.Add(questDatas[index].m_Id);
    }
    // Backwards because each claim removes its index; each claim still records its analytics
    // event.
    for (int index = m_ActiveTutorialQuests.Count - 1; index >= 0; --index)
    {
      OnTutorialClaimed(index);
    }

    DBGEndTutorialUI();

    // AutoSave is switched on before the save is requested.
    GameWorld.GetInstance().AutoSave = true;
    GameWorld.GetInstance().RequestAutoSave();
  }

  private QuestType CreateQuest(QuestData data)
  {
    // The class is picked by name; e.g. a quest type of "Gather" gives "QuestTypeGather", resolved
    // with Type.GetType and no namespace, created through its parameterless constructor and
    // initialised at the current truncated XP level.
    string questClassName = "QuestType" + data.m_QuestType;
    QuestType questType = null;

    Type type = Type.GetType(questClassName);

    if (type != null)
    {
      questType = (QuestType)Activator.CreateInstance(type);
    }

    Debug.Assert(questType != null, "Quest type not found: " + questClassName);

    questType.Init(data, Economy.Instance().XpLevelTruncated);

    return questType;
  }

  private List<QuestData> GetEligableQuestData(int count)
  {
    // Candidates come from the current level's campfire quests. While fewer than 3 active quests
    // are flagged priority, the pool is narrowed to priority quests; if there are none, or 3 or
    // more are already active, every quest for the level is a candidate.
    int currentLevel = Economy.Instance().XpLevelTruncated;
    var quests = QuestDatabase.Instance().GetCampfireQuestsForLevel(currentLevel);

    int noOfPriorityQuests = 0;
    for (int i = 0; i < m_ActiveQuests.Count; i++)
    {
      if(m_ActiveQuests[i].Data.m_Priority)
      {
        ++noOfPriorityQuests;
      }
    }

    var eligableQuests = new List<QuestData>();

    if (noOfPriorityQuests < 3)
    {
      for (int i = 0; i < quests.Count; i++)
      {
        if (quests[i].m_Priority)
        {
          eligableQuests.Add(quests[i]);
        }
      }
    }
    if (eligableQuests.Count < 1)
    {
      eligableQuests = quests;
    }

    // find eligable quests
    for (int index = eligableQuests.Count - 1; index >= 0; index--)
    {
      // The pool is walked backwards so RemoveAt does not shift unvisited entries. Checks run in
      // order and the first match removes the quest: soft-capped tech, spent single-use quest,
      // satisfied skip rule, unmet prerequisite, already active, or a Gather quest for a resource
      // not yet shown.
      var q = eligableQuests[index];

      // The quest's minimum level is what IsTechSoftCapped is given.
      if (TechTree.Instance().IsTechSoftCapped(q.m_MinLevel))
      {
        eligableQuests.RemoveAt(index);
        RecordFilterReason(index, "IsTechSoftCapped");
      }
      else if (q.m_IsSingleUse && m_CompletedQuests.Contains(q.m_Id))
      {
        eligableQuests.RemoveAt(index);
        RecordFilterReason(index, "SingleUse Complete");
      }
      else if (!string.IsNullOrEmpty(q.m_SkipIfComplete) && IsQuestComplete(q.m_SkipIfComplete))
      {
        eligableQuests.RemoveAt(index);
        // Recording the skipped quest as complete lets later prerequisite and single-use checks
        // treat it as done straight away.
        m_CompletedQuests.Add(q.m_Id);
      }
      else
      {
        if (!string.IsNullOrEmpty(q.m_PreReq) && !m_CompletedQuests.Contains(q.m_PreReq))
        {
          QuestData lastQuest = QuestDatabase.Instance().GetCampfireQuestById(q.m_PreReq);

          // A prerequisite missing from the database, or one whose max level is below the
          // player's, is recorded as done so it cannot block this quest; e.g. prereq max level 5
          // and player level 7 marks it complete and keeps this quest.
          if (lastQuest == null || lastQuest.m_MaxLevel < Economy.Instance().XpLevelTruncated)
          {
            m_CompletedQuests.Add(q.m_PreReq);
          }
          else
          {
            eligableQuests.RemoveAt(index);
            RecordFilterReason(index, "PreReq Failed: " + q.m_PreReq);
            // continue skips the duplicate and resource checks for the entry just removed.
            continue;
          }
        }

        // prevent quest types from being repeated
        bool existingQuestType = false;
        // Matching is by quest id, so different quests of the same class can still be active
        // together.
        for (int i = 0; i < m_ActiveQuests.Count; i++)
        {
          if (m_ActiveQuests[i].Data.m_Id == q.m_Id)
          {
            eligableQuests.RemoveAt(index);
            existingQuestType = true;
            break;
          }
        }

        if (existingQuestType)
        {
          RecordFilterReason(index, "Already active");
        }
        else if (q.m_QuestType == "Gather" && Economy.Instance().GetResourceShowAtLevel(q.m_ItemNeeded) > Economy.Instance().XpLevelTruncated)
        {
          // Gather quests wait until their resource's show level is reached; e.g. shown at level 4
          // with the player at level 3 removes the quest.
          eligableQuests.RemoveAt(index);
          RecordFilterReason(index, "Resource blocked");
        }
      }
    }

    var eligableQuestData = new List<QuestData>();

    // return x quests
    while (eligableQuests.Count > 0 && eligableQuestData.Count < count)
    {
      // The int overload of Random.Range excludes the upper bound, so i is a valid index. Each
      // drawn candidate is removed whether accepted or not, so the loop runs at most once per pool
      // entry.
      int i = UnityEngine.Random.Range(0, eligableQuests.Count);

      var q = eligableQuests[i];

      // A candidate is rejected when its m_ItemNeeded matches an active Gather quest or a Gather
      // quest already picked in this call; the candidate itself need not be a Gather quest for the
      // match to count.
      bool duplicateResource = false;

      // prevent duplicate resource gather
      for (int j = 0; j < m_ActiveQuests.Count; ++j)
      {
        if (m_ActiveQuests[j].Data.m_QuestType == "Gather")
        {
          if (m_ActiveQuests[j].Data.m_ItemNeeded == q.m_ItemNeeded)
          {
            duplicateResource = true;
            break;
          }
        }
      }

      if (!duplicateResource)
      {
        for (int j = 0; j < eligableQuestData.Count; ++j)
        {
          if (eligableQuestData[j].m_QuestType == "Gather")
          {
            if (eligableQuestData[j].m_ItemNeeded == q.m_ItemNeeded)
            {
              duplicateResource = true;
              break;
            }
          }
        }
      }

      if (!duplicateResource)
      {
        eligableQuestData.Add(q);
      }

      eligableQuests.RemoveAt(i);
    }

    PrintFilterReport();

    return eligableQuestData;
  }

  private void RecordFilterReason(int questIndex, string reason)
  {
  }

  private void PrintFilterReport()
  {    
  }

  private List<QuestData> GetNextTutorialQuests()
  {    
    // The tutorial table is walked in stored order; a quest is returned when it is not complete,
    // its prerequisite is complete and it is not already active.
    ReadOnlyCollection<QuestData> tutorialQuests = QuestDatabase.Instance().GetTutorialQuests();
    List<QuestData> nextTutorialQuests = new List<QuestData>(tutorialQuests.Count);
    for (int index = 0; index < tutorialQuests.Count; index++)
    {
      QuestData questDataEntry = tutorialQuests[index];

      // ignore skipped quests
      if (!string.IsNullOrEmpty(questDataEntry.m_SkipIfComplete) && IsQuestComplete(questDataEntry.m_SkipIfComplete))
      {
        // A quest whose skip id is complete is recorded as complete instead; since the set is read
        // live, this can unlock later entries in the same pass.
        m_CompletedQuests.Add(questDataEntry.m_Id);
        continue;
      }

      // ignore complete quests
      if (m_CompletedQuests.Contains(questDataEntry.m_Id) == false)
      {
        // ignore quests with unmet prerequisites
        if (!string.IsNullOrEmpty(questDataEntry.m_PreReq) && !m_CompletedQuests.Contains(questDataEntry.m_PreReq))
        {
          continue;
        }

        // ignore quests that are active
        bool alreadyActive = false;
        for (int i = 0; i < m_ActiveTutorialQuests.Count; i++)
        {
          if (m_ActiveTutorialQuests[i].Data.m_Id ==  questDataEntry.m_Id)
          {
            alreadyActive = true;
            break;
          }
        }
        if (alreadyActive) continue;
        nextTutorialQuests.Add(questDataEntry);
      }
    }
    return nextTutorialQuests;
  }

  public int TotalQuests()
  {
    return m_ActiveQuests.Count;
  }

  public List<QuestType> GetActiveQuests()
  {
    // Returns the live list, so callers that add or remove entries change the manager's state
    // directly.
    return m_ActiveQuests;
  }

  // Admin UI helper - warning slow!
  public List<QuestType> DBGGetAllQuests()
  {
    // Every campfire quest goes through CreateQuest, so each is initialised at the current level;
    // the elapsed time is logged.
    var questDatas = QuestDatabase.Instance().GetAllCampfireQuests();
    var questTypes = new List<QuestType>();
    int questCount = questDatas.Count;
    Debug.LogWarning("DBGGetAllQuests: Instantiating " + questCount + " quests");
    var timer = new Stopwatch();
    timer.Start();
    for (int i = 0; i < questDatas.Count; ++i)
    {
      var questType = CreateQuest(questDatas[i]);
      questTypes.Add(questType);
    }
    timer.Stop();
    Debug.LogWarning("DBGGetAllQuests: Instantiation complete. Time taken = " + timer.Elapsed);
    return questTypes;
  }

  public void RefreshQuests()
  {
    // Only sets the flag; quests are added on the next Update that gets past the enabled and
    // loaded checks.
    m_AllowQuestRefresh = true;
  }

  private void OnTutorialClaimed(int activeTutorialIndex)
  {
    // Records analytics, releases the quest, marks its id complete, removes it, then appends what
    // that completion unlocked; adding the id before GetNextTutorialQuests lets quests that need
    // this one as a prerequisite appear in the same call.
    QuestType questType = m_ActiveTutorialQuests[activeTutorialIndex];

    AnalyticsEvent analyticsEvent = new AnalyticsEvent("questComplete");
    analyticsEvent.SetParameter("questID", questType.Data.m_Id);
    Analytics.Instance().RecordEvent(analyticsEvent);

    questType.Release();

    if (!string.IsNullOrEmpty(questType.Data.m_Id))
    {
      m_CompletedQuests.Add(questType.Data.m_Id);
    }

    m_ActiveTutorialQuests.RemoveAt(activeTutorialIndex);

    var availableQuests = GetNextTutorialQuests();
    for (int index = 0; index < availableQuests.Count; index++)
    {
      var newQuest = CreateQuest(availableQuests[index]);
      m_ActiveTutorialQuests.Add(newQuest);
    }
  }

  private void OnQuestClaimed(int activeQuestIndex)
  {
    // The claimed slot is replaced in place rather than removed, so the index stays valid for
    // Update's backwards loop.
    QuestType questType = m_ActiveQuests[activeQuestIndex];

    questType.Release();

    if (!string.IsNullOrEmpty(questType.Data.m_Id))
    {
      m_CompletedQuests.Add(questType.Data.m_Id);
    }

    // A claimed wait quest is replaced straight away by a freshly drawn eligible quest, or by the
    // cooldown quest when none qualifies; any other quest becomes a cooldown quest and raises a
    // well-being event.
    if (questType is QuestTypeWait)
    {
      // queue up another wait quest, but if there are no eligible quests option for another wait quest
      var nextQuest = GetEligableQuestData(1);
      if (nextQuest.Count > 0)
      {
        m_ActiveQuests[activeQuestIndex] = CreateQuest(nextQuest[0]);
      }
      else
      {
        m_ActiveQuests[activeQuestIndex] = CreateQuest(QuestData.CooldownQuest);
      }
    }
    else
    {
      m_ActiveQuests[activeQuestIndex] = CreateQuest(QuestData.CooldownQuest);
      StatsManager.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eQuestComplete);
    }

    // Set in both branches; a refresh only fills free slots, so the quest now in this slot keeps
    // it.
    m_AllowQuestRefresh = true;
    m_GameDayLastQuestCompleted = PlayerProfile.Instance().GetGameDay();

    GameWorld.GetInstance().RequestAutoSave();
  }

  private void OnQuestCanceled(int activeQuestIndex)
  {
    // A canceled quest's slot is taken by a cooldown quest, while an expired quest frees its slot
    // outright.
    m_ActiveQuests[activeQuestIndex] = CreateQuest(QuestData.CooldownQuest);
    StatsManager.Instance().AddToStat("QuestCanceled", 1.0f, null);
    m_AllowQuestRefresh = true;
  }

  private void OnQuestExpired(int activeQuestIndex)
  {
    // The refresh block runs after the quest loop in Update, so the freed slot can be refilled on
    // the same pass.
    m_ActiveQuests.RemoveAt(activeQuestIndex); 
    m_AllowQuestRefresh = true;
  }

  public int GetDaysSinceLastQuestCompleted()
  {
    // Before any day is recorded the field is -1, so the result is the current day plus one; e.g.
    // day 10 gives 11.
    return PlayerProfile.Instance().GetGameDay() - m_GameDayLastQuestCompleted;
  }

  public bool InjectQuest(string id)
  {
    // Returns true when the quest is already active or was added, false only when the id is not a
    // campfire quest.
    for (int index = 0; index < m_ActiveQuests.Count; ++index)
    {
      if (m_ActiveQuests[index].Data.m_Id == id)
      {
        // already exists
        return true;        
      }
    }

    QuestData questData = QuestDatabase.Instance().GetCampfireQuestById(id);
    if (questData != null)
    {
      var newQuest = CreateQuest(questData);
      // Inserted at the front and added without checking the slot cap, which Update only applies
      // during refresh, so the count can exceed MAX_ACTIVE_QUESTS.
      m_ActiveQuests.Insert(0, newQuest);
      return true;
    }
    return false;
  }

  public bool IsQuestComplete(string id)
  {
    return m_CompletedQuests.Contains(id);
  }

  public bool IsTutorialQuestComplete(string id)
  {
    // Every tutorial quest counts as complete when the tutorial is disabled or fully finished, so
    // anything gated on one opens in those cases.
    bool isTutorialQuestCompe = !GameConfig.TUTORIAL_ENABLED || IsTutorialComplete() || IsQuestComplete(id);
    return isTutorialQuestCompe;
  }

  public bool IsTutorialComplete()
  {
    // The tutorial counts as finished once the id "TutorialComplete" is in the completed set.
    bool isTutorialComplete = IsQuestComplete("TutorialComplete");
    return isTutorialComplete;
  }

  public bool IsTutorialHarvestQuestActive()
  {
    // Only active tutorial quests are checked, and only while the tutorial is enabled.
    if (GameConfig.TUTORIAL_ENABLED)
    {
      for (int index = 0; index < m_ActiveTutorialQuests.Count; ++index)
      {
        if (m_ActiveTutorialQuests[index] is QuestTypeTutorialHarvest)
        {
          return true;
        }
      }
    }
    return false;
  }

  public bool IsTutorialQuestBoardQuestActive()
  {
    // Same rule as the harvest check, matching on the quest board quest class.
    if (GameConfig.TUTORIAL_ENABLED)
    {
      for (int index = 0; index < m_ActiveTutorialQuests.Count; ++index)
      {
        if (m_ActiveTutorialQuests[index] is QuestTypeTutorialCompleteQuest)
        {
          return true;
        }
      }
    }
    return false;
  }

  public bool IsTutorialWeatherQuestComplete()
  {
    return m_IsTutorialWeatherEventComplete;
  }
   
  public void SetElementVisibility(UIElement element, bool isVisible)
  {
    // The enum value is the array index; the array is sized by UIElement.Num.
    m_UIElementVisible[(int) element] = isVisible;
  }

  public bool GetElementVisibility(UIElement element)
  {
    //During the Casino only the currency UI Elements are shown on the screen.
    if (MenuRoot.Instance ().GetCurrentMenuName () == "Casino") 
    {
      return (element == UIElement.eHUD_Premium || element == UIElement.eSalmonicles || element == UIElement.eHUD_Coins)? true:false;
    }
    // Outside the Casino menu, every element is visible once the tutorial is off, edit mode is
    // active or TutorialKitchenCraftin is done; only before that does the stored mask apply.
    if (GameConfig.TUTORIAL_ENABLED == false || Game.IsEditModeActive() || IsTutorialQuestComplete("TutorialKitchenCraftin"))
    {
      return true;
    }
    return m_UIElementVisible[(int)element];
  }

  public void SetNonInteractiveMode(bool enabled)
  {
    m_IsNonInteractiveMode = enabled;
  }

  public bool IsNonInteractiveMode()
  {
    return m_IsNonInteractiveMode;
  }

  public string GetQuestChatterTag()
  {
    // Returns the first non-empty chatter tag in tutorial list order, or an empty string when none
    // is set.
    for (int index = 0; index < m_ActiveTutorialQuests.Count; ++index)
    {
      if (!string.IsNullOrEmpty(m_ActiveTutorialQuests[index].Data.m_Chatter))
      {
        return m_ActiveTutorialQuests[index].Data.m_Chatter;
      }
    }
    return string.Empty;
  }

  public string GetQuestBuildingFocusId()
  {
    // Same first-match rule as GetQuestChatterTag, applied to the building focus id.
    for (int index = 0; index < m_ActiveTutorialQuests.Count; ++index)
    {
      if (!string.IsNullOrEmpty(m_ActiveTutorialQuests[index].Data.m_BuildingFocus))
      {
        return m_ActiveTutorialQuests[index].Data.m_BuildingFocus;
      }
    }
    return string.Empty;
  }

  public bool ShouldShowLoading()
  {
    // Also true whenever updates are disabled, e.g. after Unload and until
    // SetUpdatesEnabled(true).
    return m_ShouldShowLoading || !m_IsUpdateEnabled;
  }

  public void SetShouldShowLoading(bool loading)
  {
    m_ShouldShowLoading = loading;
  }

  private void CreateDebugEntries()
  {
    // Run only from the constructor, so these entries are added once, when the singleton is first
    // created.
    Singleton<DebugMenu>.Instance().AddDebugMenuItem("QUESTS", "Clear Quests", DBGClearQuests);
    Singleton<DebugMenu>.Instance().AddDebugMenuItem("QUESTS", "Reset Tutorial", DBGResetTutorial);
    Singleton<DebugMenu>.Instance().AddDebugMenuItem("QUESTS", "Skip Tutorial", SkipTutorial);
  }

  private void DBGClearQuests()
  {
    // Clears campfire quests only; the refresh refills them on the next enabled Update.
    m_ActiveQuests.Clear();
    RefreshQuests();
  }

  public void DBGTutorialMode()
  {
    // Flips the global flag that gates tutorial processing in Update and the visibility rules.
    GameConfig.TUTORIAL_ENABLED = !GameConfig.TUTORIAL_ENABLED;
    m_DebugMenuEntryEnableTutorial.Title = "ENABLE TUTORIAL: " + GameConfig.TUTORIAL_ENABLED;
  }

  public void DBGResetTutorial()
  {
    // The tutorial UI is closed first, then the economy and tutorial progress are reset, then
    // campfire quests are cleared and a refresh is flagged.
    DBGEndTutorialUI();

    Economy.Instance().ResetEconomy();
    ResetTutorial();

    DBGClearQuests();
  }

  public void DBGEndTutorialUI()
  {
    // Hides the spotlight and letterbox, stops the tutorial layer's sub-animation and drops the
    // camera's character focus.
    MenuLayer2DSpotlight.GetInstance().HideSpot(true, true);
    MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
    MenuLayerTutorial menu = MenuRoot.Instance().GetMenuHierarchy().FindMenuLayer("MenuLayerTutorial") as MenuLayerTutorial;
    menu.GetSubAnimationPlayer().Stop();
    CameraController.GetInstance().SetFocusOnCharacter(null);
  }

  /// <summary>
  /// Starts false, so Update does nothing past the StoryDatabase call until
  /// SetUpdatesEnabled(true).
  /// </summary>
  private bool m_IsUpdateEnabled;

  /// <summary>
  /// Tutorial quests in progress, refilled from the tutorial table whenever the list empties or one
  /// is claimed.
  /// </summary>
  private List<QuestType> m_ActiveTutorialQuests = new List<QuestType>();

  /// <summary>
  /// Campfire slots, including cooldown quests, which count toward TotalQuests and the slot cap.
  /// </summary>
  private List<QuestType> m_ActiveQuests = new List<QuestType>();

  /// <summary>
  /// One set for completed campfire and tutorial ids, plus ids recorded as done by skip rules or
  /// lapsed prerequisites.
  /// </summary>
  private HashSet<string> m_CompletedQuests = new HashSet<string>();

  /// <summary>
  /// -1 means no game day recorded yet.
  /// </summary>
  private int m_GameDayLastQuestCompleted = -1;
  
  /// <summary>
  /// True at start so the first enabled Update fills the campfire slots.
  /// </summary>
  private bool m_AllowQuestRefresh = true;

  /// <summary>
  /// tutorial specific
  /// </summary>
  private bool m_IsNonInteractiveMode;
  /// <summary>
  /// Is the first weather event being completed.
  /// </summary>
  private bool m_IsTutorialWeatherEventComplete;

  private bool[] m_UIElementVisible = new bool[(int) UIElement.Num];
  private DebugMenu.DebugMenuEntry m_DebugMenuEntryEnableTutorial;

  /// <summary>
  /// Only ever holds true values, written by TagMessageSeen.
  /// </summary>
  private Dictionary<string, bool> m_MessagesSeen = new Dictionary<string, bool>();

  /// <summary>
  /// singleton members
  /// </summary>
  private static QuestManager s_Instance;

  private string m_FilterReport = string.Empty;

}
