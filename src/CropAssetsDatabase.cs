/*
 * Maps a building type, a level and a crop to three stage asset names loaded from
 * "Settings.CropAssets". Rows are stored under a "type:level:crop" key, and a later row with the
 * same key replaces an earlier one. GetData falls back to lower levels, so a level only needs its
 * own row when its assets differ.
 */
using System.Collections.Generic;

public class CropAssetsDatabase : CSVDatabase
{
	public class CropAssetData
	{
        public int m_Level = 0;
        public string m_BuildingType = string.Empty;
        public string m_Crop = string.Empty;
        public string m_CropAssetStage1 = string.Empty;
        public string m_CropAssetStage2 = string.Empty;
        public string m_CropAssetStage3 = string.Empty;	
	}

    private Dictionary<string, CropAssetData> m_Data = new Dictionary<string, CropAssetData>();

    private static CropAssetsDatabase s_Instance = null;
    private CropAssetsDatabase()
    {
        
    }
        
    static CropAssetsDatabase() { }
    public static CropAssetsDatabase Instance()
	{
        if (s_Instance == null)
        {
            s_Instance = new CropAssetsDatabase();
        }

        return s_Instance;
	}
	
	public void LoadDatabase()
    {
        string data = CloudDatabaseManager.Instance().GetDatabase("Settings.CropAssets");
        LoadFromData(data, true, false);
        UnloadCSVData();
	}
	
	protected override void ParseRow(CSVRow entry)
    {
        CropAssetData newData = new CropAssetData();

        string buildingType = entry.GetString("BuildingType");
        int level = entry.GetInteger("Level", 0);
        string crop = entry.GetString("Crop");
        string cropAssetStage1 = entry.GetString("CropAssetStage1");
        string cropAssetStage2 = entry.GetString("CropAssetStage2");
        string cropAssetStage3 = entry.GetString("CropAssetStage3");

        newData.m_BuildingType = buildingType;
        newData.m_Level = level;
        newData.m_Crop = crop;
        newData.m_CropAssetStage1 = cropAssetStage1;
        newData.m_CropAssetStage2 = cropAssetStage2;
        newData.m_CropAssetStage3 = cropAssetStage3;

        // For example, BuildingType "Field", Level 2 and Crop "Corn" are stored under
        // "Field:2:Corn".
        m_Data[buildingType + ":" + level + ":" + crop] = newData;
    }

    /// <summary>
    /// Tries the requested level, then each lower level down to 0, and returns the first match.
    /// With rows at levels 0 and 3, a request for level 5 tries 5 and 4, then returns level 3. A
    /// negative level, or no row at or below the level, gives null.
    /// </summary>
    public CropAssetData GetData(string buildingType, int level, string resourceID)
    {
        while(level >= 0)
        {
            string key = buildingType + ":" + level + ":" + resourceID;
            if(m_Data.ContainsKey(key))
            {
                return m_Data[key];
            }
            level--;
        }

        return null;
    }
}
