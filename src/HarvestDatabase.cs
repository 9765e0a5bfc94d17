/*
 * Indexes harvest actions from "Economy.HarvestActions" in two ways: by action id, and by the
 * resource each action yields in each of four seasons. ParseRow builds a HarvestAction from the
 * row and files it in both dictionaries. GetAction gives null for an unknown id, and
 * GetActionsByResource gives an empty read-only list for an unknown resource.
 */
using System.Collections.Generic;
using Jet;
using Newtonsoft.Json;

public class HarvestDatabase : CSVDatabase
{
    private static HarvestDatabase s_Instance;

	private Dictionary<string,HarvestAction> m_Actions = new Dictionary<string,HarvestAction>();
	private Dictionary<string,List<HarvestAction>> m_ActionsByResource = new Dictionary<string, List<HarvestAction>>(); 
	private HarvestDatabase()
    {
    }

    public static HarvestDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new HarvestDatabase();
        }
        return s_Instance;
    }

    public void LoadDatabase()
    {
		string json = CloudDatabaseManager.Instance().GetDatabase("Economy.HarvestActions");
		LoadFromData(json, true, false);
		UnloadCSVData();
    }

	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		HarvestAction action = new HarvestAction(entry);
		// Dictionary.Add throws ArgumentException on a repeated action id.
		m_Actions.Add(action.ActionId, action);

		// Values 0 to 3 are cast to WeatherManager.Season. An action that yields the same resource
		// in several seasons is added to that resource's list once per season, so a resource
		// yielded in all four seasons lists the action four times.
		for (int i = 0; i < 4; i++)
		{
			string resourceId = action.GetResourceId((WeatherManager.Season)i);
			if (!m_ActionsByResource.ContainsKey(resourceId))
			{
				m_ActionsByResource[resourceId] = new List<HarvestAction>();
			}
			m_ActionsByResource[resourceId].Add(action);
		}
	}

	public HarvestAction GetAction(string action)
	{
		if (m_Actions.ContainsKey(action))
		{
			return m_Actions[action];
		}
		return null;
	}

	public Dictionary<string,HarvestAction> GetAllActions()
	{
		return m_Actions;
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<HarvestAction> GetActionsByResource(string resourceId)
	{
		if (m_ActionsByResource.ContainsKey(resourceId))
		{
			return m_ActionsByResource[resourceId].AsReadOnly();
		}
		return new List<HarvestAction>().AsReadOnly();
	}
}
