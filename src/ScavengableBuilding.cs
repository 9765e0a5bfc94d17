/*
 * Runs a one-shot scavenging job on a world building. Choosing the Scavenge button assigns one
 * free person, draws a reward and sets a duration with a random extra. Each frame, Update adds
 * game time to the elapsed total, but only while no halt applies. When elapsed reaches the
 * duration, Harvest calls CompleteScavenging, which hands the reward to the worker and removes the
 * building. A non-empty m_ScavengeReward marks a started job, and the timer fields are saved and
 * restored only while a worker is assigned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Jet;


public class ScavengableBuilding : Building
{
	/// <summary>
	/// Live count of these buildings. Each instance adds itself once in Start and takes itself off
	/// once in OnDestroy, guarded by m_Counted.
	/// </summary>
	public static int ScavengableCount { get; private set; }
    private bool m_Counted;
    private ScavengeRewardData m_ScavengeData;    
	protected int m_ScavengeTimeToComplete;
	protected int m_ScavengeTimeElapsed;
	/// <summary>
	/// Game-time stamp of the last Update tick. The next tick's delta is measured from here.
	/// </summary>
	protected int m_ScavengeTimeLastUpdated;
	protected int m_ScavengeClaimed;
	protected string m_ScavengeReward = string.Empty;
    private List<PeopleManager.Person> m_Scavengers = new List<PeopleManager.Person>();
	private bool m_AlertShown = false;
	/// <summary>
	/// Starts true and is set false whenever a job starts or a campfire gathering pulls workers
	/// away. Progress then waits until a scavenger is back at the building.
	/// </summary>
	private bool m_AScavengeWorkerHasArrived = true;

	public override bool UseOffsetCameraWhenSelected() { return false; }

    public ScavengeRewardData ScavengeRewardData { get { return m_ScavengeData; } }
	public int ScavengeClaimed { get { return m_ScavengeClaimed; } set { m_ScavengeClaimed = value; } }
	public string ScavengeReward { get { return m_ScavengeReward; } }

	public override void Start()
	{
		base.Start();
		// Count myself
        if (!m_Counted)
        {
            m_Counted = true;
			++ScavengableCount;
        }		
	}
    
	public override float GetContextMenuYOffset()
	{
		// Raises the menu less while a job is running, at 50 instead of 220.
		if (HasInProgressAction())
			return 50f;
		return 220f;
	}

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (m_Counted)
        {
            m_Counted = false;
			--ScavengableCount;
        }
    }

	public override void Update()
	{
		// Nothing advances until the world exists and has fully loaded.
		if (GameWorld.GetInstance() == null)
			return;
		if (!GameWorld.GetInstance().IsFullyLoaded())
			return;
	
		base.Update();
		
		// Buildings production is halted if not enough population are present to operate.
		bool halt = !IsProductionEnabled();
		if (CampFire.GetInstance() != null && CampFire.GetInstance().IsGatherAtFireEnabled())
		{ // Stop making progress if a fire is built and force people to gather around it.
			// Clearing the arrival flag makes progress wait for a worker to walk back once the
			// gathering ends.
			halt = true;
			m_AScavengeWorkerHasArrived = false;
		}
		else if (!m_AScavengeWorkerHasArrived)
		{
			// Wait for a worker to arrive.
			for (int personIndex = 0; personIndex < m_Scavengers.Count; personIndex++)
			{
				if (m_Scavengers[personIndex].IsAtAllocatedBuilding())
				{
					m_AScavengeWorkerHasArrived = true;
					break;
				}
			}
			
			if (!m_AScavengeWorkerHasArrived)
				halt = true;
		}
		
		// update scavengeable timers
		if (IsScavenging()) 
		{
			// Update elapsed time passed based upon game time
			int gameTime = PlayerProfile.Instance().GetGameTime();
			// The stamp moves on even when halted, so halted time is dropped rather than banked.
			// For example, with the last stamp at 100 and the current time at 130, elapsed grows
			// by 30 if running and by 0 if halted, and the stamp becomes 130 either way.
			int delta = gameTime - m_ScavengeTimeLastUpdated;
			m_ScavengeTimeLastUpdated = gameTime;
			m_ScavengeTimeElapsed += (halt) ? 0 : delta;
			
			// Debug cheat that makes harvesting super fast.
			if (GameCheats.SKIP_HARVEST_TIME)
				m_ScavengeTimeElapsed = m_ScavengeTimeToComplete + 1;
			
            // alert when ready
            if (m_ScavengeTimeElapsed >= m_ScavengeTimeToComplete && !m_AlertShown)
			{
				// The flag keeps the alert to one per job. It is cleared in the else branch once
				// scavenging stops.
				m_AlertShown = true;
				Jet.Singleton<GameAlertManager>.Instance().AddAlert("Alert_ScavengeComplete", this);
			}

			// IsScavenging was tested before elapsed grew, so in the frame elapsed reaches the
			// duration this call completes the job right away.
			Harvest();
		}
		else
        {
			m_AlertShown = false;
		}
	}

	// Handle context menu responses
    protected override void AddContextButtons(ref List<ContextButton> buttons)
	{
		base.AddContextButtons(ref buttons);
        // The button only shows once construction is done and while no reward is set, so a running
        // or finished job cannot be restarted.
        if (IsNotBeingBuilt() && string.IsNullOrEmpty(m_ScavengeReward))
			buttons.Add(new ContextButton("Scavenge", ContextButton.Icon.Scavenge, true));
	}
	public override void OnContextButton(ContextButton button)
	{
		base.OnContextButton(button);
        if (button.m_ID == "Scavenge")
        {
            // check if there is any free people to collect
            if (GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount() > 0)
            {
                // The reward is drawn from this building's database ID and the player's truncated
                // XP level.
                m_ScavengeData = ScavengeDatabase.Instance().GetRandomRewardForLevel(m_DatabaseID, Jet.Singleton<Economy>.Instance().XpLevelTruncated);
                m_Scavengers = GameWorld.GetInstance().GetPeopleManager().AllocatePeople(1, this, PeopleManager.Person.BuildingAllocationReason.eScavenge);
                // start queue
                m_ScavengeTimeLastUpdated = PlayerProfile.Instance().GetGameTime();
                // The base duration is the economy data's removal time. The random extra below is
                // added to it.
                m_ScavengeTimeToComplete = GetEconomyData().m_RemovalTimeSecs;
				m_ScavengeTimeElapsed = 0;
				m_ScavengeClaimed = 0;
				m_AScavengeWorkerHasArrived = false;
                m_ScavengeReward = m_ScavengeData.m_Reward;

                // Add a random amount of extra time, 'gamble' element
                int time_step = SettingsDatabase.Instance().GetIntSetting("SCAVENGABLES_ADDITIONAL_TIME_STEP");
                int max_steps = SettingsDatabase.Instance().GetIntSetting("SCAVENGABLES_ADDITIONAL_TIME_MAX_STEPS");
                // Random.Range on ints excludes its upper bound, so this gives 0 to max_steps
                // steps inclusive. For example, with a step of 60 and a maximum of 3 steps, the
                // extra is 0, 60, 120 or 180.
                int time_delta = time_step * UnityEngine.Random.Range(0, max_steps + 1);
                m_ScavengeTimeToComplete += time_delta;

                // Setting the reward above is what starts the job. IsScavenging now returns true,
                // which makes Update advance the timer.
                SaveDataDirty();
				
                AnalyticsEvent gatherEvent = new AnalyticsEvent("foragingStarted");
                gatherEvent.SetParameter("forageItem", GetDatabaseID());
                gatherEvent.SetParameter("xLocation", (int)transform.position.x);
                gatherEvent.SetParameter("yLocation", (int)transform.position.y);
                gatherEvent.SetParameter("timeToComplete", m_ScavengeTimeToComplete);
                Jet.Singleton<Analytics>.Instance().RecordEvent(gatherEvent);
			}
			else
			{
				MenuLayerHUDProgressIndicators.ShowFloatAwayTextTag(this, "NotEnoughPeople", MenuLayerHUDProgressIndicators.FloatAwayStyle.eErrorMessage);
			}
        }
	}

	public override bool Harvest()	
	{
		// The base building's own harvest takes priority. Scavenging completion is checked only
		// when the base did nothing.
		if (base.Harvest())
			return true;
	
		if (IsScavengingComplete()) 
		{
			CompleteScavenging();
		}

		return true;
	}
	
	public override bool HasInProgressAction()
	{
		return base.HasInProgressAction() || IsScavenging();
	}

	public override bool HasHarvestAction()
	{
		return base.HasHarvestAction() || IsScavengingComplete();
	}

	public bool IsScavenging()
	{
		// Running means a reward is set and elapsed is still below the duration. This is exactly
		// false whenever IsScavengingComplete is true.
		return !string.IsNullOrEmpty(m_ScavengeReward) && m_ScavengeTimeElapsed < m_ScavengeTimeToComplete;
	}

	public bool IsScavengingComplete()
	{
		return !string.IsNullOrEmpty(m_ScavengeReward) && m_ScavengeTimeElapsed >= m_ScavengeTimeToComplete;
	}
	
	// Progress icon
	public override void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
	{
		base.SetHarvestItem(item);

		// Harvest is complete, set icons and labels.
		if (IsScavengingComplete())
		{
			int numHarvest = 1;
			// A job yields a single unit, so the remaining count shown is 1 minus what has been
			// claimed.
			int numHarvestRemain = numHarvest - m_ScavengeClaimed;

			item.m_Icon.SetTexture(ContextButton.Icon.Scavenge);
			item.m_Number.SetText(numHarvestRemain.ToString());
			item.m_Icon.SetPositionY(-41f);
				
			if (Economy.Instance().IsStoreFull())
				item.m_Label.SetTextTag("StoreFull"); 
			else
				item.m_Label.SetTextTag("ScavegingCompleteContextLabel"); 
			
			item.RefreshBG();
		}
	}
	
	public override bool SetProgressBar(MenuLayerHUDProgressIndicators.ProgressBar bar)
	{
		if (base.SetProgressBar(bar))
			return true;

		if (IsScavenging())
        {
			// Set bar
            int progressPercent = m_ScavengeTimeElapsed;
            int maxProgress = m_ScavengeTimeToComplete;
            int timeLeft = m_ScavengeTimeToComplete - m_ScavengeTimeElapsed;

			// The bar fills in proportion to elapsed over duration. For example, 45 of 180 gives a
			// scale of 0.25 and a time left of 135.
			float barScale = Mathf.Clamp01((float)progressPercent / (float)maxProgress);
			bar.m_BarAnimationScaleNull.SetScale(new Vector4(barScale,1,1,1));

			// set icon
			bar.SetIcon(ContextButton.Icon.Scavenge);
			
			// Set time
            bar.m_TimeVal.SetNumber(timeLeft, Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

			return true;
        }
		return false;
	}

    public override void AddToTaskMenu(List<MenuLayerTaskMenu.TaskData> taskList)
	{
		base.AddToTaskMenu(taskList);
        if (IsScavenging())
        {
            // The task entry uses CompleteScavenging as the speed-up action and
            // GetScavengingTimeLeft to price it, so a sped-up job finishes exactly as a natural
            // one does.
            MenuLayerTaskMenu.TaskData data = new MenuLayerTaskMenu.TaskData(
                    this,
                    new MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate(CompleteScavenging),
                   new MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate(GetScavengingTimeLeft),
                   "HUDResourceIcon_Scavenge.png",
                    "Foraging",
                    this.m_ScavengeTimeToComplete);
            taskList.Add(data);
        }
	}

	public override bool SpeedUpCurrentTask()
	{
        // The base task gets the speed-up first. Scavenging is offered only when the base declined
        // it and a job is running.
        if (!base.SpeedUpCurrentTask() && IsScavenging())
        {
            Economy.Instance().SpeedUpTask(
                new MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate(CompleteScavenging),
                new MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate(GetScavengingTimeLeft),
                "SpeedUpScavenging");
			return true;
		}

		return false;
	}
	
	public void CompleteScavenging()
	{
        if (m_Scavengers.Count > 0)
        {
            // The first listed scavenger carries one unit of the reward, recorded with this
            // building as its source. That source is what Store uses to group carried loads.
            GameWorld.GetInstance().GetPeopleManager().DeAllocatePeople(m_Scavengers);
            // give prize to the scavengers
            m_Scavengers[0].SetCarryingResource(m_ScavengeData.m_Reward, 1, this);

            m_Scavengers.Clear();
        }

		Jet.Singleton<StatsManager>.Instance().OnWellBeingEvent(StatsManager.WellBeingEventId.eScavengeHarvest);

		m_ScavengeTimeLastUpdated = 0;

		// Remove/harvest this building
		GameWorld.GetInstance().RemoveBuilding(this);
		SaveDataDirty();
	}

	public int GetScavengingTimeLeft()
	{
        if (IsScavenging())
        {
			int timeLeft = m_ScavengeTimeToComplete - m_ScavengeTimeElapsed;

			return timeLeft;
        }
		return 0;
	}

	protected override void Serialize(ref JObject data)
	{
		base.Serialize(ref data);
		// Job state is written only while a worker is assigned. With an empty list, no SData key
		// is saved.
		if (m_Scavengers.Count > 0)
		{
            JObject scavengableObject = new JObject();
            // Only the prize ID is saved. On load, the reward data is looked up again from it.
            scavengableObject["SAction"] = m_ScavengeData.m_PrizeId;

            scavengableObject["SClaimed"] = m_ScavengeClaimed;
            scavengableObject["SDuration"] = m_ScavengeTimeToComplete;  
			scavengableObject["SElapsed"] = m_ScavengeTimeElapsed;
			scavengableObject["SUpdated"] = m_ScavengeTimeLastUpdated;                 

            scavengableObject["SReward"] = m_ScavengeReward;
			

			// People assigned
			JArray assignedArray = new JArray();
            for (int personIt = 0; personIt < m_Scavengers.Count; personIt++)
            {
                assignedArray.Add(m_Scavengers[personIt].Id);
            }
            scavengableObject["SWorkers"] = assignedArray;


            // Add scavengable object to master data object
            data["SData"] = scavengableObject;
		}
	}
	
	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data); 

		JToken dataSpecific = data["SData"];
		// Saved job state is ignored while the world is resetting. Each field is optional, and a
		// missing one keeps its current value.
		if (dataSpecific != null && GameWorld.GetInstance().IsPerformingReset() == false) 
		{
            JToken value = dataSpecific["SAction"];
            if (value != null)
            {
                m_ScavengeData = ScavengeDatabase.Instance().GetRewardData(dataSpecific["SAction"].ToString());
            }

            value = dataSpecific["SReward"];
            if (value != null)
            {
                m_ScavengeReward = value.ToString();
            }

			value = dataSpecific["SDuration"];
			if(value != null)
			{
                m_ScavengeTimeToComplete = (int)value;
			}
			
			value = dataSpecific["SElapsed"];
			if(value != null)
			{
                m_ScavengeTimeElapsed = (int)value;
			}			

			value = dataSpecific["SUpdated"];
			if(value != null)
			{
                m_ScavengeTimeLastUpdated = (int)value;
			}
			
			JToken assignedToken = dataSpecific["SWorkers"];
			if(assignedToken != null)
			{
				JArray assignedArray = assignedToken as JArray;
				for(int i = 0; i < assignedArray.Count; ++i)
				{
                    // Workers are looked up by their saved IDs, re-allocated to this building and
                    // added back to the scavenger list.
                    PeopleManager.Person person = GameWorld.GetInstance().GetPeopleManager().GetPersonById((int)assignedArray[i]);
                    person.AllocateToBuilding(this, PeopleManager.Person.BuildingAllocationReason.eHarvesting);
                    this.m_Scavengers.Add(person);
				}
			}
			
			value = dataSpecific["SClaimed"];
			if(value != null)
			{
                m_ScavengeClaimed = (int)value;
			}
		}
	}

	/// <summary>
	/// An empty override, so no build-complete alert is raised for this building.
	/// </summary>
	protected override void AddBuildCompleteAlert() {}

    public override AnimationMappings.AnimationID GetAIInteractionAnimation(PeopleManager.Person person)
    {
		if (IsScavenging()) {
			return AnimationMappings.AnimationID.Interact_Scavenge;
		}
		
        return base.GetAIInteractionAnimation(person);
    }
	
	public override string GetCurrentActionName(PeopleManager.Person person)
	{
		// These labels apply only to people in this building's scavenger list. Anyone else gets
		// the base building's action.
		if (m_Scavengers.Contains(person))
			return "Action_Foraging";
		
		return base.GetCurrentActionName(person);
	}
	
	public override string GetCurrentActionIcon(PeopleManager.Person person)
	{
		if (m_Scavengers.Contains(person))
			return "HUDResourceIcon_Scavenge.png";
		
		return base.GetCurrentActionIcon(person);
	}

	public override void OnReturnFromIdle() 
	{
		base.OnReturnFromIdle();
		// A returning worker counts as arrived straight away, so progress resumes without waiting
		// for the position check in Update.
		m_AScavengeWorkerHasArrived = true;
	}
	
}
