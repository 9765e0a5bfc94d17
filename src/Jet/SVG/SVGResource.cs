/*
 * Builds an SVGHierarchy tree of groups, images, nine-slice panels, paths, text and hit boxes from
 * a layout asset. It tries a binary .aeb asset first; otherwise it parses XML, either with the UIT
 * element set (ParseUIT and the *UIT helpers) or with the SVG element set (Parse, then Optimize).
 * Each XML path recurses over child elements: a handler creates an entity, attaches it to the
 * current parent, then reads id, coordinates and styles onto it, and groups pass their anchor down
 * as the parent of their children. The fields m_TextBoxOrigin, m_TextBoxSize and m_TextBoxType
 * carry settings from a rect to text parsed after it, so element order in the source matters, and
 * texture names pass through the substitution table in SetTextureFile, so substitutions must be
 * registered before Load. Each successful load ends by serializing the hierarchy, after which
 * BindHierarchyToAnimation can match animation bindings to nodes by name.
 */
namespace Jet.SVG
{
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
  /// <summary>
  /// Holds one loaded layout: the hierarchy, canvas width and height, clear colour, an optional
  /// animation resource and scratch text-box state shared across parse calls. Each parse replaces
  /// m_Hierarchy with a new tree.
  /// </summary>
  public class SVGResource
  {
    /// <summary>
    /// Multiplier applied to SVG x/y and transform positions and to image and panel sizes; at 1.0 a
    /// width of 120 stays 120. UIT dx/dy values and AEB values do not pass through it.
    /// </summary>
    private static readonly float SVG_ANIM_OPTIMIZED_SCALE = 1.0f;

    /// <summary>
    /// Starts with an empty hierarchy, zero size, opaque white clear colour and no animation; width
    /// and height stay 0 until a parse reads them.
    /// </summary>
    public SVGResource()
    {
      m_vTextureSubstitutions = new SortedDictionary<string, string>();
      m_TextBoxOrigin             = new Vector2(0, 0);
      m_TextBoxSize               = new Vector2(0, 0);
      m_TextBoxType               = SVGTextBoxType.SVGTextBox_None;
      m_Hierarchy                 = new SVGHierarchy();
      m_ClearColour               = new Color(1.0f, 1.0f, 1.0f, 1.0f);
      m_SVGAnimationResource      = null;
      m_isUIT                     = false;
      m_Width                     = 0;
      m_Height                    = 0;
    }

    ~SVGResource()
    {
    }

    public SVGHierarchy             GetHierarchy()                                      { return m_Hierarchy; }

    /// <summary>
    /// Maps an old texture name to its replacement, overwriting any earlier mapping for the same
    /// name. Only textures resolved by SetTextureFile after this call are affected, so register
    /// substitutions before Load.
    /// </summary>
    public void                     SetTextureSubstitution(string oldTex, string newTex) { m_vTextureSubstitutions[oldTex] = newTex; }
    public void                     ClearTextureSubstitutions()                          { m_vTextureSubstitutions.Clear(); }
    public float                    GetWidth()                                          { return m_Width; }
    public float                    GetHeight()                                         { return m_Height; }

    /// <summary>
    /// Lookups go to whichever hierarchy the last parse built, since each parse replaces
    /// m_Hierarchy.
    /// </summary>
    public SVGEntity                Find(string name)                                   { return m_Hierarchy.Find(name); }
    
    public SVGImage                 FindImage(string name)                               { return m_Hierarchy.FindImage(name); }
    public SVGText                  FindText(string name)                                { return m_Hierarchy.FindText(name); }
    public SVGHitBox                FindHitBox(string name)                              { return m_Hierarchy.FindHitBox(name); }
    public SVGGroup                 FindGroup(string name)										       	{ return m_Hierarchy.FindGroup(name); }
    /// <summary>
    /// Tries "SVG/&lt;name&gt;.aeb" as a binary asset first. If that is absent, falls back to XML,
    /// choosing the UIT parser when the file extension contains "UIT" and the SVG parser otherwise.
    /// </summary>
    public void                     Load(string szFileName)
    {
      Debug.Log("Load:" + szFileName);
      SVGMetrics.BeginLoadTimer();

      // First, try finding the aeb equivalent of the svg file.
      string path = string.Empty;
      TextAsset binarysvg = null;

      // Remove extension
      path = "SVG/" + szFileName;
      // Cuts the path at its first '.', so "menu.svg" gives "SVG/menu" and then "SVG/menu.aeb"; a
      // name like "a.b.svg" is cut to "SVG/a".
      int extensionStart = path.IndexOf('.');
      path = path.Substring(0, path.Length - (path.Length - extensionStart));

      path += ".aeb";
      binarysvg = (TextAsset) PlatformUtils.LoadResource(EngineConfig.ASSET_MANAGER_ROOT + path, typeof(TextAsset));
      if (binarysvg != null)
      {
        byte[] bytes = binarysvg.bytes;
        // A successful binary parse wins: the asset is released and the result is flagged as UIT,
        // so IsUIT reports true for binary layouts as well.
        if (ParseAEB(bytes))
        {
          Resources.UnloadAsset(binarysvg);

          SVGGroup root = GetHierarchy().FindGroup("Root");
          m_isUIT = true;

          return;
        }

        // Released before falling back, so the binary asset is not held alongside the XML one.
        Resources.UnloadAsset(binarysvg);
      }

      // The extension includes the dot and the check is case-insensitive, so "menu.uit" and
      // "menu.UIT" both go to LoadUIT.
      string extension = ExtractFileExtension(szFileName);
      // We have no aeb version, load as xml
      if (extension.ToUpper().Contains("UIT"))
      {
        LoadUIT(szFileName);
        return;
      }
      else
      {
        m_isUIT = false;
        string szFile = "SVG/" + szFileName;
        // The same name is reloaded with its original extension, this time to be read as XML text.
        binarysvg = (TextAsset)PlatformUtils.LoadResource(EngineConfig.ASSET_MANAGER_ROOT + szFile, typeof(TextAsset));

        // m_Name is read only by DumpHierarchy, for its header line.
        m_Name    = szFile;

        XmlDocument document = new XmlDocument();
        document.Load(new StringReader(binarysvg.ToString()));
        XmlElement element = document.DocumentElement;

        // Optimize must follow Parse: it collapses group layers in the finished tree and then
        // serializes it.
        Parse(element);
        Optimize();
        Resources.UnloadAsset(binarysvg);
      }

      SVGMetrics.EndLoadTimer();
    }

    /// <summary>
    /// Loads "SVG/&lt;name&gt;" as UIT XML, builds the hierarchy with ParseUIT, then creates an
    /// animation resource when the root has an "animations" child. Each stage is timed with
    /// PlatformUtils.GetDebugTime and logged. The return value is ParseUIT's result, or false when
    /// the asset cannot be loaded.
    /// </summary>
    public bool LoadUIT(string szFileName)
    {
      double startTime = PlatformUtils.GetDebugTime();
      string szFile = "SVG/" + szFileName;

      double thisStart = PlatformUtils.GetDebugTime();
      var textasset = (TextAsset)PlatformUtils.LoadResource(EngineConfig.ASSET_MANAGER_ROOT + szFile, typeof(TextAsset));
      double thisEnd1 = PlatformUtils.GetDebugTime();
      m_Name = szFile;
      // Set before the null check, so a failed load still leaves the resource flagged as UIT.
      m_isUIT = true;
      if (textasset == null)
      {
        Debug.LogError(" Could not load " + szFileName);
        return false;
      }

      XmlDocument document = new XmlDocument();
      double thisEnd2 = PlatformUtils.GetDebugTime();

      document.Load(new StringReader(textasset.ToString()));
      double thisEnd3 = PlatformUtils.GetDebugTime();

      XmlElement element = document.DocumentElement;
      double thisEnd4 = PlatformUtils.GetDebugTime();

      bool parsed = ParseUIT(element);
      double thisEnd5 = PlatformUtils.GetDebugTime();

      // The parsed XmlDocument stays usable after the asset is released, and is reused below for
      // the animations.
      Resources.UnloadAsset(textasset);

      double animationEnd1 = 0;
      double animationEnd2 = 0;

      // The animation resource reads from the same document and receives m_Hierarchy, so ParseUIT
      // has to have built the tree first.
      XmlElement animationResourceElement = Jet.Menus.XMLHelper.FindChildElement(element, "animations");
      if (null != animationResourceElement)
      {
        m_SVGAnimationResource = new SVGAnimationResource();

        animationEnd1 = PlatformUtils.GetDebugTime();
        m_SVGAnimationResource.LoadUIT(szFileName, m_Hierarchy, document);
        animationEnd2 = PlatformUtils.GetDebugTime();
      }

      double endTime = PlatformUtils.GetDebugTime();

      // Each difference is multiplied by 1000 and labelled ms; the animation figure stays 0 when
      // there is no animations element.
      Debug.Log("LOAD::" + szFileName + " :" + (endTime - startTime) * 1000.0 + " ms" +
              "\n LoadResource: " + (thisEnd1 - thisStart) * 1000.0 + " ms" +
              "\n XML doc.Load: " + (thisEnd3 - thisEnd2) * 1000.0 + " ms" +
              "\n ParseUIT: " + (thisEnd5 - thisEnd4) * 1000.0 + " ms" +
              "\n Animation : " + (animationEnd2 - animationEnd1) * 1000.0 + " ms");
      return parsed;
    }

