/*
 * Sends blocking HTTP requests that return the response body as a string, with async and plain-GET
 * variants plus JSON, URL-encoding and certificate helpers. Send joins HttpConnection.Url with a
 * relative path, copies the connection's headers, sends a JSON body if there is one, and reads the
 * reply as UTF-8. Every failure is logged through the Unity console and returned as an empty
 * string, not thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;


namespace Jet {
	public class HttpRequest {
	
		public HttpRequest() {
		}

		public string Send( string verb, HttpConnection connection, string url, string postData ) {
			HttpWebRequest httpWebRequest = null;
			HttpWebResponse httpWebResponse = null;
			string body = string.Empty;
			
			try {
				var fullUrl = connection.Url + url;
				// Uses += on the process-wide callback, so this handler is attached again on each
				// call.
				ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
				httpWebRequest = WebRequest.Create( fullUrl ) as HttpWebRequest;
				httpWebRequest.Method = verb;	// HTTP GET or POST 
	
				// Set headers
				List<KeyValuePair<string,string>> headers = connection.Headers;
				foreach ( KeyValuePair<string,string> header in headers ) {
					httpWebRequest.Headers.Add( header.Key, header.Value );
				}
				// Set after the copied headers, so JSON is the content type that ends up on the
				// request.
				httpWebRequest.ContentType = "application/json";		// request body content
				
				// Write body
				if ( postData.Length > 0 ) {
					var data = System.Text.Encoding.UTF8.GetBytes(postData);
					// The length is the UTF-8 byte count, not the character count, so non-ASCII
					// text is measured correctly.
					httpWebRequest.ContentLength = data.Length;
					
					var reqStream = httpWebRequest.GetRequestStream();
					reqStream.Write(data, 0, data.Length);
					reqStream.Close();
				}
	
				httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
				Stream answer = httpWebResponse.GetResponseStream();
				using ( StreamReader httpWebStreamReader = new StreamReader(answer,Encoding.UTF8 ) ) {
					string content = httpWebStreamReader.ReadToEnd();
					body += content;
				}
				return( body );				
			}
			catch( Exception ex ) {
				// Covers network errors, non-success status codes thrown by GetResponse, and a bad
				// URL alike; the caller only sees an empty string.
				Debug.LogError( "Http web request failed '" + ex.Message + "'" );
			}
			finally {
				httpWebRequest = null;
				httpWebResponse = null;
			}
			
			return( string.Empty );
		}
		
		public Task<string> SendAsync( string verb, HttpConnection connection, string url, string postData ) {
			// Runs the blocking Send on a thread-pool task; failures still come back as an empty
			// result, not a faulted task.
			var task = Task<string>.Factory.StartNew( () => Send( verb, connection, url, postData ) );
			return( task );
		}
	
		/// <summary>
		/// Plain GET with no connection headers; on failure body is still empty, so the final
		/// return matches Send's result.
		/// </summary>
		public string getDocument( string url ) {
			HttpWebRequest w = null;
			HttpWebResponse answer = null;
			string body = string.Empty;
			try {
				w = (HttpWebRequest)WebRequest.Create( url );
				w.Method = "GET";  // HTTP GET or POST 
				w.ContentType = "text/xml; encoding='utf-8'";

				answer = w.GetResponse() as HttpWebResponse;
				Stream receivestream = answer.GetResponseStream();
				using ( StreamReader readStream = new StreamReader(receivestream, Encoding.UTF8 ) ) {
					string content = readStream.ReadToEnd();
					body += content;
				}
				return( body );				
			}
			catch( Exception ex ) {
				Debug.LogError( "Http web request failed '" + ex.Message + "'" );
			}
			finally {
				w = null;
				answer = null;
			}
			
			return( body );
		}
		
		public static string Urlencode( string url ) {
			return( System.Uri.EscapeDataString( url ) );
		}
 
		public static Hashtable StringToJson( string response ) {
			Hashtable result = null;
			// A null or empty response skips decoding and goes straight to the warning and a null
			// result.
			if ( response != null && response.Length > 0 ) {
				try {
					result = JSON.JsonDecode( response ) as Hashtable;
					// If the decoded value is not a Hashtable, the as cast gives null and it is
					// returned without a warning.
					return( result );
				}
				catch( Exception ) {
				}
			}
			Debug.LogWarning( "HttpRequest: Malformed JSON '" + response + "'" );
			return( result );
		}

		public static bool ValidateServerCertificate( 
			object sender, 
			X509Certificate certificate,
			X509Chain chain,
			SslPolicyErrors sslPolicyErrors 
		) {
			// Accepts the certificate only when there are no policy errors; any name mismatch or
			// chain problem rejects it and the request fails.
			if ( sslPolicyErrors == SslPolicyErrors.None ) {
				return true;
			}
			
			Console.WriteLine( "Certificate error: {0}", sslPolicyErrors );
			return false;
		}
	}
}
