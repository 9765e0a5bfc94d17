/*
 * Loads a menu description from an XML text resource and builds MenuLayer and MenuPage objects
 * from it, either in one pass or spread over many calls. Load reads the main document. In one-pass
 * mode, LoadFragments pulls in every referenced fragment file recursively and ParseFile then walks
 * the whole tree. In spread mode, QueueFragments lists the fragment files, and each later
 * PollLoading call either loads one queued file or parses one element. ParseFile hands layer and
 * menu elements to ParseLayer and ParseMenu through shared "current" fields, so a layer must be
 * parsed before any menu that names it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using Jet.SVG;

namespace Jet.Menus
{
  /// <summary>
  /// Owns the parsed layers, pages and cached animations. After Load is called with
  /// spreadOverFrames set, PollLoading must be called until it returns true before these lists are
  /// complete.
  /// </summary>
  public class MenuListResource
    {
        /// <summary>
        /// Pages in parse order; each page is added only after its own layer references have been
        /// resolved.
        /// </summary>
        public List<MenuPage> m_MenuPages = new List<MenuPage>();
        /// <summary>
        /// Layers in parse order. ParseMenu searches this list by name, so only layers already
        /// added can be attached to a page.
        /// </summary>
        public List<MenuLayer> m_MenuLayers = new List<MenuLayer>();
        /// <summary>
        /// Searched in list order by FindMenuAction, so with duplicate names the earliest entry
        /// wins.
        /// </summary>
        public List<MenuAction> m_MenuActions = new List<MenuAction>();
        public List<SVGAnimationResource> m_vSVGActionAnims = new List<SVGAnimationResource>();

        /// <summary>
        /// Set by the constructor after Load returns, even when the resource was not found and
        /// nothing was parsed.
        /// </summary>
        private bool m_Loaded = false;
        /// <summary>
        /// The layer whose children ParseLayer is reading; option, scrollpanel and clone elements
        /// all act on it.
        /// </summary>
        private MenuLayer       m_CurrentFragment;
        private MenuPage        m_CurrentPage;
        /// <summary>
        /// Innermost open scroll panel while ParseLayer recurses; it is null outside any panel.
        /// </summary>
        private MenuScrollPanel m_CurrentScrollPanel;
        /// <summary>
        /// Cache keyed by animation name, so each animation resource is loaded once and shared by
        /// every layer that names it.
        /// </summary>
        private Dictionary<string, SVGAnimationResource> m_Animations = new Dictionary<string, SVGAnimationResource>();

        /// <summary>
        /// Parsed fragment documents keyed by the file attribute exactly as written, which is the
        /// same key ParseFile uses for lookup.
        /// </summary>
        private Dictionary<string, XmlDocument> m_Fragments = new Dictionary<string, XmlDocument>();
        /// <summary>
        /// First-in, first-out list of fragment files still to load in spread mode;
        /// ProcessFragmentQueue takes one entry from the front per call.
        /// </summary>
        private List<string> m_QueuedFragmentFiles = new List<string>();

        /// <summary>
        /// Main document and its root, kept alive between PollLoading calls and cleared once the
        /// last top-level child has been parsed.
        /// </summary>
        private XmlDocument     m_doc;
        private XmlElement      m_root;
        /// <summary>
        /// Resume points for incremental parsing: the next top-level child of the main document,
        /// and of the active fragment. Null means "start from the first child".
        /// </summary>
        private XmlElement      m_NextChildToParse = null;
        private XmlElement      m_FragmentNextChildToParse = null;

        /// <summary>
        /// The fragment being parsed one element per poll. While it is set, PollLoading parses it
        /// instead of the main document.
        /// </summary>
        private XmlDocument     m_CurrentFragmentDocument = null;
        private XmlElement      m_CurrentFragmentToParseRoot = null;

        /// <summary>
        /// Always loads synchronously, so the object is fully parsed when construction returns.
        /// </summary>
        public MenuListResource(string filename)
        {
            Load(filename, false);
            m_Loaded = true;
        }

        ~MenuListResource()
        {
            UnLoad();
            m_Loaded = false;
        }

        public bool IsLoaded() { return m_Loaded; }

        /// <summary>
        /// Never returns null. An unknown name creates, loads and caches a new resource, so a
        /// second request for the same name returns that same instance.
        /// </summary>
        public SVGAnimationResource GetAnimation(string name)
        {
            if (m_Animations.ContainsKey(name))
                return (m_Animations[name]);

            SVGAnimationResource anim = new SVGAnimationResource();
            anim.Load(name);

            m_Animations[name] = anim;

            return (anim);
        }

        /// <summary>
        /// search the list for matching MenoAction and return if found, else null
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public MenuAction FindMenuAction(string str)
        {
            // Linear scan that returns the first action whose name compares equal.
            for (int i = 0; i < m_MenuActions.Count; i++)
            {
                Debug.Assert(null != m_MenuActions[i], string.Empty);
                if (str.CompareTo(m_MenuActions[i].GetName()) == 0)
                    return m_MenuActions[i];
            }

            return null;
        }

        public void Load(string szFileName, bool spreadOverFrames = false)
        {
            // Cuts the name at the last ".xml" because resources are loaded without an extension;
            // for example, "menus/main.xml" becomes "menus/main". The name must contain ".xml", or
            // LastIndexOf gives -1 and Substring throws.
            int iLast = szFileName.LastIndexOf(".xml");
            string file = szFileName.Substring(0, iLast);
            TextAsset asset = (TextAsset)PlatformUtils.LoadResource(file, typeof(TextAsset));
            // A missing resource leaves the object empty and the document fields as they were.
            if (asset == null)
            {
                return;
            }

            m_doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the document
            // loads.
            m_doc.XmlResolver = null;
            m_doc.Load(new StringReader(asset.ToString()));
            m_root = m_doc.DocumentElement;

            if (spreadOverFrames)
            {
                // Only queues the main document's fragment files and parses nothing here, so every
                // element is handled later by PollLoading.
                QueueFragments(m_root);
                // Both cursors are reset so that polling starts at the first child of each
                // document.
                m_NextChildToParse = null;
                m_FragmentNextChildToParse = null;
            }
            else
            {
                // Fragments must already be in m_Fragments when ParseFile runs, because ParseFile
                // only looks them up and logs an error for a missing one.
                LoadFragments(m_root);
                double t1 = PlatformUtils.GetDebugTime();
                ParseFile(m_root, m_doc);
                double t2 = PlatformUtils.GetDebugTime();
                Debug.LogWarning("MenuListResource ParseFile "+szFileName+" Time:"+((t2-t1)*1000)+" ms");
                // The document is dropped after the full parse; a later PollLoading then passes
                // null to ParseFile and returns true at once.
                m_doc = null;
                m_root = null;
            }
        }

        /// <summary>
        /// continue loading if more to load... return true when finished loading, else false so caller will know that it
        ///    will need to be called again when ready
        /// </summary>
        public bool PollLoading()
        {
            // Phase one: each call loads a single queued file, which may queue more files, so
            // every fragment document exists before any parsing starts.
            if (m_QueuedFragmentFiles.Count > 0)
            {
                double t1 = PlatformUtils.GetDebugTime();
                ProcessFragmentQueue();
                double t2 = PlatformUtils.GetDebugTime();

                Debug.LogWarning("MenuListResource ProcessFragmentQueue Time:" + ((t2 - t1) * 1000) + " ms");

                // Example: a root holding only a fragment for a.xml, which has two children, gives
                // false on five calls' first four. The calls are: load a.xml; activate the
                // fragment; parse child one; parse child two; then return true.
                return false;
            }

            // While a fragment met in the main document is active, one of its elements is parsed
            // per call.
            if (m_CurrentFragmentDocument != null)
            {
                // second phase of parse is to load the various fragments
                ParseFile(m_CurrentFragmentToParseRoot, m_CurrentFragmentDocument, true);
                return false;
            }

            double s1 = PlatformUtils.GetDebugTime();

            double t3 = PlatformUtils.GetDebugTime();

            // Parses one top-level child of the main document. The result is true only when the
            // main cursor is used up and no fragment became active.
            if (!ParseFile(m_root, m_doc, true))
            {
                t3 = PlatformUtils.GetDebugTime();
                Debug.LogWarning("MenuListResource ParseFile STEP Time:" + ((t3 - s1) * 1000) + " ms");

                return false;
            }

            t3 = PlatformUtils.GetDebugTime();
            Debug.LogWarning("MenuListResource ParseFile STEP Time:" + ((t3 - s1) * 1000) + " ms");

            return true;
        }

        void UnLoad()
        {
        }

        /// <summary>
        /// Collects file names from direct fragment children only. Nested fragments are reached
        /// when ProcessFragmentQueue loads each file and queues that file's own children.
        /// </summary>
        void QueueFragments(XmlElement element)
        {
            for (XmlElement n = XMLHelper.FirstChildElement(element); n != null; n = XMLHelper.NextSiblingElement(n))
            {
                string elementName = n.Name.ToLower();

                if (elementName == "fragment")
                {
                    string attrName = "file";
                    string fragmentFile = n.GetAttribute(attrName);
                    if (!string.IsNullOrEmpty(fragmentFile))
                    {
                        m_QueuedFragmentFiles.Add(fragmentFile);
                    }
                }
            }
        }

        void ProcessFragmentQueue()
        {
            if (m_QueuedFragmentFiles.Count > 0)
            {
                string fragmentFile = m_QueuedFragmentFiles[0];
                // The entry is removed before loading, so each call handles exactly one file.
                m_QueuedFragmentFiles.RemoveAt(0);

                int iLast = fragmentFile.LastIndexOf(".xml");
                string file = fragmentFile.Substring(0, iLast);

                TextAsset asset = (TextAsset)PlatformUtils.LoadResource(file, typeof(TextAsset));

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(new StringReader(asset.ToString()));

                XmlElement fragmentRoot = doc.DocumentElement;
                if (fragmentRoot != null)
                {
                    // The document is stored only when it has a root, and its fragment children
                    // join the end of the queue, giving breadth-first loading.
                    m_Fragments[fragmentFile] = doc;
                    QueueFragments(fragmentRoot);
                }
            }
        }

        /// <summary>
        /// Recursive, depth-first counterpart of the queue used for one-pass loading. A file
        /// referenced twice is loaded again and stored under the same key.
        /// </summary>
        void LoadFragments(XmlElement element)
        {
            for (XmlElement n = XMLHelper.FirstChildElement(element); n != null; n = XMLHelper.NextSiblingElement(n))
            {
                string elementName = n.Name.ToLower();

                if (elementName == "fragment")
                {
                    string attrName = "file";
                    string fragmentFile = n.GetAttribute(attrName);
                    if (!string.IsNullOrEmpty(fragmentFile))
                    {
                        int iLast = fragmentFile.LastIndexOf(".xml");
                        string file = fragmentFile.Substring(0, iLast);
                        Debug.Log("Load:" + file);
                        TextAsset asset = (TextAsset)PlatformUtils.LoadResource(file, typeof(TextAsset));

                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(new StringReader(asset.ToString()));

                        XmlElement fragmentRoot = doc.DocumentElement;
                        if (fragmentRoot != null)
                        {
                            m_Fragments[fragmentFile] = doc;
                            LoadFragments(fragmentRoot);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the child elements of element and builds layers and pages from them. In full mode
        /// it handles every child. In partial mode it resumes from the stored cursor, handles one
        /// child and saves the next one. It returns true when neither the main cursor nor an active
        /// fragment remains, and a null element or document counts as finished.
        /// </summary>
        bool ParseFile(XmlElement element, XmlDocument document, bool partialParse = false)
        {
            if (element==null || document==null)
                return true;

            XmlElement n = null;

            // Decided once on entry, so a fragment activated during this call is first parsed on
            // the next call.
            bool bLoadingFragment = m_CurrentFragmentDocument != null;
            if (partialParse == true)
            {
                if (bLoadingFragment)
                {
                    if (m_FragmentNextChildToParse == null)
                    {
                        m_FragmentNextChildToParse = XMLHelper.FirstChildElement(element);
                    }
                    n = m_FragmentNextChildToParse;
                }
                else
                {
                    if (m_NextChildToParse == null)
                    {
                        m_NextChildToParse = XMLHelper.FirstChildElement(element);
                    }
                    n = m_NextChildToParse;
                }
            }
            else
            {
                // A full parse of the main document resets the main cursor, so this call never leaves
                // a stale resume point behind for partial parsing.
                if (element == m_root)
                    m_NextChildToParse = null;
                n = XMLHelper.FirstChildElement(element);
            }

            while (n != null)
            {
                // The names below are matched exactly and case-sensitively, except fragment, which
                // is compared in lower case.
                string elementName = n.Name;
                
                if (elementName == "controllerremaps")
                {
                }
                else if (n.Name.ToLower() == "fragment")
                {
                    string attrName = "file";
                    XmlAttribute attr = n.GetAttributeNode(attrName);
                    // Inline fragment: the children of its first child element are parsed at once
                    // in full mode, even during incremental loading.
                    if (attr == null)
                    {
                        XmlElement child = XMLHelper.FirstChildElement(n);
                        if (child != null)
                            ParseFile(child, document, false);
                    }
                    else
                    {
                        string szFile = n.GetAttribute(attrName);
                        // The lookup uses the attribute text unchanged, so it must match the
                        // spelling that was used when the file was loaded.
                        if (m_Fragments.ContainsKey(szFile))
                        {
                            // Only one fragment can be active at a time. A fragment met while
                            // another is active, or during a full parse, is parsed completely
                            // right away.
                            if (partialParse==true && m_CurrentFragmentToParseRoot==null)
                            {
                                m_CurrentFragmentDocument = m_Fragments[szFile];
                                m_CurrentFragmentToParseRoot = m_CurrentFragmentDocument.DocumentElement;
                                m_FragmentNextChildToParse = null;
                            }
                            else
                            {
                                XmlDocument fragmentDoc = m_Fragments[szFile];
                                XmlElement fragment = fragmentDoc.DocumentElement;
                                ParseFile(fragment, fragmentDoc);
                            }
                        }
                        else
                        {
                            Debug.LogError("** XML ERROR parsing file "+szFile+" **\n");
                        }
                    }
                }
                else if (elementName == "menuactionlist")
                {
                }
                else if (elementName == "svgactionanim")
                {
                }
                else if (n.Name == "menulayer")
                {
                    string layerClass = n.GetAttribute("class");
                    MenuLayer layer = null;
                    // GetAttribute gives empty text for a missing attribute, so a layer with no
                    // class becomes a plain MenuLayer.
                    if (layerClass == null || layerClass.Length == 0)
                        layer = new MenuLayer();
                    else
                    {
                        // The class value must be a full type name in this assembly that derives
                        // from MenuLayer; for an unknown name, CreateInstance returns null.
                        layer = (MenuLayer)Assembly.GetExecutingAssembly().CreateInstance(layerClass);
                        Debug.Assert(layer != null, "MenuListResource::ParseFile - Unknown MenuLayer class type " + layerClass);
                    }
                    // Provisional name, replaced below by the name attribute.
                    layer.SetName(layerClass);
                    string attrSVGFile = n.GetAttribute("svgfile");
                    // Also rejects a value whose first character is NUL.
                    if (attrSVGFile != null && attrSVGFile.Length != 0 && attrSVGFile[0] != 0)
                    {
                        layer.SetSVGFile(attrSVGFile);
                    }
                    // A layer whose own SVG carries an animation uses it. Otherwise the animation
                    // attribute is resolved through the shared cache.
                    if (layer.GetSVGAnimationResource() != null && layer.GetSVGResource().GetAnimationResource() != null)
                    {
                        layer.SetAnimationResource(layer.GetSVGAnimationResource());
                    }
                    else
                    {
                        string anim = n.GetAttribute("animation");
                        if (anim != null && anim != string.Empty)
                        {
                            SVGAnimationResource resource = GetAnimation(anim);
                            if (resource != null)
                            {
                                layer.SetAnimationResource(resource);
                            }
                            else
                            {
                                Debug.LogError("Warning: Could not find animation object " + anim + "\n");
                            }
                        }
                    }

                    // Bound after its SVG and animation are set, and before its render group,
                    // child options and registration.
                    layer.Bind();

                    string attrRenderGroup = n.GetAttribute("rendergroup");
                    if (attrRenderGroup != null && attrRenderGroup.Length != 0)
                    {
                        layer.SetRenderGroupName(attrRenderGroup);
                    }

                    // Must be set before ParseLayer, which reads it for options, panels and
                    // clones.
                    m_CurrentFragment = layer;
                    m_CurrentFragment.SetMenuListResource(this);
                    m_CurrentFragment.SetName(n.GetAttribute("name"));
                    m_CurrentFragment.SetExtraData(n);
                    ParseLayer(n, document);

                    // Added only after its children are parsed, which is what lets a later menu
                    // find it by name.
                    m_MenuLayers.Add(layer);
                }
                else if (n.Name == "menu")
                {
                    MenuPage menu = new MenuPage();
                    string attrDefault = "default";
                    XmlAttribute attrDef = n.GetAttributeNode(attrDefault);
                    if (attrDef != null)
                    {
                        string attrDefaultMenu = n.GetAttribute(attrDefault);
                        if (attrDefaultMenu != null)
                        {
                            // Only the first character counts. "true", "Yes" and "y" mark the
                            // default page, while "false" and "1" leave the flag untouched.
                            if (attrDefaultMenu[0] == 't'
                              || attrDefaultMenu[0] == 'T'
                              || attrDefaultMenu[0] == 'y'
                              || attrDefaultMenu[0] == 'Y')
                            {
                                menu.SetDefault(true);
                            }
                        }
                    }

                    // ParseMenu attaches layers to this page.
                    m_CurrentPage = menu;
                    m_CurrentPage.SetName(n.GetAttribute("name"));
                    ParseMenu(n, document);

                    m_MenuPages.Add(menu);
                }
                else if (n.Name == "svganimationresource")
                {
                }

                // In partial mode the next sibling becomes the saved cursor, and the loop ends
                // after this one child.
                n = XMLHelper.NextSiblingElement(n);

                if (partialParse==true)
                {
                    if (bLoadingFragment)
                    {
                        m_FragmentNextChildToParse = n;
                        if (m_FragmentNextChildToParse == null)
                        {
                            // End of the fragment: clearing these lets PollLoading return to the
                            // main document on its next call.
                            m_CurrentFragmentDocument = null;
                            m_CurrentFragmentToParseRoot = null;
                        }
                    }
                    else
                    {
                        m_NextChildToParse = n;
                        if (m_NextChildToParse == null)
                        {
                            // End of the main document: a later call gets a null element and
                            // reports that loading has finished.
                            m_doc = null;
                            m_root = null;
                        }
                    }
                    n = null;
                }
            }

            return (m_NextChildToParse==null && m_CurrentFragmentToParseRoot==null);
        }

        void ParseLayer(XmlElement element, XmlDocument document)
        {
            for (XmlElement n = XMLHelper.FirstChildElement(element); n != null; n = XMLHelper.NextSiblingElement(n))
            {
                string elementName = n.Name.ToLower();

                if (elementName == "option")
                {
                    // Options inside a scroll panel go to the layer and also to the innermost open
                    // panel.
                    MenuOption o = m_CurrentFragment.AddOption(m_CurrentFragment.GetSVGResource(), n);
                    if (m_CurrentScrollPanel != null && o != null)
                    {
                        m_CurrentScrollPanel.AddMenuOption(o);
                    }
                }
                else if (elementName == "scrollpanel")
                {
                    // Saved and restored around the recursion, so nested panels work and options
                    // after a closing panel do not join it.
                    MenuScrollPanel prevScrollPanel = m_CurrentScrollPanel;
                    m_CurrentScrollPanel = m_CurrentFragment.AddScrollPanel(m_CurrentFragment.GetSVGResource(), n);
                    ParseLayer(n, document);
                    m_CurrentScrollPanel = prevScrollPanel;
                }
                else if (elementName == "clone")
                {
                    // <clone source="abc_button_bg_active" target="abc_button" />

                    string sourceName = n.GetAttribute("source");
                    string targetName = n.GetAttribute("target");

                    // Both groups are found by name in the current layer's SVG, and the target
                    // receives copies of the source's children.
                    SVGGroup sourceGroup = m_CurrentFragment.GetSVGResource().FindGroup(sourceName);
                    SVGGroup targetGroup = m_CurrentFragment.GetSVGResource().FindGroup(targetName);
                    if (sourceGroup != null && targetGroup != null)
                    {
                        targetGroup.CopyChildren(sourceGroup);
                    }
                    else
                    {
                        Debug.LogWarning("Menulayer SVG Clone , Invalid source or target "+sourceName+" -> "+targetName);
                    }
                }
            }
        }

        void ParseMenu(XmlElement element, XmlDocument document)
        {
            for (XmlElement n = XMLHelper.FirstChildElement(element); n != null; n = XMLHelper.NextSiblingElement(n))
            {
                if (n.Name == "layer")
                {
                    string fragmentName = n.GetAttribute("name");
                    bool bFound = false;
                    MenuLayer layer = null;
                    // The first layer with a matching name wins. Layers that appear later in the
                    // document are not yet in the list.
                    for (int l = 0; l < m_MenuLayers.Count && !bFound; l++)
                    {
                        if (fragmentName.CompareTo(m_MenuLayers[l].GetName()) == 0)
                        {
                            layer = m_MenuLayers[l];
                            m_CurrentPage.AddLayer(layer);
                            bFound = true;
                        }
                    }
                    if (!bFound)
                    {
                        string strError = string.Format("MenuListResource {0} : Invalid layer name {1}\n", document.Name, fragmentName);
                    }

                    for (XmlElement o = XMLHelper.FirstChildElement(n); o != null; o = XMLHelper.NextSiblingElement(o))
                    {
                    }
                }
            }
        }
    }
}
