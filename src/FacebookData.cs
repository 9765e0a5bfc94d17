using System;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

	/// <summary>
	/// Stores Facebook player data.
	/// </summary>
	public class FacebookData
	{
		Dictionary<string,string> m_Data = new Dictionary<string, string>();
	
		public FacebookData(){}
	
		/// <summary>
		/// Constructor that takes a data string in the specified format,
		/// entries separated by commas and data separated by colon
		/// KEY:VALUE,
		/// </summary>
		/// <param name="data">Data.</param>
		public FacebookData(string data)
		{
			Parse(data);
		}
		
		
		public void AddData(string key, string value)
		{
			// Throws if the key is already present; use the indexer to overwrite.
			m_Data.Add(key, value);
		}
		
		/// <summary>
		/// Clears the Data
		/// </summary>
		public void Clear()
		{
			m_Data.Clear();
		}
	
		/// <summary>
		/// Parse a data string in the specified format,
		/// of entries separated by commas and data separated by colon
		/// KEY:VALUE,
		/// </summary>
		/// <param name="data">Data.</param>
		public void Parse(string data)
		{
			// split into pieces
			string [] pieces = data.Split(new char[]{','});
	
			// split each one into key-value and add to dictionary
			foreach(string p in pieces)
			{
				// Splits on every colon, so only the first two fields are kept. "a:b:c" stores a
				// as key with value b.
				string[] row = p.Split(new char[]{':'});
				// Pieces with no colon, including the empty piece after a trailing comma, are
				// skipped.
				if(row.Length < 2)
					continue;
				// A key repeated in the string, or already present before parsing, throws.
				m_Data.Add(row[0] , row[1]);
			}
		}
	
		/// <summary>
		/// Check dictionary for the given key
		/// </summary>
		/// <param name="key">Key</param>
		public bool ContainsKey(string key)
		{
			return m_Data.ContainsKey(key);
		}
		
		public string this[string index]
		{
			get
			{
				// Throws KeyNotFoundException for a missing key; check ContainsKey first.
				return m_Data[index];
			}
			set
			{
				m_Data[index] = value;
			}
			
		}
		
		public void Serialize(ref JObject data)
		{
			// An empty store writes nothing, so a load leaves the existing data unchanged.
			if(m_Data.Count > 0)
			{
				// Stored as a JSON string inside the save rather than as a nested object.
				data[SaveGameFormat.GetOptimisedID("fbData")] = JsonConvert.SerializeObject(m_Data);
			}
		}
		
		public void DeSerialize(JToken data)
		{
			JToken fbdata = data[SaveGameFormat.GetOptimisedID("fbData")];
			if(fbdata != null)
			{
				// Replaces the whole dictionary instead of merging into it.
				m_Data = JsonConvert.DeserializeObject<Dictionary<string,string>>(fbdata.ToString());
			}

		}
	
		/// <summary>
		/// Outputs the dictionary in the specified format,
		/// entries separated by commas and data separated by colon
		/// </summary>
		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder();
			
			// create string
			foreach(KeyValuePair<string, string> p in m_Data)
			{
				// Keys or values containing ',' or ':' will not parse back the same way.
				sb.AppendFormat("{0}:{1},", p.Key, p.Value);
			}
			
			// remove last comma if it exists
			if(m_Data.Count > 0)
				sb.Remove(sb.Length - 1, 1);		
			
			return sb.ToString();
		}
		
	}
