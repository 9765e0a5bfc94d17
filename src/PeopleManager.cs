/*
 * Keeps the settlement's list of people and hands them out to buildings, takes them back, counts
 * the free ones, and saves and loads them. Allocation always picks the nearest free person to a
 * building's entry point. The free-person count is cached, and a dirty flag, set here and by
 * Person's carry methods through GameWorld, marks when it must be recounted. Population grows
 * through TriggerPopulationIncrease, both from unclaimed economy rewards and from the debug hook,
 * and shrinks by removing one person with no building. Loading and Reset both leave at least five
 * people.
 */
using Newtonsoft.Json.Linq;
using Jet;
using Jet.SVG;
using UnityEngine;
using System.Collections.Generic;

public class PeopleManager
{
    /// <summary>
    /// Season counters are cleared when ProcessPopulationAdjustment sees the weather season change,
    /// and are saved with the people.
    /// </summary>
    private int m_NumPopulationIncreasesThisSeason;
    private int m_NumPopulationDecreasesThisSeason;
    /// <summary>
    /// Next Person id to hand out. It is saved as PeopleIndex, so ids created after a load do not
    /// repeat saved ones.
    /// </summary>
    private int m_AutoIncrementIndex;
    /// <summary>
    /// Cached result of GetAvailablePeopleCount; it is only valid while m_PeopleCountDirty is
    /// false.
    /// </summary>
    private int m_PeopleAvailable;
    /// <summary>
    /// Counter behind GetNextNameID. Unload sets it to zero, so the first id handed out afterwards
    /// is 1.
    /// </summary>
    private int m_NumPeopleNamed;
    private int m_PopCap;
    /// <summary>
    /// A value of -1 means no increase has been recorded; it cannot equal a real game day, so the
    /// same-day check passes.
    /// </summary>
    private int m_GameDayOfLastPopulationIncrease = -1;
    private int m_GameDayOfLastPopulationDecrease = -1;
    /// <summary>
    /// Holds the season as an int cast from WeatherManager; -1 forces a reset of the season
    /// counters on the first adjustment check.
    /// </summary>
    private int m_CurrentPoplationSeason = -1;
    private List<Person> m_AllPeople = new List<Person>();
    /// <summary>
    /// Starts true so the first count request walks the whole list.
    /// </summary>
    private bool m_PeopleCountDirty = true;

    public PeopleManager()
    {
    }

    /// <summary>
    /// Linear scan that keeps the closest free person, where "free" means IsAllocated is false. A
    /// person with no AICharacter is given a distance of 1E+08, so they are picked only if no
    /// spawned free person is nearer. Because the test is a strict less-than, the earlier list
    /// entry wins a tie. Returns null when everyone is allocated or the list is empty.
    /// </summary>
    public Person GetNearestNonAllocatedPerson(Vector3 pos)
    {
        Person person = null;
        float num = 0f;
        for (int num2 = 0; num2 < m_AllPeople.Count; num2++)
        {
            if (!m_AllPeople[num2].IsAllocated())
            {
                float num3 = 1E+08f;
                // A person with no AICharacter still gets a distance, so they are not skipped,
                // only pushed to the back.
                if (m_AllPeople[num2].m_AICharacter != null)
                {
                    num3 = (m_AllPeople[num2].m_AICharacter.transform.position - pos).magnitude;
                }
                // The null check lets the first free person be taken before num holds a real
                // distance.
                if (person == null || num3 < num)
                {
                    person = m_AllPeople[num2];
                    num = num3;
                }
            }
        }
        return person;
    }

    /// <summary>
    /// Returns the people actually allocated, which may be fewer than asked for. For example,
    /// asking for 3 with 2 free people yields a list of 2 and one warning. A count of zero or less,
    /// or a null building, returns an empty list and leaves the dirty flag unchanged.
    /// </summary>
    public List<Person> AllocatePeople(int number, Building building, Person.BuildingAllocationReason reason)
    {
        List<Person> list = new List<Person>();
        if (number <= 0 || building == null)
        {
            return list;
        }
        for (int num = 0; num < number; num++)
        {
            // The search runs again on every pass. The person chosen on the previous pass now has
            // a building, so IsAllocated excludes them, and nobody is picked twice.
            Person nearestNonAllocatedPerson = GetNearestNonAllocatedPerson(building.GetEntryPointPosition());
            if (nearestNonAllocatedPerson != null)
            {
                // Person.AllocateToBuilding does not mark the manager dirty itself, which is why
                // the flag is set below.
                nearestNonAllocatedPerson.AllocateToBuilding(building, reason);
                list.Add(nearestNonAllocatedPerson);
            }
            else
            {
                Jet.Debug.LogWarning("Could not allocate enough people");
            }
        }
        m_PeopleCountDirty = true;
        return list;
    }

