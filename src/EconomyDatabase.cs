/*
 * Groups economy rows from "Economy.Economy" by object id, with one EconomyItem per id holding its
 * per-level EconomyLevelData. ParseRow lets EconomyLevelData read its own fields, then appends the
 * result to the existing item for that id or creates a new item, so rows that share an id
 * accumulate. GetEntry and FindBuildingWithCraftData read that dictionary once LoadDatabase has
 * filled it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class EconomyDatabase : CSVDatabase
{
    private static EconomyDatabase s_Instance;

	private Dictionary<string,EconomyItem> m_EconomyData = new Dictionary<string,EconomyItem>();

    private EconomyDatabase()
    {
    }

    public static EconomyDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new EconomyDatabase();
        }
        return s_Instance;
    }

	public void LoadDatabase()
    {
		string json = CloudDatabaseManager.Instance().GetDatabase("Economy.Economy");
		LoadFromData(json, true, false);
		UnloadCSVData();
	}

	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
        EconomyLevelData data = new EconomyLevelData();
		data.ParseRow(entry);
		
		EconomyItem item = null;

		if (m_EconomyData.ContainsKey(data.m_Id))
		{
			item = m_EconomyData[data.m_Id];
		}
		else
		{
			item = new EconomyItem();
			m_EconomyData.Add(data.m_Id, item);
		}

		item.AddLevelData(data);
	}

	public EconomyLevelData GetEntry(string objectId, int level)
	{
		// Levels below 1 are treated as level 1, so GetEntry(id, 0) returns the level-1 data. An
		// unknown id, or a level the item lacks, gives null.
		if (level < 1)
		{
			level = 1;
		}

		if (m_EconomyData.ContainsKey(objectId))
		{
			EconomyItem item = m_EconomyData[objectId];

			if (item.HasLevelData(level))
			{
				return item.GetLevelData(level);
			}
		}
		return null;
	}



	public string FindBuildingWithCraftData(string craftID)
	{
		foreach( KeyValuePair<string,EconomyItem> kv in m_EconomyData )
		{
			// Walks levels 1, 2, 3 and so on until GetLevelData gives null, so a gap in the level
			// numbers ends the search for that item. The first object in dictionary order with a
			// matching harvest action id is returned.
			int level = 1;
			EconomyLevelData data = kv.Value.GetLevelData(level);
			while( data != null )
			{
				for( int i=0;i<data.m_HarvestActions.Count;i++ )
				{
					if( data.m_HarvestActions[i].ActionId == craftID )
					{
						return kv.Key;
					}
				}
				level++;
				data = kv.Value.GetLevelData(level);
			}
		}
		return string.Empty;
	}
}
