/*
 * Saves and loads text wrapped in a JSON object with a payload field and a checksum field holding
 * the MD5 of the payload. Writing builds that JSON into m_Data and saves it. Loading parses it
 * back, keeps the payload in m_Data and records whether the stored checksum matched a fresh one.
 * After GenerateData, GetData returns the whole JSON, but after a load it returns only the
 * payload.
 */
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;

using Debug = Jet.Debug;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class MD5TextFile
{
	
	// Members
	bool	m_DataChecksumValid = false;
	bool	m_DataLoaded = false;
	
	string m_Data = string.Empty;
	string m_CheckSum = string.Empty;
	
	public MD5TextFile ()
	{
	}
	
	public bool IsDataLoaded()
	{
		return m_DataLoaded;
	}
	
	public bool IsCheckSumValid()
	{
		return ( m_DataLoaded && m_DataChecksumValid );
	}
		
	public string GetData()
	{
		return m_Data;
	}
	
	/// <summary>
	/// Clears the previous state first, so a missing file leaves the object unloaded with empty
	/// data.
	/// </summary>
	public void LoadData( string path )
	{
		m_Data = string.Empty;
		m_DataChecksumValid = false;
		m_DataLoaded = false;
		
		Jet.Debug.Log( "MD5TextFile::LoadData(" + path + ")" );
		
		if( File.Exists( path ) )
		{
			StreamReader reader = new StreamReader( path );
			string text = reader.ReadToEnd();
			reader.Close();
			
			LoadDataFromBuffer( text );
		}
	}
	
	/// <summary>
	/// Unlike LoadData, this does not reset state, so a missing payload or a parse error leaves the
	/// previous values in place.
	/// </summary>
	public void LoadDataFromBuffer( string buffer	)
	{
	  try
	  {
			JObject jsonFile = JObject.Parse( buffer );
			
			string checkSum = (string)jsonFile[ "checksum" ];
			string gameState = (string)jsonFile[ "payload" ];
			
			if( gameState != null && gameState.Length > 0 )
			{			
				string calculatedCheckSum = CalculateMD5Hash( gameState );
				
				m_Data = gameState;
				m_DataLoaded = true;
				
				// A mismatch still keeps the payload as loaded data; only IsCheckSumValid reports
				// the failure.
				if( calculatedCheckSum == checkSum )
				{
					m_DataChecksumValid = true;
				}
				else
				{
           Debug.Log( "Checksum failed using default profile" );              
  }
			}
			else
			{
				Debug.Log( "Failed to extract payload" );
			}
		}
		catch( Exception e )
		{
		   Debug.LogError("File load failed : " +e);
		}
	}
	
	public void WriteData( string data, string path )
	{
		GenerateData( data );
		
		WriteData( path );		
	}
	
	public void GenerateData( string data )
	{
		JObject jsonFile = new JObject();
		
		m_CheckSum = CalculateMD5Hash( data );
		
		jsonFile[ "checksum" ] = m_CheckSum;
		
		jsonFile[ "payload" ] = data;
	
		m_Data = jsonFile.ToString( Newtonsoft.Json.Formatting.None );
	}

	public string GetCheckSum()
	{
		return m_CheckSum;
	}
	
	public void WriteData( string path )
	{
		StreamWriter writer = new StreamWriter( path );
		
		writer.Write( m_Data );
		writer.Flush();
		
		writer.Close();
	}
		
	public static string CalculateMD5Hash (string input)
	{
		// A fixed suffix is appended before hashing, and each of the 16 hash bytes becomes two
		// uppercase hex digits.
		string str =input + "CHECKSUM_SALT_PLACEHOLDER" ;
		
		MD5 md5 = MD5.Create();
		
		byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(str);
		
		byte[] hash = md5.ComputeHash(inputBytes);
		
		StringBuilder sb = new StringBuilder();
		
		for (int i = 0; i < hash.Length; i++)
		{
			sb.Append( hash[i].ToString("X2") );
		}
		
		return sb.ToString();
	}
}
