/*
 * Reads in-app purchase product rows from "IAP.Products" into two stores: a dictionary keyed by
 * product id, and a list of ids in table order. GetProductData returns null for an unknown id, and
 * GetProductIds exposes the list read-only.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class IAPDatabase : CSVDatabase
{
    private static IAPDatabase s_Instance;

	private Dictionary<string,IAPProductData> m_Products = new Dictionary<string, IAPProductData>(); 
	private List<string> m_ProductIds = new List<string>();

    private IAPDatabase()
    {
    }

    public static IAPDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new IAPDatabase();
        }
        return s_Instance;
    }

	public void LoadDatabase()
    {
		string json = CloudDatabaseManager.Instance().GetDatabase("IAP.Products");
		LoadFromData(json, true, false);
		UnloadCSVData();
	}

	protected override void ParseRow(CSVDatabase.CSVRow entry)
	{
		IAPProductData data = new IAPProductData(entry);
		// The indexer overwrites a repeated id, so the last row wins. The id list still gets the
		// duplicate, so GetProductIds can list the same id twice.
		m_Products[data.m_ProductId] = data;
		m_ProductIds.Add(data.m_ProductId);
	}

	public IAPProductData GetProductData(string productId)
	{
		if (m_Products.ContainsKey(productId))
		{
			return m_Products[productId];
		}
		return null;
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<string> GetProductIds()
	{
		return m_ProductIds.AsReadOnly();
	}
}
