/*
 * Runs a dock building that sends chosen people on timed expeditions and pays out a reward crate
 * when each one ends. Update drives a single ExpeditionData record: it waits until every assigned
 * person reaches the door, then advances elapsed time from the profile's game clock. It also moves
 * a boat prefab between the dock and the sea according to that progress. StartExpedition fills the
 * record, Harvest pays out and clears it, and the next GetExpeditionData call creates a fresh
 * record from the database, given the list of completed expedition IDs. Serialize and DeSerialize
 * carry the record, the start counter and the completed IDs through saves.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class BoatHouse : Building 
{
	/// <summary>
	/// Created in Update once the level reaches 2 and destroyed if the level drops below 2. Every
	/// boat step checks it for null.
	/// </summary>
	private GameObject m_Boat;
	private ExpeditionData m_ExpeditionData;
	private int m_NumExpeditionsStarted = 0;
	private ParticleSystem m_WakeParticlesOut;
	private ParticleSystem m_WakeParticlesHome;

	public static Vector3 s_DefaultPos 				    = new Vector3(-34.0f, 0.2f, -20.0f);
	public static float s_DefaultyRot 			        = 38.0f;
	public static Vector3 s_BoatDockedPotision  		= new Vector3(-36.32f, 0.0f, -22.18f);
	public static Vector3 s_BoatAtSeaPotision			= new Vector3(-114.3f, 0.0f, -122.0f);
	public static Vector3 s_DoorPosition		   		= new Vector3(-31.6f, 2.0f, -20.0f);

	/// <summary>
	/// Database IDs of expeditions already harvested, each added once. The list is passed to the
	/// database whenever a new expedition is picked.
	/// </summary>
	private List<int> m_UsedExpeditionIDS = new List<int>();


	public List<int> GetUsedExpeditionIDS()
	{
		return m_UsedExpeditionIDS;
	}

	/// <summary>
	/// Set in Start, so Instance() returns null until a boat house has started. A later boat house
	/// would overwrite it.
	/// </summary>
	private static BoatHouse s_Instance = null;

	public static BoatHouse Instance()
	{
		return s_Instance;
	}

	/// <summary>
	/// Saved state of the current expedition. m_GameTimeLastUpdate holds the game-clock reading
	/// from the last Update tick, so the next tick adds the difference to the elapsed time.
	/// </summary>
	public class ExpeditionData
	{
		public int m_ExpeditionDurationSeconds;	// Expediton time in seconds
		public int m_ExpeditionTimeElapsed;		// in seconds
		public bool m_ExpeditionStarted;
		public bool m_ExpeditionFinished;
		public BoatHouseDatabase.BoatHouseDatabaseRow m_Data;
		public List<PeopleManager.Person> m_ExpeditionPeople = new List<PeopleManager.Person>();
		public int m_GameTimeLastUpdate = -1;
		/// <summary>
		/// Starts true. StartExpedition sets it false, and elapsed time does not advance until
		/// Update finds everyone at the door or inside.
		/// </summary>
		public bool m_AllPeopleArrived = true;

		public ExpeditionData()
		{
			
		}

		/// <summary>
		/// Update clamps elapsed to the duration, so the result stays at or above 0 once the
		/// expedition has run.
		/// </summary>
		public float TimeRemaining()
		{
			return 	m_ExpeditionDurationSeconds - m_ExpeditionTimeElapsed;

		}

		/// <summary>
		/// People are saved by Id only and the database row by its m_ID, so m_Data must be set
		/// before saving.
		/// </summary>
		public JObject Serialize()
		{
			JObject Data = new JObject();
			Data["ExpeditionDurationSeconds"] = m_ExpeditionDurationSeconds;
			Data["ExpeditionTimeElapsed"] = m_ExpeditionTimeElapsed;
			Data["GameTimeLastUpdate"] = m_GameTimeLastUpdate;
			Data["ExpeditionStarted"] = m_ExpeditionStarted;
			Data["ExpeditionFinished"] = m_ExpeditionFinished;

			JArray people = new JArray();
			for(int i = 0 ; i < m_ExpeditionPeople.Count ; i++)
			{
				people.Add(m_ExpeditionPeople[i].Id);
			}
			Data["People"] = people;
			Data["DatabaseID"] = m_Data.m_ID;

			return Data;
		}

		/// <summary>
		/// Each field is read only if present; a missing key keeps the default. People that load
		/// are re-allocated to the boat house so they stay assigned after the load.
		/// </summary>
		public void Deserialize(JToken data, BoatHouse boatHouse)
		{
			if(data == null) 
			{
				return;
			}
			
			if(data["ExpeditionDurationSeconds"] != null) 
			{
				m_ExpeditionDurationSeconds = (int)data["ExpeditionDurationSeconds"];
			}
			if(data["ExpeditionTimeElapsed"] != null) 
			{
				m_ExpeditionTimeElapsed = (int)data["ExpeditionTimeElapsed"];
			}
			if(data["GameTimeLastUpdate"] != null) 
			{
				m_GameTimeLastUpdate = (int)data["GameTimeLastUpdate"];
			}
			if(data["ExpeditionStarted"] != null) 
			{
				m_ExpeditionStarted = (bool)data["ExpeditionStarted"];
			}
			if(data["ExpeditionFinished"] != null) 
			{
				m_ExpeditionFinished = (bool)data["ExpeditionFinished"];
			}

			if(data["People"] != null)
			{
				JArray people = data["People"] as JArray;
				for(int i = 0 ; i < people.Count ; i++)
				{
					// An Id that no longer resolves to a person is skipped, so it is not allocated
					// and not added to the list.
					PeopleManager.Person person = GameWorld.GetInstance().GetPeopleManager().GetPersonById((int)people[i]);
					if(person != null)
					{
						person.AllocateToBuilding(boatHouse, PeopleManager.Person.BuildingAllocationReason.eHarvesting);
						m_ExpeditionPeople.Add(person);
					}
				}
			}

			if(data["DatabaseID"] != null)
			{
				m_Data = BoatHouseDatabase.Instance().GetExpeditionData((int)data["DatabaseID"]);
			}

			// A missing DatabaseID, or one the database cannot resolve, falls back to the next
			// expedition picked from the used-ID list.
			if(m_Data == null)
			{
				m_Data = BoatHouseDatabase.Instance().GetNextExpedition(boatHouse.GetUsedExpeditionIDS());
			}
		}

	}

	/// <summary>
	/// Creates the record lazily, so callers always get a non-null value. This is how the next
	/// expedition is set up after Harvest cleared the old one.
	/// </summary>
	public ExpeditionData GetExpeditionData()
	{
		if(m_ExpeditionData == null)
		{
			PopulateNewExpeditionData();
		}

		return m_ExpeditionData;
	}
	
	public void PopulateNewExpeditionData()
	{
		m_ExpeditionData = new ExpeditionData();
		m_ExpeditionData.m_Data = BoatHouseDatabase.Instance().GetNextExpedition(GetUsedExpeditionIDS());
		SaveDataDirty();
		
	}

	public override bool ShowPlotMarkerWhenSelected()
	{
		return false;
	}
	
	public override bool UseOffsetCameraWhenSelected()
	{
		return false;
	}
	

	/// <summary>
	/// Registers the singleton and reports this building to the tech tree. OnCreateBuilding is
	/// reported only when the tree counts none of this building type, while the level is reported
	/// on every start.
	/// </summary>
	public override void Start ()
	{
		base.Start ();
		s_Instance = this;
		SetAssetRotation(s_DefaultyRot);

		// Tech Tree hook
		if(TechTree.Instance().GetBuildingCount(this.m_DatabaseID) < 1)
		{
			TechTree.Instance().OnCreateBuilding(this.m_DatabaseID);
		}
		TechTree.Instance().OnBuildingSetLevel(this.m_DatabaseID, this.m_Level); 

		m_PlacementConfirmed = true;
	}

	public override void OnDestroy ()
	{
		base.OnDestroy ();
	}

	public override void OnRemove()
	{
		base.OnRemove();
	}

	public override void Update ()
	{
		base.Update ();

		if(GameWorld.GetInstance() == null)
		{
			return;
		}

		if(!GameWorld.GetInstance().IsFullyLoaded())
		{
			return;
		}

		// The boat exists only from level 2. Its wakes are switched off when it spawns, and
		// TeleportBoat then snaps it to the spot the current expedition phase calls for rather
		// than sailing it from the dock.
		if(m_Boat == null && m_Level >= 2)
		{
			GameObject boatPF = (GameObject)Resources.Load("Prefabs/BuildingAssets/ColonizerBoat", typeof(GameObject));
			if(boatPF != null)
			{
				m_Boat = (GameObject)Instantiate( boatPF );
				m_Boat.transform.position = s_BoatDockedPotision;
				m_Boat.transform.rotation = Quaternion.Euler(0.0f, s_DefaultyRot, 0.0f);

				Transform outWake = m_Boat.transform.Find("WakeParticlesOut");
				Transform homeWake = m_Boat.transform.Find("WakeParticlesHome");

				if(outWake != null)
				{
					m_WakeParticlesOut = outWake.GetComponent<ParticleSystem>();
				}
				if(homeWake != null)
				{
					m_WakeParticlesHome = homeWake.GetComponent<ParticleSystem>();
				}

				if(m_WakeParticlesOut != null)
				{
					var em = m_WakeParticlesOut.emission;
					em.enabled = false;
				}
				if(m_WakeParticlesHome != null)
				{
					var em = m_WakeParticlesHome.emission;
					em.enabled = false;
				}

				TeleportBoat();

			}

		}
		// Destroy boat if we drop below level 2
		else if(m_Level < 2 && m_Boat != null)
		{
			Destroy(m_Boat);
			m_Boat = null;
		}

		if(m_ExpeditionData != null)
		{
			// Check loaded properly
			for(int i = 0 ; i < m_ExpeditionData.m_ExpeditionPeople.Count ; i++)
			{
				// If any expedition person has no AI character yet, Update stops here for this
				// frame and skips both timing and boat movement. This guarantees that
				// GetAICharacter below never returns null.
				if(m_ExpeditionData.m_ExpeditionPeople[i].GetAICharacter() == null)
				{
					return;
				}
			}

			if(m_ExpeditionData.m_ExpeditionStarted)
			{
				int gameTime = PlayerProfile.Instance().GetGameTime();
				// Example: last update at 1000 and now 1012 gives a dt of 12. The new reading is
				// stored before any branch, so the next tick measures from now.
				int dt = gameTime - m_ExpeditionData.m_GameTimeLastUpdate;
				m_ExpeditionData.m_GameTimeLastUpdate = gameTime;
				// Catch change in time delta between time out/time in
				if(dt > 30)
				{
					// A gap of more than 30 seconds marks everyone as arrived, so the whole gap
					// counts toward elapsed time in this same tick. With a dt of 45, elapsed grows
					// by 45.
					m_ExpeditionData.m_AllPeopleArrived = true;
				}

				// Ticks spent waiting add nothing to elapsed time, because dt is only added in the
				// else branch.
				if(m_ExpeditionData.m_AllPeopleArrived == false)
				{
					// Assumed true at first. The first person who is neither inside nor at the
					// allocated building resets it and ends the scan. People found at the building
					// are put inside as the scan passes them, so with one person inside, one at
					// the door and one walking, the second goes inside and the third forces
					// another scan next tick.
					m_ExpeditionData.m_AllPeopleArrived = true;
					for(int i = 0 ; i < m_ExpeditionData.m_ExpeditionPeople.Count ; i++)
					{
						if(m_ExpeditionData.m_ExpeditionPeople[i].GetAICharacter().IsInsideBuilding())
						{
							continue;
						}
						else if(m_ExpeditionData.m_ExpeditionPeople[i].IsAtAllocatedBuilding() == false)
						{
							m_ExpeditionData.m_AllPeopleArrived = false;
							break;
						}
						else
						{
							m_ExpeditionData.m_ExpeditionPeople[i].GetAICharacter().SetInsideBuilding(true);
						}
					}
				}
				else
				{
					for(int i = 0 ; i < m_ExpeditionData.m_ExpeditionPeople.Count ; i++)
					{
						// Everyone is forced inside on each tick once arrival is settled. This
						// covers people marked as arrived by the gap rule or by a speed-up.
						m_ExpeditionData.m_ExpeditionPeople[i].GetAICharacter().SetInsideBuilding(true);
					}

					// Tickle expedition time
					m_ExpeditionData.m_ExpeditionTimeElapsed += dt;
					// Clamped to the duration so TimeRemaining bottoms out at 0. The finished flag
					// then stays true until Harvest clears the record.
					if(m_ExpeditionData.m_ExpeditionTimeElapsed >= m_ExpeditionData.m_ExpeditionDurationSeconds)
					{
						m_ExpeditionData.m_ExpeditionTimeElapsed = m_ExpeditionData.m_ExpeditionDurationSeconds;
						m_ExpeditionData.m_ExpeditionFinished = true;
					
					}
				}
			}
		}

		// With no started expedition, the boat is pinned to the dock every frame.
		if(m_ExpeditionData == null || m_ExpeditionData.m_ExpeditionStarted == false)
		{
			if(m_Boat != null)
			{
				m_Boat.transform.position = s_BoatDockedPotision;
			}
		}
		else
		{
			if(m_Boat != null)
			{
				// Move boat
				Vector3 boatPos = m_Boat.transform.position;
				Vector3 desiredBoatPos = GetBoatDesiredPos();

				Vector3 desiredDelta = desiredBoatPos - boatPos;
				// Moves at 2 units per second toward the target. When the remaining distance is
				// shorter than this frame's step, the boat snaps to the target, so it never
				// overshoots.
				float dist = 2.0f * Time.deltaTime;
				if(dist >  desiredDelta.magnitude)
				{
					m_Boat.transform.position = desiredBoatPos;
				}
				else
				{
					m_Boat.transform.position = boatPos + (desiredDelta.normalized * dist);
				}
			}

		}

	}
	public override void AddToTaskMenu(List<MenuLayerTaskMenu.TaskData> taskList)
	{
		base.AddToTaskMenu(taskList);
		
		// Adds the task entry only for a started expedition. A finished one still counts as
		// started here.
		if(HasInProgressExpedition())
		{
			taskList.Add(new MenuLayerTaskMenu.TaskData(this
			                                            ,new MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate(SpeedUpExpedition)
			                                            ,new MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate(GetExpeditionTimeLeft)
			                                            ,"HUDResourceIcon_TradeCrate.png"
			                                            ,Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary("Expedition")
			                                            ,m_ExpeditionData.m_ExpeditionDurationSeconds
			                                            ));
		}
	}
	
	/// <summary>
	/// Offers an expedition speed-up through the economy only when the base building had no task to
	/// speed up. Returns false in both cases.
	/// </summary>
	public override bool SpeedUpCurrentTask()
	{
		if(base.SpeedUpCurrentTask() == false)
		{
			if(HasInProgressExpedition())
			{
				Economy.Instance().SpeedUpTask(new MenuLayerSpeedUpPopup.SpeedUpConfirmDelegate(SpeedUpExpedition)
				                               ,new MenuLayerSpeedUpPopup.SpeedUpActionTimeLeftDelegate(GetExpeditionTimeLeft)
				                               ,"SpeedUpExpedition");
			}
		}

		SaveDataDirty();
		return false;
	}


	/// <summary>
	/// Returns 0 with no started expedition. Once an expedition is finished it also returns 0,
	/// because elapsed was clamped to the duration.
	/// </summary>
	public int GetExpeditionTimeLeft()
	{
		if(HasInProgressExpedition())
		{
			return (int)m_ExpeditionData.TimeRemaining();
		}
		
		return 0;
	}
	
	/// <summary>
	/// Sets elapsed to the duration only. The finished flag is set by the next Update, which takes
	/// the all-arrived branch and reaches the clamp check. The boat snaps to the dock because a
	/// remaining time of 0 falls inside the 60-second return window.
	/// </summary>
	public void SpeedUpExpedition()
	{
		if(m_ExpeditionData != null && HasInProgressExpedition())
		{
			m_ExpeditionData.m_AllPeopleArrived = true;
			m_ExpeditionData.m_ExpeditionTimeElapsed = m_ExpeditionData.m_ExpeditionDurationSeconds;
			SaveDataDirty();

			if(GameWorld.GetInstance().GetSelectedBuilding() == this)
			{
				GameWorld.GetInstance().CancelCurrentSelection();
			}

			TeleportBoat();
		}
	}

	/// <summary>
	/// Picks the boat's target from expedition progress, using a 2-second departure delay and a
	/// 60-second return window, and sets wake emission as a side effect. m_Boat must be non-null.
	/// Example for a 300-second trip: the boat stays docked while people are still arriving. At
	/// elapsed 10 (remaining 290) it heads to sea with the out wake. At elapsed 250 (remaining 50)
	/// it heads home with the home wake.
	/// </summary>
	private Vector3 GetBoatDesiredPos()
	{
		Vector3 desiredBoatPos = m_Boat.transform.position;
		float boatFlightTime = 2.0f;
		float boatReturnTime = 60.0f;

		bool bShowHomeWake = false;
		bool bShowOutWake = false;

		if(m_ExpeditionData.m_AllPeopleArrived == false)
		{
			desiredBoatPos = s_BoatDockedPotision;
		}
		else if( m_ExpeditionData.m_ExpeditionTimeElapsed > boatFlightTime 
		&& m_ExpeditionData.TimeRemaining() > boatReturnTime )
		{
			bShowOutWake = true;
			desiredBoatPos = s_BoatAtSeaPotision;
		}
		else if( m_ExpeditionData.m_ExpeditionTimeElapsed > 0
		&& m_ExpeditionData.TimeRemaining() < boatReturnTime )
		{
			bShowHomeWake = true;
			desiredBoatPos = s_BoatDockedPotision;
		}
		else
		{
			// Elapsed 0, or a remaining time of exactly 60, falls through to this branch and sends
			// the boat to sea.
			bShowOutWake = true;
			desiredBoatPos = s_BoatAtSeaPotision;
		}

		// Once the boat sits exactly on its target, both wakes go off, so a boat that has stopped
		// shows no wake.
		if(desiredBoatPos == m_Boat.transform.position)
		{
			bShowHomeWake = false;
			bShowOutWake = false;
		}

		if(m_WakeParticlesOut != null)
		{
			var emOut = m_WakeParticlesOut.emission;
			emOut.enabled = bShowOutWake;
		}
		if(m_WakeParticlesHome != null)
		{
			var emHome = m_WakeParticlesHome.emission;
			emHome.enabled = bShowHomeWake;
		}

		return desiredBoatPos;
	}

	public override bool SetProgressBar( MenuLayerHUDProgressIndicators.ProgressBar bar )
	{
		if (base.SetProgressBar (bar) == true)
		{
			return true;
		}

		if ( HasInProgressExpedition () == true 
		&& HasCompletedExpedition() == false )
		{
			// Example: 90 of 360 seconds elapsed gives a bar scale of 0.25 and a time text of 270
			// seconds. Clamp01 keeps the scale within 0 to 1.
			int timeElapsed = m_ExpeditionData.m_ExpeditionTimeElapsed;
			int duration = m_ExpeditionData.m_ExpeditionDurationSeconds;
			int timeLeft = duration - timeElapsed;

			float percent = Mathf.Clamp01( (float)timeElapsed / (float)duration );
			bar.m_BarAnimationScaleNull.SetScale (new Vector4 (percent, 1f, 1f, 1f));

			// The icon is set only when the bar currently shows a different one.
			if (bar.m_CurrentIcon != "TradeCrate") 
			{
				bar.m_CurrentIcon = "TradeCrate";
				Economy.Instance ().SetResourceIcon (bar.m_Icon, "TradeCrate");
			}

			// Set text
			bar.m_TimeVal.SetNumber(timeLeft, Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

			return true;
		}

		return false;
	}
	
	public override void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
	{
		base.SetHarvestItem(item);

		// A finished expedition shows the crate icon with no amount and the crafting-complete
		// label.
		if ( m_ExpeditionData != null 
		&& HasCompletedExpedition() == true )
		{
			
			if (item.m_CurrentIcon != "TradeCrate") 
			{
				item.m_CurrentIcon = "TradeCrate";
				Economy.Instance ().SetResourceIcon (item.m_Icon, "TradeCrate");
			}
			
			item.m_Icon.SetPositionY (-21.0f);
			item.m_Number.SetText (string.Empty);
			
			item.m_Label.SetTextTag ("CraftingCompleteContextLabel");
			
			item.RefreshBG ();
		}
	}

	/// <summary>
	/// When the base building had nothing to harvest, a finished expedition releases its people,
	/// records its ID once, awards its rewards and drops the record. GetExpeditionData then creates
	/// the next one.
	/// </summary>
	public override bool Harvest()
	{
		if (base.Harvest () == false) 
		{
			if( HasCompletedExpedition() )
			{
				for(int i = 0; i < m_ExpeditionData.m_ExpeditionPeople.Count; i++)
				{
					m_ExpeditionData.m_ExpeditionPeople[i].DeAllocate();
				}

				if(m_UsedExpeditionIDS.Contains(m_ExpeditionData.m_Data.m_ID) == false)
				{
					m_UsedExpeditionIDS.Add(m_ExpeditionData.m_Data.m_ID);
				}

				Economy.Instance().AwardCrate(m_ExpeditionData.m_Data.m_Rewards);
				m_ExpeditionData = null;
			}
		}
		SaveDataDirty();
		return true; // Always should return true for menu to be closed
	}

	public override bool HasInProgressAction()
	{
		// True while an expedition has started and is not yet finished. A finished expedition
		// moves the building to the harvest action instead.
		return (base.HasInProgressAction() || HasInProgressExpedition()) && !HasCompletedExpedition();
	}

	public override bool HasHarvestAction()
	{
		return base.HasHarvestAction() || HasCompletedExpedition();
	}

	public bool HasCompletedExpedition()
	{
		return m_ExpeditionData != null && m_ExpeditionData.m_ExpeditionFinished;
	}
	
	public bool HasInProgressExpedition()
	{
		return m_ExpeditionData != null && m_ExpeditionData.m_ExpeditionStarted;
	}

	public override string GetHarvestAction()
	{
		return "TradeCrate";
	}

	/// <summary>
	/// Distance is measured from the door point on the ground plane only, ignoring height. A
	/// character within 1 unit counts as at the building.
	/// </summary>
	public override bool IsCharacterAtBuilding(AICharacter character)
	{
		Vector2 buildingSize = this.GetGridSize();
		float radius = 1.0f;
		
		Vector3 dstToCharacterVect = s_DoorPosition - character.transform.position;
		dstToCharacterVect.y = 0.0f;
		float dstToCharacter = dstToCharacterVect.magnitude;
		
		return ( dstToCharacter < radius);

	}	

	protected override void AddContextButtons( ref List<ContextButton> buttons )
	{
		base.AddContextButtons(ref buttons);
		
		// The button appears only when the building is idle at level 2 or above and no expedition
		// is running or waiting for harvest.
		if( IsNotBeingBuilt() 
		&& GetEconomyData() != null
		&& IsExpeditionAllowed()
		&& !HasInProgressExpedition()
		&& !HasCompletedExpedition())
		{
			string tradeCrateIconPath = Economy.Instance().GetHUDresourceIconPath("TradeCrate");
			ContextButton harvestButton = new ContextButton("Expedition", tradeCrateIconPath, false);
			harvestButton.m_Title = "Expedition";
			buttons.Add( harvestButton );
		}
	}

	public override void OnContextButton(ContextButton button)
	{
		base.OnContextButton(button);
		
		switch( button.m_ID )
		{
			case "Expedition":
			MenuRoot.Instance().StartMenu("Harvest", false);
			break;
		}
	}

	protected virtual bool IsExpeditionAllowed()
	{
		return ( m_BuildState == BuildState.eBuildState_Idle
				&& m_Level >= 2);
	}

	/// <summary>
	/// Expects the record to exist already, as created by GetExpeditionData, because
	/// m_ExpeditionData is used without a null check. The people list is stored by reference, and
	/// setting m_AllPeopleArrived to false makes Update wait for those people before time runs.
	/// </summary>
	public void StartExpedition(List<PeopleManager.Person> people, int time)
	{

		m_ExpeditionData.m_ExpeditionStarted = true;
		m_ExpeditionData.m_ExpeditionFinished = false;
		m_ExpeditionData.m_ExpeditionTimeElapsed = 0;
		m_ExpeditionData.m_ExpeditionDurationSeconds = time;
		m_ExpeditionData.m_GameTimeLastUpdate = PlayerProfile.Instance().GetGameTime();
		m_ExpeditionData.m_ExpeditionPeople = people;
		m_ExpeditionData.m_AllPeopleArrived = false;
		m_NumExpeditionsStarted += 1;
		SaveDataDirty();
	}

	public override Vector3 GetLocationForAIToVisit()
	{
		return s_DoorPosition;
	}

	/// <summary>
	/// The used-ID list is written only when it is non-empty. DeSerialize clears the list first, so
	/// a missing key loads as empty.
	/// </summary>
	protected override void Serialize(ref JObject data)
	{
		base.Serialize(ref data);
		
		if(m_ExpeditionData != null)
		{
			data["ExpeditionData"] = m_ExpeditionData.Serialize();
		}
		data["NumExpeditionsStarted"] = m_NumExpeditionsStarted;

		if(m_UsedExpeditionIDS.Count > 0)
		{
			JArray arr = new JArray();
			for(int i = 0 ; i < m_UsedExpeditionIDS.Count; i++)
			{
				arr.Add(m_UsedExpeditionIDS[i]);
			}
			data["UsedExpeditionIDS"] = arr;
		}

	} 

	public override void DeSerialize(JToken data)
	{
		if(data == null) 
		{
			return;
		}
		
		base.DeSerialize(data);

		if(data["ExpeditionData"] != null)
		{
			m_ExpeditionData = new ExpeditionData();
			m_ExpeditionData.Deserialize(data["ExpeditionData"], this);

			// If the boat does not exist yet, Update places it when the boat spawns at level 2.
			if(m_ExpeditionData.m_ExpeditionStarted && m_Boat != null)
			{
				m_Boat.transform.position = GetBoatDesiredPos();
			}
		}
		if(data["NumExpeditionsStarted"] != null)
		{
			m_NumExpeditionsStarted = (int)data["NumExpeditionsStarted"];
		}

		m_UsedExpeditionIDS.Clear();
		if(data["UsedExpeditionIDS"] != null)
		{
			JArray arr = (JArray)data["UsedExpeditionIDS"];
			for(int i = 0 ; i < arr.Count; i++)
			{
				m_UsedExpeditionIDS.Add((int)arr[i]);
			}
		}

		if(m_ExpeditionData != null)
		{
			TeleportBoat();
		}

	}

	/// <summary>
	/// Snaps the boat straight to its current target instead of sailing it there. Does nothing
	/// unless both a record and a boat exist.
	/// </summary>
	private void TeleportBoat()
	{
		if(m_ExpeditionData != null && m_Boat != null)
		{
			m_Boat.transform.position = GetBoatDesiredPos();
		}
	}

	public override string GetCurrentActionIcon(PeopleManager.Person person)
	{
		return Economy.Instance().GetHUDresourceIconPath("TradeCrate");
	}
	
	public override string GetCurrentActionName(PeopleManager.Person person)
	{
		return "Action_BoatHouse";
	}
}
