/*
 * Keeps game database text files in step with a remote server. A JSON config is downloaded, and
 * each database it lists is compared by version stamp against what was downloaded before; missing
 * or changed files are fetched and written under the persistent data folder. Init loads saved
 * state and starts the config fetch. Update must then be called repeatedly to poll that download,
 * parse it in OnConfigFetchComplete, and poll the queued database downloads until none remain.
 * Live and staging modes keep separate URLs, folders and download records, and offline mode skips
 * the network; mode, records and setting overrides are saved in one JSON file between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jet;

public class CloudDatabaseManager : Singleton<CloudDatabaseManager>
{
	/// <summary>
	/// Selects the server, local folder and record store in use. The value is saved as an int, so
	/// reordering members changes how saved files load.
	/// </summary>
	public enum ServerMode
	{
		eOffline,
		eLive,
		eStaging
	}

	public enum State
	{
		eIdle,
		eFetchConfig,
		eFetchingDatbases,
	}

	/// <summary>
	/// Holds one HTTP request together with the file name and version stamp to record once it
	/// completes.
	/// </summary>
	private class CloudDownload
	{
		public enum DownloadState
		{
			eComplete,
			eInPogress,
			eFailed,
			eInvalid
		}

		public WWW m_DownloadOperation;						
		public string m_FileName = string.Empty;
		public string m_DownloadURL = string.Empty;
		public string m_VersionStamp = string.Empty;

		public CloudDownload()
		{
		}

		public void StartDownload()
		{
			// Appends the current UTC tick count as a query parameter so each request URL differs
			// and a cache can't answer with an earlier copy.
			m_DownloadOperation = new WWW(m_DownloadURL+"?t="+DateTime.UtcNow.Ticks.ToString());
		}

		/// <summary>
		/// The error is checked before isDone, so a request that ended with an error reports
		/// eFailed rather than eComplete. eInvalid only means StartDownload was never called.
		/// </summary>
		public DownloadState PollDownload()
		{
			if(m_DownloadOperation == null)
			{
				return DownloadState.eInvalid;
			}
			else if(m_DownloadOperation.error != null && m_DownloadOperation.error.Length > 0)
			{
				UnityEngine.Debug.LogError("CloudDownload:"+m_DownloadURL+" ERROR:"+m_DownloadOperation.error);
				return DownloadState.eFailed;
			}
			else if(m_DownloadOperation.isDone)
			{
				return DownloadState.eComplete;
			}
			return DownloadState.eInPogress;
		}
	}

	/// <summary>
	/// A file already saved locally, with the version stamp it was downloaded under; this stamp is
	/// compared with the config's version to decide whether to fetch again.
	/// </summary>
	private class DownloadedDatabaseData
	{
		public string m_FileName = string.Empty;
		public string m_VersionStamp = string.Empty;

		public DownloadedDatabaseData()
		{
		}
	}

	State m_State = State.eIdle;
	CloudDownload m_ConfigFetch = null;
	DebugMenu.DebugMenuEntry m_DebugMenuServerMode=null;
	float m_DebugDelay =0.5f;
	ServerMode m_ServerMode = ServerMode.eLive;

	/// <summary>
	/// Downloads started by OnConfigFetchComplete; PollDownloads removes each one when it completes
	/// or fails, and an empty queue ends the fetch.
	/// </summary>
	List<CloudDownload> m_DatabaseFetchQueue = new List<CloudDownload>();
	/// <summary>
	/// Keyed by file name. The two stores are kept apart so a staging file is never taken as the
	/// live version, or the other way round.
	/// </summary>
	Dictionary<string,DownloadedDatabaseData> m_StagingDownloads = new Dictionary<string,DownloadedDatabaseData>();
	Dictionary<string,DownloadedDatabaseData> m_LiveDownloads = new Dictionary<string,DownloadedDatabaseData>();

	/// <summary>
	/// Filled from the config's SettingOverride list and saved, so the last fetched overrides are
	/// available before a new fetch finishes.
	/// </summary>
	Dictionary<string,string> m_SettingOverrides = new Dictionary<string,string>();

	/// <summary>
	/// App version named by the config; empty when the config had none, which makes
	/// IsNewVersionAvailable return false.
	/// </summary>
	string m_DatabaseAppVersion = string.Empty;


	private CloudDatabaseManager()
	{
	}
	
	/// <summary>
	/// This root both locates config.txt and prefixes each database's relative url from the config;
	/// offline gives an empty string.
	/// </summary>
	private string GetDownloadRootURL()
	{
		const string SURVIVAL_VERSION = "EdenDBv1_4_0";

		switch (m_ServerMode)
		{
			case ServerMode.eLive:
				return "https://cdn.eden-data.example/"+SURVIVAL_VERSION+"/";

			case ServerMode.eStaging:
				return "https://staging.eden-data.example/media/"+SURVIVAL_VERSION+"/";

			case ServerMode.eOffline:
				return string.Empty;
		}
		
		return string.Empty;
	}
	
	private string GetConfigURL()
	{
		switch (m_ServerMode)
		{
			case ServerMode.eLive:
				return GetDownloadRootURL()+"config.txt";

			case ServerMode.eStaging:
				return GetDownloadRootURL()+"config.txt";

			case ServerMode.eOffline:
				return string.Empty;
		}
		
		return string.Empty;
	}


	/// <summary>
	/// Loading saved state must come first: the saved mode decides whether a fetch starts and which
	/// URL it uses, and the saved records are needed later to compare versions.
	/// </summary>
	public void Init()
	{
		LoadInternalConfig();

		if(m_ServerMode != ServerMode.eOffline)
		{
			StartConfigFetch();
		}else{
			m_State = State.eIdle;
		}

		m_DebugMenuServerMode = DebugMenu.Instance().AddDebugMenuItem("ONLINE/Cloud Config","ServerMode",DBGCycleServerMode);
		m_DebugMenuServerMode.Title = "ServerMode:"+m_ServerMode;

		SaveInternalConfig();
	}

	/// <summary>
	/// Cycles Offline to Staging to Live to Offline and saves the mode. No fetch starts here, but
	/// GetDatabase uses the new mode's store and folder at once.
	/// </summary>
	public void DBGCycleServerMode()
	{
		switch(m_ServerMode)
		{
			case ServerMode.eOffline:
				m_ServerMode = ServerMode.eStaging;	
				break;
			case ServerMode.eLive:
				m_ServerMode = ServerMode.eOffline;	
				break;
			case ServerMode.eStaging:
				m_ServerMode = ServerMode.eLive;	
				break;
		}

		m_DebugMenuServerMode.Title = "ServerMode:"+m_ServerMode;

		SaveInternalConfig();
	}

	/// <summary>
	/// Starts the config download; Update handles the response once PollDownload reports
	/// completion.
	/// </summary>
	private void StartConfigFetch()
	{
		m_State = State.eFetchConfig;

		string downloadURL = GetConfigURL();
		if( downloadURL.Length <= 0)
		{
			Jet.Debug.LogError("No config URL! - Aborting fetch");
			m_State = State.eIdle;
		}

		UnityEngine.Debug.Log("Attempt cloud config fetch from "+downloadURL);

		m_ConfigFetch = new CloudDownload();
		m_ConfigFetch.m_FileName = "CloudConfig";
		m_ConfigFetch.m_VersionStamp = string.Empty;
		m_ConfigFetch.m_DownloadURL = downloadURL;
		m_ConfigFetch.StartDownload();
	}


/////////////////////////////////////////////////////////////////////////////////////////

	public string GetDatabase(string fileName)
	{
		// In offline mode there is no store, so data is null and the shipped copy is used.
		DownloadedDatabaseData data = GetDownloadedDatabaseDataEntry(fileName);

		if(data != null)
		{
			string localRoot = GetLocalStorageRoot();
			string path = localRoot+data.m_FileName+".txt";

			// The containment check stops a stored file name from resolving outside the mode's
			// folder. A missing or empty local file falls through to the shipped resource.
			if(IsPathInsideFolder(localRoot, path) && File.Exists(path))
			{
				UnityEngine.Debug.LogWarning("CloudDatabaseManager - Load Downloaded(Local) File:Database/"+fileName);

				StreamReader reader = new StreamReader(path);
				string localData = reader.ReadToEnd();
				reader.Close();

				if(localData.Length > 0)
				{
					return localData;
				}
			}
		}

		UnityEngine.Debug.LogWarning("CloudDatabaseManager - Load Resources(Shipped) File:Database/"+fileName);
		TextAsset asset = Resources.Load("Database/"+fileName) as TextAsset;
		return asset.ToString();
	}

	/// <summary>
	/// Returns the current mode's record for filename, or null when offline or when the file was
	/// never downloaded in that mode.
	/// </summary>
	private DownloadedDatabaseData GetDownloadedDatabaseDataEntry(string filename)
	{
		Dictionary<string,DownloadedDatabaseData> store = null;
		
		switch( m_ServerMode )
		{
			case ServerMode.eLive:
				store = m_LiveDownloads;
				break;
		
			case ServerMode.eStaging:
				store = m_StagingDownloads;
				break;
			
			case ServerMode.eOffline:
				break;
		}

		if(store != null && store.ContainsKey(filename))
		{
			return store[filename];
		}

		return null;
	}

	/// <summary>
	/// Parses the config, replaces the app version and overrides, then queues a download for each
	/// listed database that is new or has a different version stamp. A parse failure or a missing
	/// databases array returns to eIdle with nothing queued, leaving earlier files and records in
	/// place.
	/// </summary>
	private void OnConfigFetchComplete()
	{
		string configData = m_ConfigFetch.m_DownloadOperation.text;
		Jet.Debug.Log("Config Fetched:"+ configData);
		m_DatabaseFetchQueue.Clear();

		JObject configJSON = null;
	
		try
		{
			configJSON = JObject.Parse(configData);
		}
		catch(Exception e)
		{
			Jet.Debug.LogWarning("Config Parse fail:" +e.ToString());
		}

		if(configJSON == null)
		{
			Jet.Debug.LogWarning("CloudDatabaseManager - Invalid config data, aborting");
			m_State = State.eIdle;
			return;
		}

		JToken appV = configJSON["appVersion"];
		if(appV!=null)
		{
			m_DatabaseAppVersion = (string)appV;
		}else{
			m_DatabaseAppVersion = string.Empty;
		}

		// Overrides from an earlier config are dropped even when this config has none.
		m_SettingOverrides.Clear();
		JToken OverrideArray = configJSON["SettingOverride"];
		if(OverrideArray!=null)
		{
			JArray overrideData = OverrideArray as JArray;
			if(overrideData != null)
			{
				// SettingOverride is a flat array of alternating ids and values, and the extra i++
				// steps by two. For ["a","1","b"], a maps to "1" and the trailing "b" has no value
				// and is ignored.
				for(int i=0;i<overrideData.Count;i++)
				{
					string id = overrideData[i].ToString();
					i++;
					if(i < overrideData.Count)
					{
						string value = overrideData[i].ToString();
						m_SettingOverrides[id]=value;
					}
				}				
			}
		}

		JArray dbJson = null;

		if(configJSON["databases"] != null)
		{
			dbJson = configJSON["databases"] as JArray;
		}

		if(dbJson == null)
		{
			Jet.Debug.LogWarning("CloudDatabaseManager - Invalid config data : No database data aborting");
			m_State = State.eIdle;
			return;
		}

		// Entries without fileName, version or url are skipped. Versions are only tested for
		// equality, so any change, an older stamp included, starts a download.
		for(int i=0;i<dbJson.Count;i++)
		{
			JToken filename = dbJson[i]["fileName"];
			JToken version = dbJson[i]["version"];
			JToken url = dbJson[i]["url"];

			if(filename!=null && version!=null && url!=null)
			{
				DownloadedDatabaseData data = GetDownloadedDatabaseDataEntry(filename.ToString());

				if(data==null)
				{
					Jet.Debug.LogWarning("CloudDatabaseManager - No existing data for:"+filename.ToString()+" Downloading from server");
					QueueDBFetch(filename.ToString(),version.ToString(),GetDownloadRootURL()+url);
				}else if(data.m_VersionStamp != version.ToString()){
					Jet.Debug.LogWarning("CloudDatabaseManager -"+filename.ToString() 
						+ "Version different "+data.m_VersionStamp+" vs "+version.ToString()+" Downloading from server");
					QueueDBFetch(filename.ToString(),version.ToString(),GetDownloadRootURL()+url);
				}else{
					Jet.Debug.LogWarning("CloudDatabaseManager -"+filename.ToString()+" Is on the cloud but is uptodate, will use local copy");
				}
			}
		}

		// Set even when nothing was queued; the next PollDownloads finds the queue empty and
		// returns to eIdle.
		m_State = State.eFetchingDatbases;
		SaveInternalConfig();
	}

	/// <summary>
	/// The request starts here, so every queued download runs at the same time.
	/// </summary>
	private void QueueDBFetch(string fileName, string version, string url)
	{
		CloudDownload dl = new CloudDownload();
		dl.m_FileName = fileName;
		dl.m_VersionStamp = version;
		dl.m_DownloadURL = url;
		dl.StartDownload();
		m_DatabaseFetchQueue.Add(dl);
	}

	/// <summary>
	/// Polls once per call, so a fetch moves forward only while the owner keeps calling this.
	/// </summary>
	public void Update()
	{
		switch(m_State)
		{
		case State.eFetchConfig:
		{
				if(m_ConfigFetch == null)
				{
					Jet.Debug.LogError("CloudDatabaseManager in config fetch state without fetch object, aborting");
					m_State = State.eIdle;
					return;
				}

				switch(m_ConfigFetch.PollDownload())
				{
				case CloudDownload.DownloadState.eComplete:
					OnConfigFetchComplete();
					break;
					
				case CloudDownload.DownloadState.eInPogress:
					break;
					
				case CloudDownload.DownloadState.eFailed:
					Jet.Debug.LogError("CloudDatabaseManager in config fetch failed, Aborting cloud downloads");
					m_State = State.eIdle;
					break;
					
				case CloudDownload.DownloadState.eInvalid:
					Jet.Debug.LogError("CloudDatabaseManager in config fetch invalid, Aborting cloud downloads");
					m_State = State.eIdle;
					break;
				}
		}
		break;
	
		case State.eFetchingDatbases:
			PollDownloads();
			break;
		
		case State.eIdle:
			break;

		default:
			break;
		}
	}

	/// <summary>
	/// Records for completed files are saved to disk only here, once the queue is empty, and not
	/// after each file.
	/// </summary>
	private void PollDownloads()
	{
		if(m_DatabaseFetchQueue.Count<=0)
		{
			SaveInternalConfig();

			m_State = State.eIdle;
			return;
		}

		// Goes backwards so RemoveAt does not shift entries still to be polled. A failed download
		// is dropped with no retry and its record is unchanged, so a later fetch with the same
		// config queues it again.
		for(int i=m_DatabaseFetchQueue.Count-1;i>=0;i--)
		{	
			switch(m_DatabaseFetchQueue[i].PollDownload())
			{
				case CloudDownload.DownloadState.eComplete:
					SaveCompleteDownload(m_DatabaseFetchQueue[i]);
					m_DatabaseFetchQueue.RemoveAt(i);
					break;

				case CloudDownload.DownloadState.eInPogress:
					break;
					
				case CloudDownload.DownloadState.eFailed:
				case CloudDownload.DownloadState.eInvalid:
					Jet.Debug.LogError("CloudDatabaseManager:"+m_DatabaseFetchQueue[i].m_DownloadURL+" Failed");
					m_DatabaseFetchQueue.RemoveAt(i);
					break;
			}
		}
	}

	/// <summary>
	/// Each online mode has its own subfolder under the persistent data path. Offline returns
	/// empty, which SaveCompleteDownload treats as nothing to save.
	/// </summary>
	private string GetLocalStorageRoot()
	{
		string rootPath = Application.persistentDataPath;
		
		switch(m_ServerMode)
		{
		case ServerMode.eLive:
			rootPath += "/EdenDBv1_4_0/Live/";
			break;
			
		case ServerMode.eStaging:
			rootPath += "/EdenDBv1_4_0/Staging/";
			break;
			
		case ServerMode.eOffline:
			return string.Empty;
		}
		
		return rootPath;
	}

	/// <summary>
	/// Writes the response text to the root plus the file name plus ".txt" and stores its version
	/// in the current mode's records. A name that resolves outside the root, such as one containing
	/// "../", is refused before writing, and no record is made.
	/// </summary>
	private void SaveCompleteDownload(CloudDownload dl)
	{
		string rootPath = GetLocalStorageRoot();
		if(rootPath == string.Empty){ return; }

		if(!Directory.Exists(rootPath))
		{
			Directory.CreateDirectory(rootPath);
		}

		string filePath = rootPath+dl.m_FileName+".txt";

		if(!IsPathInsideFolder(rootPath, filePath))
		{
			Jet.Debug.LogError("CloudDatabaseManager - Invalid database file name:"+dl.m_FileName);
			return;
		}

		StreamWriter writer = new StreamWriter(filePath);
		writer.Write(dl.m_DownloadOperation.text);
		writer.Flush();
		writer.Close();

		DownloadedDatabaseData entry = new DownloadedDatabaseData();
		entry.m_FileName = dl.m_FileName;
		entry.m_VersionStamp = dl.m_VersionStamp;

		// Any mode other than staging goes to the live store; offline never gets here because of
		// the empty-root check.
		if(m_ServerMode == ServerMode.eStaging)
		{
			m_StagingDownloads[entry.m_FileName] = entry;
		}else{
			m_LiveDownloads[entry.m_FileName] = entry;
		}
	}

	public State GetCurrentState()
	{
		return m_State;
	}

	/// <summary>
	/// Resolves both paths to absolute form and tests the prefix. The added trailing separator
	/// stops a folder ".../Live" from matching a sibling ".../LiveX/a.txt". The comparison is
	/// ordinal, so case sensitive, and any exception counts as outside.
	/// </summary>
	private static bool IsPathInsideFolder(string folder, string path)
	{
		try
		{
			string fullFolder = Path.GetFullPath(folder);
			if(!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				fullFolder += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullFolder, StringComparison.Ordinal);
		}
		catch(Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Saves the mode, both stores and the overrides as one compact JSON object. Overrides become
	/// parallel ids and values arrays and are left out when there are none.
	/// </summary>
	private void SaveInternalConfig()
	{
		JObject configData = new JObject();

		configData["m_ServerMode"] = (int)m_ServerMode;
		configData["m_StagingDownloads"] = SerialiseDownloadStore(m_StagingDownloads);
		configData["m_LiveDownloads"] = SerialiseDownloadStore(m_LiveDownloads);

		if(m_SettingOverrides.Count>0)
		{
			JObject overridesJSON = new JObject();
			JArray idsJSON = new JArray();
			JArray valuesJSON = new JArray();

			foreach(KeyValuePair<string,string> entry in m_SettingOverrides)
			{
				idsJSON.Add(entry.Key);
				valuesJSON.Add(entry.Value);
			}

			overridesJSON["ids"] = idsJSON;
			overridesJSON["values"] = valuesJSON;

			configData["m_SettingOverrides"] = overridesJSON;
		}

		string rootPath = Application.persistentDataPath+"/EdenDBv1_4_0/";
		if(!Directory.Exists(rootPath))
		{
			Directory.CreateDirectory(rootPath);
		}

		string filePath = rootPath+"CloudDatabaseManager.dat";
		
		StreamWriter writer = new StreamWriter(filePath);
		writer.Write(configData.ToString(Newtonsoft.Json.Formatting.None));
		writer.Flush();
		writer.Close();
	}

	/// <summary>
	/// Reverses SaveInternalConfig and loads both stores whatever the mode. Overrides are restored
	/// only when the ids and values arrays have the same length.
	/// </summary>
	private void LoadInternalConfig()
	{
		m_SettingOverrides.Clear();
		string filePath = Application.persistentDataPath+"/EdenDBv1_4_0/CloudDatabaseManager.dat";

		if(File.Exists(filePath))
		{
			StreamReader reader = new StreamReader(filePath);
			string data = reader.ReadToEnd();
			reader.Close();

			JObject configData = JObject.Parse(data);

			if(configData!=null)
			{
				DeSerialiseDownloadStore(m_LiveDownloads,configData["m_LiveDownloads"] as JArray);
				DeSerialiseDownloadStore(m_StagingDownloads,configData["m_StagingDownloads"] as JArray);

				if(configData["m_ServerMode"]!=null)
				{
					m_ServerMode = (ServerMode)(int)configData["m_ServerMode"];
				}

				if(configData["m_SettingOverrides"]!=null)
				{
					JArray idsJSON = configData["m_SettingOverrides"]["ids"] as JArray;
					JArray valuesJSON = configData["m_SettingOverrides"]["values"] as JArray;

					if(idsJSON.Count == valuesJSON.Count)
					{
						for(int i=0;i<idsJSON.Count;i++)
						{
							m_SettingOverrides[idsJSON[i].ToString()]=valuesJSON[i].ToString();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears the store first, so a missing array leaves it empty. Elements lacking either field
	/// are skipped, and for a repeated name the last one wins.
	/// </summary>
	private void DeSerialiseDownloadStore(Dictionary<string,DownloadedDatabaseData> store 
		, JArray data)
	{
		store.Clear();

		if(data==null)
		{
			return;
		}

		for(int i=0;i<data.Count;i++)
		{
			JToken element = data[i];

			if(element["m_FileName"] != null && element["m_VersionStamp"] != null)
			{
				DownloadedDatabaseData dbData = new DownloadedDatabaseData();

				dbData.m_FileName = element["m_FileName"].ToString();
				dbData.m_VersionStamp = element["m_VersionStamp"].ToString();

				store[dbData.m_FileName] = dbData;
			}
		}
	}

	/// <summary>
	/// Writes one object per record, with the field names DeSerialiseDownloadStore reads back.
	/// </summary>
	private JArray SerialiseDownloadStore(Dictionary<string,DownloadedDatabaseData> store)
	{
		JArray list = new JArray();

		foreach(KeyValuePair<string,DownloadedDatabaseData> entry in store)
		{
			JObject dataBlock = new JObject();
			dataBlock["m_FileName"] = entry.Value.m_FileName;
			dataBlock["m_VersionStamp"] = entry.Value.m_VersionStamp;
			list.Add(dataBlock);
		}

		return list;
	}


	//
	// Service API
	//


	public bool IsNewVersionAvailable()
	{
		// Compares the config's app version with the build's dot-separated version, one segment at
		// a time, and the first differing number decides. For server 1.3.0 and build 1.2.9,
		// segment 1 gives 3 > 2, so the result is true.
		if(m_DatabaseAppVersion == null || m_DatabaseAppVersion == string.Empty)
		{
			return false;
		}

		if(BuildVersionMarker.BUILD_VERSION == m_DatabaseAppVersion)
		{
			return false;
		}

		string[] dbAppVersionSplit = m_DatabaseAppVersion.Split('.');
		string[] buildAppVersionSplit = BuildVersionMarker.BUILD_VERSION.Split('.');

		for (int i = 0; i < dbAppVersionSplit.Length; i++)
		{
			try
			{
				int serverAppVersion = int.Parse(dbAppVersionSplit[i]);
				int buildAppVersion = int.Parse(buildAppVersionSplit[i]);
				if (serverAppVersion > buildAppVersion)
				{
					return true;
				}
				else if (serverAppVersion < buildAppVersion)
				{
					return false;
				}
			}
			catch
			{
			}
		}

		return dbAppVersionSplit.Length > buildAppVersionSplit.Length;
	}

	/// <summary>
	/// Returns null for an unknown id, so callers can tell a missing override from an empty value.
	/// </summary>
	public string GetSettingOverride(string id)
	{
		if(m_SettingOverrides.ContainsKey(id))
		{
			return m_SettingOverrides[id];
		}

		return null;
	}
}
