/*
 * Builds one named analytics event as a key/value bag and hands it to the DDNA SDK. The
 * constructor takes a snapshot of economy and population stats from the live game world. Callers
 * add more keys with SetParameter or AddResources, and TransmitDDNA copies every pair into a
 * GameEvent and records it.
 */
using System.Collections.Generic;
using UnityEngine;
using DeltaDNA;

public class AnalyticsEvent : object
{
	/// <summary>
	/// Created lazily by SetParameter and set back to null by EraseParams, so GetParams can return
	/// null.
	/// </summary>
	private Dictionary<string, object> m_Params;
	private string m_EventID = string.Empty;

	public AnalyticsEvent(string eventID)
	{
		this.m_EventID = eventID;

		// Economy stats are added only once the world reports fully loaded. The population stats
		// below only need a people manager, so an event can carry one group without the other.
		if(Jet.Singleton<Economy>.IsInstanced() 
		&& GameWorld.GetInstance() != null
		&& GameWorld.GetInstance().IsFullyLoaded())
		{
			SetParameter("userXP", Economy.Instance().Xp);
			SetParameter("userLevel", Economy.Instance().XpLevelTruncated);
			SetParameter("storageCapacity", Economy.Instance().GetStoreCapacity());
			SetParameter("storageUsed", Economy.Instance().GetStoreUsed());
			SetParameter("grindCurrency",Economy.Instance().Coins);
			SetParameter("premiumCurrency",Economy.Instance().Premium);
		}

		if(GameWorld.GetInstance() != null 
		&& GameWorld.GetInstance().GetPeopleManager() != null)
		{
			SetParameter("populationCapacity", GameWorld.GetInstance().GetPeopleManager().GetPopulationCount());
			SetParameter("populationAvailable", GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());
		}
	}

	public void SetParameter(string key, object value)
	{
		if(this.m_Params == null)
		{
			this.m_Params = new Dictionary<string, object>();
		}

		// Indexer assignment replaces any existing value, so a repeated key keeps the last value
		// set.
		this.m_Params[key] = value;
	}
	
	public void EraseParams()
	{
		this.m_Params = null;
	}

	public Dictionary<string, object> GetParams()
	{
		return this.m_Params;
	}

	public string GetEventID()
	{
		return this.m_EventID;
	}

	public void TransmitDDNA()
	{
		GameEvent ev = new GameEvent(GetEventID());

		Dictionary<string,object> paramsDict = GetParams();
		if(paramsDict != null)
		{
			foreach(KeyValuePair<string,object> pair in paramsDict)
			{
				ev.AddParam(pair.Key, pair.Value);
			}
		}
		DDNA.Instance.RecordEvent(ev);
	}

	public void AddResources(ResourceBundle bundle)
	{
		if(bundle == null)
		{
			return;
		}
		// Keys are numbered from 1 in the bundle's enumeration order. A bundle of wood and stone
		// gives resource1Name, resource1Amount, resource2Name and resource2Amount.
		int resIdx = 0;
		foreach(KeyValuePair<string, int> pair in bundle.m_Resources)
		{
			resIdx += 1;
			SetParameter("resource" + resIdx + "Name", pair.Key);
			SetParameter("resource" + resIdx + "Amount", pair.Value);
		}
	}
}
