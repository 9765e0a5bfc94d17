/*
 * Runs a queue of timed crafting tasks on a building, with up to four slots made of the economy's
 * base slots plus slots bought with premium currency. StartCrafting allocates workers and adds a
 * task whose duration is stretched by the damage penalty. Update then advances each task by
 * elapsed game time, holding it while production is off, the camp fire gather flag is set, or no
 * worker has reached the building. A finished task stays listed until harvest goes through
 * Economy.HarvestCraftingTask, and FinishCrafting damages the building, frees the workers and
 * removes it; loading credits time that passed offline.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Jet;
using Jet.SVG;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CraftingBuilding : Building
{
	/// <summary>
	/// Holds running and finished-but-unclaimed tasks alike; both occupy a slot until
	/// FinishCrafting removes them.
	/// </summary>
	protected List<CraftingTask> m_CraftingTasks = new List<CraftingTask>();
	
	/// <summary>
	/// Bought slots, saved as CSlots and added to the economy's base slots.
	/// </summary>
	protected int m_CraftingSlotsPurchased = 0;
	/// <summary>
	/// Ensures the crafting-complete alert fires once; it is cleared when a task starts or the
	/// building loads.
	/// </summary>
	private bool m_CraftCompleteAlert;
	
	protected override void AddContextButtons(ref List<ContextButton> buttons)
	{
		base.AddContextButtons(ref buttons);
		if (IsNotBeingBuilt())
		{
		}
	}
	
	public override void OnContextButton(ContextButton button)
	{	
		base.OnContextButton(button);
	}
	
	protected override void ShowWhenSelected()
	{
		base.ShowWhenSelected();
		
		// When damaged and not under repair, a working or intact building offers repair with the
		// Crafting context, while a destroyed idle one uses the other repair form; selection stops
		// only if a repair menu opened.
		if (GetHealthBarPercent() < 1 && !IsBeingRepaired())
		{
			if (IsCrafting() || !IsDestroyed())
			{
				if (ShowRepairMenu(false, "Crafting")){
					return;
				}
			}
			else if (ShowRepairMenu(true, string.Empty))
			{
				return;
			}
		}
		
		if (IsNotBeingBuilt())
		{
			MenuRoot.Instance().StartMenu("Crafting", true);
		}
	}
	
	public int CraftingSlotsUnlocked
	{
		get
		{
			// Capped at four: 1 bought plus 2 base gives 3, while 3 bought plus 2 base still gives
			// 4.
			return Math.Min(m_CraftingSlotsPurchased + GetEconomyData().m_CraftingSlots, 4);
		}
	}
	
	public int CraftingSlotsFree
	{
		get
		{
			// With 3 unlocked and 2 tasks listed, 1 slot is free; finished tasks still count
			// against it.
			return CraftingSlotsUnlocked - m_CraftingTasks.Count;
		}
	}
	
	public bool CanPurchaseACraftingSlot()
	{
		return CraftingSlotsUnlocked < 4;
	}
	
	public int CraftingSlotsPurcahsed
	{
		get
		{
			return this.m_CraftingSlotsPurchased;
		}
	}
	
	public int GetPremiumCostOfNextCraftingSlot()
	{
		// The cost is looked up by the number of the slot being bought, so with 3 unlocked the key
		// ends in 4.
		return SettingsDatabase.Instance().GetIntSetting("CRAFTING_SLOT_PREMIUM_COST_"+(CraftingSlotsUnlocked + 1));
	}
	
	public void PurchaseCraftingSlot()
	{
		if (CanPurchaseACraftingSlot())
		{
			int cost = GetPremiumCostOfNextCraftingSlot();
			MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
			data.m_Title = "PurchaseCraftSlotTitle";
			data.m_Message = String.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("PurchaseCraftSlotBlurb"), cost.ToString());
			data.AddOption("No", null, "SVG/PNG/Lozenge_Button.png");
			// When the balance is short the confirm option is labelled as a store button, but both
			// labels call OnPurchaseCraftingSlot, which decides at click time.
			data.AddOption(Jet.Singleton<Economy>.Instance().Premium < cost ? "GenericStoreButton" : "Yes", new MenuLayerGenericPopup.PopupData.GenericPopupCallback(OnPurchaseCraftingSlot), "SVG/PNG/Lozenge_ButtonGreen.png");
			MenuLayerGenericPopup.QueuePopup(data);	
		}
	}
	
	private void OnPurchaseCraftingSlot(MenuLayerGenericPopup.PopupData data = null)
	{
		// Re-reads cost and balance at click time; too little premium sends the player to the IAP
		// menu instead of buying.
		int cost = GetPremiumCostOfNextCraftingSlot();
		if (Jet.Singleton<Economy>.Instance().Premium >= cost)
		{
			Jet.Singleton<Economy>.Instance().Premium -= cost;
			m_CraftingSlotsPurchased++;
			SaveDataDirty();
		}
		else
		{
			MenuRoot.Instance().StartMenu("IAP", false);
		}
	}
	
	public ReadOnlyCollection<CraftingTask> GetCraftingTasks()
	{
		return m_CraftingTasks.AsReadOnly();
	}

	public bool HasRoomInQueue()
	{
			
		return CraftingSlotsFree > 0;
	}
	
	public override string GetCurrentActionName(PeopleManager.Person person)
	{
		// Finds the first task that lists this person as a worker; people not crafting fall
		// through to the base description.
		for (int i = 0; i < m_CraftingTasks.Count; ++i)
		{
			if (m_CraftingTasks[i].m_Workers.Contains(person))
			{
				string action;
				// Buildings whose database ID contains Kitchen describe the work as cooking; the
				// phrase is then formatted with the localised product name.
				if (m_DatabaseID.Contains("Kitchen"))
				{
					action = DictionaryManager.GetPhraseFromDefultDictionary("Action_Cooking");
				}
				else
				{
					action = DictionaryManager.GetPhraseFromDefultDictionary("Action_Crafting");	
				}
				
				string craftingName = DictionaryManager.GetPhraseFromDefultDictionary(m_CraftingTasks[i].m_CraftingData.m_ProductId);
				return String.Format(action, craftingName);
			}
		}
		
		return base.GetCurrentActionName(person);
	}
	
	public override string GetCurrentActionIcon(PeopleManager.Person person)
	{
		for (int i = 0; i < m_CraftingTasks.Count; ++i)
		{
			if (m_CraftingTasks[i].m_Workers.Contains(person))
			{
				string toolId = m_CraftingTasks[i].m_CraftingData.m_ToolId;
				
				if (!String.IsNullOrEmpty(toolId))
				{
					return Jet.Singleton<Economy>.Instance().GetHUDresourceIconPath(toolId);
				}
				else
				{
					// Tasks without a tool fall back to the hammer icon.
					return "HUDResourceIcon_Hammer.png";	
				}
			}
		}
		
		return base.GetCurrentActionIcon(person);
	}
	
	public override bool ShouldApplyProductionPenaltyWhenDamaged()
	{
		return true;
	}
	
	public void StartCrafting(CraftingData data, int numPeople = 1)
	{
		if (HasRoomInQueue())
		{
			// Workers are allocated before the task exists and are released only by
			// FinishCrafting.
			List<PeopleManager.Person> people = GameWorld.GetInstance().GetPeopleManager().AllocatePeople(numPeople, this, PeopleManager.Person.BuildingAllocationReason.eCrafting);
			CraftingTask task = new CraftingTask(data, people);
			// Adds the damage penalty to the duration: 100 seconds at a ratio of 0.25 becomes 125.
			task.m_TimeToComplete += Mathf.RoundToInt(task.m_TimeToComplete * GetProductionTimePenaltyRatio());
			// The task stays paused in Update until one of its workers reaches the building or an
			// update gap longer than 30 seconds occurs.
			task.m_AWorkerHasArrived = false;
			m_CraftingTasks.Add(task);
			SaveDataDirty();
			// Clearing the flag lets the next completion raise a new alert.
			m_CraftCompleteAlert = false;
			
			AnalyticsEvent event_db = new AnalyticsEvent("harvestStarted");
			event_db.SetParameter("itemName", data.m_ProductId);
			event_db.SetParameter("itemAmount", data.m_RewardAmount);
			event_db.SetParameter("itemType", "craft");
			event_db.SetParameter("populationSent", people.Count);
			event_db.SetParameter("resource1Name", data.m_ResourceA);
			event_db.SetParameter("resource1Amount", data.m_QtyA);
			event_db.SetParameter("resource2Name", data.m_ResourceB);
			event_db.SetParameter("resource2Amount", data.m_QtyB);
			event_db.SetParameter("resource3Name", data.m_ResourceC);
			event_db.SetParameter("resource3Amount", data.m_QtyC);
			event_db.SetParameter("resource4Name", data.m_ResourceD);
			event_db.SetParameter("resource4Amount", data.m_QtyD);
			event_db.SetParameter("timeToComplete", data.TimeInSeconds);
			event_db.SetParameter("buildingName", GetDatabaseID());
			Jet.Singleton<Analytics>.Instance().RecordEvent(event_db);
		}	
		else
		{
			// A full queue allocates no one and adds nothing.
			Jet.Debug.LogError("Attempted to assign a CraftingTask to a building with no queue slots");
		}

	}
	
	public override bool SetProgressBar(MenuLayerHUDProgressIndicators.ProgressBar bar)
	{
		if (base.SetProgressBar(bar))
		{
			return true;
		}
		else
		{
			// When the base bar has nothing to show, the bar tracks the running task nearest to
			// completion; 30 of 120 seconds elapsed scales it to 0.25.
			if (IsCrafting() && !IsCraftingCompleted())
			{
				CraftingTask task = GetNextTaskToComplete();
				int timeElapsed = task.m_TimeElapsed;
				int timeToComplete = task.m_TimeToComplete;
				int timeRemaining = task.GetTimeRemaining();
				float progress = Mathf.Clamp01((float)timeElapsed / (float)timeToComplete);
				bar.m_BarAnimationScaleNull.SetScale(new Vector4(progress, 1, 1, 1));
				
				// The icon is reloaded only when the displayed product changes.
				if (bar.m_CurrentIcon != task.m_CraftingData.m_ProductId)
				{
					bar.m_CurrentIcon = task.m_CraftingData.m_ProductId;
					Jet.Singleton<Economy>.Instance().SetResourceIcon(bar.m_Icon, task.m_CraftingData.m_ProductId);
				}
				
				bar.m_TimeVal.SetNumber(timeRemaining, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
				return true;
			}
		}		
		return false;
	}
	
	public override void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
	{
		base.SetHarvestItem(item);
		if (IsCraftingCompleted())
		{
			CraftingTask task = GetFirstCompleteTask();
			
			int totalReward = task.m_CraftingData.m_RewardAmount;
			// Shows what is left to claim: a reward of 10 with 4 already claimed shows 6.
			int amount = totalReward - task.m_AlreadyClaimed;
			
			if (item.m_CurrentIcon != task.m_CraftingData.m_ProductId)
			{
				item.m_CurrentIcon = task.m_CraftingData.m_ProductId;
				Jet.Singleton<Economy>.Instance().SetResourceIcon(item.m_Icon, task.m_CraftingData.m_ProductId);
			}
			item.m_Number.SetText(amount.ToString());
			item.m_Icon.SetPositionY(-41);
			
			// show store full if needed
			if (Jet.Singleton<Economy>.Instance().IsStoreFull() && !SettingsDatabase.Instance().IsItemATool(task.m_CraftingData.m_ProductId))
			{
				item.m_Label.SetTextTag("StoreFull");
			}
			else
			{
				item.m_Label.SetTextTag("CraftingCompleteContextLabel");
			}
			item.RefreshBG();
		}
	}
	
	public override bool Harvest()
	{
		// Crafting rewards are collected only when the base harvest did nothing; the method
		// reports true either way.
		if (!base.Harvest())
		{
			if (IsCraftingCompleted())
			{
				CompleteCrafting();
			}
		}
		
		return true;
	}
	
	public CraftingTask GetNextTaskToComplete()
	{
		if (m_CraftingTasks.Count <= 0)
		{
			return null;
		}
		
		int gameTime = PlayerProfile.Instance().GetGameTime();
		int shortest = Int32.MaxValue;
		int index = -1;
		
		// Picks the smallest positive remaining time, keeping the earlier task on ties: remaining
		// times 0, 50 and 20 select the third task, and a list with nothing running yields null.
		for (int i = 0; i < m_CraftingTasks.Count; i++)
		{
			if (m_CraftingTasks[i].GetTimeRemaining() > 0 && m_CraftingTasks[i].GetTimeRemaining() < shortest)
			{
				shortest = m_CraftingTasks[i].GetTimeRemaining();
				index = i;
			}
		}
			
		if (index < 0)
		{
			return null;
		}
		
		return m_CraftingTasks[index];
	}
	
	public CraftingTask GetFirstCompleteTask()
	{
		int gameTime = PlayerProfile.Instance().GetGameTime();
		
		// Returns finished tasks in list order, not in order of completion.
		for (int i = 0; i < m_CraftingTasks.Count; i++)
		{
			if (m_CraftingTasks[i].GetTimeRemaining() <= 0)
			{
				return m_CraftingTasks[i];
			}
		}
		return null;
	}
	
	public void FinishCrafting(CraftingTask task)
	{
		float dmgPerSecondOfUse = SettingsDatabase.Instance().GetFloatSetting("CraftBuildingDamagePerSecondOfUse");
		float productionPenaltyRatio = GetProductionTimePenaltyRatio();
		// Damage scales with the base crafting time and the current penalty: a rate of 0.01 per
		// second, 100 seconds and a ratio of 0.25 give 1.25.
		float damage = dmgPerSecondOfUse * (task.m_CraftingData.TimeInSeconds * (1 + productionPenaltyRatio));
		this.ApplyDamage(damage);
		
		// free people
		for (int i = 0; i < task.m_Workers.Count; i++)
		{
			task.m_Workers[i].DeAllocate();
		}
		
		m_CraftingTasks.Remove(task);
		SaveDataDirty();
		
		MenuLayerHUDCrafting.TagRefreshNeeded();
	}
	
	public override bool HasInProgressAction()
	{
		// Any finished task suppresses the in-progress state, so the building offers its harvest
		// instead.
		return (base.HasInProgressAction() || IsCrafting()) && !IsCraftingCompleted();
	}
	
	public override bool HasSpeedUpContextAction()
	{
		// Only base actions offer speed-up here; crafting speed-up goes through
		// SpeedUpCurrentTask.
		return base.HasInProgressAction();
	}
	
	public override bool HasHarvestAction()
	{
		return base.HasHarvestAction() || IsCraftingCompleted();
	}
	
	public override string GetHarvestAction()
	{
		if (IsCrafting())
		{
			// Uses the first task in the list once any task is running.
			return m_CraftingTasks[0].m_CraftingData.m_Id;
		}
		
		return string.Empty;
	}
	
	public override void AddToTaskMenu(List<MenuLayerTaskMenu.TaskData> taskList)
	{
		base.AddToTaskMenu(taskList);
		if (IsCrafting())
		{
			for (int i=0;i<m_CraftingTasks.Count;++i)
			{
				if (m_CraftingTasks[i] != null && m_CraftingTasks[i].GetTimeRemaining() > 0)
				{
					// Each running task gets its own entry with delegates bound to that task, so
					// the menu reads its live remaining time and speeds up that task alone.
					taskList.Add(new MenuLayerTaskMenu.TaskData(this, new MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate(m_CraftingTasks[i].SpeedUp),new MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate(m_CraftingTasks[i].GetTimeRemaining),Jet.Singleton<Economy>.Instance().GetHUDresourceIconPath(m_CraftingTasks[i].m_CraftingData.m_ProductId),DictionaryManager.GetPhraseFromDefultDictionary(m_CraftingTasks[i].m_CraftingData.m_ProductId),m_CraftingTasks[i].m_TimeToComplete));
				}
			}
		}
	}
	
	public bool IsCrafting()
	{
		if (m_CraftingTasks == null) return false;
		if (m_CraftingTasks.Count <= 0) return false;
		
		bool result = false;
		// True if any non-null task still has time left.
		for (int i = 0; i < m_CraftingTasks.Count; i++)
		{
			if (m_CraftingTasks[i] != null)
			{
				if (m_CraftingTasks[i].GetTimeRemaining() > 0)
				{
					result = true;
				}
			}
		}
		
		return result;
	}
	
	public bool IsCraftingCompleted()
	{
		bool result = false;

		for (int i = 0; i < m_CraftingTasks.Count; i++)
		{
			// True if any task has run out its time, even while others still run.
			if (m_CraftingTasks[i].GetTimeRemaining() <= 0)
			{
				result = true;
			}
		}

		return result;
	}
	
	public override bool SpeedUpCurrentTask()
	{
		// Base speed-up has priority; otherwise the shortest running task is offered, with its
		// time left supplied by GetCraftingTimeLeft.
		if (!base.SpeedUpCurrentTask() && IsCrafting())
		{
			Jet.Singleton<Economy>.Instance().SpeedUpTask(new MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate(CompleteShortestTask),new MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate(GetCraftingTimeLeft),"SpeedUpHarvesting");
			return true;
		}
		return false;
	}

	public void CompleteShortestTask()
	{
		CraftingTask task = GetNextTaskToComplete();
		if (task != null)
		{
			// Filling the elapsed time marks the task as done before it is harvested through the
			// economy.
			task.m_TimeElapsed = task.m_TimeToComplete;
			CompleteCrafting();
		}
	}
	
	public void CompleteCrafting()
	{
		Jet.Singleton<Economy>.Instance().HarvestCraftingTask(this);	
	}
	
	public int GetCraftingTimeLeft()
	{
		if (IsCrafting())
		{
			CraftingTask task = GetNextTaskToComplete();
			int timeElapsed = task.m_TimeElapsed;
			int timeToComplete = task.m_TimeToComplete;
			int timeRemaining = task.GetTimeRemaining();
			return timeRemaining;
		}
		// Nothing running reports zero seconds.
		return 0;
	}
	
	public override void OnQueueLocalNotifications(object o)
	{
		base.OnQueueLocalNotifications(o);
		
		if (IsCrafting())
		{
			for (int i = 0; i < m_CraftingTasks.Count; ++i)
			{
				CraftingTask task = m_CraftingTasks[i];
				if (task.GetTimeRemaining()>0)
				{
					// Each running task schedules a notification at now plus its remaining time,
					// with 30 extra seconds while no worker has arrived; the key comes from the
					// product, so two tasks of the same product share it.
					DateTime time = DateTime.Now + new TimeSpan(0, 0, task.GetTimeRemaining());
					string key = "LNCraft_" + task.m_CraftingData.m_ProductId;
					string message = String.Format(DictionaryManager.GetPhraseFromDefultDictionary("LNCraft"), DictionaryManager.GetPhraseFromDefultDictionary(task.m_CraftingData.m_ProductId));
					if (!task.m_AWorkerHasArrived)
					{
						time = time + new TimeSpan(0, 0, 30);
					}
					
					PlayerProfile.Instance().GameNotifications.QueueLocalNotification(GameNotifications.Category.eCraft, time, message, key);
				}
			}
		}
	}
	
	// Use this for initialization
	public override void Start()
	{
		base.Start();
		m_ShowLabel = true;

	}
	
	public override void Update()
	{
		if (GameWorld.GetInstance() == null) {
			return;
		}
		
		if (!GameWorld.GetInstance().IsFullyLoaded())
		{
			return;
		}
		
		base.Update();
		
		int nowGameTime = PlayerProfile.Instance().GetGameTime();
		
		for(int i=0;i<m_CraftingTasks.Count;++i) {
			CraftingTask task = m_CraftingTasks[i];
			// Game time since this task's last update: from 1000 to 1005 gives 5.
			int gameTimeToApply = nowGameTime - task.m_TimeLastUpdated;
			// The timestamp advances even while paused, so paused time is never credited later.
			task.m_TimeLastUpdated = nowGameTime;

			// A gap over 30 seconds counts as a worker having arrived.
			if (gameTimeToApply > 30)
			{
				task.m_AWorkerHasArrived = true;
			}
			
			bool isPaused = !IsProductionEnabled();

			// Gathering at the camp fire pauses the task and clears arrival, so a worker must
			// reach the building again before it resumes.
			if (CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled())
			{
				isPaused = true;
				task.m_AWorkerHasArrived = false;
			} else if (!task.m_AWorkerHasArrived)
			{
				for (int j = 0; j < task.m_Workers.Count; j++)
				{
					if (task.m_Workers[j].IsAtAllocatedBuilding())
					{
						task.m_AWorkerHasArrived = true;
						break;
					}
				}
				if (!task.m_AWorkerHasArrived)
				{
					isPaused = true;
				}
			}
			task.m_TimeElapsed += (isPaused ? 0 : gameTimeToApply);
			
			
		}
		
		// Alerts once until StartCrafting or loading clears the flag.
		if (!m_CraftCompleteAlert && IsCraftingCompleted())
		{
			m_CraftCompleteAlert = true;
			Jet.Singleton<GameAlertManager>.Instance().AddAlert("Alert_CraftingComplete", this);
		}
		
	}
	
	public virtual void OnDestroy()
	{	
		base.OnDestroy();
	}
	

	
	protected override void Serialize(ref Newtonsoft.Json.Linq.JObject data)
	{
		base.Serialize(ref data);
		
		data["CSlots"] = m_CraftingSlotsPurchased;
		// CTasks is written only when tasks exist; DeSerialize clears the list when the key is
		// absent.
		if (m_CraftingTasks.Count > 0)
		{
			JArray tasks = new JArray();
			
			for (int i = 0; i < m_CraftingTasks.Count; i++)
			{
				JObject task = new JObject();
				m_CraftingTasks[i].Serialize(ref task);
				tasks.Add(task);
			}
			
			data["CTasks"] = tasks;
		}
	}
	
	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);
		
		m_CraftCompleteAlert = false;
		
		if (data["CSlots"] != null)
		{
			m_CraftingSlotsPurchased = (int)data["CSlots"];
		}
		
		if (data["CTasks"] != null)
		{
			var tasks = data["CTasks"] as JArray;
			for (int i = 0; i < tasks.Count; i++)
			{
				CraftingTask task = new CraftingTask();
				task.DeSerialize(tasks[i], this);
				m_CraftingTasks.Add(task);
			}
		}
		else
		{
			m_CraftingTasks.Clear();
		}
		
		if(m_CraftingTasks.Count > 0) {
			CraftingTask currentTask = m_CraftingTasks[0];
			
			for(int i=0;i<m_CraftingTasks.Count;++i) {
				currentTask = m_CraftingTasks[i];
				// time passed since this task's last update; the tasks run side by side
				var timeUntilFullyStocked = (long)PlayerProfile.Instance().GetGameTime() - (long)currentTask.m_TimeLastUpdated;
				currentTask.m_TimeLastUpdated = PlayerProfile.Instance().GetGameTime();
				// Example: 300 to complete with 200 elapsed needs 100, so 250 seconds away
				// completes it, while 40 seconds away leaves it at 240.
				int amountRequired = currentTask.m_TimeToComplete - currentTask.m_TimeElapsed;
				// Each task takes only what it still needs.
				if (amountRequired <= timeUntilFullyStocked) {
					timeUntilFullyStocked -= amountRequired;
					currentTask.m_TimeElapsed += amountRequired;
				} else  {
					amountRequired = (int)timeUntilFullyStocked;
					timeUntilFullyStocked = 0;
					currentTask.m_TimeElapsed += amountRequired;
				}
			}
		}
	}
}
