/*
 * Singleton CSV database that loads "IAP.CoinPacks" through CloudDatabaseManager. It turns each
 * row into a CoinPackData, keeps them in file order and hands out that list.
 */
using System.Collections.Generic;

public class CoinPackDatabase : CSVDatabase
{
    private List<CoinPackData> m_CoinPackData = new List<CoinPackData>();

    private static CoinPackDatabase s_Instance = null;
    
    private CoinPackDatabase()
    {

    }
        
    static CoinPackDatabase() { }
    public static CoinPackDatabase Instance()
    {
        if(s_Instance == null)
        {
            s_Instance = new CoinPackDatabase();
        }

        return s_Instance;
    }

    public void LoadDatabase()
    {
        string data = CloudDatabaseManager.Instance().GetDatabase("IAP.CoinPacks");
        LoadFromData(data);
        UnloadCSVData();
    }

    protected override void ParseRow(CSVRow entry)
    {
        CoinPackData newData = new CoinPackData(entry);
        m_CoinPackData.Add(newData);
    }

    /// <summary>
    /// Returns the stored list itself, so a caller that edits it changes the database's own data.
    /// </summary>
    public List<CoinPackData> GetProductData()
    {
        return m_CoinPackData;
    }
}
