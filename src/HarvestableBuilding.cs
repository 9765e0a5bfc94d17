/*
 * Runs a timed harvest on a building. A context button stores the chosen action and opens the
 * "Harvest" menu. StartHarvesting then fixes the action, the season, the worker list and a
 * duration lengthened by the damage penalty. Update adds game-time deltas to the elapsed time,
 * pausing during campfire gathering or until a worker reaches the building. It also swaps staged
 * crop models by progress and finishes the harvest once elapsed reaches the duration.
 * FinishHarvesting damages the building, records stats and splits the yield among the workers to
 * carry, while CancelHarvesting only releases them; Serialize and DeSerialize persist the same
 * harvest fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json.Linq;
using Jet;

public class HarvestableBuilding : Building
{
    protected GameObject m_CropAsset;
    protected CropAssetsDatabase.CropAssetData m_CropAssetData;
    /// <summary>
    /// -1 means no crop model is loaded, 1 to 3 name the shown stage, and 0 is stored while
    /// progress is under a quarter.
    /// </summary>
    protected int m_CurrentCropAssetStage = -1;

    /// <summary>
    /// Action id picked from a context button; StartHarvesting reads it and then clears it.
    /// </summary>
    protected string m_DesiredHarvestAction = string.Empty;
    /// <summary>
    /// Season captured at start so resource, tool and icon lookups stay fixed if the season changes
    /// mid-harvest; eUnknown when no harvest is set.
    /// </summary>
    protected WeatherManager.Season m_SeasonHarvestActionStarted = WeatherManager.Season.eUnknown;
    private string m_ContextClaimId = string.Empty;

    /// <summary>
    /// Non-null from StartHarvesting until FinishHarvesting or CancelHarvesting, including the
    /// complete-but-unfinished state.
    /// </summary>
    protected HarvestAction m_HarvestAction;
    protected int m_HarvestTimeToComplete;
    protected int m_HarvestTimeElapsed;
    /// <summary>
    /// Game time of the previous Update, used to get the delta added to m_HarvestTimeElapsed.
    /// </summary>
    protected int m_HarvestTimeLastUpdated;
    /// <summary>
    /// Amount of the yield already handed out, subtracted from the total when showing or
    /// distributing what remains.
    /// </summary>
    protected int m_HarvestClaimed;
    protected List<PeopleManager.Person> m_HarvestWorkers = new List<PeopleManager.Person>();
    /// <summary>
    /// StartHarvesting clears this so no time accrues until a worker is at the building or a gap
    /// over 30 game-time units passes.
    /// </summary>
    protected bool m_AWorkerHasArrived = true;
    public override bool UseOffsetCameraWhenSelected() { return false; }

    /// <summary>
    /// Adds nothing while the building is still under construction or has no economy data;
    /// otherwise offers Cancel while harvesting, or one button per filtered action.
    /// </summary>
    protected override void AddContextButtons(ref List<ContextButton> buttons)
    {
        base.AddContextButtons(ref buttons);

        if(!IsNotBeingBuilt() || GetEconomyData() == null)
            return;

        if(IsHarvesting())
        {
            buttons.Add(new ContextButton("CancelHarvest", "Close.png", true, false, false));
        }
        else if(IsHarvestingAllowed() && QuestManager.Instance().GetElementVisibility(UIElement.eContext_Harvest))
        {
            List<HarvestAction> list = GetFilteredHarvestActions();

            for(int i = 0; i < list.Count; i++)
            {
                var action = list[i];

                var resId = action.GetResourceId(Singleton<WeatherManager>.Instance().GetCurrentSeason());
                var icon = Singleton<Economy>.Instance().GetHUDresourceIconPath(resId);

                // The icon uses this season's resource, while the title uses the
                // season-independent id.
                var buttonData = new ContextButton(action.ActionId, icon, false, false, true);
                buttonData.m_Title = action.GetResourceId(WeatherManager.Season.eUnknown);

                buttons.Add(buttonData);
            }
        }
    }

    protected virtual bool IsHarvestingAllowed()
    {
        return m_BuildState == BuildState.eBuildState_Idle;
    }

    /// <summary>
    /// Keeps actions unlocked at the current XP level, available this season and not soft-capped in
    /// the tech tree, then leaves one action per produced resource. The dictionary counts actions
    /// per resource so only resources with more than one candidate are pruned.
    /// </summary>
    protected virtual List<HarvestAction> GetFilteredHarvestActions()
    {
        var list = GetEconomyData().m_HarvestActions;
        var filteredlist = new List<HarvestAction>();
        var dict = new Dictionary<string, int>();

        for(int i = 0; i < list.Count; i++)
        {
            var action = list[i];
            if(Singleton<Economy>.Instance().XpLevelTruncated < action.UnlocksAtXpLevel) continue;
            if(!action.IsAvailableInSeason(Singleton<WeatherManager>.Instance().GetCurrentSeason())) continue;
            if(TechTree.Instance().IsTechSoftCapped(action.UnlocksAtXpLevel)) continue;

            filteredlist.Add(action);

            var resId = action.GetResourceId(Singleton<WeatherManager>.Instance().GetCurrentSeason());
            if(dict.ContainsKey(resId)) dict[resId]++;
            else dict.Add(resId, 1);            
        }

        foreach(var entry in dict)
        {
            if(entry.Value <= 1) continue;
            var otherlist = new List<HarvestAction>();
            var seasonResId = Singleton<WeatherManager>.Instance().GetCurrentSeason();
            for(int i = 0; i < filteredlist.Count; i++)
            {
                if(filteredlist[i].GetResourceId(seasonResId) == entry.Key)
                {
                    otherlist.Add(filteredlist[i]);
                }
            }

            // Ranks the candidates by yield for a fixed 5 workers, lowest first, so the backward
            // loop below visits the highest yield first.
            otherlist = otherlist.OrderBy(o => o.GetAmountOnComplete(5)).ToList();

            bool hasEnoughTool = false;
            // Keeps the highest-yield action whose tool is in stock and removes the rest; if no
            // tool is owned, only index 0 (the lowest yield) survives. Example: yields A 10, B 20,
            // C 30 with only B's tool owned: C is removed, B is kept, and A is removed. With no
            // tools owned, C and B are removed and A remains.
            for(int i = otherlist.Count - 1; i >= 0; i--)
            {
                if(!hasEnoughTool && Singleton<Economy>.Instance().GetResourceAmount(otherlist[i].GetToolId(seasonResId)) > 0)
                {
                    hasEnoughTool = true;
                    continue;
                }

                if(i > 0 || (i == 0 && hasEnoughTool == true))
                {
                    filteredlist.Remove(otherlist[i]);
                }
            }
        }

        return filteredlist;
    }

    /// <summary>
    /// Cancel is checked first; a destroyed building gets the repair menu instead of starting a
    /// harvest.
    /// </summary>
    public override void OnContextButton(ContextButton button)
    {
	    base.OnContextButton(button);

        if(button.m_ID == "CancelHarvest")
        {
            CancelHarvesting();

            Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eProductionCancelled);
        }
        else if(IsDestroyed())
        {
            ShowRepairMenu(true, string.Empty);
        }
        else if(GetEconomyData() != null)
        {
            var list = GetEconomyData().m_HarvestActions;

            for(int i = 0; i < list.Count; i++)
            {
                var action = list[i];
                if(button.m_ID == action.ActionId)
                {
                    // Stored for StartHarvesting, which the opened harvest menu leads to.
                    m_DesiredHarvestAction = button.m_ID;
                    MenuRoot.Instance().StartMenu("Harvest", false);
                }
            }
        }
    }

    protected override void ShowWhenSelected()
    {
        base.ShowWhenSelected();

        if(GetHealthBarPercent() < 1.0f && !IsBeingRepaired())
        {
            ShowRepairMenu(IsDestroyed(), string.Empty);
        }
    }

    /// <summary>
    /// Fields pick the animation from the tool of the season the harvest began in, either a scythe
    /// or else a spade; buildings whose database id contains "Rocks" use Interact_Build2.
    /// </summary>
    public override AnimationMappings.AnimationID GetAIInteractionAnimation(PeopleManager.Person person)
    {
        if(IsHarvesting())
        {
            if(m_BuildingType == "Field")
            {
                if(m_HarvestAction.GetToolId(m_SeasonHarvestActionStarted) == "Scythe")
                    return AnimationMappings.AnimationID.Interact_WithScythe;
                else
                    return AnimationMappings.AnimationID.Interact_WithSpade;
            }
            else if(m_DatabaseID.Contains("Rocks"))
            {
                return AnimationMappings.AnimationID.Interact_Build2;
            }

            return AnimationMappings.AnimationID.Interact;
        }

        return base.GetAIInteractionAnimation(person);
    }

    /// <summary>
    /// Fields send workers to a random point within ±30% of the grid size around the centre, e.g. a
    /// 4×4 grid gives offsets within ±1.2 on x and z.
    /// </summary>
    public override Vector3 GetLocationForAIToVisit()
    {
        if(m_BuildingType == "Field")
        {
            var pos = transform.position;
            float xBound, zBound;
            var gridSize = GetGridSize();
            xBound = gridSize.x * 0.3f;
            zBound = GetGridSize().y * 0.3f;

            return pos + new Vector3(UnityEngine.Random.Range(-xBound, xBound), 0f, UnityEngine.Random.Range(-zBound, zBound));
        }

        return base.GetLocationForAIToVisit();
    }

    protected override void Serialize(ref JObject data)
    {
        base.Serialize(ref data);

        // Harvest keys are written only while an action is set; DeSerialize reads the same keys.
        if(m_HarvestAction != null)
        {
            data["HAction"] = m_HarvestAction.ActionId;
            data["HClaimed"] = m_HarvestClaimed;
            data["HDuration"] = m_HarvestTimeToComplete;
            data["HElapsed"] = m_HarvestTimeElapsed;
            data["HUpdated"] = m_HarvestTimeLastUpdated;
            var ja = new JArray();
            for(int i = 0 ; i < m_HarvestWorkers.Count; i++)
            {
                ja.Add(m_HarvestWorkers[i].Id);
            }
            data["HWorkers"] = ja;
            data["SHAS"] = (int)m_SeasonHarvestActionStarted;
        }
    }

    public override void DeSerialize(JToken data)
    {  
        if(data == null) return;

        base.DeSerialize(data);

        if(data["HAction"] != null)
        {
            m_HarvestAction = HarvestDatabase.Instance().GetAction(data["HAction"].ToString());
            // Falls back to the current season for saves without "SHAS".
            m_SeasonHarvestActionStarted = Singleton<WeatherManager>.Instance().GetCurrentSeason();
            if(data["SHAS"] != null)     m_SeasonHarvestActionStarted = (WeatherManager.Season) ((int)data["SHAS"]);
            if(data["HDuration"] != null)m_HarvestTimeToComplete = (int) data["HDuration"];
            if(data["HElapsed"] != null) m_HarvestTimeElapsed = (int) data["HElapsed"];
            // The saved last-update time is restored, so the first Update's delta spans the gap to
            // the current game time, and a gap over 30 also marks a worker as arrived.
            if(data["HUpdated"] != null) m_HarvestTimeLastUpdated = (int) data["HUpdated"];
            if(data["HWorkers"] != null)
            {
                var ja = data["HWorkers"] as JArray;
                for(int i = 0; i < ja.Count; i++)
                {
                    // Workers are looked up by saved id and re-allocated to this building; ids
                    // with no matching person are dropped.
                    var p = GameWorld.GetInstance().GetPeopleManager().GetPersonById((int)ja[i]);
                    if(p != null)
                    {
                        p.AllocateToBuilding(this, PeopleManager.Person.BuildingAllocationReason.eHarvesting);
                        m_HarvestWorkers.Add(p);
                    }
                }
            }
            if(data["HClaimed"] != null) 
            {
                m_HarvestClaimed = (int) data["HClaimed"];
            }
        }
    }

    /// <summary>
    /// Schedules a local notification for when the harvest should end, adding 30 seconds when no
    /// worker has arrived yet. The tag includes the resource id.
    /// </summary>
    public override void OnQueueLocalNotifications(System.Object o)
    {
        base.OnQueueLocalNotifications(o);

        if(IsHarvesting() && GetHarvestTimeLeft() > 0)
        {
            var time = System.DateTime.Now + new System.TimeSpan(0,0,GetHarvestTimeLeft());

            if(!m_AWorkerHasArrived) time += new System.TimeSpan(0,0,30);

            var str = string.Format(Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("LNHarvest"), Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary(m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted)));

            PlayerProfile.Instance().GameNotifications.QueueLocalNotification(GameNotifications.Category.eCraft, time, str, "LNHarvest" + m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted));          
        }
    }

    public override void Update()
    {
        // Nothing runs until the world exists and is fully loaded, so time deltas are not consumed
        // during loading.
        if(GameWorld.GetInstance() == null)
            return;

        if(!GameWorld.GetInstance().IsFullyLoaded())
            return;

        base.Update();

        int gameTime = PlayerProfile.Instance().GetGameTime();
        int timeDiff = gameTime - m_HarvestTimeLastUpdated;
        
        // Stored every frame even when idle or paused, so paused time is dropped rather than added
        // later.
        m_HarvestTimeLastUpdated = gameTime;

        if(timeDiff > 30)
            m_AWorkerHasArrived = true;

        bool productionPaused = !IsProductionEnabled();

        // Campfire gathering pauses the harvest and resets arrival, so time only resumes once a
        // worker is back at the building.
        if(CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled())
        {
            productionPaused = true;
            m_AWorkerHasArrived = false;
        }
        else if(!m_AWorkerHasArrived)
        {
            // One worker at the building is enough to unpause.
            for(int i = 0 ; i < m_HarvestWorkers.Count; i++)
            {
                if(m_HarvestWorkers[i].IsAtAllocatedBuilding())
                {
                    m_AWorkerHasArrived = true;
                    break;
                }
            }
            if(!m_AWorkerHasArrived)
                productionPaused = true;
        }

        if(m_HarvestAction != null)
        {
            m_HarvestTimeElapsed += productionPaused ? 0 : timeDiff;

            // Cheat jumps past the duration; CompleteHarvest then clamps elapsed back to the
            // duration.
            if(GameCheats.SKIP_HARVEST_TIME)
                m_HarvestTimeElapsed = m_HarvestTimeToComplete + 1;

            UpdateCropAsset();
        }
        else
        {
            DestroyCropAsset();
        }

        // Completion is handled in the same frame that elapsed time reaches the duration.
        if(IsHarvestingComplete())
        {
            CompleteHarvest();
        }
    }

    /// <summary>
    /// Maps progress to a stage by quarters: for example, a ratio of 0.6 gives stage 2. Stage 0
    /// shows no model, and a model is only reloaded when the stage changes. At completion
    /// GetHarvestTimeRatio returns 1.0, so stage 3 is shown.
    /// </summary>
    public void UpdateCropAsset()
    {
        if(m_HarvestAction == null || m_RenderAsset == null)
            return;

        int timeLeft = GetHarvestTimeLeft();
        float ratio = GetHarvestTimeRatio();
        int currentStage = 0;

        if(ratio < 0.25f) currentStage = 0;
        else if(ratio < 0.50f) currentStage = 1;
        else if(ratio < 0.75f) currentStage = 2;
        else currentStage = 3;

        if(currentStage == 0)
        {
            DestroyCropAsset();
        }
        else if(m_CurrentCropAssetStage != currentStage)
        {
            DestroyCropAsset();

            string resource = m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted);

            // Lookup by building type, level and resource; when no data exists, the stage is still
            // recorded below, so the lookup is not repeated every frame.
            m_CropAssetData = CropAssetsDatabase.Instance().GetData(m_BuildingType, m_Level, resource);

            if(m_CropAssetData != null)
            {
                var asset = m_CropAssetData.m_CropAssetStage1;
                if(currentStage == 2) asset = m_CropAssetData.m_CropAssetStage2;
                else if(currentStage == 3) asset = m_CropAssetData.m_CropAssetStage3;

                // The prefab is placed at the building's position and parented to it, so
                // DestroyCropAsset can remove it as one object.
                GameObject prefab = Resources.Load("Prefabs/BuildingAssets/" + asset) as GameObject;
                if(prefab != null)
                {
                    m_CropAsset = GameObject.Instantiate(prefab) as GameObject;
                    m_CropAsset.transform.position = transform.position;
                    m_CropAsset.transform.parent = transform;
                }
            }
        }

        m_CurrentCropAssetStage = currentStage;
    }

    /// <summary>
    /// The fields are reset only when a model exists, so a stored stage of 0 survives a call with
    /// nothing loaded.
    /// </summary>
    public void DestroyCropAsset()
    {
        if(m_CropAsset != null)
        {
            GameObject.Destroy(m_CropAsset);
            m_CropAsset = null;
            m_CropAssetData = null;
            m_CurrentCropAssetStage = -1;
        }
    }

    /// <summary>
    /// Sets elapsed exactly to the duration, which also trims cheat overshoot, before paying out.
    /// The task menu and speed-up also pass this method as a callback to finish early.
    /// </summary>
    private void CompleteHarvest()
    {
        if(HarvestAction != null)
            m_HarvestTimeElapsed = m_HarvestTimeToComplete;

        FinishHarvesting();
    }

    /// <summary>
    /// For this building's harvest workers, uses the phrase "Action_Harvest" plus the resource id
    /// when it exists, otherwise formats "Action_Harvesting" with the resource's phrase.
    /// </summary>
    public override string GetCurrentActionName(PeopleManager.Person person)
    {
        if(m_HarvestWorkers.Contains(person))
        {
            var str = Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("Action_Harvest" + m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted));
            if(!string.IsNullOrEmpty(str)) return str;

            var h = Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("Action_Harvesting");
            var r = Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary(m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted));
            return string.Format(h, r);
        }

        return base.GetCurrentActionName(person);
    }

    /// <summary>
    /// Shows the tool icon when the action has a tool for that season, otherwise the resource icon.
    /// </summary>
    public override string GetCurrentActionIcon(PeopleManager.Person person)
    {
        if(m_HarvestWorkers.Contains(person))
        {
            var toolName = m_HarvestAction.GetToolId(m_SeasonHarvestActionStarted);
            if(!string.IsNullOrEmpty(toolName))
                return Jet.Singleton<Economy>.Instance().GetHUDresourceIconPath(toolName);
            
            return Jet.Singleton<Economy>.Instance().GetHUDresourceIconPath(m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted));
        }

        return base.GetCurrentActionIcon(person);
    }

    public override bool ShouldApplyProductionPenaltyWhenDamaged()
    {
        return true;
    }

    /// <summary>
    /// Consumes m_DesiredHarvestAction, so it must be set before this call. The duration is the
    /// action's time for this worker count plus the penalty share: for example, 100 with a ratio of
    /// 0.25 becomes 125. Claimed and elapsed are reset for the new run.
    /// </summary>
    public virtual void StartHarvesting(List<PeopleManager.Person> people)
    {
        m_HarvestAction = HarvestDatabase.Instance().GetAction(m_DesiredHarvestAction);
        m_SeasonHarvestActionStarted = Singleton<WeatherManager>.Instance().GetCurrentSeason();
        m_DesiredHarvestAction = string.Empty;
        m_HarvestClaimed = 0;
        m_HarvestTimeLastUpdated = PlayerProfile.Instance().GetGameTime();
        m_HarvestTimeToComplete = (int) m_HarvestAction.GetSecondsToComplete(people.Count);
        m_HarvestTimeToComplete += Mathf.RoundToInt(m_HarvestTimeToComplete * GetProductionTimePenaltyRatio());
        m_HarvestTimeElapsed = 0;
        // Keeps the caller's list object itself, so clearing it in FinishHarvesting or
        // CancelHarvesting also empties the caller's list.
        m_HarvestWorkers = people;
        m_AWorkerHasArrived = false;

        AnalyticsEvent harvestEvent = new AnalyticsEvent("harvestStarted");
        harvestEvent.SetParameter("itemName", m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted));
        harvestEvent.SetParameter("itemAmount", m_HarvestAction.GetAmountOnComplete(people.Count));
        harvestEvent.SetParameter("itemType", "harvest");
        harvestEvent.SetParameter("populationSent", people.Count);
        harvestEvent.SetParameter("resource1Name", m_HarvestAction.ConsumableId);
        harvestEvent.SetParameter("resource1Amount", m_HarvestAction.ConsumableAmount);
        harvestEvent.SetParameter("timeToComplete", m_HarvestTimeToComplete);
        harvestEvent.SetParameter("buildingName", GetDatabaseID());
        Jet.Singleton<Analytics>.Instance().RecordEvent(harvestEvent);

        SaveDataDirty();
    }

    /// <summary>
    /// Pays out the unclaimed yield, damages the building in proportion to the penalised duration
    /// (damagePerSec × seconds × (1 + penalty)), records stats, and hands the yield to the workers
    /// to carry. It then clears the action, the workers and the season. With no action, it only
    /// deallocates the workers.
    /// </summary>
    public virtual void FinishHarvesting()
    {
        if(m_HarvestWorkers == null)
        {
            Jet.Debug.LogError("m_HarvestWorkers = null?");
            m_HarvestWorkers = new List<PeopleManager.Person>();
        }

        var action = HarvestAction;

        if(action != null)
        {
            // Yield for the current worker count minus what was already claimed; adding it to
            // HarvestClaimed below makes the claimed total equal the full yield.
            int misc = (int) action.GetAmountOnComplete(m_HarvestWorkers.Count) - HarvestClaimed;

            float damagePerSec = SettingsDatabase.Instance().GetFloatSetting("HarvestBuildingDamagePerSecondOfUse");
            float production = GetProductionTimePenaltyRatio();
            float damage = damagePerSec * ((float)(action.GetSecondsToComplete(m_HarvestWorkers.Count) * (1f + production)));

            ApplyDamage(damage);

            string resId = action.GetResourceId(m_SeasonHarvestActionStarted);

            HarvestClaimed += misc;

            Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eItemHarvest);
            Singleton<StatsManager>.Instance().AddToStat(action.StatGroup, misc, this);
            Singleton<StatsManager>.Instance().AddToResourceCollectedStat(resId, misc, this);
            // Each worker carries an equal share, the last takes the remainder, and workers get
            // nothing once the yield runs out. Example: 10 items and 3 workers give 3, 3 and 4.
            // Two items and 3 workers give 1, 1 and 0. A yield of 0 or less gives nothing to
            // anyone.
            int assignAmount = 1;

            if(misc > m_HarvestWorkers.Count && m_HarvestWorkers.Count > 0)
            {
                assignAmount = misc / m_HarvestWorkers.Count;
            }

            int amountStillAvailable = misc;

            for(int i = 0; i < m_HarvestWorkers.Count; i++)
            { 
                m_HarvestWorkers[i].DeAllocate();

                if(i == m_HarvestWorkers.Count - 1 ||amountStillAvailable < assignAmount)
                {
                    assignAmount = amountStillAvailable;
                }

                if(assignAmount > 0)
                {
                    m_HarvestWorkers[i].SetCarryingResource(resId, assignAmount, this);
                    amountStillAvailable -= assignAmount;
                }
            }
        }

        else
        {
            Jet.Debug.LogError("null action ");

            if(m_HarvestWorkers != null)
            {
                for(int i = 0; i < m_HarvestWorkers.Count; i++)
                {
                    m_HarvestWorkers[i].DeAllocate();
                }
            }
        }

        // The event fires before the state is cleared.
        EventManager.Instance().TriggerEvent("hvstcmp", null);

        m_HarvestAction = null;
        m_HarvestWorkers.Clear();
        m_SeasonHarvestActionStarted = WeatherManager.Season.eUnknown;

        SaveDataDirty();
    }

    /// <summary>
    /// Releases the workers without any yield or damage; timers are left as they are, but with a
    /// null action IsHarvesting and IsHarvestingComplete both read false.
    /// </summary>
    private void CancelHarvesting()
    {
        for(int i = 0; i < m_HarvestWorkers.Count; i++)
        { 
            m_HarvestWorkers[i].DeAllocate();
        }

        m_HarvestAction = null;
        m_SeasonHarvestActionStarted = WeatherManager.Season.eUnknown;
        m_HarvestWorkers.Clear();

        SaveDataDirty();
    }

    /// <summary>
    /// The base bar takes precedence; otherwise fills by elapsed/duration clamped to 0–1 and shows
    /// the time left.
    /// </summary>
    public override bool SetProgressBar(MenuLayerHUDProgressIndicators.ProgressBar bar)
    {
        if(base.SetProgressBar(bar))
        {
            return true;
        }

        if(IsHarvesting())
        {
            int elapsed = m_HarvestTimeElapsed;
            int total = m_HarvestTimeToComplete;
            int left = m_HarvestTimeToComplete - m_HarvestTimeElapsed;
            var percent = Mathf.Clamp01(((float)elapsed) / ((float)total));

            bar.m_BarAnimationScaleNull.SetScale(new Vector4(percent, 1f, 1f, 1f));

            string res = m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted);

            // The icon is only reset when the resource differs from the one already shown.
            if(bar.m_CurrentIcon != res)
            {
                bar.m_CurrentIcon = res;
                Singleton<Economy>.Instance().SetHUDResourceIcon(bar.m_Icon, res);
            }
            
            bar.m_TimeVal.SetNumber(left, Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
            return true;
        }

        return false;
    }

    /// <summary>
    /// When the harvest is complete, shows the remaining unclaimed amount and a label that switches
    /// to "StoreFull" when the store is full.
    /// </summary>
    public override void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
    {
        base.SetHarvestItem(item);

        if(IsHarvestingComplete())
        {
            int total = (int) m_HarvestAction.GetAmountOnComplete(m_HarvestWorkers.Count);
            int remaining = total - m_HarvestClaimed;

            Singleton<Economy>.Instance().SetHUDResourceIcon(item.m_Icon, m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted));
            item.m_Number.SetText(remaining.ToString());
            item.m_Icon.SetPositionY(-41f);
                
            if(Singleton<Economy>.Instance().IsStoreFull())
            { 
                item.m_Label.SetTextTag("StoreFull");
            }
            else
            {
                item.m_Label.SetTextTag("HarvestCompleteContextLabel");
            }

            item.RefreshBG();
        }
    }

    public override void AddToTaskMenu(List<MenuLayerTaskMenu.TaskData> taskList)
    {
        base.AddToTaskMenu(taskList);

        if(IsHarvesting())
        {
            var actionId = m_HarvestAction.GetResourceId(m_SeasonHarvestActionStarted);

            // The entry carries CompleteHarvest and GetHarvestTimeLeft as callbacks, so the menu
            // can read the live time and finish the harvest.
            taskList.Add(new MenuLayerTaskMenu.TaskData(this, CompleteHarvest, GetHarvestTimeLeft, Jet.Singleton<Economy>.Instance().GetHUDresourceIconPath(actionId), Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary(actionId), m_HarvestTimeToComplete));
        }
    }

    public override bool SpeedUpCurrentTask()
    {
        if(!base.SpeedUpCurrentTask())
        {
            // The base task takes precedence; a running harvest is sped up through the economy
            // with the same pair of callbacks.
            if(IsHarvesting())
                Singleton<Economy>.Instance().SpeedUpTask(CompleteHarvest, GetHarvestTimeLeft, "SpeedUpHarvesting");
        }

        return false;
    }

    public override bool HasInProgressAction()
    {
        return base.HasInProgressAction() || IsHarvesting();
    }

    public override bool HasHarvestAction()
    {
        return base.HasHarvestAction();
    }

    public override string GetHarvestAction()
    {
        if(m_HarvestAction != null)
            return m_HarvestAction.ActionId;
        
        return string.Empty;
    }

    /// <summary>
    /// Mutually exclusive with IsHarvestingComplete; both are false when no action is set.
    /// </summary>
    public bool IsHarvesting()
    {
        return m_HarvestAction != null && m_HarvestTimeElapsed < m_HarvestTimeToComplete;
    }

    public bool IsHarvestingComplete()
    {
        return m_HarvestAction != null && m_HarvestTimeElapsed >= m_HarvestTimeToComplete;
    }

    public string GetDesiredHarvestAction()
    {
        return m_DesiredHarvestAction;
    }

    /// <summary>
    /// Returns 0 when not harvesting, including when the harvest is complete.
    /// </summary>
    public int GetHarvestTimeLeft()
    {
        if(IsHarvesting())
        {
            int elapsed = m_HarvestTimeElapsed;
            int total = m_HarvestTimeToComplete;
            int left = m_HarvestTimeToComplete - m_HarvestTimeElapsed;

            return left;
        }

        return 0;
    }

    /// <summary>
    /// Returns 1.0 when no harvest is running, including completion, so UpdateCropAsset shows the
    /// final stage then.
    /// </summary>
    public float GetHarvestTimeRatio()
    {
        if(IsHarvesting())
        {
            int elapsed = m_HarvestTimeElapsed;
            int total = m_HarvestTimeToComplete;
            int left = m_HarvestTimeToComplete - m_HarvestTimeElapsed;
            return Mathf.Clamp01(((float)elapsed) / ((float)total));
        }

        return 1.0f;
    }

    public int HarvestClaimed
    {
        get
        {
            return m_HarvestClaimed;
        }
        set
        {
            m_HarvestClaimed = value;
        }
    }

    public HarvestAction HarvestAction
    { 
        get
        {
            return m_HarvestAction;
        }
    }

    public override int WorkersAllocated
    {
        get
        {
            // Harvest workers count toward the building's allocation on top of the base count.
            return m_HarvestWorkers.Count + base.WorkersAllocated;
        }
    }

    /// <summary>
    /// Removing the model resets the stage to -1, so the next Update reloads it from the newly
    /// extracted data.
    /// </summary>
    protected override void ExtractDBProperties()
    {
        base.ExtractDBProperties();
        DestroyCropAsset();
    }
}
