/*
 * Loads animation sequences for SVG scenes from one of three sources and keeps them as lists of
 * sequences, markers and binding names. LoadInner first tries a binary .aeb resource derived from
 * the requested name. If that resource is absent, the name chooses between a .uit XML document
 * (ParseUIT) and an animation XML document (Parse). Each parser builds SVGAnimation objects whose
 * tracks hold timed SVGAnimationFrame keys, names the tracks, and records a remap wherever a
 * track's binding index differs from its slot. Callers read the results afterwards through the Get
 * and Find accessors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.IO;
using Jet.Menus;
using System.Globalization;

namespace Jet.SVG
{
	/// <summary>
	/// Holds the parsed result; sequences and markers from successive loads accumulate in the same
	/// lists, because the parsers only ever add to them.
	/// </summary>
	public class SVGAnimationResource
	{
		#region vars

        private const char[] m_pKeyFrameData = null;

		/// <summary>
		/// Sequences in the order they were parsed; GetSequence indexes this list directly and
		/// FindSequence searches it by name.
		/// </summary>
		private List< SVGAnimation< SVGAnimationFrame > > m_pAnimations = new List< SVGAnimation< SVGAnimationFrame > >();
		/// <summary>
		/// Named time points; the AEB and animation XML parsers append one entry per marker element
		/// or record.
		/// </summary>
		private List< SVGAnimationMarker > m_Markers = new List < SVGAnimationMarker >();
		/// <summary>
		/// Format version: set to 2 by ParseAEB, read from the root 'version' attribute by Parse,
		/// and left untouched by ParseUIT; Parse uses it to decide how track elements name their
		/// bindings.
		/// </summary>
		private int m_Version;
 		/// <summary>
 		/// Track names indexed by binding id; the remaps record binding id to track slot, so this
 		/// list is where an id turns back into a name. ParseAEB replaces it with layer names, while
 		/// ParseBinding and ParseUIT append to it.
 		/// </summary>
 		private List< string > m_Bindings = new List<string>();
		/// <summary>
		/// Set only at the end of ParseUIT, and read by IsLoaded and IsLoadedUIT.
		/// </summary>
		private bool m_UITParsed;
        /// <summary>
        /// Copy of the AEB string table; names in the other AEB tables are stored as byte offsets
        /// into it and resolved by GetStringFromAEBTable.
        /// </summary>
        private byte[] m_AEBStringTable = new byte[0];
		#endregion

		#region functions

		public SVGAnimationResource()
		{
			m_UITParsed = false;
		}

		public int GetNumSequences() { return m_pAnimations.Count; }
		public SVGAnimation<SVGAnimationFrame> GetSequence ( int i ) { return m_pAnimations[i]; } 
		/// <summary>
		/// Returns the first sequence whose name matches, ignoring case under the current culture,
		/// or null if none does.
		/// </summary>
		public SVGAnimation<SVGAnimationFrame> FindSequence( string name )
		{
			for(int i=0; i<m_pAnimations.Count; i++)  {
				if( m_pAnimations[i].GetName().Equals( name, StringComparison.CurrentCultureIgnoreCase ) )
					return m_pAnimations[i];
			}
			return null;
		}

		public int GetNumMarkers() { return m_Markers.Count; }
		public SVGAnimationMarker GetMarker ( int i ) { return m_Markers[i]; } 
		/// <summary>
		/// Unlike FindSequence, marker names are compared exactly and case-sensitively; returns the
		/// first match or null.
		/// </summary>
		public SVGAnimationMarker FindMarker( string name )
		{
			for(int i=0; i<m_Markers.Count; i++)  {
				if( m_Markers[i].m_Name.Equals( name ) )
					return m_Markers[i];
			}
			return null;
		}

		public int GetVersion() { return m_Version; }
		public int GetNumBindings() { return m_Bindings.Count; }
		public string GetBinding( int id ) { return m_Bindings[id]; }
		/// <summary>
		/// Drops the binding-to-slot remaps recorded during parsing from every loaded sequence.
		/// </summary>
		public void ClearRemaps()
        {
            for (int i = 0; i < m_pAnimations.Count; i++)
            {
				m_pAnimations[i].ClearRemap();
			}
		}
			
        public void DumpAnimationData()
        {
        }
        
        /// <summary>
        /// Loads without a source hierarchy, so UIT tracks start from identity values instead of an
        /// entity's current transform.
        /// </summary>
        public void Load(string szFileName)
        {
            LoadInner(szFileName, null);
        }
	
		public void LoadInner( string szFileName, SVGHierarchy sourceHierarchy )
		{
      		string path;
            // A leading '/' marks a path relative to the asset root; any other name is looked up
            // under the SVG folder.
            if( szFileName[0] == '/' ) {
                path = szFileName.Substring(1);
			} else {
				path = "SVG/" + szFileName;
			}

            // Everything from the first '.' onward is replaced with the binary extension, e.g.
            // 'ui/menu.xml' becomes 'SVG/ui/menu.aeb'.
            int pos = path.IndexOf('.');
            path = path.Substring(0, path.Length - (path.Length - pos));
            path += ".aeb";

			TextAsset txtAsset = PlatformUtils.LoadResource( EngineConfig.ASSET_MANAGER_ROOT + path, typeof(TextAsset) ) as TextAsset;

            // A binary resource takes priority; the XML sources are tried only when no .aeb asset
            // exists for the name.
            if (txtAsset != null)
            {
                byte[] bytes = txtAsset.bytes;
                ParseAEB(bytes);
                // The text asset can be released here because ParseAEB has already copied each
                // table it needs into its own array.
                Resources.UnloadAsset(txtAsset);
                return;
            }
            else
            {
                // Names containing '.uit' go to the UIT loader, which builds its own path from the
                // original name.
                int loc = szFileName.LastIndexOf(".uit");
                if (loc != -1)
                {
                    LoadUIT(szFileName, sourceHierarchy);
                    return;
                }

                // Otherwise the name is treated as animation XML: the '.xml' suffix is dropped and
                // the same leading '/' rule applies, e.g. 'menu.xml' loads 'SVG/menu'.
                loc = szFileName.LastIndexOf(".xml");
                string rename = szFileName.Substring(0, loc);
                string temp = (szFileName[0] == '/') ? rename.Substring(1) : "SVG/" + rename;

				TextAsset xmlFile = PlatformUtils.LoadResource( EngineConfig.ASSET_MANAGER_ROOT + temp, typeof(TextAsset) ) as TextAsset;
                var currentDoc = new XmlDocument();
                // With no resolver set, the document does not fetch external DTDs or entities
                // while loading.
                currentDoc.XmlResolver = null;

                currentDoc.Load(new StringReader(xmlFile.ToString()));
                var root = currentDoc.DocumentElement;

                Parse(root);
                Resources.UnloadAsset(xmlFile);
            }
        }
        
		/// <summary>
		/// A document passed in by the caller is parsed directly; otherwise the file is loaded from
		/// 'SVG/' plus the full name, extension included, without the leading '/' handling that
		/// LoadInner applies.
		/// </summary>
		public void LoadUIT( string szFileName, SVGHierarchy sourceHierarchy, XmlDocument doc = null)
		{
			if( doc == null ) {
				int locUIT = szFileName.LastIndexOf(".uit");
				string tempUIT = "SVG/" + szFileName;
				
				TextAsset xmlFileUIT = PlatformUtils.LoadResource( EngineConfig.ASSET_MANAGER_ROOT + tempUIT, typeof(TextAsset) ) as TextAsset;
				doc = new XmlDocument();
				doc.XmlResolver = null;
				
				doc.Load( new StringReader( xmlFileUIT.ToString() ) );
				Resources.UnloadAsset(xmlFileUIT);
			}
			XmlElement root = doc.DocumentElement;
            ParseUIT( root, sourceHierarchy );
		}
		
		public void UnLoad()
		{
		}

        // aeb
        private bool ParseAEB( byte[] bytes )
        {
            // The header gives the frame rate plus the offset, size and count of each table:
            // strings, frames, markers, layers and sequences. Each table is copied out of the file
            // bytes and read with its own BinaryReader. The string table is copied first because
            // every later table stores names as offsets into it.
            Aeb.AebHeader header = new Aeb.AebHeader(bytes);

            float framerate = header.framerate;
            // Binary files carry no version field, so they are treated as version 2.
            m_Version = 2;

            m_AEBStringTable = new byte[header.stringtable_size];
            Array.Copy(bytes, header.stringtable_offset, m_AEBStringTable, 0, header.stringtable_size);

            //Parse frame table
            byte[] frametableBytes = new byte[header.frametable_size];
            Array.Copy(bytes, header.frametable_offset, frametableBytes, 0, header.frametable_size);

            MemoryStream ms = new MemoryStream(frametableBytes);
            BinaryReader br = new BinaryReader(ms);

            // Frames are read until ReadFrame returns null; tracks later refer to them by a
            // starting index into this list.
            List<Aeb.AebFrame> m_pFrameTable = new List<Aeb.AebFrame>(header.frametable_count);

            Aeb.AebFrame pFrame;
            while (true)
            {
                pFrame = Aeb.AebFrame.ReadFrame(br);
                if (pFrame != null)
                    m_pFrameTable.Add(pFrame);
                else
                    break;
            }


            //Parse marker table
            byte[] markertableBytes = new byte[header.markertable_size];
            Array.Copy(bytes, header.markertable_offset, markertableBytes, 0, header.markertable_size);

            ms = new MemoryStream(markertableBytes);
            br = new BinaryReader(ms);

            Aeb.AebMarker pMarker;
            while (true)
            {
                // A marker without a name falls back to its id string; its time is copied as
                // stored, without the division by frame rate applied to frame times.
                pMarker = Aeb.AebMarker.ReadMarker(br);
                if (pMarker != null)
                {
                    SVGAnimationMarker marker = new SVGAnimationMarker();
                    string idstring = GetStringFromAEBTable( pMarker.id );
                    
                    string namestring = GetStringFromAEBTable(pMarker.name);
                    if (namestring.Length == 0)
                        namestring = idstring;

                    marker.m_Name = namestring;
                    marker.m_Time = pMarker.time;
                    m_Markers.Add(marker);
                }
                else
                    break;
            }


            //Parse layer table
            byte[] layertableBytes = new byte[header.layertable_size];
            Array.Copy(bytes, header.layertable_offset, layertableBytes, 0, header.layertable_size);

            ms = new MemoryStream(layertableBytes);
            br = new BinaryReader(ms);

            List<Aeb.AebLayer> m_pLayerTable = new List<Aeb.AebLayer>(header.layertable_count);
            // In this format binding ids are layer positions: the nth layer read becomes
            // m_Bindings[n], replacing any bindings from an earlier load.
            m_Bindings = new List<string>(header.layertable_count);

            Aeb.AebLayer pLayer;
            while (true)
            {
                pLayer = Aeb.AebLayer.ReadLayer(br);
                if (pLayer != null)
                {
                    m_pLayerTable.Add(pLayer);
                    m_Bindings.Add(GetStringFromAEBTable(pLayer.name));
                }
                else
                    break;
            }


            //Parse sequence table
            byte[] sequencetableBytes = new byte[header.sequencetable_size];
            Array.Copy(bytes, header.sequencetable_offset, sequencetableBytes, 0, header.sequencetable_size);

            ms = new MemoryStream(sequencetableBytes);
            // Each sequence's tracks follow it inline in this same stream, so the track loop below
            // must finish before the next sequence record is read.
            br = new BinaryReader(ms);

            for (int i = 0; i < header.sequencetable_count; i++)
            {
                Aeb.AebSequence pSequence = Aeb.AebSequence.ReadSequence(br);

                if (pSequence == null)
                    continue;

                int numTracks = pSequence.numTracks;
                float duration = pSequence.duration;

                // The animation gets numTracks slots; a slot whose track record reads as null is
                // left without keys.
                SVGAnimation<SVGAnimationFrame> animation = new SVGAnimation<SVGAnimationFrame>(numTracks);
                m_pAnimations.Add(animation);
                animation.SetFrameRate(framerate);

                // name
                string name = GetStringFromAEBTable(pSequence.name);
                if (name != null)
                    animation.SetName(name);


                // tracks
                //
                for (int t = 0; t < numTracks; t++)
                {
                    Aeb.AebTrack track = Aeb.AebTrack.ReadTrack(br);

                    if (track == null)
                        continue;

                    int trackId = track.layerId;

                    // Slot t is bound to layer trackId, and a differing pair is recorded as a
                    // remap, e.g. if the first track animates layer 4 the call is SetRemap(4, 0).
                    if (trackId != t)
                        animation.SetRemap(trackId, t);

                    int numFrames = track.numFrames;

                    AnimNode<SVGAnimationFrame> pTrack = animation.GetNode(t);
                    string name2 = m_Bindings[trackId];
                    pTrack.SetName(name2);
                    pTrack.NumKeys(numFrames);

                    // frameId indexes the track's first frame; its numFrames frames are
                    // consecutive entries in the frame table.
                    int frameId = track.frameId;

                    float last_t = 0.0f;

                    for (int k = 0; k < numFrames; k++)
                    {
                        Aeb.AebFrame pFrame2 = m_pFrameTable[frameId++];

                        AnimKey<SVGAnimationFrame> pFrame3 = new AnimKey<SVGAnimationFrame>();

                        last_t = pFrame2.t;
                        // Frame times are stored in frames and converted to seconds, e.g. t = 15
                        // at 30 fps gives 0.5.
                        pFrame3.Time = pFrame2.t / framerate;

                        SVGAnimationFrame newNodeData = new SVGAnimationFrame();

                        newNodeData.SetIdentity();

                        newNodeData.SetPosition(pFrame2.px, pFrame2.py, 0.0f);
                        newNodeData.SetAnchor(pFrame2.ax, pFrame2.ay, 0.0f);
                        newNodeData.SetScale(pFrame2.sx, pFrame2.sy, 1.0f);
                        newNodeData.SetRotation(pFrame2.r);
                        // Opacity is taken from the colour's alpha channel, and the full colour is
                        // stored as well.
                        newNodeData.SetOpacity(pFrame2.c.a);
                        newNodeData.SetColour(pFrame2.c);

                        pFrame3.Data = newNodeData;

                        pTrack.AddKey(pFrame3);
                    }

                    // Adds a closing key at the sequence duration that holds the last key's data,
                    // so the final pose lasts until the end; a single-key track always gets one.
                    // Both values are in frames here, e.g. a last t of 45 with a duration of 60 at
                    // 30 fps adds a key at 2.0 s.
                    if ((pTrack.NumKeys() == 1) || (last_t != duration))
                    {
                        AnimKey<SVGAnimationFrame> pFrame3 = new AnimKey<SVGAnimationFrame>();
                        pFrame3.Time = duration / framerate;
                        pFrame3.Data = pTrack.GetKey(pTrack.NumKeys() - 1).Data;

                        pTrack.AddKey(pFrame3);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads a zero-terminated string from a byte offset, mapping each byte to one char. The
        /// string stops at a zero byte or at the end of the table. A negative offset, or one past
        /// the end, gives an empty string.
        /// </summary>
        private string GetStringFromAEBTable(int startIndex)
        {
            StringBuilder sb = new StringBuilder();

            int index = startIndex;

            if (index < 0)
                return string.Empty;

            while (m_AEBStringTable.Length > index)
            {
                char c = (char)m_AEBStringTable[index];

                if (c == 0x00)
                    break;

                sb.Append(c);
                index++;
            }

            return sb.ToString();
        }

        // xml
        private bool Parse(XmlElement root)
		{
			// Animation Protocol
			if( root.Name != "animation" ) return false;

            // Version
            try
            {
                // A missing or non-numeric version is logged and leaves m_Version unchanged; on a
                // fresh instance that value is 0, which selects the version 1 track rules below.
                m_Version = Convert.ToInt32(root.GetAttribute("version"));
            }
			catch(Exception e)
			{
				Debug.Log("Parse failed" + e.Message);
			}
			// The meta element supplies the frame rate, the markers and the bindings for every
			// sequence in the document.
			XmlElement metaElem = XMLHelper.FindChildElement( root, "meta" );

			// framerate
			float framerate = 30.0f;
			// Without a framerate attribute 30 fps is used; the invariant culture makes '29.97'
			// parse the same way in any locale.
			if( metaElem.HasAttribute("framerate") )
				framerate = float.Parse(metaElem.GetAttribute("framerate"), CultureInfo.InvariantCulture );

			// Markers
            XmlElement markersElem = XMLHelper.FindChildElement(metaElem, "markers");
			if(  markersElem != null )
			{
				for( XmlElement mElem = XMLHelper.FindChildElement(markersElem,"marker"); mElem != null; mElem = XMLHelper.FindNextSiblingElement( mElem, "marker") ) {
					SVGAnimationMarker marker = new SVGAnimationMarker();
					string name = mElem.GetAttribute("name");
					// As in the AEB path, the name falls back to the id. A non-empty event
					// attribute also flags the marker as an event carrying that name.
					if (name.Length == 0)
						name = mElem.GetAttribute("id");
					marker.m_Name = name;
					marker.m_Time = float.Parse(mElem.GetAttribute("time"), CultureInfo.InvariantCulture);

					string eventStr = mElem.GetAttribute("event");
					if (eventStr.Length > 0)
					{
						marker.m_Event = true;
						marker.m_EventName = eventStr;
					}

					m_Markers.Add(marker);
				}
			}

			// bindings 
			if( m_Version >= 2 ) {
				// New bindings ( but still backwards compatible to Version 1 )
				XmlElement bindingsElem = XMLHelper.FindChildElement( metaElem, "binding" );
				// Only the first child of the binding element is passed in; ParseBinding walks its
				// siblings and descendants from there.
				if( bindingsElem != null ) {
					XmlElement layerElem = XMLHelper.FirstChildElement( bindingsElem );
					ParseBinding( layerElem );
				}
			}

			// sequences
			for( XmlElement pSequenceElem=XMLHelper.FindChildElement(root,"sequence"); pSequenceElem !=null; pSequenceElem = XMLHelper.FindNextSiblingElement(pSequenceElem,"sequence") ) {
				// Tracks
				int tracks = 0;
				if( pSequenceElem.HasAttribute( "tracks" ) )
					tracks = int.Parse( pSequenceElem.GetAttribute( "tracks" ) );

				XmlElement layerElem = XMLHelper.FindChildElement(pSequenceElem,"track");
				tracks = 0;
				// The track count used to size the animation comes from counting the sequence's
				// track elements.
				if( tracks == 0 ) {
					// count the layers
					for( XmlElement lElem = layerElem; lElem != null; lElem = XMLHelper.FindNextSiblingElement( lElem, "track") ) {
						++tracks;
					}
				}

				// duration
				SVGAnimation< SVGAnimationFrame > anim = new SVGAnimation< SVGAnimationFrame >(tracks);
				anim.SetFrameRate ( framerate );

				// Duration defaults to 0 and, like frame times in this format, is used as stored,
				// without dividing by the frame rate.
				float duration = 0.0f;
				if( pSequenceElem.HasAttribute( "duration" ) )
					duration = float.Parse(pSequenceElem.GetAttribute( "duration" ), CultureInfo.InvariantCulture );


				// name
				string name = pSequenceElem.GetAttribute( "name" );
				
				if( name != null ) 
					anim.SetName( name );
				
				m_pAnimations.Add( anim );

				// tracks
				int l = 0;
				for ( ; layerElem != null; layerElem = XMLHelper.FindNextSiblingElement( layerElem, "track") ) {
					string id = null;

					// Version 2 track elements carry a numeric id that indexes m_Bindings, and the
					// track takes that binding's name; a track without an id uses binding 0.
					if( m_Version >= 2 ) {
						// New Animation Pack include the tag id referencing "Bindings" entry
						int bindingid = 0;
						if( layerElem.HasAttribute( "id" ) ) {
							bindingid = int.Parse( layerElem.GetAttribute( "id" ) ); 
						
							// Remaps a binding id that differs from the track's position, e.g. the
							// first track with id 3 records SetRemap(3, 0).
							if( l != bindingid )
								anim.SetRemap( bindingid, l );
						}
						
						id = m_Bindings[bindingid];	
					} else {
						// "groupid" attribute meant that the node data would be written to sequence nodes
						// instead of the uncommitted node ( fast ). The system would need to look for clashes in node 
						// usage within a sequence and any where before.	
						int groupid = 0;
						// Version 1 uses the optional groupid only for the remap and takes the
						// track's name directly from its id attribute.
						if( layerElem.HasAttribute( "groupid" ) ) {
							groupid = int.Parse( layerElem.GetAttribute( "groupid" ) );
						
							if( l != groupid)
								anim.SetRemap( groupid, l );
						}

						id = layerElem.GetAttribute( "id" );
					}

					AnimNode<SVGAnimationFrame> track = anim.GetNode( l++ );					
					track.SetName( id );

					// One frame value serves all of a track's frame elements. A component that a
					// frame omits therefore keeps the value from an earlier frame of the same
					// track, starting from identity.
					SVGAnimationFrame node = new SVGAnimationFrame();
					node.SetIdentity();

						// Frame Data
					XmlElement frameElem = XMLHelper.FindChildElement( layerElem, "frame" );
					// A frame without a time attribute reuses the previous frame's time.
					float frametime = 0.0f;
					
					for( ; frameElem != null; frameElem = XMLHelper.FindNextSiblingElement( frameElem, "frame" ) ) {
						if( frameElem.HasAttribute( "time" ) )
							frametime = float.Parse( frameElem.GetAttribute("time"), CultureInfo.InvariantCulture );
						
						// Vector values are split on spaces and commas and applied only when
						// exactly three fields result, e.g. '10 20 0' sets x 10, y 20, z 0.
						char[] chars = { ' ' , ',' };

                        XmlElement pElement;

                        string[] strs;

						// Anchor
						try {
                            // Each component is parsed in its own try block, so a malformed value
                            // is logged and leaves only that component as it was.
                            pElement = XMLHelper.FindChildElement(frameElem,"a");
                            if (pElement != null && pElement.FirstChild != null)
                            {
                                string pAString = pElement.FirstChild.Value;
                                strs = pAString.Split(chars);
                                if (strs.Length == 3)
                                    node.SetAnchor(float.Parse(strs[0], CultureInfo.InvariantCulture), float.Parse(strs[1], CultureInfo.InvariantCulture), float.Parse(strs[2], CultureInfo.InvariantCulture));
                            }
						} catch(Exception e){	
							Debug.Log("Parse failed" + e.Message);
						}

                        // Position
						try {
                            pElement = XMLHelper.FindChildElement(frameElem, "p");
                            if (pElement != null && pElement.FirstChild != null)
                            {
                                string pPString = pElement.FirstChild.Value;
                                strs = pPString.Split(chars);
								if( strs.Length == 3 )
	                                node.SetPosition(float.Parse(strs[0], CultureInfo.InvariantCulture), float.Parse(strs[1], CultureInfo.InvariantCulture), float.Parse(strs[2], CultureInfo.InvariantCulture));
                            }
						} catch(Exception e){	
							Debug.Log("Parse failed" + e.Message);
						}

						// Scale
						try {
							pElement  = XMLHelper.FindChildElement(frameElem,"s");
							if( pElement != null && pElement.FirstChild != null) {
								string pSString = pElement.FirstChild.Value;
                                strs = pSString.Split(chars);
								if( strs.Length == 3 )
									node.SetScale( float.Parse( strs[0], CultureInfo.InvariantCulture ), float.Parse( strs[1], CultureInfo.InvariantCulture ), float.Parse( strs[2], CultureInfo.InvariantCulture ) );
							}
						} catch(Exception e){	
							Debug.Log("Parse failed" + e.Message);
						}

						// Rotation
						try {
							pElement = XMLHelper.FindChildElement(frameElem,"r");
							if( pElement != null && pElement.FirstChild != null) {
								string pRString = pElement.FirstChild.Value;
                                strs = pRString.Split(chars);
								if( strs.Length == 1 ) {
									float rotation = float.Parse( strs[0], CultureInfo.InvariantCulture );
									// Rotation is given in degrees and stored in radians, e.g. 90
									// becomes about 1.5708.
									node.SetRotation( rotation * (float)Math.PI/180.0f );
								}
							}
						} catch(Exception e){	
							Debug.Log("Parse failed" + e.Message);
						}

						// Opacity
						try {
							pElement = XMLHelper.FindChildElement(frameElem,"o");
							if( pElement != null && pElement.FirstChild != null) {
								string pOString = pElement.FirstChild.Value;
                                
								// Opacity is a single number taken from the element's text.
								float op = float.Parse( pOString, CultureInfo.InvariantCulture );
								node.SetOpacity( op );
							}
						} catch(Exception e){	
							Debug.Log("Parse failed" + e.Message);
						}

						SVGAnimationFrame newNodeData = new SVGAnimationFrame(node);
						AnimKey< SVGAnimationFrame > frame = new AnimKey<SVGAnimationFrame> ( frametime, newNodeData );
						track.AddKey( frame );
					}

					// dump the end of the sequence
					if( (track.NumKeys() == 1) || (frametime != duration) ) {
						AnimKey< SVGAnimationFrame > frame = new AnimKey<SVGAnimationFrame>();
						frame.Time = duration;
						frame.Data = track.GetKey( track.NumKeys()-1 ).Data;

						track.AddKey( frame );
					}
				}			
			}

			return true;
        }
		
		/// <summary>
		/// Appends binding names depth-first: each element, then its children, then its next
		/// sibling. So A containing B, followed by C, gives indices A=0, B=1, C=2.
		/// </summary>
		private void ParseBinding( XmlElement elem ) {
			while( elem != null ) {
				string name = elem.GetAttribute("name");
				m_Bindings.Add(name);
				ParseBinding( XMLHelper.FirstChildElement( elem ) ) ;
				elem = XMLHelper.NextSiblingElement(elem);
			}
		}

        //
        public bool IsLoaded()
		{
            // True only once ParseUIT has finished; loads through the AEB or animation XML paths
            // leave it false.
            if( m_UITParsed == true )
				return true;
			return false;
        }

        public bool IsLoadedUIT()
		{
            return m_UITParsed;
        }
		/// <summary>
		/// Builds one animation per 'anim' element inside 'animations'. Its tracks are 'e' children
		/// and their keys are 'k' children. Times and lengths are in frames and are divided by the
		/// fps attribute, which defaults to 30. Tracks bind by name: each name is looked up in
		/// m_Bindings and appended if new, and each track records a remap from that binding index
		/// to its slot.
		/// </summary>
		public bool ParseUIT(XmlElement root, SVGHierarchy sourceHierarchy){
            // Animation Protocol

            XmlElement animationsElem = XMLHelper.FindChildElement(root, "animations");

            // framerate
            float framerate = 30.0f;
            if (animationsElem.HasAttribute("fps"))
                float.TryParse(animationsElem.GetAttribute("fps"), NumberStyles.Float, CultureInfo.InvariantCulture, out framerate);

	    for( XmlElement pSequenceElem=XMLHelper.FindChildElement(animationsElem,"anim"); pSequenceElem !=null; pSequenceElem = XMLHelper.FindNextSiblingElement(pSequenceElem,"anim") ) 
	    {
                // marker
                SVGAnimationMarker marker = new SVGAnimationMarker();
                string anim_name = pSequenceElem.GetAttribute("name");
                marker.m_Name = anim_name;
                if( pSequenceElem.HasAttribute("length") )
                    float.TryParse(pSequenceElem.GetAttribute("length"), NumberStyles.Float, CultureInfo.InvariantCulture, out marker.m_Time);
                marker.m_Time /= framerate;
                // Slots are counted only for 'e' elements without a nobind attribute, and the fill
                // loop below skips those same elements.
                int k = 0;
                XmlElement pElemElem = XMLHelper.FindChildElement(pSequenceElem,"e");
                for ( XmlElement childElem = pElemElem; childElem != null; childElem = XMLHelper.FindNextSiblingElement( childElem, "e") ) {
                    string k_nobind = childElem.GetAttribute("nobind");
                    if(k_nobind == null || k_nobind == string.Empty)
                        k++;
                }

                // duration
                SVGAnimation< SVGAnimationFrame > anim = new SVGAnimation< SVGAnimationFrame >(k);
                anim.SetFrameRate ( framerate );

                float duration = 0.0f;
                // The length is in frames, e.g. 60 at 30 fps gives a duration of 2 seconds.
                if( pSequenceElem.HasAttribute( "length" ) )
                    float.TryParse(pSequenceElem.GetAttribute("length"), NumberStyles.Float, CultureInfo.InvariantCulture, out duration);
                duration /= framerate;

                // name
                string name = anim_name;

                if( name != null )
                    anim.SetName( name );

                m_pAnimations.Add( anim );

                // tracks
                int l = 0;
                while ( pElemElem != null ) {
                    string nobind;
                    // Skips any 'e' elements marked nobind; the outer loop ends when none remain.
                    while (pElemElem != null)
                    {
                        nobind = pElemElem.GetAttribute("nobind");
                        if(nobind == null || nobind == string.Empty)
                            break;
                        else
                            pElemElem = XMLHelper.FindNextSiblingElement(pElemElem, "e");
                    }
                    if (pElemElem == null)
                        break;

                    XmlElement pKeyElem = XMLHelper.FindChildElement(pElemElem,"k");
                    // An element without keys gets no slot, and the next element is tried.
                    if (pKeyElem == null)
                    {
                        pElemElem = XMLHelper.FindNextSiblingElement(pElemElem, "e");
                        continue;
                    }

                    string track_name = pElemElem.GetAttribute("name");
                    int trackid = -1;
                    int s;
                    // Binding ids are found by exact name match; a new name is appended, so the
                    // same name in different animations shares one id.
                    for( s = 0; s < m_Bindings.Count; ++ s )
                    {
						if( m_Bindings[s] == track_name )
							{
							trackid = s;
							break;
							}
                    }

                    if( trackid == -1 )
                    {
						m_Bindings.Add( track_name );
						trackid = m_Bindings.Count-1;
                    }
		
					SVGEntity sourceEntity = null;
					// With a source hierarchy, the entity of the same name supplies the starting
					// position, scale, rotation and opacity. Attributes missing from the first key
					// then fall back to that entity's current state.
					if( sourceHierarchy != null )
						sourceEntity = sourceHierarchy.Find(track_name);

					anim.SetRemap(trackid, l);
					AnimNode<SVGAnimationFrame> track = anim.GetNode( l++ );
					track.SetName( track_name );

                    SVGAnimationFrame node = new SVGAnimationFrame();
                    node.SetIdentity();

					if( sourceEntity != null ) {
						Vector3 position = sourceEntity.GetPosition();
						node.SetPosition(position[0], position[1], 0.0f);

						Vector3 scale = sourceEntity.GetScale();
						node.SetScale(scale[0], scale[1], 1.0f);

						Quaternion rot = sourceEntity.GetRotation();
						float angle = 0.0f;
						Vector3 axis;
						// ToAngleAxis gives degrees, which are converted to radians like the key
						// rotations; the axis is discarded.
						rot.ToAngleAxis(out angle, out axis);
						node.SetRotation(angle * (float)Math.PI / 180.0f);

						node.SetOpacity(sourceEntity.GetOpacity());
					}
                        // Frame Data
                    float frametime = 0.0f;
										
                    for( ; pKeyElem != null; pKeyElem = XMLHelper.FindNextSiblingElement( pKeyElem, "k" ) )
					{
                        // Key times are in frames, e.g. t=45 at 30 fps is 1.5 s; a key without t
                        // keeps the previous key's time.
                        if (pKeyElem.HasAttribute("t"))
                        {
                            float.TryParse(pKeyElem.GetAttribute("t"), NumberStyles.Float, CultureInfo.InvariantCulture, out frametime);
                            frametime /= framerate;
                        }
                        
                        float sx = 0.0f, sy = 0.0f;

                        //position
                        float dx = 0.0f, dy = 0.0f;
                        // Both attributes of a pair must parse as numbers. The plain pair takes
                        // precedence over the 'i-' prefixed pair, and when neither applies the
                        // previous key's value stays.
                        if (pKeyElem.HasAttribute("dx") && pKeyElem.HasAttribute("dy")
                            && float.TryParse(pKeyElem.GetAttribute("dx"), NumberStyles.Float, CultureInfo.InvariantCulture, out dx) && float.TryParse(pKeyElem.GetAttribute("dy"), NumberStyles.Float, CultureInfo.InvariantCulture, out dy))
                        {
                                node.SetPosition(dx, dy, 0.0f);
                        }
                        else if (pKeyElem.HasAttribute("i-dx") && pKeyElem.HasAttribute("i-dy")
                            && float.TryParse(pKeyElem.GetAttribute("i-dx"), NumberStyles.Float, CultureInfo.InvariantCulture, out dx) && float.TryParse(pKeyElem.GetAttribute("i-dy"), NumberStyles.Float, CultureInfo.InvariantCulture, out dy))
                        {
                                node.SetPosition(dx, dy, 0.0f);
                        }
                        
                        //scale
                        if (pKeyElem.HasAttribute("sx") && pKeyElem.HasAttribute("sy")
                            && float.TryParse(pKeyElem.GetAttribute("sx"), NumberStyles.Float, CultureInfo.InvariantCulture, out sx) && float.TryParse(pKeyElem.GetAttribute("sy"), NumberStyles.Float, CultureInfo.InvariantCulture, out sy))
                        {
                                node.SetScale(sx, sy, 1.0f);
                        }
                        else if (pKeyElem.HasAttribute("i-sx") && pKeyElem.HasAttribute("i-sy")
                            && float.TryParse(pKeyElem.GetAttribute("i-sx"), NumberStyles.Float, CultureInfo.InvariantCulture, out sx) && float.TryParse(pKeyElem.GetAttribute("i-sy"), NumberStyles.Float, CultureInfo.InvariantCulture, out sy))
                        {
                                node.SetScale(sx, sy, 1.0f);
                        }

                        //rotation
                        float r = 0.0f;
                        // Rotation follows the same precedence, plain 'r' over 'i-r', and is
                        // converted from degrees to radians.
                        if (pKeyElem.HasAttribute("r") && float.TryParse(pKeyElem.GetAttribute("r"), NumberStyles.Float, CultureInfo.InvariantCulture, out r))
                        {
                                node.SetRotation(r * (float)Math.PI / 180.0f);
                        }
                        else if (pKeyElem.HasAttribute("i-r") && float.TryParse(pKeyElem.GetAttribute("i-r"), NumberStyles.Float, CultureInfo.InvariantCulture, out r))
                        {
                                node.SetRotation(r * (float)Math.PI / 180.0f);
                        }
                        
                        //opacity
                        float o = 0.0f;
                        if (pKeyElem.HasAttribute("o") && float.TryParse(pKeyElem.GetAttribute("o"), NumberStyles.Float, CultureInfo.InvariantCulture, out o))
                        {
                                node.SetOpacity(o);
                        }
                        else if (pKeyElem.HasAttribute("i-o") && float.TryParse(pKeyElem.GetAttribute("i-o"), NumberStyles.Float, CultureInfo.InvariantCulture, out o))
                        {
                                node.SetOpacity(o);
                        }

                        SVGAnimationFrame newNodeData = new SVGAnimationFrame(node);
                        AnimKey< SVGAnimationFrame > frame = new AnimKey<SVGAnimationFrame> ( frametime, newNodeData );
                        track.AddKey( frame );
                    }

                    // dump the end of the sequence
                    if( (track.NumKeys() == 1) || (frametime != duration) ) {
                        AnimKey< SVGAnimationFrame > frame = new AnimKey<SVGAnimationFrame>();
                        frame.Time = duration;
                        frame.Data = track.GetKey( track.NumKeys()-1 ).Data;

                        track.AddKey( frame );
                    }


                    // Moves to the next 'e' element; the inner loop at the top then skips any
                    // nobind elements that follow.
                    pElemElem = XMLHelper.FindNextSiblingElement(pElemElem, "e");
                }			
            }

            // The flag is set only after every anim element has been processed.
            m_UITParsed = true;
            return true;
        }

	#endregion
	}
}