    /// <summary>
    /// Resets the canvas size, reads the root's fill as the clear colour and its integer width and
    /// height, then builds a fresh hierarchy. Serialize runs even when parsing stopped early with
    /// false.
    /// </summary>
    public bool ParseUIT(XmlElement element)
    {
      m_Width   = 0;
      m_Height  = 0;

      // Attributes
      string colour = element.GetAttribute("fill");
      if (colour != string.Empty)
      {
        m_ClearColour = WebToRgb(colour);
      }

      string width  = element.GetAttribute("width");
      string height = element.GetAttribute("height");
      int iWidth;
      int iHeight;
      // int.TryParse rejects values such as "640.5", leaving the size at 0. ParseCoordinatesUIT
      // falls back to these values for anchors, so they must be set before the recursion below.
      if (int.TryParse(width, out iWidth))
      {
        m_Width = iWidth;
      }
      if (int.TryParse(height, out iHeight))
      {
        m_Height = iHeight;
      }

      m_Hierarchy = new SVGHierarchy();
      bool parsed = RecurseParseUIT(element, m_Hierarchy);

      m_Hierarchy.Serialize();
      return parsed;
    }

    /// <summary>
    /// Dispatches each child element by name and returns false as soon as one handler does,
    /// abandoning the remaining siblings. Unknown names and "animations" are skipped without
    /// descending into them, unlike RecurseParse, which descends into unknown elements.
    /// </summary>
    public bool RecurseParseUIT(XmlElement element, SVGEntity pParent)
    {
      XmlElement pChild = null;
      // Children are only looked up when the element has child nodes; otherwise the loop below
      // does not run.
      if (element.HasChildNodes)
      {
        pChild = Jet.Menus.XMLHelper.FirstChildElement(element);
      }

      while (pChild != null)
      {
        string childName = pChild.Name;
        if (pChild.Name == "image")
        { if (ParseImageUIT(pChild, pParent) == false) return false; }
        else if (pChild.Name == "box9")
        { if (Parse9BoxUIT(pChild, pParent) == false) return false; }
        else if (pChild.Name == "text")
        { if (ParseTextUIT(pChild, pParent) == false) return false; }
        else if (pChild.Name == "rect")
        { if (ParseRectUIT(pChild, pParent) == false) return false; }
        else if (pChild.Name == "g")
        { if (ParseGroupUIT(pChild, pParent) == false) return false; }
        else if (pChild.Name == "a")
        { if (ParseLinkUIT(pChild, pParent) == false) return false; }
        else if (pChild.Name == "path")
        { if (ParsePathUIT(pChild, pParent) == false) return false; }
        else if (pChild.Name == "animations")
        { }

        pChild = Jet.Menus.XMLHelper.NextSiblingElement(pChild);
      }

      return true;
    }

    /// <summary>
    /// Only the animation resource is released; the hierarchy and other state stay as loaded.
    /// </summary>
    public void UnLoad()
    {
      if (m_SVGAnimationResource != null)
      { m_SVGAnimationResource.UnLoad(); }

    }

    public SVGAnimationResource GetAnimationResource()
    {
      return m_SVGAnimationResource;
    }
    
    public string GetDictionaryText(string tag)
    {
      // Gives an empty string for every tag.
      return string.Empty;
    }

    //***********************************************
    private string ExtractFilename(string fileName)
    {
      string st = fileName;
      st = st.Replace('\\','/');
      int ilastIndex = 0;
      ilastIndex = st.LastIndexOf("PNG/");
      if (ilastIndex != -1)
      {
        st = st.Substring(ilastIndex);
        return st;
      }
      ilastIndex = st.LastIndexOf("/");
      if (ilastIndex == 0) ilastIndex = -1;
      string file = "PNG/" + st.Substring(ilastIndex + 1);
      return file;
    }
    //***********************************************
    private string ExtractFileExtension(string fileName)
    {
      string st = fileName;
      int ilastIndex = 0;

      ilastIndex = st.LastIndexOf(".");
      if (ilastIndex != -1)
      {
        st = st.Substring(ilastIndex);
        return st;
      }

      return st;
    }
    /// <summary>
    /// Converts the first two characters as a hexadecimal pair: "7F" gives 16*7 + (10 + 'F' - 'A')
    /// = 127. Letter digits are measured from 'A', so they need to be uppercase, and the input
    /// needs at least two characters.
    /// </summary>
    private int HexToDec(string pC)
    {
      string st = pC;
      st.ToUpper();
      pC = st;
      int d = 0;
      char[] c = new char[3];
      c[0] = pC[0];
      c[1] = pC[1];
      c[2] = '0';
      if (c[0] >= '0' && c[0] <= '9')
      {
        d = 16 * ((int)c[0] - (int)'0');
      }
      else
      {
        d = 16 * (10 + ((int)c[0] - (int)'A'));
      }
      if (c[1] >= '0' && c[1] <= '9')
      {
        d = d + (((int)c[1] - (int)'0'));
      }
      else
      {
        d = d + (10 + ((int)c[1] - (int)'A'));
      }
      return d;
    }
    //***********************************************

    private Color WebToRgb(string colour)
    {
      Color rgb = new Color(1.0f, 1.0f, 1.0f, 1.0f);

      if (colour[0] != '#')
      {
        return rgb;
      }

      // Text after a ';' is ignored, so a style remainder such as "#FF0000;stroke:#000" parses
      // only the colour.
      int endIndex = colour.IndexOf(";");
      if (endIndex == -1) endIndex = colour.Length;

      string value = colour.Substring(1, endIndex - 1);
      int num = Convert.ToInt32(value, 16);
      // endIndex counts the '#', so eight hex digits give endIndex 9 and are read as RRGGBBAA;
      // fewer digits are read as RRGGBB with full alpha. The & 255 masks keep each byte in 0..255
      // even when eight digits produce a negative int.
      if (endIndex >= 9)
      {
        rgb.r = ((num >> 24) & 255);
        rgb.g = ((num >> 16) & 255);
        rgb.b = ((num >>  8) & 255);
        rgb.a = ((num >>  0) & 255);
      }
      else
      {
        rgb.r = ((num >> 16) & 255);
        rgb.g = ((num >>  8) & 255);
        rgb.b = ((num >>  0) & 255);
        rgb.a = 255.0f;
      }

      // Scales each 0..255 channel into Unity's 0..1 range.
      rgb.r = rgb.r * (1.0f / 255.0f);
      rgb.g = rgb.g * (1.0f / 255.0f);
      rgb.b = rgb.b * (1.0f / 255.0f);
      rgb.a = rgb.a * (1.0f / 255.0f);

      return rgb;
    }
    //***********************************************
    private bool ParseId(XmlElement element, SVGEntity node)
    {
      string name     = string.Empty;

      name            = element.GetAttribute("id");
      if (name == string.Empty) return false;

      node.SetName(name);
      node.SetSVGSourceFormat(SVGSourceFormat.eSVG);
      return true;
    }
		//***********************************************
		private bool ParseIdUIT(XmlElement element, SVGEntity pNode)
    {
      string name = element.GetAttribute("id");
      if (name == string.Empty) return false;

			pNode.SetName(name);
      pNode.SetSVGSourceFormat(SVGSourceFormat.eUIT);
			return true;
		}

    //***********************************************
    private bool ParseStyles(XmlElement element, SVGEntity node)
    {
      float opacity   = 0.0f;
      Color col;
      string value    = string.Empty;

      value           = element.GetAttribute("style");
      if (value != string.Empty)
      {
        string select = string.Empty;
        if (value.Contains("opacity:"))
        {
          // Adding 8 skips "opacity:". The value runs to the next ';' or the end, so
          // "opacity:0.5;fill:#fff" gives 0.5.
          int colorIndex  = value.IndexOf("opacity:") + 8;
          int endIndex    = value.IndexOf(';', colorIndex);
          select          = (endIndex == -1) ? value.Substring(colorIndex) : value.Substring(colorIndex, endIndex - colorIndex);
        }
        if (select != string.Empty)
        {
          opacity         = float.Parse(select, CultureInfo.InvariantCulture);
          node.SetOpacity(opacity);
        }
        select          = string.Empty;
        if (value.Contains("fill:"))
        {
          int colorIndex  = value.IndexOf("fill:");
          // select keeps everything from "fill:" onward; stripping five characters leaves "#..."
          // and WebToRgb stops at the next ';'.
          select          = value.Substring(colorIndex);
        }
        if (select != string.Empty)
        {
          col = WebToRgb(select.Substring(5));
          node.SetColour(col);
        }
      }

      value           = string.Empty;
      value           = element.GetAttribute("fill");
      if (value != string.Empty)
      {
        col = WebToRgb(value);
        node.SetColour(col);
      }

      value           = string.Empty;
      value           = element.GetAttribute("opacity");
      if (value != string.Empty)
      {
        opacity         = float.Parse(value, CultureInfo.InvariantCulture);
      }
      // opacity still holds any style value here, so that value is reapplied. A zero result is
      // treated as absent and leaves the node's opacity unchanged.
      if (opacity != 0.0f)
      {
        node.SetOpacity(opacity);
      }

      value           = string.Empty;
      value           = element.GetAttribute("visibility");
      if (value != string.Empty)
      {
        // Only "hidden" hides the node; any other value leaves visibility as it was.
        if (string.Compare(value, "hidden") == 0)
        {
          node.SetVisible(false);
        }
      }

      return true;
    }