    /// <summary>
    /// Looks up each entry again by Id, so only the person held in this manager's list is cleared.
    /// An id with no match is logged and skipped, and the rest of the list is still processed.
    /// </summary>
    public void DeAllocatePeople(List<Person> people)
    {
        for (int num = 0; num < people.Count; num++)
        {
            Person personById = GetPersonById(people[num].Id);
            if (personById == null)
            {
                Jet.Debug.LogError("Could not deallocate person {0} as they do not exist!");
            }
            else
            {
                personById.DeAllocate();
            }
        }
        m_PeopleCountDirty = true;
    }

    /// <summary>
    /// Returns the first person with a matching id, or null. The search is linear, so its cost
    /// grows with the population size.
    /// </summary>
    public Person GetPersonById(int id)
    {
        for (int num = 0; num < m_AllPeople.Count; num++)
        {
            if (m_AllPeople[num].Id == id)
            {
                return m_AllPeople[num];
            }
        }
        return null;
    }

    public int GetPopulationCount()
    {
        return m_AllPeople.Count;
    }

    /// <summary>
    /// Recounts only when the dirty flag is set. A person counts as free when they have no building
    /// and carry no resource, following IsAllocated.
    /// </summary>
    public int GetAvailablePeopleCount()
    {
        if (m_PeopleCountDirty)
        {
            m_PeopleAvailable = 0;
            for (int num = 0; num < m_AllPeople.Count; num++)
            {
                if (!m_AllPeople[num].IsAllocated())
                {
                    m_PeopleAvailable++;
                }
            }
        }
        return m_PeopleAvailable;
    }

    /// <summary>
    /// Both ratios divide by the total population, so they are only meaningful while the list is
    /// non-empty.
    /// </summary>
    public float GetAvailablePeopleRatio()
    {
        return GetAvailablePeopleCount() / (float)GetPopulationCount();
    }

    /// <summary>
    /// Allocated is total minus free. For example, with 10 people and 4 free this returns 6 / 10 =
    /// 0.6.
    /// </summary>
    public float GetAllocatedPeopleRatio()
    {
        return (GetPopulationCount() - GetAvailablePeopleCount()) / (float)GetPopulationCount();
    }

    /// <summary>
    /// Appends count new people with consecutive ids taken from m_AutoIncrementIndex. A count of
    /// zero or less adds nobody. The purchased flag is passed as introduceAsNewPerson, so those
    /// people start unrevealed in both the shelter menu and the game.
    /// </summary>
    public void CreatePeople(int count, bool purchacedPerson = false)
    {
        for (int i = 0; i < count; i++)
        {
            m_AllPeople.Add(new Person(m_AutoIncrementIndex++, purchacedPerson));
        }
    }

    public void SetPopCap(int pop)
    {
        m_PopCap = pop;
    }

    public int GetPopCap()
    {
        return m_PopCap;
    }

    /// <summary>
    /// Two plain keys are written as given, and the rest go through SaveGameFormat.GetOptimisedID.
    /// DeSerialize must read each key the same way: the plain indexer for the first kind and
    /// SaveGameFormat.GetProperty for the second.
    /// </summary>
    public virtual void Serialize(ref JObject data)
    {
        JArray peopleArray = new JArray();
        for (int i = 0; i < m_AllPeople.Count; i++)
        {
            JObject jObject2 = new JObject();
            m_AllPeople[i].Serialize(ref jObject2);
            peopleArray.Add(jObject2);
        }
        data["NumNamesIDsUsed"] = m_NumPeopleNamed;
        // The CharacterDatabase assignment index is saved with the people, so the same position is
        // restored on load.
        data["CharacterAssignmentIndex"] = Singleton<CharacterDatabase>.Instance().CharacterAssignmentIndex;
        data[SaveGameFormat.GetOptimisedID("People")] = peopleArray;
        data[SaveGameFormat.GetOptimisedID("PeopleIndex")] = m_AutoIncrementIndex;
        data[SaveGameFormat.GetOptimisedID("GameDayOfLastPopulationIncrease")] = m_GameDayOfLastPopulationIncrease;
        data[SaveGameFormat.GetOptimisedID("GameDayOfLastPopulationDecrease")] = m_GameDayOfLastPopulationDecrease;
        data[SaveGameFormat.GetOptimisedID("CurrentPoplationSeason")] = m_CurrentPoplationSeason;
        data[SaveGameFormat.GetOptimisedID("NumPopulationIncreasesThisSeason")] = m_NumPopulationIncreasesThisSeason;
        data[SaveGameFormat.GetOptimisedID("NumPopulationDecreasesThisSeason")] = m_NumPopulationDecreasesThisSeason;
    }

