/*
 * Tracks resources that people are bringing to the camp store and registers the store as the
 * single instance. Loads are grouped into PendingResources, with pending groups keyed by resource
 * ID and carrying groups keyed by resource ID plus source building. Claim methods hand each
 * member's load to Economy and drop emptied groups. Pending groups also get a marker position
 * around the store's footprint and raise an alert when a group is first created. Loading,
 * harvesting, level changes and removal all refresh the store capacity held by Economy.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

using Jet.SVG;

public class Store : Building
{
    /// <summary>
    /// A group of people bringing the same resource. m_StorePosition and m_StorePositionScale give
    /// each group a spread-out horizontal offset and a random size.
    /// </summary>
    public class PendingResources
    {
        public List<PeopleManager.Person> m_People = new List<PeopleManager.Person>();
        public string m_Resource = string.Empty;
        public Vector3 m_Position = new Vector3();
        public string m_ID = string.Empty;
        public float m_StorePosition = 0.0f;
        public float m_StorePositionScale = 1.0f;

        /// <summary>
        /// These two static values are shared by every group, so positions spread across all groups
        /// ever created, not per store.
        /// </summary>
        private static float s_LastStorePosition = -150.0f;
        private static float s_Step = 15.0f;

        public PendingResources()
        {
            m_StorePosition = s_LastStorePosition;
            m_StorePositionScale = UnityEngine.Random.Range(0.9f, 1.2f);
            // Each new group moves the next position right by 1 to 2 steps. Past 150, the step
            // halves and the position wraps near -150. For example, a step of 15 becomes 7.5 and
            // then 3.75, which is below 5 and so resets to 25.
            s_LastStorePosition += s_Step * UnityEngine.Random.Range(1.0f, 2.0f);
            if (s_LastStorePosition > 150.0f)
            {
                s_Step *= 0.5f;
                if (s_Step < 5.0f)
                {
                    s_Step = 25.0f;
                }
                
                s_LastStorePosition = -150.0f + s_Step;
            }
        }

        public int GetCount()
        {
            int count = 0;
            // The count is the sum of what each member carries, not the number of people.
            for(int i = 0; i < m_People.Count; ++i)
            {
                count += m_People[i].GetCarryingResourceAmount();
            }
            return count;
        }
    }

    /// <summary>
    /// Pending groups are keyed by resource ID alone. Carrying groups are keyed by resource ID
    /// concatenated with the source building's string form.
    /// </summary>
    private Dictionary<string, PendingResources> m_PendingResources = new Dictionary<string, PendingResources>();
    private Dictionary<string, PendingResources> m_CarryingResources = new Dictionary<string, PendingResources>();

	public override void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
		base.OnDestroy();
	}

	public override void Start()
	{
		if (s_Instance != null)
			Debug.LogWarning("There are multiple Stores, the most recent one will be used");
		s_Instance = this;

		m_ShowLabel = true;

		base.Start();
	}
	
	// Handle context menu responses
    protected override void AddContextButtons(ref System.Collections.Generic.List<ContextButton> buttons)
	{
		base.AddContextButtons(ref buttons);
	}
	
	public override void OnContextButton(ContextButton button)
	{
		base.OnContextButton(button);

	}
	
	protected override void ShowWhenSelected()
	{
		base.ShowWhenSelected();

		if (GetHealthBarPercent() < 1.0f && !IsBeingRepaired() && ShowRepairMenu(false, "StoreHouse"))
		{ // Can repair.
		}
		else if (QuestManager.Instance().GetElementVisibility(UIElement.eMenu_StoreHouse) || Economy.Instance().IsStoreFull())
        {	
			MenuLayerHUDStoreHouse.SetMode(MenuLayerHUDStoreHouse.StorageDisplay.eInventory);
			MenuRoot.Instance().StartMenu("StoreHouse", true);
        }
	}
	
	public override void DeSerialize(JToken data) 
	{
		base.DeSerialize(data);
		// Capacity is recomputed after load, harvest and level change, since each can alter what
		// the store holds.
		SetStoreCapacity();
	}

   public override bool Harvest()
    {
        if (base.Harvest())
        {
	        SetStoreCapacity();
			return true;
        }

        return false;
    }

	public override void SetLevel(int level)
	{
		base.SetLevel(level);
		SetStoreCapacity();
	}

	public override void OnRemove()
	{
		base.OnRemove();
		Economy.Instance().RefreshStoreCapacity();
	}

    private void SetStoreCapacity()
    {
        Economy.Instance().RefreshStoreCapacity();
    }

    public PendingResources AddToCarryingResource(PeopleManager.Person person)
    {
        // Only people carrying something from a known building are grouped. Otherwise the result
        // is null.
        if (person.IsCarryingResource() == true && person.GetCarryingFromBuilding() != null)
        {
            PendingResources pendingResource = null;
            // This key is rebuilt in RemoveFromCarryingResource. Both must build it the same way,
            // or removals miss the group.
            string key = person.GetCarryingResourceID() + person.GetCarryingFromBuilding();
            if (m_CarryingResources.ContainsKey(key) == true)
            {
                pendingResource = m_CarryingResources[key];
            }
            else
            {
                pendingResource = new PendingResources();
                pendingResource.m_Resource = person.GetCarryingResourceID();
                pendingResource.m_Position = person.GetAICharacter().transform.position;
                pendingResource.m_ID = key;
                m_CarryingResources[key] = pendingResource;
            }

            pendingResource.m_People.Add(person);
            return pendingResource;
        }

        return null;
    }

    public void RemoveFromCarryingResource(PeopleManager.Person person)
    {
        if (person.IsCarryingResource() == true && person.GetCarryingFromBuilding() != null)
        {
            PendingResources pendingResource = null;
            string key = person.GetCarryingResourceID() + person.GetCarryingFromBuilding();
            if (m_CarryingResources.ContainsKey(key) == true)
            {
                pendingResource = m_CarryingResources[key];
                if (pendingResource.m_People.Contains(person) == true)
                {
                    pendingResource.m_People.Remove(person);
                }

                // A group is deleted once its last member leaves.
                if (pendingResource.m_People.Count <= 0)
                {
                    m_CarryingResources.Remove(key);
                }
            }
        }
    }

    public void RemoveFromCarryingResource(PendingResources pr, PeopleManager.Person person)
    {
        if (pr != null && person != null)
        {
            if (pr.m_People.Contains(person) == true)
            {
                pr.m_People.Remove(person);
            }

            if (pr.m_People.Count <= 0)
            {
                m_CarryingResources.Remove(pr.m_ID);
            }
        }
    }

    public void ClaimCarryingResources(string id)
    {
        if (m_CarryingResources.ContainsKey(id) == true)
        {
            PendingResources carryingResources = m_CarryingResources[id];
            // The loop runs backwards so RemoveAt does not skip the next element. Anyone still
            // carrying after collection stays in the group.
            for (int i = carryingResources.m_People.Count - 1; i >= 0; --i)
            {
                PeopleManager.Person person = carryingResources.m_People[i];
                Economy.Instance().CollectResourceFromPerson(person);
                if (person.IsCarryingResource() == false)
                {
                    carryingResources.m_People.RemoveAt(i);
                }
            }

            if (carryingResources.m_People.Count <= 0)
            {
                m_CarryingResources.Remove(id);
            }
        }
    }

    public PendingResources AddToPendingResource(PeopleManager.Person person)
    {
        if (person.IsCarryingResource() == true)
        {
            PendingResources pendingResource = null;
            // People carrying the same resource share one group. Only the first person creates it,
            // fixes its marker position and raises the resource-ready alert.
            if (m_PendingResources.ContainsKey(person.GetCarryingResourceID()) == true)
            {
                pendingResource = m_PendingResources[person.GetCarryingResourceID()];
            }
            else
            {
                pendingResource = new PendingResources();
                pendingResource.m_ID = person.GetCarryingResourceID();
                pendingResource.m_Resource = person.GetCarryingResourceID();
                pendingResource.m_Position = GetPendingResourceLocation();
                m_PendingResources[person.GetCarryingResourceID()] = pendingResource;

                // Add an alert.
                string format = DictionaryManager.GetPhraseFromDefultDictionary("Alert_ResourceReady");
				
				// Translate the resource before adding it
				string resourceKey = DictionaryManager.GetPhraseFromDefultDictionary(person.GetCarryingResourceID());
				// If the resource ID has no translation, the raw ID is shown in the alert.
				if (resourceKey == null)
					resourceKey = person.GetCarryingResourceID();
				
                string message = string.Format(format, resourceKey);
                Jet.Singleton<GameAlertManager>.Instance().AddAlert(GetDatabaseID(), message, this.transform);
            }

            pendingResource.m_People.Add(person);
            return pendingResource;
        }

        return null;
    }

    /// <summary>
    /// Picks one of 16 marker slots around the store, using the current group count plus offset.
    /// Half the grid size is the distance from the centre. For example, with two groups and an
    /// offset of 0, slot 2 moves z by half the grid height. If an existing group already sits
    /// there, slot 3 is tried next. Counts beyond 15 fall back to a random slot from 0 to 13 that
    /// may overlap.
    /// </summary>
    public Vector3 GetPendingResourceLocation(int offset = 0, bool allowOverlap = false)
    {
        Vector2 storeGridSize = GetGridSize() * 0.5f;
        Vector3 storePosition = transform.position;
        int pendingCount = m_PendingResources.Count + offset;
        if (allowOverlap == true)
        {
            pendingCount = Random.Range(0, 14);
        }

        switch (pendingCount)
        {
            case 0: storePosition.x += storeGridSize.x; break;
            case 1: storePosition.x -= storeGridSize.x; break;
            case 2: storePosition.z += storeGridSize.y; break;
            case 3: storePosition.z -= storeGridSize.y; break;
            case 4: storePosition.x += storeGridSize.x; storePosition.z += storeGridSize.y; break;
            case 5: storePosition.x += storeGridSize.x; storePosition.z -= storeGridSize.y; break;
            case 6: storePosition.x -= storeGridSize.x; storePosition.z += storeGridSize.y; break;
            case 7: storePosition.x -= storeGridSize.x; storePosition.z -= storeGridSize.y; break;
            case 8: storePosition.x += storeGridSize.x * 0.5f; storePosition.z += storeGridSize.y; break;
            case 9: storePosition.x -= storeGridSize.x * 0.5f; storePosition.z -= storeGridSize.y; break;
            case 10: storePosition.z += storeGridSize.y * 0.5f; storePosition.z += storeGridSize.y; break;
            case 11: storePosition.z -= storeGridSize.y * 0.5f; storePosition.z -= storeGridSize.y; break;
            case 12: storePosition.x += storeGridSize.x; storePosition.z += storeGridSize.y * 0.5f; break;
            case 13: storePosition.x += storeGridSize.x; storePosition.z -= storeGridSize.y * 0.5f; break;
            case 14: storePosition.x -= storeGridSize.x; storePosition.z += storeGridSize.y * 0.5f; break;
            case 15: storePosition.x -= storeGridSize.x; storePosition.z -= storeGridSize.y * 0.5f; break;
            default: return GetPendingResourceLocation(0, true);
        }

        if (allowOverlap == false)
        {
            foreach(KeyValuePair<string, PendingResources> pendingResource in m_PendingResources)
            {
                if (pendingResource.Value.m_Position == storePosition)
                {
                    return GetPendingResourceLocation(offset + 1);
                }
            }
        }

        return storePosition;
    }

    public void RemoveFromPendingResources(PeopleManager.Person person)
    {
        if (person.IsCarryingResource() == true)
        {
            PendingResources pendingResource = null;
            string key = person.GetCarryingResourceID();
            if (m_PendingResources.ContainsKey(key) == true)
            {
                pendingResource = m_PendingResources[key];
                if (pendingResource.m_People.Contains(person) == true)
                {
                    pendingResource.m_People.Remove(person);
                }

                if (pendingResource.m_People.Count <= 0)
                {
                    m_PendingResources.Remove(key);
                }
            }    
        }
    }

    public void ClaimPendingResources(string id)
    {
        if (m_PendingResources.ContainsKey(id) == true)
        {
            PendingResources pendingResources = m_PendingResources[id];
            // The loop runs backwards so RemoveAt keeps the indices valid. A person stays only if
            // collection left them still carrying.
            for (int i = pendingResources.m_People.Count - 1; i >= 0; --i)
            {
                PeopleManager.Person person = pendingResources.m_People[i];
                Economy.Instance().CollectResourceFromPerson(person);
                if (person.IsCarryingResource() == false)
                {
                    pendingResources.m_People.RemoveAt(i);
                }
            }

            if (pendingResources.m_People.Count <= 0)
            {
                m_PendingResources.Remove(id);
            }
        }
		else
		{
			// Delegate to the carrying resources if not found.
			ClaimCarryingResources(id);
		}
    }

    public Dictionary<string, PendingResources> GetPendingResources()
    {
        // The live dictionaries are returned, so callers see and can change this store's state
        // directly.
        return m_PendingResources;
    }

    public Dictionary<string, PendingResources> GetCarryingResources()
    {
        return m_CarryingResources;
    }

    private static Store s_Instance;
    public static Store GetInstance()
    {
        return s_Instance;
    }
}
