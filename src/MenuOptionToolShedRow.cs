/// <summary>
/// Shows one tool in the tool shed list. Refresh takes the stored resource at this row's index,
/// fills icon, title and quantity through SetItem, then runs SetIntroducedAt to show an unlock
/// warning. SetItem must come first, because it shows the title and hides the warning;
/// SetIntroducedAt then hides the title whenever the warning is visible. ResourceId holds the shown
/// resource, or empty once the row is hidden.
/// </summary>
public class MenuOptionToolShedRow : Jet.Menus.MenuOption
{
    public Jet.SVG.SVGEntity m_Root;
    private Jet.SVG.SVGText m_Title;
    private Jet.SVG.SVGText m_Quantity;
    public Jet.SVG.SVGImage m_Icon;
    private int m_Index = -1;
    public Jet.SVG.SVGText m_UnlocksAt;

    private string m_ResourceId = string.Empty;

    public MenuOptionToolShedRow()
    {
    }

    public override void SetMenuData(Jet.Menus.MenuLayer layer, Jet.SVG.SVGResource svg, System.Xml.XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        var str = element.GetAttribute("name");
        var entity = m_SVGEntity.Find(m_SVGEntity, str, typeof(Jet.SVG.SVGEntity));
        m_Root = entity;
        m_Title = entity.Find(entity, "VAR:ToolTitle", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_Quantity = entity.Find(entity, "VAR:Qty", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_Icon = entity.Find(entity, "VAR:ResourceIcon", typeof(Jet.SVG.SVGImage)) as Jet.SVG.SVGImage;
        m_UnlocksAt = entity.Find(entity, "VAR:ToolBlurb", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;

    }

    public override void Refresh(int index)
    {
        base.Refresh(index);

        var resourcesStored = MenuLayerHUDToolShed.GetReourcesStored();
        
        m_Index = index;
        // With nothing stored, the row keeps its earlier state. With items stored, rows past the
        // end are hidden.
        if (resourcesStored.Count > 0)
        {
            if (index < resourcesStored.Count)
            {
                string resId = resourcesStored[index];
                
                int amount = Jet.Singleton<Economy>.Instance().GetResourceAmount(resId);
                SetItem(resId, amount);
                SetIntroducedAt(resId);
            }
            else 
            {
                HideItem();
            }
        }
    }

    public void HideItem()
    {
        m_Root.SetVisible(false);
        m_ResourceId = string.Empty;
    }

    public void SetItem(string resourceType, int quanitiy)
    {
        m_Root.SetVisible(true);
        m_Title.SetVisible(true);
        m_Title.SetTextTag(resourceType);
        m_Quantity.SetText(quanitiy.ToString());
        m_ResourceId = resourceType;
        Jet.Singleton<Economy>.Instance().SetResourceIcon(m_Icon, resourceType);
        // Hide the unlocked at text.
        m_UnlocksAt.SetVisible(false);

    }

    public void SetIntroducedAt(string resourceID)
    {
        var currentlevel = Jet.Singleton<Economy>.Instance().XpLevelTruncated;
        var introducedatlevel = Jet.Singleton<Economy>.Instance().GetResourceIntroducedAtLevel(resourceID);

        // Read before branching. A value of -1 or less means the tool has no shed level, and the
        // player-level check below is used instead.
        var shedlevel = Jet.Singleton<Economy>.Instance().GetToolIntroducedAtShedLevel(resourceID); 
        var introducestring = introducedatlevel + string.Empty;

        // Tools with a shed level use it, and the warning shows when that level is above the tool
        // shed's peak level. Example: shed level 3 with peak level 2 shows the phrase with 3; a
        // peak level of 3 hides it.
        if(shedlevel > -1)
        {
            introducestring = shedlevel  + string.Empty;
            m_UnlocksAt.SetVisible( (shedlevel > TechTree.Instance().GetBuildingPeakLevel("ToolShed")));
            
            m_UnlocksAt.SetText( string.Format(Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("ToolIntroducedAt"), introducestring));
            m_UnlocksAt.SetFillColour(GameConfig.COLOR_WARNING);
        }
        else
        {
            // -1 = uninit
            if(introducedatlevel < 1)
            {
                introducestring = "?";
            }

            // Otherwise the player level decides, as in the store house. The warning shows when
            // the unlock level is above the current level, or below 1, where the text becomes a
            // question mark.
            m_UnlocksAt.SetVisible((introducedatlevel > currentlevel) || (introducedatlevel < 1));

            m_UnlocksAt.SetText( string.Format(Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceLevelUp"), introducestring));
            m_UnlocksAt.SetFillColour(GameConfig.COLOR_WARNING);
        }


        // After this call, the title and the warning are never shown together.
        m_Title.SetVisible(!m_UnlocksAt.IsVisible());
    }

    public string ResourceId
    {
        get
        {
            return m_ResourceId;
        }
    }

    public override void Process()
    {
        base.Process();

        if (m_Index >= 0)
        {
            if (m_Root != null)
            {
            }
        }

    }


}