    /// <summary>
    /// The season and day fields are reset to their defaults before reading, so an older save
    /// without those keys still gives a defined state. Loaded people are appended to whatever the
    /// list already holds. If no "NumNamesIDsUsed" key is found, m_NumPeopleNamed keeps its current
    /// value.
    /// </summary>
    public virtual void DeSerialize(JToken data)
    {
        m_GameDayOfLastPopulationIncrease = -1;
        m_GameDayOfLastPopulationDecrease = -1;
        m_CurrentPoplationSeason = -1;
        m_NumPopulationIncreasesThisSeason = 0;
        m_NumPopulationDecreasesThisSeason = 0;
        if (data != null)
        {
            if (data["NumNamesIDsUsed"] != null)
            {
                m_NumPeopleNamed = (int)data["NumNamesIDsUsed"];
            }
            if (data["CharacterAssignmentIndex"] != null)
            {
                Singleton<CharacterDatabase>.Instance().CharacterAssignmentIndex = (int)data["CharacterAssignmentIndex"];
            }
            // The index and season keys are read only when a People array is present. Without it,
            // they keep the defaults set above.
            JArray jArray = SaveGameFormat.GetProperty(data, "People") as JArray;
            if (jArray != null)
            {
                for (int i = 0; i < jArray.Count; i++)
                {
                    // The parameterless constructor leaves the id at -1 until Person.DeSerialize
                    // overwrites it. m_RevealedInGame is not in the save, so loaded people keep
                    // its default of true.
                    Person person = new Person();
                    person.DeSerialize(jArray[i]);
                    m_AllPeople.Add(person);
                }
                if (SaveGameFormat.GetProperty(data, "PeopleIndex") != null)
                {
                    m_AutoIncrementIndex = (int)SaveGameFormat.GetProperty(data, "PeopleIndex");
                }
                if (SaveGameFormat.GetProperty(data, "GameDayOfLastPopulationIncrease") != null)
                {
                    m_GameDayOfLastPopulationIncrease = (int)SaveGameFormat.GetProperty(data, "GameDayOfLastPopulationIncrease");
                }
                if (SaveGameFormat.GetProperty(data, "GameDayOfLastPopulationDecrease") != null)
                {
                    m_GameDayOfLastPopulationDecrease = (int)SaveGameFormat.GetProperty(data, "GameDayOfLastPopulationDecrease");
                }
                if (SaveGameFormat.GetProperty(data, "CurrentPoplationSeason") != null)
                {
                    m_CurrentPoplationSeason = (int)SaveGameFormat.GetProperty(data, "CurrentPoplationSeason");
                }
                if (SaveGameFormat.GetProperty(data, "NumPopulationIncreasesThisSeason") != null)
                {
                    m_NumPopulationIncreasesThisSeason = (int)SaveGameFormat.GetProperty(data, "NumPopulationIncreasesThisSeason");
                }
                if (SaveGameFormat.GetProperty(data, "NumPopulationDecreasesThisSeason") != null)
                {
                    m_NumPopulationDecreasesThisSeason = (int)SaveGameFormat.GetProperty(data, "NumPopulationDecreasesThisSeason");
                }
            }
        }
        // Enforces a floor of five people after any load. For example, a save holding 3 people
        // gets 2 new ones, with ids continuing from the restored PeopleIndex.
        if (m_AllPeople.Count < 5)
        {
            int num = 5 - m_AllPeople.Count;
            Jet.Debug.LogWarning("Population too low! Adding " + num);
            CreatePeople(num);
        }
    }

    /// <summary>
    /// Clears everything and seeds five fresh people, with ids continuing from
    /// m_AutoIncrementIndex, which Unload does not reset.
    /// </summary>
    public void Reset()
    {
        Unload();
        CreatePeople(5);
    }

    /// <summary>
    /// Returns the live list rather than a copy. Callers that add or remove entries change the
    /// manager's state directly, without setting the dirty flag.
    /// </summary>
    public List<Person> GetAllPeople()
    {
        return m_AllPeople;
    }

    /// <summary>
    /// Resets the name counter and empties the list. The id counter and season fields are left
    /// untouched.
    /// </summary>
    public void Unload()
    {
        m_NumPeopleNamed = 0;
        m_AllPeople.Clear();
    }

