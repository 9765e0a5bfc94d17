/*
 * Holds the base address and the extra headers for a host that HttpRequest.Send prefixes to each
 * request path and adds to each request. Changing either the secure flag or the host rebuilds Url
 * right away, so Url always has the scheme and host together. Headers are added to a list that the
 * caller can read back but not remove from through this class.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jet {
	public class HttpConnection  {
		private bool m_Secure = false;
		private string m_Host = "";
		private List<KeyValuePair<string,string>> m_Headers = new List<KeyValuePair<string,string>>();
		private string m_HeadersCombined = "";
		/// <summary>
		/// Read-only through Protocol; SetSecure keeps it in step with m_Secure.
		/// </summary>
		private string m_Protocol = "http://";
		private string m_Url = "";
		
		/// <summary>
		/// Leaves Url as an empty string until SetHost or SetSecure is called.
		/// </summary>
		public HttpConnection() {}
	
		public HttpConnection( string host, bool secure = false ) {
			SetSecure( secure );
			SetHost( host );
		}
		
		public string Protocol {
			get { return m_Protocol; }
		}
		
		public string Host {
			get { return m_Host; }
		}
		
		public string Url {
			get { return m_Url; }
		}
				
		public List<KeyValuePair<string,string>> Headers {
			get { return m_Headers; }
		}
				
		public void SetSecure( bool secure ) {
			m_Secure = secure;
			m_Protocol = ( m_Secure == false ) ? "http://" : "https://";
			UpdateUrl();
		}
		
		public void SetHost( string host ) {
			m_Host = host;
			UpdateUrl();
		}
		
		public void AddHeader( string key, string value ) {
			m_Headers.Add( new KeyValuePair<string,string>( key,value ) );
			// Also keeps the header as one "key: value" line ending in CRLF, alongside the list
			// entry.
			m_HeadersCombined += key;
			m_HeadersCombined += ": ";
			m_HeadersCombined += value;
			m_HeadersCombined += "\r\n";			
		}
		
		private void UpdateUrl() {
			m_Url = ( (m_Secure==false)?"http://":"https://" ) + m_Host;
		}
		
	}
}