    //***********************************************
    private bool ParseStylesUIT(XmlElement element, SVGEntity pNode)
    {
      string colour = element.GetAttribute("c");
      if (colour != null && colour != string.Empty)
      {
        float r = 0.0f, g = 0.0f, b = 0.0f;
        string[] components = colour.Split(' ');
        r = Convert.ToInt32(components[0]) / 255.0f;
        g = Convert.ToInt32(components[1]) / 255.0f;
        b = Convert.ToInt32(components[2]) / 255.0f;

        Color finalcolour = new Color(r, g, b, 1.0f);
        pNode.SetColour(finalcolour);
      }

      if (element.HasAttribute("o"))
      {
        float opacity;
        string value = element.GetAttribute("o");
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out opacity))
        {
          pNode.SetOpacity(opacity);
        }
      }

      return true;
    }
    //***********************************************

    private bool ParseShadow(XmlElement element, SVGGroup tempGroup)
    {
      string value = string.Empty;
      value = element.GetAttribute("dropshadow");
      if (value != string.Empty)
      {
        float shadowOpacity;
        float shadowDistance;
        float shadowAngle;
        shadowOpacity = shadowDistance = shadowAngle = 0.0f;
        string select = string.Empty;
        // opacity
        if (value.Contains("opacity"))
        {
          int colorIndex  = value.LastIndexOf("opacity:");
          select          = value.Substring(colorIndex);
        }
        if (select != string.Empty)
        {
          int semiColonIndex = select.IndexOf(';');
          string opacityCharArr = select.Substring(8, semiColonIndex - 8);
          shadowOpacity = float.Parse(opacityCharArr, CultureInfo.InvariantCulture);
        }
        select = string.Empty;
        // distance
        if (value.Contains("distance"))
        {
          int colorIndex = value.LastIndexOf("distance:");
          select = value.Substring(colorIndex);
        }
        if (select != string.Empty)
        {
          string distanceCharArr = select.Substring(9);
          shadowDistance = float.Parse(distanceCharArr, CultureInfo.InvariantCulture);
        }
        select = string.Empty;
        // angle
        if (value.Contains("angle"))
        {
          int colorIndex = value.LastIndexOf("angle:");
          select = value.Substring(colorIndex);
        }
        if (select != string.Empty)
        {
          int semiColonIndex = select.IndexOf(';');
          string angleCharArr = select.Substring(6, semiColonIndex - 6);
          shadowAngle = float.Parse(angleCharArr, CultureInfo.InvariantCulture);
        }
        tempGroup.SetShadow(shadowOpacity, shadowDistance, shadowAngle);
      }
      return true;
    }
    //***********************************************

    private bool ParseCoordinates(XmlElement element, SVGEntity node)
    {
      string xValue    = string.Empty;
      string yValue    = string.Empty;

      float x         = 0.0f;
      float y         = 0.0f;

      Vector4 pos     = node.GetPosition();
      
      xValue          = element.GetAttribute("x");
      if (xValue != string.Empty)
      {
        x = float.Parse(xValue, CultureInfo.InvariantCulture);
      }
      yValue          = element.GetAttribute("y");
      if (yValue != string.Empty)
      {
        y = float.Parse(yValue, CultureInfo.InvariantCulture);
      }

      // Zero counts as absent, so x="0" keeps the node's existing x.
      if (x != 0) pos.x = x * SVG_ANIM_OPTIMIZED_SCALE;
      if (y != 0) pos.y = y * SVG_ANIM_OPTIMIZED_SCALE;

      node.SetPosition(pos);
      xValue          = element.GetAttribute("transform");
      if (xValue != string.Empty)
      {
        var svgTransform = new System.Text.StringBuilder(xValue);

        // Spaces inside parentheses become commas so that splitting on spaces separates transform
        // functions: "translate(10 20) rotate(45)" becomes "translate(10,20)" and "rotate(45)".
        bool brackets = false;
        for (int i = 0; i < xValue.Length; i++)
        {
          char c = xValue[i];
          if (c == '(') brackets = true;
          if (c == ')') brackets = false;

          if (brackets && c == ' ')
          {
            svgTransform[i] = ',';
          }
        }

        string str = svgTransform.ToString();
        string[] splits = str.Split(' ');
        int count = splits.Length;
        // Turns every comma inside a function back into a space so each argument list can be split
        // on spaces, giving e.g. "translate(10 20)".
        for (int i = 0; i < count; i++)
        {
          int iComma = 0;
          iComma = splits[i].IndexOf(',');
          if (iComma != -1)
          {
            var newString = new System.Text.StringBuilder(splits[i]);
            newString[iComma] = ' ';
            splits[i] = newString.ToString().Replace(',', ' ');
          }
        }

        bool rotated = false;

        Vector4 tempPos = new Vector4(0, 0, 0, 0);
        for (int i = 0; i < count; i++)
        {
          string trans = splits[i];

          if (trans.Contains("matrix"))
          {
            float unrotatedX, unrotatedY, matRot;
            unrotatedX = unrotatedY = matRot = 0.0f;
            // 7 is the length of "matrix(". The rotation is atan2(b, a) of the matrix, and the
            // position comes from its e and f entries read as integers.
            int valChar = trans.IndexOf(')') - 7;
            string MatValues = trans.Substring(7, valChar);
            string[] Values = MatValues.Split(' ');
            try
            {
              matRot = (float)System.Math.Atan2(Convert.ToDouble(Values[1], CultureInfo.InvariantCulture), Convert.ToDouble(Values[0], CultureInfo.InvariantCulture));
              unrotatedX = Convert.ToInt32(Values[4]);
              unrotatedY = Convert.ToInt32(Values[5]);
            }
            catch
            {
            }
            finally
            {
              Vector4 tempPos2 = new Vector4(unrotatedX * SVG_ANIM_OPTIMIZED_SCALE, unrotatedY * SVG_ANIM_OPTIMIZED_SCALE, 0.0f, 0.0f);
              node.SetRotation(matRot);
              node.SetPosition(tempPos2);
            }

          }
          else if (trans.Contains("translate"))
          {
            // 10 is the length of "translate(". Translations are summed into tempPos, but only
            // those listed before any rotate.
            int valChar = trans.IndexOf(')') - 10;
            string TranslateValues = trans.Substring(10, valChar);
            string[] Values = TranslateValues.Split(' ');
            float xT = 0.0f;
            float yT = 0.0f;
            try
            {
              xT = (float)Convert.ToDouble(Values[0], CultureInfo.InvariantCulture);
              yT = (float)Convert.ToDouble(Values[1], CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            finally
            {
              Vector4 tempPos2 = new Vector4(xT * SVG_ANIM_OPTIMIZED_SCALE, yT * SVG_ANIM_OPTIMIZED_SCALE, 0.0f, 0.0f);
              if (!rotated)
              {
                tempPos = tempPos + tempPos2;
              }
            }
          }
          else if (trans.Contains("rotate"))
          {
            // 7 is the length of "rotate(". Only the first value, the angle, is read; it is in
            // degrees and is converted to radians.
            rotated = true;
            int valChar = trans.IndexOf(')') - 7;
            string RotateValues = trans.Substring(7, valChar);
            string[] Values = RotateValues.Split(' ');
            float centerRot = 0.0f;
            if (Values.Length == 3)
            {
              centerRot = float.Parse(Values[0], CultureInfo.InvariantCulture);
              node.SetRotation((float)(centerRot * System.Math.PI / 180));
            }
            else if (Values.Length == 1)
            {
              centerRot = float.Parse(Values[0], CultureInfo.InvariantCulture);
              node.SetRotation((float)(centerRot * System.Math.PI / 180));
            }
          }
          else if (trans.Contains("scale"))
          {
            // 6 is the length of "scale(". A single argument leaves scaleY at 1 because reading
            // the missing second value throws and is caught, so "scale(2)" gives (2, 1).
            int valChar = trans.IndexOf(')') - 6;

            string ScaleValues = trans.Substring(6, valChar);
            string[] Values = ScaleValues.Split(' ');
            float scaleX = 1.0f;
            float scaleY = 1.0f;
            try
            {
              scaleX = float.Parse(Values[0], CultureInfo.InvariantCulture);
              scaleY = float.Parse(Values[1], CultureInfo.InvariantCulture);
            }
            catch
            {
            }
            finally
            {
              node.SetScale(new Vector4(scaleX, scaleY, 1.0f, 1.0f));
            }
          }

        }

        // With a transform attribute present, the final position is the sum of the translations,
        // replacing the x/y position set above.
        node.SetPosition(tempPos);
      }
      return true;
    }
		//***********************************************
		private bool ParseCoordinatesUIT(XmlElement element, SVGEntity pNode)
    {
      float value;

      Vector4 pos = pNode.GetPosition();
      if (element.HasAttribute("dx") && float.TryParse(element.GetAttribute("dx"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
      {
        pos.x = value;
      }

      if (element.HasAttribute("dy") && float.TryParse(element.GetAttribute("dy"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
      {
        pos.y = value;
      }
      pNode.SetPosition(pos);

			float scaleX, scaleY;
      if (element.HasAttribute("sx") && element.HasAttribute("sy") && float.TryParse(element.GetAttribute("sx"), NumberStyles.Float, CultureInfo.InvariantCulture, out scaleX) && float.TryParse(element.GetAttribute("sy"), NumberStyles.Float, CultureInfo.InvariantCulture, out scaleY))
      {
        pNode.SetScale(new Vector4(scaleX, scaleY, 1.0f));
      }

      float rotation;
      if (element.HasAttribute("r") && float.TryParse(element.GetAttribute("r"), NumberStyles.Float, CultureInfo.InvariantCulture, out rotation))
      {
        pNode.SetRotation((float)(rotation * System.Math.PI / 180));
      }

      float ax, ay, w, h;
      if (element.HasAttribute("width") && element.HasAttribute("height") && float.TryParse(element.GetAttribute("width"), NumberStyles.Float, CultureInfo.InvariantCulture, out w) && float.TryParse(element.GetAttribute("height"), NumberStyles.Float, CultureInfo.InvariantCulture, out h))
      {
        
      }
      else
      {
        // Elements without both width and height fall back to the canvas size from ParseUIT, so
        // their anchor fractions are taken relative to the whole canvas.
        w = m_Width;
        h = m_Height;
      }
      if (element.HasAttribute("ax") && element.HasAttribute("ay") && float.TryParse(element.GetAttribute("ax"), NumberStyles.Float, CultureInfo.InvariantCulture, out ax) && float.TryParse(element.GetAttribute("ay"), NumberStyles.Float, CultureInfo.InvariantCulture, out ay))
      {
        // The anchor is the negated fraction of the size: ax 0.5 and ay 0.5 on a 200 by 100
        // element give (-100, -50).
        var anchor = new Vector2(-ax * w, -ay * h);
        pNode.SetAnchor(anchor);
      }

			return true;
		}
  
    //***********************************************

    public bool ParsePathUIT(XmlElement image, SVGEntity pParent)
    {
      if (image == null)
      {
        return false;
      }

      string source = image.GetAttribute("xlink:href");
      string file = ExtractFilename(source);
      if (source == null || source == string.Empty)
      {
        // With no href a fixed fallback texture is used instead of the "PNG/" result of
        // ExtractFilename.
        file = "SVG/PNG/RightArrow.png"; ;
      }
      SVGPath pNode = new SVGPath();

      pParent.AddChild(pNode);
      ParseIdUIT(image, pNode);
      ParseCoordinatesUIT(image, pNode);
      ParseStylesUIT(image, pNode);

      string value = image.GetAttribute("cp");
			string[] points = value.Split(' ');
			foreach (var point in points)
			{
				var coords = point.Split(',');

        if (coords.Length != 2)
          continue;

        float x = 0.0f;
        float.TryParse(coords[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);

				float y = 0.0f;
				float.TryParse(coords[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);

        pNode.AddPoint(new Vector3(x, y, 0.0f));
			}

      SetTextureFile(pNode, file);
      return RecurseParseUIT(image, pNode);
    }

    //***********************************************

    public bool ParseImageUIT(XmlElement image, SVGEntity pParent)
    {
      if (image == null)
          return false;

      string source     = image.GetAttribute("xlink:href");
      string file       = ExtractFilename(source);

      SVGImage pNode    = null;

      pNode = new SVGImage();

      pParent.AddChild(pNode);
      ParseIdUIT(image, pNode);
      ParseCoordinatesUIT(image, pNode);
      ParseStylesUIT(image, pNode);

      float value;
      Vector2 size      = pNode.GetSize();
      if (image.HasAttribute("width") && float.TryParse(image.GetAttribute("width"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
      {
        size.x = value * SVG_ANIM_OPTIMIZED_SCALE;
      }

			if (image.HasAttribute("height") && float.TryParse(image.GetAttribute("height"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
        size.y = value * SVG_ANIM_OPTIMIZED_SCALE;
      }

      pNode.SetSize(size);
      SetTextureFile(pNode, file);

      return RecurseParseUIT(image, pNode);
    }
    //***********************************************

    public bool Parse9BoxUIT(XmlElement image, SVGEntity pParent)
    {
      if(image == null)
        return false;

      string source = image.GetAttribute("xlink:href");
      string file = ExtractFilename(source);

      SVGPanel pNode = new SVGPanel();

      pParent.AddChild(pNode);
      ParseIdUIT(image, pNode);
      ParseCoordinatesUIT(image, pNode);
      ParseStylesUIT(image, pNode);

      float value;
      Vector2 size = pNode.GetSize();

      if (image.HasAttribute("width") && float.TryParse(image.GetAttribute("width"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
      {
        size.x = value * SVG_ANIM_OPTIMIZED_SCALE;
      }

      if (image.HasAttribute("height") && float.TryParse(image.GetAttribute("height"), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
      {
        size.y = value * SVG_ANIM_OPTIMIZED_SCALE;
      }

      pNode.SetSize(size);
      SetTextureFile(pNode, file);

      string split = image.GetAttribute("split");

      if(split != null && split != string.Empty)
      {
        float splitT = 1.0f;
        float splitB = 1.0f;
        float splitL = 1.0f;
        float splitR = 1.0f;

        string[] splits = split.Split(',');
        splitT = Convert.ToSingle(splits[0], CultureInfo.InvariantCulture);
        splitB = Convert.ToSingle(splits[1], CultureInfo.InvariantCulture);
        splitL = Convert.ToSingle(splits[2], CultureInfo.InvariantCulture);
        splitR = Convert.ToSingle(splits[3], CultureInfo.InvariantCulture);
        
        var cornerSize = new Vector2(size.x * splitT, size.y * splitB);

        pNode.SetCornerSize(cornerSize);
      }
      else
      {
        Debug.Assert(false);
      }

      return RecurseParseUIT(image, pNode);
    }
    //***********************************************
    public bool ParseGroupUIT(XmlElement group, SVGEntity pParent)
    {
      if(group == null)
        return false;
      string name = group.GetAttribute("id");

      SVGGroup pNode = new SVGGroup();
      pParent.AddChild(pNode);

      ParseIdUIT(group, pNode);
      ParseCoordinatesUIT(group, pNode);
			ParseStylesUIT(group, pNode);
      pParent = pNode.GetAnchor();

      return RecurseParseUIT(group, pParent);
    }
    //***********************************************

    public bool ParseTextUIT(XmlElement text, SVGEntity pParent)
    {
      if (text == null)
      {
        return false;
      }

      SVGText pNode = new SVGText();
      pParent.AddChild(pNode);

      ParseIdUIT(text, pNode);
      ParseCoordinatesUIT(text, pNode);
      ParseStylesUIT(text, pNode);
      pNode.SetTextBoxOrigin(pNode.GetAnchor());
      pNode.SetTextBoxType(SVGTextBoxType.SVGTextBox_Wrap);
      float width = 1.0f, height = 1.0f;
      if (text.HasAttribute("width"))
      {
        float.TryParse(text.GetAttribute("width"), NumberStyles.Float, CultureInfo.InvariantCulture, out width);
      }
      if (text.HasAttribute("height"))
      {
        float.TryParse(text.GetAttribute("height"), NumberStyles.Float, CultureInfo.InvariantCulture, out height);
      }
      Vector2 size = new Vector2(width, height);
      pNode.SetTextBoxSize(size);

      string font = "NULL";
      float fontSize = 32.0f;
      string horAlign = "NULL";
      string verAlign = "NULL";

      string value = text.GetAttribute("font");
      if (value != null && value != string.Empty)
      {
        font = value;
      }
      value = text.GetAttribute("hAlign");
      if (value != null && value != string.Empty)
      {
        horAlign = value;
      }
      value = text.GetAttribute("vAlign");
      if (value != null && value != string.Empty)
      {
        verAlign = value;
      }
      if (text.HasAttribute("fontSize"))
      {
        float.TryParse(text.GetAttribute("fontSize"), NumberStyles.Float, CultureInfo.InvariantCulture, out fontSize);
      }
      // The fill colour copies the colour ParseStylesUIT set from "c", so that call has to come
      // first.
      pNode.SetFillColour(pNode.GetColour());

      if (text.HasAttribute("sc"))
      {
        // "sc" uses the same space-separated integer format as "c", so "0 0 0" gives opaque black.
        string sStrokeColour = text.GetAttribute("sc");
        if (sStrokeColour != null && sStrokeColour != string.Empty)
        {
          float r = 0.0f, g = 0.0f, b = 0.0f;
          string[] colComp = sStrokeColour.Split(' ');
          r = Convert.ToInt32(colComp[0]) / 255.0f;
          g = Convert.ToInt32(colComp[1]) / 255.0f;
          b = Convert.ToInt32(colComp[2]) / 255.0f;

          Color strokeColour = new Color(r, g, b, 1.0f);
          pNode.SetStrokeColour(strokeColour);
        }
      }
      
      string textTag = text.GetAttribute("textTag");
      if (textTag == null || textTag == string.Empty)
      {
        Debug.LogWarning("Failed to parse 'textTag' property from " + text.Value);
      }

      // "eLeft" and "eRight" are the only recognised values; anything else, including a missing
      // attribute, centres the text.
      switch (horAlign)
      {
        case "eLeft":
          pNode.SetAlignment(SVGTextAlignmentHorz.SVGTextAlignmentHorz_Left);
          break;
        case "eRight":
          pNode.SetAlignment(SVGTextAlignmentHorz.SVGTextAlignmentHorz_Right);
          break;
        default:
          pNode.SetAlignment(SVGTextAlignmentHorz.SVGTextAlignmentHorz_Centre);
          break;
      }
      // Likewise only "eTop" and "eBottom" are recognised, with middle as the default.
      switch (verAlign)
      {
        case "eTop":
          pNode.SetAlignment(SVGTextAlignmentVert.SVGTextAlignmentVert_Top);
          break;
        case "eBottom":
          pNode.SetAlignment(SVGTextAlignmentVert.SVGTextAlignmentVert_Bottom);
          break;
        default:
          pNode.SetAlignment(SVGTextAlignmentVert.SVGTextAlignmentVert_Middle);
          break;
      }
      if (textTag != null && textTag != string.Empty)
      {
        pNode.SetDictionary("Localization.xml");
        pNode.SetFont(font);
        pNode.SetFontSize(fontSize);
        pNode.SetTextTag(textTag);
      }

      // Update runs after every setting is in place.
      pNode.Update();

      return RecurseParseUIT(text, pNode);
    }

    //***********************************************

    public bool ParseLinkUIT(XmlElement link, SVGEntity pParent)
    {
      // Adds no node of its own; the link's children are parsed straight into the current parent.
      return RecurseParseUIT(link, pParent);
    }
    //***********************************************

    public bool ParseRectUIT(XmlElement text, SVGEntity pParent)
    {
      // Likewise puts the rect's children straight into the parent without creating an entity.
      return RecurseParseUIT(text, pParent);
    }
    //***********************************************

    private void SetTextureFile(SVGEntity entity, string filename)
    {
      string sOldFile = filename;

      SVGImage imageEntity = null;
      SVGPanel panelEntity = null;
      SVGPath pathEntity = null;
      if (entity.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Image)
      {
        imageEntity = (SVGImage)entity;
      }
      else if (entity.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Panel)
      {
        panelEntity = (SVGPanel)entity;
      }
      else if (entity.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Path)
      {
        pathEntity = (SVGPath)entity;
      }
      bool replacedTexture = false;

      if (m_vTextureSubstitutions.Count > 0)
      {
        foreach (string oldTexture in m_vTextureSubstitutions.Keys)
        {
          string sTexA = oldTexture;
          string sTexB = m_vTextureSubstitutions[oldTexture];
          if (string.Compare(sTexA, sOldFile) == 0)
          {
            if (imageEntity != null)
            {
              imageEntity.SetTexture(sTexB, false, default(Vector2));
            }
            if (panelEntity != null)
            {
              panelEntity.SetTexture(sTexB);
            }
            if (pathEntity != null)
            {
              pathEntity.SetTexture(sTexB);

            }
            // Dictionary keys are unique, so the first match is the only match.
            replacedTexture = true;
            break;
          }
        }
      }

      if (!replacedTexture)
      {
        if (imageEntity != null)
        {
          imageEntity.SetTexture(sOldFile, false, default(Vector2));
        }
        if (panelEntity != null)
        {
          panelEntity.SetTexture(sOldFile);
        }
        if (pathEntity != null)
        {
          pathEntity.SetTexture(sOldFile);
        }
      }
    }
    //***********************************************

    private bool ParseImage(XmlElement image, SVGEntity parent)
    {
      if (image == null)
          return false;
      
      string source = image.GetAttribute("xlink:href");
      string file = ExtractFilename(source);
      if ( file.LastIndexOf(".wav") != -1)
        return true;

      SVGEntity node          = null;
      string id               = image.GetAttribute("id").ToLower();
      // Ids of four characters or fewer are compared whole, so an id of just "9box" makes an
      // image.
      if ( id.Length > 4)
        id                    = id.Substring(0,5);
      if ( id.CompareTo("9box:") == 0)
        node              = new SVGPanel();
      else
        node              = new SVGImage();
      
      parent.AddChild(node);
      ParseId(image, node);
      ParseCoordinates(image, node);
      ParseStyles(image, node);

      string valueStr = string.Empty;
      float value = 0.0f;
      Vector2 size              = new Vector2(0, 0);
      valueStr                  = image.GetAttribute("width");
      if (valueStr != string.Empty)
      {
        value                   = float.Parse(valueStr, CultureInfo.InvariantCulture);
      }
      if (value != 0)
      {
        size.x             = value * SVG_ANIM_OPTIMIZED_SCALE;
      }
      value                     = 0.0f;
      valueStr                  = image.GetAttribute("height");
      if (valueStr != string.Empty)
      {
        value                   = float.Parse(valueStr, CultureInfo.InvariantCulture);
      }
      if (value != 0)
      {
        size.y            = value * SVG_ANIM_OPTIMIZED_SCALE;
      }
      node.SetSize(size);
      SetTextureFile(node, file);
      if (node.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Panel)
      {
        SVGPanel panel          = (SVGPanel) node;
        SVGEntity parentGroup   = panel.GetParentGroup();
        Vector2 parentScale     = (Vector2) parentGroup.GetScale();
        if (Math.Abs(parentScale.x) < 1) parentScale.x = 1;
        if (Math.Abs(parentScale.y) < 1) parentScale.y = 1;
        // The panel's corner size is a third of its texture size: a 96 by 48 texture gives about
        // 31.97 by 15.98.
        Vector2 textureSize     = panel.GetTextureSize();
        textureSize             *= 0.333f;
        panel.SetCornerSize(textureSize);
      }

      return true;
    }
    //***********************************************
    
    private bool ParseRect(XmlElement text, SVGEntity parent)
    {
      if (text == null)
          return false;

      string name             = string.Empty;
      float value             = 0.0f;

      name                    = text.GetAttribute("id");

      value                   = float.Parse(text.GetAttribute("x"), CultureInfo.InvariantCulture);

      m_TextBoxOrigin.x       = value;
      value                   = float.Parse(text.GetAttribute("y"), CultureInfo.InvariantCulture);
      m_TextBoxOrigin.y       = value;
      value                   = float.Parse(text.GetAttribute("width"), CultureInfo.InvariantCulture);
      m_TextBoxSize.x         = value;
      value                   = float.Parse(text.GetAttribute("height"), CultureInfo.InvariantCulture);
      m_TextBoxSize.y         = value;
      if (name != string.Empty)
      {
        // These are ordinal prefix checks, so "TextBox2" matches "TextBox". Ids with none of the
        // four prefixes only update the origin and size.
        if (name.StartsWith("TextBox", StringComparison.Ordinal))
        {
          m_TextBoxType       = SVGTextBoxType.SVGTextBox_Wrap;
        }
        else if (name.StartsWith("TextFit", StringComparison.Ordinal))
        {
          m_TextBoxType       = SVGTextBoxType.SVGTextBox_Fit;
        }
        else if (name.StartsWith("HitBox", StringComparison.Ordinal))
        {
          SVGHitBox node      = new SVGHitBox();
          parent.AddChild(node);
          node.SetName(name);
          ParseCoordinates(text, node);
          // The hit box takes the width and height just stored from this rect.
          node.SetSize(m_TextBoxSize);
        }
        else if (name.StartsWith("ClipBox", StringComparison.Ordinal))
        {
          SVGHitBox node = new SVGHitBox();
          parent.AddChild(node);
          node.SetName(name);
          node.SetClipBox(true,true);
          ParseCoordinates(text, node);
          node.SetSize(m_TextBoxSize);
        }
      }

      return true;
    }
    //***********************************************

    private bool ParseGroup(XmlElement group, SVGEntity parent)
    {
      if (group == null)
          return false;

      bool valid            = true;

      string value          = string.Empty;
      value                 = group.GetAttribute("anchor");
      if (value == string.Empty)
      {
        string id           = string.Empty;
        id                  = group.GetAttribute("id");
        if (id != string.Empty)
        {
          valid             = false;
        }
      }

      if (valid)
      {
        SVGEntity node      = parent.GetParentGroup().GetAnchor();
        ParseCoordinates(group, node);
      }
      else
      {
        // A new group resets the shared text-box state, so a rect in one group does not configure
        // text in the next.
        m_TextBoxOrigin     = new Vector2(0, 0);
        m_TextBoxSize       = new Vector2(0, 0);
        m_TextBoxType       = SVGTextBoxType.SVGTextBox_None;

        SVGGroup node       = new SVGGroup();
        parent.AddChild(node);

        ParseId(group, node);
        ParseCoordinates(group, node);
        ParseStyles(group, node);
        ParseShadow(group, node);

        parent = node.GetAnchor();
      }
      return RecurseParse(group, parent);
    }
    //***********************************************

    private bool ParseLink(XmlNode link, SVGEntity parent)
    {
      // Returns true without descending, so nothing inside an SVG "a" element is parsed.
      return true;
    }
    //***********************************************

    private bool ParseText(XmlElement text, SVGEntity parent)
    {
      if (text == null)
        return false;

      SVGText node              = new SVGText();
      parent.AddChild(node);

      ParseId(text, node);
      ParseCoordinates(text, node);
      ParseStyles(text, node);

      // These values come from the preceding rect; without one they hold whatever the last new
      // group or rect left.
      node.SetTextBoxType(m_TextBoxType);
      node.SetTextBoxSize(m_TextBoxSize);
			node.SetTextBoxOrigin(m_TextBoxOrigin);

      string font     = string.Empty;
      float fontSize  = 32.0f;
      string align    = string.Empty;
      string ver      = string.Empty;

      string value    = string.Empty;
      value           = text.GetAttribute("font-family");
      if (value != string.Empty)
      {
        font          = string.Copy(value);
      }

      value           = string.Empty;
      value           = text.GetAttribute("text-anchor");
      if (value != string.Empty)
      {
        align         = string.Copy(value);
      }
      value           = string.Empty;
      value           = text.GetAttribute("text-vertical");  // top,middle,bottom
      if (value != string.Empty)
      {
        ver = string.Copy(value);
      }

      string fontsize = string.Empty;
      float fontfloat = 0.0f;
      fontsize        = text.GetAttribute("font-size");
      // An unparsable font-size attribute is treated like 0 and keeps the default of 32.
      if (fontsize != string.Empty)
      {
        try
        {
          fontfloat = float.Parse(fontsize, CultureInfo.InvariantCulture);
        }
        catch {
          fontfloat = 0.0f;
          }   
      }
      if (fontfloat != 0)
      {
        fontSize      = fontfloat;
      }
      string style    = string.Empty;
      style           = text.GetAttribute("style");
      if (style != string.Empty)
      {
        string select = string.Empty;
        string findFontSize = "font-size:";
        if (style.Contains(findFontSize))
        {
          int colorIndex  = style.IndexOf(findFontSize);
          select          = style.Substring(colorIndex);
        }
        if (select != string.Empty)
        {
          try
          {
            // Reads the digits between "font-size:" and "px": "font-size:24px;fill:#fff" gives 24.
            // A value without "px" fails to parse and trips the assert in the catch.
            int nextChar = select.LastIndexOf("font-size:");
            nextChar           += 10;
            int endChar        = select.IndexOf("px");
            string fontSizeCharArr   = select.Substring( nextChar, endChar - nextChar);
            fontSize                 = float.Parse(fontSizeCharArr, CultureInfo.InvariantCulture);
          }
          catch 
          {
            Debug.Assert( "Unknown font size".Length == 0);
          }         
        }
        // text align
        select = string.Empty;
        findFontSize    = "text-align:";
        if (style.Contains(findFontSize))
        {
          int colorIndex = style.IndexOf(findFontSize);
          select = style.Substring(colorIndex + findFontSize.Length);
        }
        // "text-anchor:" inside the style is consulted only when there is no "text-align:".
        if (select == string.Empty)
        {
          findFontSize = "text-anchor:";
          if (style.Contains(findFontSize))
          {
            int colorIndex = style.IndexOf(findFontSize);
            select = style.Substring(colorIndex + findFontSize.Length);
          }
        }
        if (select != string.Empty)
        {
          // This value, and the text-vertical, font-family and fill values below, must be followed
          // by ';'. The stroke value is handed whole to WebToRgb, which stops at ';' itself.
          int chr = select.IndexOf(';');
          string fontSizeCharArr = string.Empty;
          fontSizeCharArr = select.Substring(0, chr);
          if (fontSizeCharArr != string.Empty)
          {
            align = string.Copy(fontSizeCharArr);
          }
        }
        findFontSize = "text-vertical:";
        select = string.Empty;
        if (style.Contains(findFontSize))
        {
          int colorIndex = style.IndexOf(findFontSize);
          select = style.Substring(colorIndex + findFontSize.Length);
        }
        if ( select != string.Empty)
        {
          int chr      = select.IndexOf(';');
          string ss   = string.Empty;
          ss          = select.Substring(0,chr);
          if (ss != string.Empty)
          {
            ver            = string.Copy(ss);
          }
        }
         findFontSize = "font-family:";
         select    = string.Empty;
        if (style.Contains(findFontSize))
        {
          int colorIndex = style.IndexOf(findFontSize);
          select     = style.Substring(colorIndex + findFontSize.Length);
        }
        if (select != string.Empty)
        {
          int chr           = select.IndexOf(';');
          string fontChars  = string.Empty;
          fontChars         = select.Substring(0, chr);
          if (fontChars != string.Empty)
          {
            font            = string.Copy(fontChars);
          }
        }

        string colour = string.Empty;
        findFontSize         = "stroke:";
        select            = string.Empty;
        if (style.Contains(findFontSize))
        {
          int colorIndex  = style.IndexOf(findFontSize);
          select          = style.Substring(colorIndex + findFontSize.Length);
        }
        if (select != string.Empty)
        {
          int semiColonIndex     = select.IndexOf(';');
          string colorValue      = string.Empty;
          colorValue             = select;
          if (colorValue != string.Empty)
          {
            colour               = string.Copy(colorValue);
          }
          Color strokeColor      = WebToRgb(colour);
          node.SetStrokeColour(strokeColor);
        }

        string fillColour = string.Empty;
        findFontSize         = "fill:";
        select            = string.Empty;
        if (style.Contains(findFontSize))
        {
          int colorIndex  = style.IndexOf(findFontSize);
          select          = style.Substring(colorIndex + findFontSize.Length);
        }
        if (select != string.Empty)
        {
          int semiColonIndex     = select.IndexOf(';');
          string colorValue      = string.Empty;
          colorValue             = select.Substring(0,semiColonIndex);
          if (colorValue != string.Empty)
          {
            fillColour           = string.Copy(colorValue);
          }
          Color fillColor        = WebToRgb(fillColour);
          node.SetFillColour(fillColor);
        }
      }
      
      // The inner text becomes the text tag, used together with the Localization.xml dictionary. A
      // null result leaves the node without font or alignment settings.
      string textTag        = Jet.Menus.XMLHelper.GetInnerText(text);
      XmlElement tSpan      = Jet.Menus.XMLHelper.FindChildElement(text, "tspan");
      bool tSpanValid       = true;
      while (tSpanValid)
      {
        if (textTag != null)
        {
          node.SetDictionary("Localization.xml");
          node.SetFont(font);
          node.SetFontSize(fontSize);
          // Vertical alignment defaults to top, and only "center" or "middle" change it, so bottom
          // cannot be set here. Horizontally, "end" or "right" give right, "center" or "middle"
          // give centre, and anything else gives left.
          node.SetAlignment(SVGTextAlignmentVert.SVGTextAlignmentVert_Top);
          if (string.Compare(ver, "center") == 0 || string.Compare(ver, "middle") == 0)
          {
            node.SetAlignment(SVGTextAlignmentVert.SVGTextAlignmentVert_Middle);
          }
          if (string.Compare(align, "end") == 0 || string.Compare(align, "right") == 0)
          {
            node.SetAlignment(SVGTextAlignmentHorz.SVGTextAlignmentHorz_Right);
          }
          else if (string.Compare(align, "center") == 0 || string.Compare(align, "middle") == 0)
          {
            node.SetAlignment(SVGTextAlignmentHorz.SVGTextAlignmentHorz_Centre);
          }
          else
          {
            node.SetAlignment(SVGTextAlignmentHorz.SVGTextAlignmentHorz_Left);
          }
          
          node.SetTextTag(textTag);
        }
        node.Update();
        tSpanValid        = false;
        // Each tspan becomes a sibling SVGText of the first node, and the loop runs again to
        // configure it with the current settings.
        if (tSpan != null)
        {
          tSpanValid      = true;

          node       = new SVGText();
          parent.AddChild(node);

          ParseId(tSpan, node);
          ParseCoordinates(tSpan, node);
          ParseStyles(tSpan, node);

          fontsize  = string.Empty;
          fontfloat = 0.0f;
          fontsize  = tSpan.GetAttribute("font-size");
          // The tspan font-size is parsed without a check, so each tspan must carry that
          // attribute; a value of 0 keeps the previous size.
          fontfloat = float.Parse(fontsize, CultureInfo.InvariantCulture);

          if (fontfloat != 0)
          {
            fontSize  = fontfloat;
          }

          value     = string.Empty;
          value     = tSpan.GetAttribute("font-family");
          if(value != string.Empty)
          {
            font    = string.Copy(value);
          }
          textTag   = Jet.Menus.XMLHelper.GetInnerText(tSpan);
          // FindNextSiblingElement moves to the next tspan; when none is left, the loop ends after
          // configuring the last node.
          tSpan     = Jet.Menus.XMLHelper.FindNextSiblingElement(tSpan, "tspan");
        }
      }

      return true;
    }
    //***********************************************

    private bool Parse(XmlElement element)
    {
      m_Width     = 0;
      m_Height    = 0;

      string width  = string.Empty;
      string height = string.Empty;
      try
      {
        width       = element.GetAttribute("width");
        height      = element.GetAttribute("height");
      }
      catch
      {}
      finally
      {
        if (width != string.Empty || height != string.Empty)
        {
          m_Width       = Convert.ToInt32(width);
          m_Height      = Convert.ToInt32(height);
        }
      }

      m_Hierarchy                 = new SVGHierarchy();
      return RecurseParse(element, m_Hierarchy);
    }
    //***********************************************

    private bool RecurseParse(XmlElement element, SVGEntity parent)
    {
      for (XmlElement element2 = Jet.Menus.XMLHelper.FirstChildElement(element); null != element2; element2 = Jet.Menus.XMLHelper.NextSiblingElement(element2))
      {
        {
          if (element2.Name == "image")
          { if (ParseImage(element2, parent) == false) return false; }
          else if (element2.Name == "text")
          { if (ParseText(element2, parent) == false) return false; }
          else if (element2.Name == "rect")
          { if (ParseRect(element2, parent) == false) return false; }
          else if (element2.Name == "g")
          { if (ParseGroup(element2, parent) == false) return false; }
          else if (element2.Name == "a")
          { if (ParseLink(element2, parent) == false) return false; }
          else
          {
            RecurseParse(element2, parent);
          }
        }
      }
      return true;
    }
  //***********************************************
  //*********************************************************
  public static void BindHierarchyToAnimation(SVGHierarchy hierarchy, SVGAnimationResource animation)
  {
    Debug.Assert(null != animation);
    Debug.Assert(animation.GetVersion()>=2);

    if(null != hierarchy && null != animation && animation.GetVersion() >= 2)
    {
      int numBindings = animation.GetNumBindings();
      int numNodes = hierarchy.GetNumHierarchyNodes();    

      int same=0;
      int bindingIndex = 0;
      int i = 0;

      while(bindingIndex<numBindings)
      {
        bool bMatch = false;
        string bindingName = animation.GetBinding(bindingIndex);
        int first=i;
        while(!bMatch && i<numNodes)
        {
          SVGEntity pEntity = hierarchy.GetHierarchyNode(i);
          if(pEntity.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Group || pEntity.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Image)
          {

            if (pEntity.GetName() == bindingName)
            {
              // >> binds tighter than |, and Int32.MinValue >> 15 is 0xFFFF0000, so binding 3
              // gives 0xFFFF0003, with the index in the low 16 bits.
              pEntity.SetAnimationId(bindingIndex | Int32.MinValue >> 15);
              bMatch = true;
              same++;
            }
          }
          i++;
        }
        if(!bMatch)
        {
          i=first;
        }

        bindingIndex++;
      }
    }
  }
  //*************************************************************
  //*************************************************************
  public int DumpHierarchy(bool print)
  {
    DumpCount         = 0;
    DumpTab           = 0;

    Debug.Log(m_Name);

    DumpHierarchy(m_Hierarchy, print);
    return DumpCount;
  }
  //***********************************************
  private void BindAnimation(SVGAnimationResource animation)
  {
    // Binds this resource's hierarchy to the given animation.
    BindHierarchyToAnimation(m_Hierarchy, animation);
  }
  //***********************************************
  public void DumpHierarchy(SVGEntity entity, bool print)
  {
    const string tab = "                               ";
    
    if (DumpTab > 31)
    {
      DumpTab = 31;
    }
    // The depth is read before the increment and restored after the loop, so siblings share one
    // indent.
    string tab2       = tab.Substring(0, DumpTab++);
    for(; null != entity; entity = entity.NextSibling())
    {
      if(print)
      {
        string type   = string.Empty;
        switch(entity.GetSVGEntityType())
        {
          case SVGEntity.SVGEntityType.SVGEntityType_Entity:
            type      = string.Copy("Ent");
            break;
          case SVGEntity.SVGEntityType.SVGEntityType_HitBox:
            type      = string.Copy("Box");
            break;
          case SVGEntity.SVGEntityType.SVGEntityType_Image:
            type      = string.Copy("Img");
            break;
          case SVGEntity.SVGEntityType.SVGEntityType_Text:
            type      = string.Copy("Txt");
            break;
          case SVGEntity.SVGEntityType.SVGEntityType_Group:
            type      = string.Copy("Grp");
            break;
          default:
            type      = string.Copy("---");
            break;
        }
        string tab1   = string.Format("SVG({0}):{1}{2}{3} LTM:{4}\n", type, DumpCount, tab2, entity.GetName(), entity.GetLTM().GetRow(3).ToString());
        Debug.Log(tab1);
      }

      DumpCount++;
      if(entity.FirstChild() != null)
      {
        DumpHierarchy(entity.FirstChild(), print);
      }
    }
    DumpTab--;
  }
  //***********************************************
  //***********************************************
  protected void Optimize()
  {
    // Anchors are folded first, then groups holding one image collapse. Serialization comes last
    // so its node order reflects the reshaped tree.
    OptimizeAnchors(m_Hierarchy);
    OptimizeImageGroups(m_Hierarchy);
    m_Hierarchy.Serialize();
  }
  //***********************************************
  protected void OptimizeAnchors(SVGEntity entity)
  {
    while(entity != null)
    {
      SVGEntity child                 = entity.FirstChild();
      SVGEntity sibling               = entity.NextSibling();
      if (child != null)
      {
        if (child.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Image && child.NextSibling() == null)
        {
          if (entity.Parent().GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Group)
          {
            SVGImage iE                 = child as SVGImage;
            Vector2 iA                  = (Vector2) entity.GetPosition();
            iE.ApplyAnchorOffset(iA);
            SVGGroup gE                 = entity.Parent() as SVGGroup;
            gE.RemoveAnchor();
          }
        }
        else if (child.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Panel && child.NextSibling() == null)
        {
          if (entity.Parent().GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Group)
          {
            SVGPanel pE                 = child as SVGPanel;
            Vector2 iA                  = (Vector2) entity.GetPosition();
            pE.ApplyAnchorOffset(iA);
            SVGGroup gE                 = entity.Parent() as SVGGroup;
            gE.RemoveAnchor();
          }
        }
        else
        {
          OptimizeAnchors(child);
        }
      }

      entity                          = sibling;
    }
  }
  //***********************************************
  protected void OptimizeImageGroups(SVGEntity entity)
  {
    while(entity != null)
    {
      SVGEntity child                 = entity.FirstChild();
      SVGEntity sibling               = entity.NextSibling();
      if (child != null)
      {
        if (child.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Image && child.NextSibling() == null)
        {
          if (entity.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Group)
          {
            SVGGroup gE             = entity as SVGGroup;
            if (gE.HasShadow() == 0)
            {
              SVGImage iE           = child as SVGImage;
              iE.SetPosition(entity.GetPosition());
              iE.SetPos(entity.GetPos());
              iE.SetColour(entity.GetColour());
              iE.SetRotation(entity.GetRotation());
              iE.SetRot(entity.GetRot());
              iE.SetScale(entity.GetScale());
              iE.SetVisible(entity.GetVisible());
              SVGEntity pE      = entity.Parent();
              entity.RemoveChild(iE);
              pE.AddChildAfter(iE, entity);
              pE.RemoveChild(entity);
              // Lookups by the group's name must still find the node, so a differing child name is
              // logged and replaced by the group's name.
              if (iE.GetName().CompareTo(entity.GetName()) != 0)
              {
                string err      = "SVGImage " + iE.GetName() + " does not have same name as parent SVGGroup " + entity.GetName() + "\n";
                Debug.LogError(err);
                iE.SetName(entity.GetName());
              }
              entity.Destroy();
            }
          }
        }
        else if (child.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Panel && child.NextSibling() == null)
        {
          if (entity.GetSVGEntityType() == SVGEntity.SVGEntityType.SVGEntityType_Group)
          {
            SVGGroup gE             = entity as SVGGroup;
            if (gE.HasShadow() == 0)
            {
              SVGPanel iE = child as SVGPanel;
              iE.SetPosition(entity.GetPosition());
              iE.SetPos(entity.GetPos());
              iE.SetColour(entity.GetColour());
              iE.SetRotation(entity.GetRotation());
              iE.SetRot(entity.GetRot());
              iE.SetScale(entity.GetScale());
              iE.SetVisible(entity.GetVisible());
              SVGEntity pE = entity.Parent();
              entity.RemoveChild(iE);
              pE.AddChildAfter(iE, entity);
              pE.RemoveChild(entity);
              if (iE.GetName().CompareTo(entity.GetName()) != 0)
              {
                string err = "SVGImage " + iE.GetName() + " does not have same name as parent SVGGroup " + entity.GetName() + "\n";
                Debug.LogError(err);
                iE.SetName(entity.GetName());
              }
              entity.Destroy();
            }
          }
        }
        else
        {
          OptimizeImageGroups(child);
        }
      }

      entity                          = sibling;
    }
  }
  //***********************************************
  // called as part of scaleToFit()
  public void ClampAllImages()
  {
  }
  //***********************************************
  private bool ParseAEB(byte[] bytes)
  {
    Aeb.AebHeader header = new Aeb.AebHeader(bytes);

    m_Width = header.width;
    m_Height = header.height;

    // Extract deir data
    m_AEBStringTable = new byte[header.stringtable_size];
    Array.Copy(bytes, header.stringtable_offset, m_AEBStringTable, 0, header.stringtable_size);

    byte[] entitydata = new byte[header.entitytable_size];
    Array.Copy(bytes, header.entitytable_offset, entitydata, 0, header.entitytable_size);
    
    // Unpack data into heirarchy
    MemoryStream stream = new MemoryStream(entitydata);
    BinaryReader reader = new BinaryReader(stream);

    List<Aeb.AebEntity> entities = new List<Aeb.AebEntity>();
    for (;;)
    {
      Aeb.AebEntity entity = Aeb.AebEntity.ReadEntity(reader);
      if (entity != null)
      { entities.Add(entity); }
      else
      { break; }
    }

    m_Hierarchy = new SVGHierarchy();
    // m_NumEntities is the shared cursor into the list; each unpack call advances it by one.
    while (m_NumEntities < entities.Count)
    { UnpackNextAEBEntity(m_Hierarchy, entities); }

    m_Hierarchy.Serialize();
    
    return true;
  }

  /// <summary>
  /// Reads a zero-terminated string starting at the given offset, mapping each byte to one char; a
  /// negative offset means no string and gives "". With table bytes 'a','b',0,'c',0, offset 3 gives
  /// "c", and a string running to the end of the table stops there.
  /// </summary>
  private string GetStringFromAEBTable(int startIndex)
  {
    int index = startIndex;
    if (index < 0)
    {
      return string.Empty;
    }

    System.Text.StringBuilder output = new System.Text.StringBuilder();
    for(;;)
    {
      if (m_AEBStringTable.Length > index)
      {
        char character = (char) m_AEBStringTable[index];
        
        if (character != '\0')
        {
          output.Append(character);
        }
        else
        {
          break;
        }
      }
      else
      {
        break;
      }

      ++index;
    }


    return output.ToString();
  }

  /// <summary>
  /// Unpacks one entity and then, recursively, the number of children it declares. The low three
  /// bits of attributes select the kind, 0x8 hides the node, and for groups 0x10 reuses the
  /// enclosing group's anchor while 0x20 adds a shadow. Every created node gets its name, position,
  /// rotation, scale, colour and anchor from the entity.
  /// </summary>
  private void UnpackNextAEBEntity(SVGEntity pParent, List<Aeb.AebEntity> entities)
  {
    Aeb.AebEntity entity = entities[m_NumEntities++];

    int svgType = entity.attributes & 0x7;

    SVGEntity newParent = null;
    string name = GetStringFromAEBTable(entity.name);
    switch(svgType)
    {
    case 1: // group
        {
            if ((entity.attributes & 0x10) != 0)
            {
                // As with an SVG group that has an "anchor" attribute, no node is created; the
                // entity's transform is applied to the enclosing group's anchor below.
                SVGEntity node = pParent.GetParentGroup().GetAnchor();
                newParent = node;
                newParent.SetSVGSourceFormat(SVGSourceFormat.eUIT);
            }
            else
            {
                SVGGroup node = new SVGGroup();
                newParent = node;
                newParent.SetSVGSourceFormat(SVGSourceFormat.eUIT);
                pParent.AddChild(newParent);
                // Resets the text-box state, as ParseGroup does for a new group.
                m_TextBoxOrigin = new Vector2(0, 0);
                m_TextBoxSize = new Vector2(0, 0);
                m_TextBoxType = SVGTextBoxType.SVGTextBox_None;

                pParent = node.GetAnchor();
                if ((entity.attributes & 0x20) != 0)
                {
                    node.SetShadow(entity.shadowopacity, entity.shadowdistance, entity.shadowangle);
                }
            }
        }
        break;
		
		case 2: // image
      {
        SVGImage image = new SVGImage();
        newParent = image;
        newParent.SetSVGSourceFormat(SVGSourceFormat.eUIT);
        pParent.AddChild(newParent);

        // The size is taken from the entity as stored. The texture name comes straight from the
        // string table without ExtractFilename, so substitution keys must match the stored name.
        image.SetSize(new Vector2(entity.w, entity.h));

        string source = GetStringFromAEBTable(entity.source);
        SetTextureFile(image, source);

        break;
      }
    case 5: // panel
        {
            SVGPanel panel = new SVGPanel();
            newParent = panel;
            newParent.SetSVGSourceFormat(SVGSourceFormat.eUIT);
            pParent.AddChild(newParent);

            panel.SetSize(new Vector2(entity.w, entity.h));

            string source = GetStringFromAEBTable(entity.source);
            SetTextureFile(panel, source);

            // The corner size is a third of the texture size divided by the parent group's scale,
            // with any scale under 1 in magnitude treated as 1: a 96 by 48 texture under scale (2,
            // 0.5) gives about (15.98, 15.98).
            SVGEntity parentGroup = panel.GetParentGroup();
            Vector2 parentScale   = (Vector2) parentGroup.GetScale();
            if (Math.Abs(parentScale.x) < 1) parentScale.x = 1;
            if (Math.Abs(parentScale.y) < 1) parentScale.y = 1;
            Vector2 textureSize   = panel.GetTextureSize();
            textureSize           *= 0.333f;
            panel.SetCornerSize(new Vector2(textureSize.x / parentScale.x, textureSize.y / parentScale.y));
        }
        break;
    case 3: // text
      {
        SVGText text    = new SVGText();
        newParent       = text;
        newParent.SetSVGSourceFormat(SVGSourceFormat.eUIT);
        newParent.SetName(name);
        pParent.AddChild(newParent);

        // Text boxes here take their origin from the entity's anchor fields and their size from w
        // and h, in wrap mode, rather than from a preceding rect.
        m_TextBoxOrigin = new Vector2(entity.ax, entity.ay);
        m_TextBoxSize   = new Vector2(entity.w, entity.h);
        m_TextBoxType   = SVGTextBoxType.SVGTextBox_Wrap;

        text.SetTextBoxType(m_TextBoxType);
        text.SetTextBoxSize(m_TextBoxSize);
        text.SetTextBoxOrigin(m_TextBoxOrigin);
        text.SetDictionary("Localization.xml");

        string fontFamily = GetStringFromAEBTable(entity.fontfamily);
        text.SetFont(fontFamily);
        text.SetFontSize(entity.fontsize);

        // Bits 8-9 hold the horizontal alignment and bits 10-11 the vertical one, cast straight to
        // the enum values.
        SVGTextAlignmentHorz horizontal = (SVGTextAlignmentHorz) ((entity.attributes & 0x300) >> 8);
        SVGTextAlignmentVert vertical   = (SVGTextAlignmentVert) ((entity.attributes & 0xC00) >> 10);
        text.SetAlignment(horizontal);
        text.SetAlignment(vertical);
        
        text.SetStrokeColour(entity.stroke);
        
        text.SetFillColour(entity.c);

        string textTag = GetStringFromAEBTable(entity.fonttext);
        text.SetTextTag(textTag);

        text.Update();
      }
      break;
    case 4: // rect
        {
            // Bits 12-14 pick the rect kind. Hit and clip boxes become SVGHitBox nodes, and clip
            // boxes also enable clipping; text box and text fit only update the shared text-box
            // state and create no node.
            int svgElementType = entity.attributes & 0x7000;
            switch (svgElementType)
            {
                case 0x3000: // hit box
                case 0x4000: // clip box
                    {
                        SVGHitBox hitBox = new SVGHitBox();
                        newParent = hitBox;
                        pParent.AddChild(newParent);

                        hitBox.SetSize(new Vector2(entity.w, entity.h));
                        if (svgElementType == 0x4000)
                        {
                            hitBox.SetClipBox(true, true);
                        }
                        break;
                    }
                case 0x1000: // text box
                case 0x2000: // text fit
                    {
                        m_TextBoxOrigin = new Vector2(entity.px, entity.py);
                        m_TextBoxSize = new Vector2(entity.w, entity.h);
                        if (svgElementType == 0x2000)
                        {
                            m_TextBoxType = SVGTextBoxType.SVGTextBox_Fit;
                        }
                        else
                        {
                            m_TextBoxType = SVGTextBoxType.SVGTextBox_Wrap;
                        }
                        break;
                    }
            }
        }
      break;
    default:
        {
            // Unknown kinds are logged and produce no node.
            Debug.LogError("Unsupported svg entity");
        }
        break;
    }

    if (newParent != null)
    {
        // This block also runs for a reused anchor, overwriting its transform with this entity's
        // values.
        newParent.SetName(name);
        newParent.SetPosition(new Vector3(entity.px, entity.py, 0.0f));
        // entity.r goes to SetRotation as stored, without the degree conversion done on the XML
        // paths.
        newParent.SetRotation(entity.r);
        newParent.SetScale(new Vector3(entity.sx, entity.sy, 1.0f));
        newParent.SetColour(entity.c);
        newParent.SetAnchor(new Vector2(entity.ax, entity.ay));

        if ((entity.attributes & 0x8) != 0)
        {
            newParent.SetVisible(false);
        }
    }

    int numChildren = entity.children;
    SVGEntity childParent = newParent;
    // Children of a newly created group go under its anchor; in every other case they go under
    // newParent itself.
    if (svgType == 1 && (entity.attributes & 0x10) == 0) childParent = ((SVGGroup)newParent).GetAnchor();
    // Consumes exactly entity.children entries right after this one, which keeps the depth-first
    // list aligned.
    for(int i=0; i<numChildren; ++i)
    {
      UnpackNextAEBEntity(childParent, entities);
    }
  }

  /// <summary>
  /// True after a binary load or LoadUIT; false before any load and after an SVG load.
  /// </summary>
  public bool IsUIT() 
  { 
    return m_isUIT; 
  }

  public Vector4 GetUITRootOffset()
  {
    return m_UITRootOffset;
  }

  //***********************************************
  private SVGHierarchy                        m_Hierarchy;
  /// <summary>
  /// Filled from the UIT root's fill attribute; opaque white otherwise.
  /// </summary>
  private Color                               m_ClearColour;
  /// <summary>
  /// Canvas size from the root attributes or the AEB header; also the fallback size for UIT
  /// anchors.
  /// </summary>
  private float                               m_Width;
  private float                               m_Height;
  /// <summary>
  /// Scratch text-box state written by rects and AEB rect and text entities, and read by text
  /// parsed afterwards; reset whenever a new group is created.
  /// </summary>
  private Vector2                             m_TextBoxOrigin                               = Vector2.zero;
  private Vector2                             m_TextBoxSize                                 = Vector2.zero;
  private SVGTextBoxType                      m_TextBoxType;
  private string                              m_Name;

  private bool                                m_isUIT;
  private Vector4                             m_UITRootOffset;

  /// <summary>
  /// Read cursor into the AEB entity list during ParseAEB.
  /// </summary>
  private int                                 m_NumEntities;

  /// <summary>
  /// Sorted by old texture name and consulted by SetTextureFile.
  /// </summary>
  private SortedDictionary<string, string>    m_vTextureSubstitutions;

  /// <summary>
  /// Created only by LoadUIT when the root has an animations element; null otherwise.
  /// </summary>
  private SVGAnimationResource                m_SVGAnimationResource;

  /// <summary>
  /// Raw bytes of the AEB string table, indexed by GetStringFromAEBTable; empty until a binary
  /// parse.
  /// </summary>
  private byte[]            m_AEBStringTable                              = new byte[0];

  /// <summary>
  /// Running entity index and indent depth for DumpHierarchy; static, and therefore shared across
  /// instances.
  /// </summary>
  static int DumpCount;
  static int DumpTab;


  //***********************************************
  private static Dictionary<string, int> qt;
  private static Dictionary<string, int> qu;
}
}