    /// <summary>
    /// Hands out pending people rewards only while the HUD, Casino or GetPeople menu is current,
    /// with no popup, build menu or menu change in progress. Otherwise the rewards stay pending for
    /// a later call. All pending rewards go through one TriggerPopulationIncrease. For example, 3
    /// rewards create 3 people, show one popup and add one to the season's increase count. The pop
    /// cap is not checked here.
    /// </summary>
    public void ProcessUnclaimedPeople()
    {
        if (MenuRoot.Instance().GetCurrentMenuName() != "HUD" && MenuRoot.Instance().GetCurrentMenuName() != "Casino" && MenuRoot.Instance().GetCurrentMenuName() != "GetPeople")
        {
            return;
        }
        if (MenuRoot.Instance().IsPopupShown())
        {
            return;
        }
        if (MenuLayerHUDBuildMenu.IsOpen())
        {
            return;
        }
        if (MenuRoot.Instance().IsChangingMenu())
        {
            return;
        }
        int unclaimedPeopleRewards = Singleton<Economy>.Instance().UnclaimedPeopleRewards;
        if (unclaimedPeopleRewards > 0)
        {
            TriggerPopulationIncrease(unclaimedPeopleRewards);
            // The reward count is zeroed only after the people are created, so a skipped call
            // leaves the rewards in place.
            Singleton<Economy>.Instance().UnclaimedPeopleRewards = 0;
        }
    }

    /// <summary>
    /// Returns a short reason string when the HUD is not in a settled state. Otherwise it evaluates
    /// the conditions for growth and for decline, and returns a multi-line report when
    /// processDebugString is true, or null when it is false.
    /// </summary>
    public string ProcessPopulationAdjustment(bool processDebugString)
    {
        if (MenuRoot.Instance().GetCurrentMenuName() != "HUD")
        {
            return "must be on hud";
        }
        if (MenuRoot.Instance().IsPopupShown())
        {
            return "close popups first";
        }
        if (MenuLayerHUDBuildMenu.IsOpen())
        {
            return "close build menu first";
        }
        if (MenuRoot.Instance().IsChangingMenu())
        {
            return "is changing menu";
        }
        // Runs whether or not a report is requested. Crossing into a new season zeroes both
        // per-season counters.
        if (m_CurrentPoplationSeason != (int)Singleton<WeatherManager>.Instance().GetCurrentSeason())
        {
            m_CurrentPoplationSeason = (int)Singleton<WeatherManager>.Instance().GetCurrentSeason();
            m_NumPopulationIncreasesThisSeason = 0;
            m_NumPopulationDecreasesThisSeason = 0;
        }
        float wellBeing = Singleton<StatsManager>.Instance().GetWellBeing();
        float minWellBeingToIncrease = SettingsDatabase.Instance().GetFloatSetting("POPULATION_INCREASE_MIN_WELLBEING");
        float maxIncreasesPerSeason = SettingsDatabase.Instance().GetFloatSetting("MAX_INCREASES_PER_SEASON");
        float minFreePeopleToIncrease = SettingsDatabase.Instance().GetIntSetting("POPULATION_INCREASE_MIN_FREE_PEOPLE");
        bool wellBeingHighEnough = wellBeing >= minWellBeingToIncrease;
        // Uses the value stored by SetPopCap. With a cap of 0, this is never true.
        bool populationHasSpace = GetPopulationCount() < GetPopCap();
        bool noIncreaseToday = m_GameDayOfLastPopulationIncrease != PlayerProfile.Instance().GetGameDay();
        bool increasesLeftThisSeason = maxIncreasesPerSeason > m_NumPopulationIncreasesThisSeason;
        // These four flags read this-session stats, each true once its counter is above zero.
        bool craftFinishedThisSession = Singleton<StatsManager>.Instance().GetThisSesssionStat("CraftComplete") > 0f;
        bool waterFetchedThisSession = Singleton<StatsManager>.Instance().GetThisSesssionResourceCollectedStat("Water") > 0f;
        bool repairStartedThisSession = Singleton<StatsManager>.Instance().GetThisSesssionStat("StartRepair") > 0f;
        bool questCompletedThisSession = Singleton<StatsManager>.Instance().GetThisSesssionStat("QuestComplete") > 0f;
        bool enoughFreePeople = GetAvailablePeopleCount() >= minFreePeopleToIncrease;
        int minPeopleToDecrease = SettingsDatabase.Instance().GetIntSetting("POPULATION_DECREASE_MIN_PEOPLE");
        int minDaysWithoutQuests = SettingsDatabase.Instance().GetIntSetting("MIN_DAYS_WITHOUT_QUESTS");
        int maxDecreasesPerSeason = SettingsDatabase.Instance().GetIntSetting("MAX_DECREASES_PER_SEASON");
        float maxWellBeingToDecrease = SettingsDatabase.Instance().GetIntSetting("POPULATION_DECREASE_MAX_WELLBEING");
        int daysSinceLastQuestCompleted = QuestManager.Instance().GetDaysSinceLastQuestCompleted();
        bool wellBeingLowEnough = wellBeing < maxWellBeingToDecrease;
        bool populationAboveMin = GetPopulationCount() > minPeopleToDecrease;
        bool noDecreaseToday = m_GameDayOfLastPopulationDecrease != PlayerProfile.Instance().GetGameDay();
        // Uses the cached free count, so it reflects whatever the dirty flag last allowed.
        bool someoneIdle = GetAvailablePeopleCount() > 0;
        bool decreasesLeftThisSeason = maxDecreasesPerSeason > m_NumPopulationDecreasesThisSeason;
        // Strictly greater. For example, with a minimum of 3 days, a value of 3 gives false and 4
        // gives true.
        bool noQuestForDays = daysSinceLastQuestCompleted > minDaysWithoutQuests;
        if (processDebugString)
        {
            string text= "Population UP:";
            text = text + "\n Wellbeing " + wellBeing + " >= " + minWellBeingToIncrease + " : " + wellBeingHighEnough;
            text = text + "\n Population Space:" + populationHasSpace;
            text = text + "\n No increases today:" + noIncreaseToday;
            text = text + "\n" + m_NumPopulationIncreasesThisSeason + " < " + maxIncreasesPerSeason + " pop increases this season:" + increasesLeftThisSeason;
            text = text + "\n Finished a craft this session:" + craftFinishedThisSession;
            text = text + "\n Finished a water fetch this session:" + waterFetchedThisSession;
            text = text + "\n Started a repair this session:" + repairStartedThisSession;
            text = text + "\n completed a quest this session:" + questCompletedThisSession;
            text = text + "\n" + GetAvailablePeopleCount() + " >= " + minFreePeopleToIncrease + " free people:" + enoughFreePeople;
            text += "\nPopulation DOWN:";
            text = text + "\n Wellbeing " + wellBeing + " < " + maxWellBeingToDecrease + " : " + wellBeingLowEnough;
            text = text + "\n Population >:" + minPeopleToDecrease + ":" + populationAboveMin;
            text = text + "\n No deaths today:" + noDecreaseToday;
            text = text + "\n Someone idle:" + someoneIdle;
            text = text + "\n" + m_NumPopulationDecreasesThisSeason + " < " + maxDecreasesPerSeason + " pop decreases this season:" + decreasesLeftThisSeason;
            text = text + "\n" + daysSinceLastQuestCompleted + " Days since a quest >:" + minDaysWithoutQuests + ":" + noQuestForDays;
            return text;
        }
        return null;
    }

