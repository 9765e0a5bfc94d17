/*
 * Wraps a JsonDatabase loaded from the cloud "ObjectDatabase" document and gives shortcuts to its
 * root, its "Buildings" object and its "BuildMenu" object. LoadDatabase must run before any
 * getter, because every getter indexes the loaded root directly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jet;

public class ObjectDatabase : Singleton<ObjectDatabase>
{
	JsonDatabase m_JsonDatabase = new JsonDatabase();

    private ObjectDatabase()
    {
    }

	public void LoadDatabase()
	{
		string json = CloudDatabaseManager.Instance().GetDatabase("ObjectDatabase");
		m_JsonDatabase.LoadFromData(json);
	}

	public JToken GetRoot()
	{
		return m_JsonDatabase.GetRoot();
	}


	public JToken GetBuildings()
	{
		return m_JsonDatabase.GetRoot()["Buildings"];
	}

	public JToken GetBuildingData(string buildingID)
	{
		return GetBuildings()[buildingID];
	}

	public JToken BuildMenuData()
	{
		return m_JsonDatabase.GetRoot()["BuildMenu"];
	}

}
