/*
 * Turns text into a gzip-compressed, base64-encoded string and back. Encode runs the UTF-8 bytes
 * through Ionic.Zlib's GZipStream into memory, base64-encodes the result and logs the size ratio
 * and elapsed time. Decode reverses each step, and the base64 helpers wrap System.Convert for both
 * raw bytes and UTF-8 text.
 */
using UnityEngine;
using System.Text;
using Ionic.Zlib;
using System.IO;

using Debug = Jet.Debug;

namespace Jet
{
	class CompressedString
	{
		public static string Encode( string stream )
		{
			double start = PlatformUtils.GetDebugTime();
			
			byte[] buffer = Encoding.UTF8.GetBytes( stream );
			
			int uncompressedSize = buffer.Length;
			
			using( MemoryStream memoryStream = new MemoryStream() )
			{
				// Encode
				using( GZipStream gzipStream = new GZipStream( memoryStream, CompressionMode.Compress ) )
				{
					gzipStream.Write( buffer, 0, buffer.Length );
					// Closing the gzip stream writes out its last compressed block and trailer, so
					// the MemoryStream is read only afterwards; ToArray still works once the
					// stream is closed.
					gzipStream.Close();
					
					byte[] compressedStream = memoryStream.ToArray();
					
					string base64String = base64_encode( compressedStream );
					
					int compressedSize = base64String.Length;
					
					// The ratio is base64 length over UTF-8 byte count as an integer percent, so
					// 1000 bytes to 400 characters gives 40. Empty input reports 0 instead of
					// dividing by zero.
					Debug.Log("Compressed string from " + uncompressedSize + " bytes to " + compressedSize + " bytes (" + ( uncompressedSize > 0 ? (compressedSize * 100) / uncompressedSize : 0 ) + "%)");
					
					double end = PlatformUtils.GetDebugTime();
					
					Debug.Log( "CompressedString.Encode took " + ( end - start ) * 1000.0 + " ms" );

					return base64String;
				}
			}
		}
		
		public static string Decode( string stream )
		{
			// Null or empty input skips decoding, fails the assertion and returns an empty string.
			// Text that is not valid base64 makes Convert.FromBase64String throw FormatException.
			if( stream != null && stream.Length > 0 )
			{
				// Decode
				byte[] data = base64_decode( stream.ToString() );
		
				using( MemoryStream memoryStream = new MemoryStream( data ) )
				{
					using( GZipStream decompressionStream = new GZipStream( memoryStream, CompressionMode.Decompress ) )
					{
						// Decompress
						using( MemoryStream ms = new MemoryStream() )
						{
							byte[] buffer = new byte[ 4096 ];
							int count;
							while( ( count = decompressionStream.Read( buffer, 0, buffer.Length ) ) > 0 )
							{
								ms.Write( buffer, 0, count );
							}
							
							byte[] outBuffer = ms.ToArray();
							
							return Encoding.UTF8.GetString( outBuffer );
						}
					}
				}
			}
	
			Debug.Assert( false, "Invalid data passed into CompressedString.Decode" );
			return string.Empty;
		}
		
		public static string base64_encode( byte[] data )
		{
			if( data == null )
			{
				throw new System.ArgumentNullException( "data" );
			}

  		    return System.Convert.ToBase64String( data );
		}
  
		public static string base64_encode( string stringData )
		{
			byte[] data = System.Text.Encoding.UTF8.GetBytes( stringData );
		
			if( data == null )
			{
				throw new System.ArgumentNullException( "data" );
			}

  		    return System.Convert.ToBase64String( data );
		}
  	
		public static byte[] base64_decode( string data )
		{
			byte[] outdata = System.Convert.FromBase64String( data );
			return outdata;
		}
		
		public static string base64_decode_to_string( string data )
		{
			byte[] outdata = System.Convert.FromBase64String( data );
			return System.Text.Encoding.UTF8.GetString( outdata );
		}
	}
}
