/*
 * Loads timed offer rows from "IAP.Offers" into a list kept in table order. Each row gives a start
 * delay in days, an availability length in days and bonus percentages for five premium packs.
 * GetOfferData returns the stored list itself.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class OffersDatabase : CSVDatabase
{
	public class OfferData
	{
		public int m_DelayDays = 0;
		public int m_AvailableDays = 0;
		public Dictionary<string, int> m_BonusPercentages = new Dictionary<string, int>();
	}

	private static OffersDatabase s_Instance;

	private List<OfferData> m_OfferData = new List<OfferData>();

	private OffersDatabase()
	{
	}

	public static OffersDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new OffersDatabase();
		}
		return s_Instance;
	}

	public void LoadDatabase()
	{
		string json = CloudDatabaseManager.Instance().GetDatabase("IAP.Offers");
		LoadFromData(json, true, false);
		UnloadCSVData();
	}

	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		OfferData data = new OfferData();

		data.m_DelayDays = entry.GetInteger("DelayDays", 0);
		data.m_AvailableDays = entry.GetInteger("AvailableDays", 0);
		// The PercentFreePremium1 to PercentFreePremium5 columns are stored under the keys
		// Premium1 to Premium5. Every OfferData therefore holds all five keys, whatever the row
		// contains.
		data.m_BonusPercentages["Premium1"] = entry.GetInteger("PercentFreePremium1", 0);
		data.m_BonusPercentages["Premium2"] = entry.GetInteger("PercentFreePremium2", 0);
		data.m_BonusPercentages["Premium3"] = entry.GetInteger("PercentFreePremium3", 0);
		data.m_BonusPercentages["Premium4"] = entry.GetInteger("PercentFreePremium4", 0);
		data.m_BonusPercentages["Premium5"] = entry.GetInteger("PercentFreePremium5", 0);

		m_OfferData.Add(data);
	}

	public List<OfferData> GetOfferData()
	{
		return m_OfferData;
	}
}
