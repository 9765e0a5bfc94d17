/*
 * Loads boat house expeditions from the "Settings.BoatHouse" CSV, each with an integer ID, a cost
 * bundle and a reward bundle. ParseRow reads numbered column pairs for each bundle until the next
 * number's column is missing, and adds coins and premium to dedicated fields. GetNextExpedition
 * hands rows out in file order, skipping IDs the caller reports as used. Once every ID is used, it
 * returns a random row instead.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class BoatHouseDatabase : CSVDatabase 
{
	
	private static BoatHouseDatabase s_Instance;

	private List<BoatHouseDatabaseRow> m_Rows = new List<BoatHouseDatabaseRow>();
	
	private BoatHouseDatabase() {}
	
	public static BoatHouseDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new BoatHouseDatabase();
		}
		
		return s_Instance;
	}
	
	public void LoadDatabase()
	{
		string data = CloudDatabaseManager.Instance().GetDatabase("Settings.BoatHouse");
		LoadFromData(data,true,false);
		UnloadCSVData();
	}

	public class BoatHouseDatabaseRow
	{
		public ResourceBundle m_Rewards;
		public ResourceBundle m_Costs;
		public int m_ID = -1;
	}

	public BoatHouseDatabaseRow GetNextExpedition(List<int> usedIDs)
	{
		// With no rows loaded there is nothing to offer, so the caller gets null.
		if(m_Rows.Count<=0){ return null;}

		//First check for unused IDs
		for(int i=0;i<m_Rows.Count;i++)
		{
			if(!usedIDs.Contains(m_Rows[i].m_ID))
			{
				return m_Rows[i];
			}
		}

		//If we are here then there are no unused IDs remaining - pick a random one 
		int rand = Random.Range(0,m_Rows.Count);
		// The integer overload of Random.Range excludes the maximum, so with 3 rows the index is
		// 0, 1 or 2.
		return m_Rows[rand];
	}

	public BoatHouseDatabaseRow GetExpeditionData(int id)
	{
		// Linear search in file order; if IDs repeat, the first match wins, and an unknown ID
		// yields null.
		for(int i=0;i<m_Rows.Count;i++)
		{
			if(m_Rows[i].m_ID == id)
			{
				return m_Rows[i];
			}
		}

		return null;
	}


	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		int id = (int)entry.GetNumber("ID", 0);

		BoatHouseDatabaseRow row = new BoatHouseDatabaseRow();
		row.m_ID = id;

		int i = 1;
		ResourceBundle costs = new ResourceBundle();
		// Stops at the first number whose Resource column returns null, so Resource1, Resource2,
		// Resource4 reads only the first two; an empty name is skipped without ending the loop.
		while(entry.GetValue("Resource"+i)!=null)
		{
			string resource = entry.GetString("Resource"+i);
			int cost = entry.GetInteger("ResQty"+i, 0);

			if(!string.IsNullOrEmpty(resource))
			{
				// Matched case-insensitively and summed, so "Coins" with 10 and "coins" with 5 in
				// two columns costs 15.
				if (resource.ToLowerInvariant() == "coins")
				{
					costs.m_Coins += cost;
				}
				else if (resource.ToLowerInvariant() == "premium")
				{
					costs.m_Premium += cost;
				}
				else
				{
					costs.SetResource(resource, cost);
				}
			}

			i++;
		}

		// Reset so product columns are numbered from 1 as well.
		i = 1;
		ResourceBundle rewards = new ResourceBundle();		
		while(entry.GetValue("Product"+i)!=null)
		{
			string resource = entry.GetString("Product"+i);
			int quantity = entry.GetInteger("ProdQty"+i, 0);

			if(!string.IsNullOrEmpty(resource))
			{
				if (resource.ToLowerInvariant() == "coins")
				{
					rewards.m_Coins += quantity;
				}
				else if (resource.ToLowerInvariant() == "premium")
				{
					rewards.m_Premium += quantity;
				}
				else
				{
					rewards.SetResource(resource, quantity);
				}
			}

			i++;
		}
		
		row.m_Rewards = rewards;
		row.m_Costs = costs;

		m_Rows.Add(row);
	}

	public List<BoatHouseDatabaseRow> GetAllData()
	{
		return m_Rows;
	}
}
