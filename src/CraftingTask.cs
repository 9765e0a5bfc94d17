/*
 * Holds one crafting job's recipe, assigned workers and time counters, and saves or restores them
 * as JSON. Completion depends only on m_TimeElapsed reaching m_TimeToComplete, and SpeedUp and the
 * skip-time cheat both finish a task by pushing elapsed one past the duration.
 */
using UnityEngine;

using System.Collections.Generic;
using Newtonsoft.Json.Linq;

//===============================================
// A task that is either in progress at a crafting shop 
// or completed and outstanding uncollected
//===============================================
public class CraftingTask
{
	public CraftingData m_CraftingData = null;
	public int m_AlreadyClaimed = 0; //count to note how much of this task we have already claimed on this shift
	/// <summary>
	/// Total duration in seconds, copied from the recipe; the task counts as done once
	/// m_TimeElapsed reaches it.
	/// </summary>
	public int m_TimeToComplete = 0;
	public int m_TimeElapsed = 0;
	public int m_TimeLastUpdated = 0;

	public List<PeopleManager.Person> m_Workers = new List<PeopleManager.Person>();

	public bool m_AWorkerHasArrived = true;
	
	public CraftingTask ()
	{}

	public CraftingTask(CraftingData data, List<PeopleManager.Person> assignedWorkers)
	{
		m_CraftingData = data;
		// The caller's list itself is kept rather than a copy, so later changes through either
		// reference are shared.
		m_Workers = assignedWorkers;

		m_TimeToComplete = data.TimeInSeconds;
		m_TimeLastUpdated = PlayerProfile.Instance().GetGameTime();
		m_TimeElapsed = 0;
	}

	public bool IsWaitingToBeHarvested () {

        // Dev/Cheat code to skip time 
		if(GameCheats.SKIP_CRAFTING_TIME)
		{
			// With the cheat on, this read also writes elapsed past the duration, so the task
			// stays finished even after the cheat is turned off.
			m_TimeElapsed = m_TimeToComplete+1;
		}

		return m_TimeElapsed >= m_TimeToComplete;
	}

	public int GetTimeRemaining ()
	{

		if(GameCheats.SKIP_CRAFTING_TIME)
		{
			m_TimeElapsed = m_TimeToComplete+1;
		}

		// The result goes negative once elapsed overshoots: after SpeedUp on a 60 s task, elapsed
		// is 61, so this returns -1.
		return m_TimeToComplete - m_TimeElapsed;
	}

	public void SpeedUp ()
	{
		m_TimeElapsed = m_TimeToComplete + 1;
	}
	
	public virtual void Serialize (ref JObject data) {
		data["Duration"] = m_TimeToComplete;
		data["Elapsed"] = m_TimeElapsed;
		data["Updated"] = m_TimeLastUpdated;
		data["Claimed"] = m_AlreadyClaimed;
		
		// Only the recipe id is saved; DeSerialize looks the full CraftingData back up by this id.
		data["Recipe"] = m_CraftingData.m_Id;
		
		JArray workerArray = new JArray();
		for (int i = 0; i < m_Workers.Count; i++)
		{
			workerArray.Add(m_Workers[i].Id);
		}
		
		data["Workers"] = workerArray;
	}
	
	/// <summary>
	/// Keys missing from data leave their fields unchanged; null data or a null building logs an
	/// error and changes nothing.
	/// </summary>
	public virtual void DeSerialize(JToken data, Building building) {
		if (data == null) {
			Jet.Debug.LogError ("Crafting task deserialise null data!");
			return;
		}

		if (building == null) {
			Jet.Debug.LogError ("Crafting task deserialise null building");
			return;
		}

		if (data["Duration"] != null) {
			m_TimeToComplete = (int)data["Duration"];
		}
		
		if (data["Elapsed"] != null) {
			m_TimeElapsed = (int)data["Elapsed"];
		}
		
		if (data["Updated"] != null) {
			m_TimeLastUpdated = (int)data["Updated"];
		}
		
		if (data["Claimed"] != null) {
			m_AlreadyClaimed = (int)data["Claimed"];
		}
		
		if (data["Recipe"] != null) {
			m_CraftingData = CraftingDatabase.Instance()
				.GetRecipeById(data["Recipe"].ToString());
		}
		
		if (data["Workers"] != null) {
			
			JArray workerArray = data["Workers"] as JArray;
			
			// Workers are appended to the existing list and allocated to the given building for
			// crafting; ids with no matching person are skipped silently.
			for(int i = 0; i < workerArray.Count; ++i)
			{
				PeopleManager.Person person = GameWorld.GetInstance()
					.GetPeopleManager()
					.GetPersonById((int)workerArray[i]);
				
				if (person != null)
				{
					person.AllocateToBuilding(building, PeopleManager.Person.BuildingAllocationReason.eCrafting);
					m_Workers.Add(person);
				}
			}
			
			
		}
	}
}