    /// <summary>
    /// Records today as the last increase day and adds one to the season counter, whatever
    /// numPeople is. The new people are created as purchased, so they start unrevealed. A
    /// well-being event fires whether or not the popup is shown.
    /// </summary>
    public void TriggerPopulationIncrease(int numPeople = 1, bool showPopup = true)
    {
        m_GameDayOfLastPopulationIncrease = PlayerProfile.Instance().GetGameDay();
        m_NumPopulationIncreasesThisSeason++;
        CreatePeople(numPeople, purchacedPerson: true);
        if (showPopup)
        {
            MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
            popupData.m_Title = "PopulationIncreasePopupTitle";
            // A single person uses a fixed body key. Several people use a format phrase filled
            // with the count. If that phrase lookup returns null, the message is left unset.
            if (numPeople == 1)
            {
                popupData.m_Message = "PopulationIncreasePopupBody";
            }
            else
            {
                string phraseFromDefultDictionary = DictionaryManager.GetPhraseFromDefultDictionary("PopulationIncreasePopupBodyMultiple");
                if (phraseFromDefultDictionary != null)
                {
                    popupData.m_Message = string.Format(phraseFromDefultDictionary, numPeople);
                }
            }
            popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
            popupData.m_HasDimissButton = false;
            MenuLayerGenericPopup.QueuePopup(popupData);
        }
        Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.ePopulationIncrease);
    }

    /// <summary>
    /// The day, the season counter, the popup and the well-being event all apply only when
    /// DespawnIdlePerson actually removed someone.
    /// </summary>
    public void TriggerPopulationDecrease()
    {
        if (DespawnIdlePerson())
        {
            m_GameDayOfLastPopulationDecrease = PlayerProfile.Instance().GetGameDay();
            m_NumPopulationDecreasesThisSeason++;
            MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
            popupData.m_Title = "PopulationDecreasePopupTitle";
            popupData.m_Message = "PopulationDecreasePopupBody";
            popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
            popupData.m_HasDimissButton = false;
            MenuLayerGenericPopup.QueuePopup(popupData);
            Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.ePopulationDecrease);
        }
    }

    /// <summary>
    /// Removes the first person in list order who has no building, which can include someone
    /// carrying a resource. The person is marked dead before removal, so code still holding that
    /// Person can tell through IsDead. At most one person is removed per call. Returns false when
    /// every person has a building.
    /// </summary>
    public bool DespawnIdlePerson()
    {
        for (int i = 0; i < m_AllPeople.Count; i++)
        {
            if (m_AllPeople[i].GetAllocatedBuilding() == null)
            {
                m_AllPeople[i].m_IsDead = true;
                m_AllPeople.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    public void DBGSpawnPerson()
    {
        TriggerPopulationIncrease();
    }

    public void DBGKillIdlePerson()
    {
        DespawnIdlePerson();
    }


    /// <summary>
    /// Walks from the end of the list, where the newest people sit, and skips lastUsedPerson,
    /// anyone without an AICharacter and anyone inside a building. An unrevealed person is returned
    /// at once, wherever they are. A revealed person must project into the middle 60% of the camera
    /// viewport. For example, a viewport point of (0.5, 0.9) is rejected and (0.5, 0.5) is
    /// accepted.
    /// </summary>
    public Person GetMessageBubblePerson(Person lastUsedPerson)
    {
        if (m_AllPeople.Count <= 0)
        {
            return null;
        }
        for (int num = m_AllPeople.Count - 1; num >= 0; num--)
        {
            if (m_AllPeople[num] != lastUsedPerson && m_AllPeople[num].m_AICharacter != null && !m_AllPeople[num].m_AICharacter.IsInsideBuilding())
            {
                if (!m_AllPeople[num].m_RevealedInGame)
                {
                    return m_AllPeople[num];
                }
                Vector3 position = m_AllPeople[num].m_AICharacter.transform.position;
                Vector3 vector = CameraController.GetInstance().GetCamera().WorldToViewportPoint(position);
                if (vector.x > 0.2f && vector.x < 0.8f && vector.y > 0.2f && vector.y < 0.8f)
                {
                    return m_AllPeople[num];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Called by Person's carry setters, because carrying changes IsAllocated without going through
    /// AllocatePeople.
    /// </summary>
    public void DirtyPeopleAllocation()
    {
        m_PeopleCountDirty = true;
    }

    /// <summary>
    /// Joins the localised "Person" phrase with the number. For example, id 7 becomes that phrase
    /// followed by " 7".
    /// </summary>
    public string GenerateName(int id)
    {
        return DictionaryManager.GetPhraseFromDefultDictionary("Person") + " " + id;
    }

    /// <summary>
    /// Pre-increment, so the counter is advanced before the value is returned.
    /// </summary>
    public int GetNextNameID()
    {
        return ++m_NumPeopleNamed;
    }

    /// <summary>
    /// One settler. A settler holds an id, an optional building assignment with its reason, an
    /// optional carried resource, naming data and reveal flags. Being allocated means either having
    /// a building or carrying a resource.
    /// </summary>
    public class Person
    {
        public bool m_IsDead;
        private int m_Id;
        private Building m_AllocatedBuilding;
        private BuildingAllocationReason m_AllocationReason;
        public AICharacter m_AICharacter;
        private int m_CarryingResourceAmount;
        /// <summary>
        /// -1 until an id is assigned or loaded. Name uses it when no explicit name is set.
        /// </summary>
        private int m_AutoNameId = -1;
        private string m_CarryingResourceID = string.Empty;
        private string m_CharacterAssetID = string.Empty;
        private string m_Name = string.Empty;
        private string m_PeopleStatusMessage = string.Empty;
        /// <summary>
        /// Key built from the source building and game time; it is not saved, so it is null after a
        /// load.
        /// </summary>
        private string m_CarryingResourceFromBuilding;
        public bool m_RevealedOnShelterMenu = true;
        public bool m_RevealedInGame = true;

        public enum BuildingAllocationReason
        {
            eNone,
            eCrafting,
            eHarvesting,
            eRepair,
            eRemoveBuilding,
            eBuildOrUpgrade,
            eScavenge
        }

        public Person() { this.m_Id = -1; } 
            
        public Person(int id) { this.m_Id = id; } 

        /// <summary>
        /// A person introduced as new starts hidden in both the shelter menu and the game.
        /// GetMessageBubblePerson prefers such people.
        /// </summary>
        public Person(int id, bool introduceAsNewPerson) { this.m_Id = id; this.m_RevealedOnShelterMenu = !introduceAsNewPerson; this.m_RevealedInGame = !introduceAsNewPerson; } 

        public int Id
        {
            get { return m_Id; } 
            set { m_Id = value; }
        }

        public int AutoNameId
        {
            get { return m_AutoNameId;  } 
            set { m_AutoNameId = value; }
        }

        public BuildingAllocationReason GetBuildingAllocationReason() { return m_AllocationReason;  }

        /// <summary>
        /// Builds "location : action". The location is the building's phrase, or the CampFire
        /// phrase when there is no building or the phrase is empty. A carried resource with a known
        /// phrase overrides both parts: the location becomes Store and the action becomes the
        /// formatted carrying text. Otherwise the building's current action name is used,
        /// translated when a phrase exists and raw when not. With no action at all, one of ten idle
        /// phrases is picked.
        /// </summary>
        public string GetStatusText()
        {
            string text = string.Empty;
            if (m_AllocatedBuilding != null)
            {
                text = DictionaryManager.GetPhraseFromDefultDictionary(m_AllocatedBuilding.GetDatabaseID());
            }
            if (string.IsNullOrEmpty(text))
            {
                text = DictionaryManager.GetPhraseFromDefultDictionary("CampFire");
            }
            string text2 = string.Empty;
            if (m_CarryingResourceAmount > 0)
            {
                string phraseFromDefultDictionary = DictionaryManager.GetPhraseFromDefultDictionary(m_CarryingResourceID);
                if (!string.IsNullOrEmpty(phraseFromDefultDictionary))
                {
                    text2 = DictionaryManager.GetPhraseFromDefultDictionary("CarryingResource");
                    text2 = string.Format(text2, phraseFromDefultDictionary);
                    text = DictionaryManager.GetPhraseFromDefultDictionary("Store");
                }
            }
            if (m_AllocatedBuilding != null && string.IsNullOrEmpty(text2))
            {
                string currentActionName = m_AllocatedBuilding.GetCurrentActionName(this);
                text2 = DictionaryManager.GetPhraseFromDefultDictionary(currentActionName);
                if (string.IsNullOrEmpty(text2))
                {
                    text2 = currentActionName;
                }
            }
            if (string.IsNullOrEmpty(text2))
            {
                // The integer Range excludes its upper bound, so the index is 0 to 9.
                int index = UnityEngine.Random.Range(0, 10);
                text2 = DictionaryManager.GetPhraseFromDefultDictionary("IdleStatus" + index);
            }
            return text + " : " + text2;
        }

        /// <summary>
        /// The order of checks sets priority: a carried resource's icon first, then the building's
        /// action icon, then a fixed fire icon for an idle person.
        /// </summary>
        public string GetActionIcon()
        {
            if (m_CarryingResourceAmount > 0)
            {
                return Singleton<Economy>.Instance().GetHUDresourceIconPath(m_CarryingResourceID);
            }
            if (m_AllocatedBuilding != null)
            {
                return m_AllocatedBuilding.GetCurrentActionIcon(this);
            }
            return "FireIcon.png";
        }

        /// <summary>
        /// Only sets the fields. Going through AllocatePeople also marks the manager's count dirty.
        /// </summary>
        public void AllocateToBuilding(Building building, BuildingAllocationReason reason)
        {
            m_AllocatedBuilding = building;
            m_AllocationReason = reason;
        }

        /// <summary>
        /// Clears the building and reason, and takes the character out of the building state when
        /// it is spawned. A carried resource is left as is, so the person may still count as
        /// allocated.
        /// </summary>
        public void DeAllocate()
        {
            m_AllocationReason = BuildingAllocationReason.eNone;
            m_AllocatedBuilding = null;
            if (m_AICharacter != null)
            {
                m_AICharacter.SetInsideBuilding(false);
            }
        }

        public Building GetAllocatedBuilding() { return m_AllocatedBuilding;  }

        /// <summary>
        /// A person carrying a resource counts as allocated even with no building, so they are not
        /// picked as free.
        /// </summary>
        public bool IsAllocated() { return m_AllocatedBuilding != null || IsCarryingResource();  }

        public bool IsAtAllocatedBuilding()
        {
            if (m_AllocatedBuilding == null)
            {
                return false;
            }
            if (m_AICharacter == null)
            {
                return false;
            }
            return m_AllocatedBuilding.IsCharacterAtBuilding(m_AICharacter);
        }

        /// <summary>
        /// The source key joins the building's database ID, the string form of its save position
        /// and game time divided by ten. The manager is then reached through GameWorld, so that
        /// instance must exist, including when this is called during DeSerialize.
        /// </summary>
        public void SetCarryingResource(string id, int amount, Building fromBuilding)
        {
            m_CarryingResourceID = id;
            m_CarryingResourceAmount = amount;
            if (fromBuilding != null)
            {
                Vector3 savePos = fromBuilding.GetSavePos();
                m_CarryingResourceFromBuilding = fromBuilding.GetDatabaseID() + savePos + PlayerProfile.Instance().GetGameTime() / 10;
            }
            else
            {
                m_CarryingResourceFromBuilding = null;
            }
            GameWorld.GetInstance().GetPeopleManager().DirtyPeopleAllocation();
        }

        public void ClearCarryingResource() 
        { 
            m_CarryingResourceID = string.Empty;
            m_CarryingResourceAmount = 0;
            m_CarryingResourceFromBuilding = null;
            GameWorld.GetInstance().GetPeopleManager().DirtyPeopleAllocation();
        }

        public string GetCarryingResourceID() { return m_CarryingResourceID; } 

        public int GetCarryingResourceAmount() { return m_CarryingResourceAmount; } 

        public string GetCarryingFromBuilding() { return m_CarryingResourceFromBuilding; } 

        /// <summary>
        /// Both parts are required. An amount with an empty id, or an id with a zero amount, does
        /// not count as carrying.
        /// </summary>
        public bool IsCarryingResource() { return m_CarryingResourceAmount > 0 && m_CarryingResourceID != string.Empty; } 

        /// <summary>
        /// The stored name is written as it is. A generated name is not saved, only AutoNameId, so
        /// it is rebuilt on load. m_RevealedInGame and the carry source are not written. The carry
        /// keys appear only while IsCarryingResource is true.
        /// </summary>
        public virtual void Serialize(ref JObject data)
        {
            data["ID"] = m_Id;
            data["CharName"] = m_Name;
            data["AutoNameId"] = m_AutoNameId;
            data["CharacterAssetID"] = m_CharacterAssetID;
            data["m_RevealedOnShelterMenu"] = m_RevealedOnShelterMenu;
            if (IsCarryingResource())
            {
                data[SaveGameFormat.GetOptimisedID("ResourceID")] = m_CarryingResourceID;
                data[SaveGameFormat.GetOptimisedID("ResourceCount")] = m_CarryingResourceAmount;
            }
        }

        /// <summary>
        /// ID is read without a presence check, unlike the other keys, which are optional. A
        /// restored carry has no source building, so GetCarryingFromBuilding returns null after a
        /// load.
        /// </summary>
        public virtual void DeSerialize(JToken data)
        {
            m_Id = (int)data["ID"];
            if (data["CharName"] != null)
            {
                m_Name = (string)data["CharName"];
            }
            if (data["CharacterAssetID"] != null)
            {
                m_CharacterAssetID = (string)data["CharacterAssetID"];
            }
            if (data["AutoNameId"] != null)
            {
                m_AutoNameId = (int)data["AutoNameId"];
            }
            if (data["m_RevealedOnShelterMenu"] != null)
            {
                m_RevealedOnShelterMenu = (bool)data["m_RevealedOnShelterMenu"];
            }
            JToken property = SaveGameFormat.GetProperty(data, "ResourceID");
            JToken property2 = SaveGameFormat.GetProperty(data, "ResourceCount");
            // Both keys must be present before the carry is restored through SetCarryingResource,
            // which also marks the manager dirty.
            if (property2 != null && property != null)
            {
                SetCarryingResource(property.ToString(), (int)property2, null);
            }
        }

        public string GetCharacterType()
        {
            return "CharacterA";
        }

        public bool IsDead() { return m_IsDead; } 

        public AICharacter GetAICharacter() { return m_AICharacter; }

        public string CharacterAssetID
        {
            get { return m_CharacterAssetID; } 
            set { m_CharacterAssetID = value; }
        }

        /// <summary>
        /// An explicit name wins. Otherwise the name is generated from AutoNameId, so with the
        /// default of -1 it is the "Person" phrase followed by " -1".
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(m_Name))
                {
                    return m_Name;
                }
                return GameWorld.GetInstance().GetPeopleManager().GenerateName(AutoNameId);
            }
            set { m_Name = value; }
        }

        public string PeopleStatusMessage
        {
            get { return m_PeopleStatusMessage; } 
            set { m_PeopleStatusMessage = value; }
        }
    }
}
