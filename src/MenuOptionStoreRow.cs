/// <summary>
/// Shows the store house contents as rows of three item slots. SetMenuData builds one
/// StoreHouseItem per slot from the SVG entities Item0 to Item2. Refresh maps row index n to stored
/// resources 3n to 3n+2, filling the slots that have a resource and hiding the rest. Each slot
/// remembers its resource id, so a touch found by HitTestItems can be tied back to a resource.
/// </summary>
public class MenuOptionStoreRow : Jet.Menus.MenuOption
{
    /// <summary>
    /// Wraps one slot's SVG parts. Every slot looks up the same Item0_ names beneath its own root
    /// entity.
    /// </summary>
    public class StoreHouseItem
    {
        private string m_ResourceId = string.Empty;

        public Jet.SVG.SVGEntity m_Root;
        private Jet.SVG.SVGText m_Title;
        private Jet.SVG.SVGText m_Quantity;
        private Jet.SVG.SVGImage m_Recycle;
        public Jet.SVG.SVGImage m_Icon;

        /// <summary>
        /// Set by SetItem. It is false for resources found in the settings tool list, which are
        /// also drawn at half opacity.
        /// </summary>
        public bool m_CanBeRecycled = true;

        public Jet.SVG.SVGText m_UnlocksAt;

        public Jet.SVG.SVGEntity m_BG;

        public StoreHouseItem(Jet.SVG.SVGEntity root)
        {
            m_Root = root;
            m_Title = root.Find(root, "Item0_Title", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
            m_Quantity = root.Find(root, "Item0_Count", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
			m_Icon = root.Find(root, "Item0_Icon", typeof(Jet.SVG.SVGImage)) as Jet.SVG.SVGImage;
            m_Recycle = root.Find(root, "Item0_Recycle", typeof(Jet.SVG.SVGImage)) as Jet.SVG.SVGImage;
            m_UnlocksAt = root.Find(root, "Item0_UnlockLvl", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
            m_BG = root.Find(root, "Item0_Frame", typeof(Jet.SVG.SVGEntity)) ;
        }

        public void HideItem()
        {
            m_Root.SetVisible(false);
            // Clearing the id makes ResourceId empty for hidden slots.
            m_ResourceId = string.Empty;
        }

        public void SetItem(string resourceType, int quanitiy)
        {
            m_Root.SetVisible(true);
            m_Title.SetTextTag(resourceType);
            m_Quantity.SetText(quanitiy.ToString());
            m_ResourceId = resourceType;
            Jet.Singleton<Economy>.Instance().SetResourceIcon(m_Icon, resourceType);
            // Hide the unlocked at text.
            m_UnlocksAt.SetVisible(false);

            // Recycling disabled for all tools.
            m_CanBeRecycled = !SettingsDatabase.Instance().GetToolsList().Contains(resourceType);
            // Dim UI to show how it is disabled
            m_Root.SetOpacity(m_CanBeRecycled ? 1 : .5f);
        }

        /// <summary>
        /// Shows a warning when the resource unlocks above the player's level or has no valid
        /// unlock level. Example: player level 5 with unlock level 7 shows the phrase with 7.
        /// Unlock level 0 or -1 shows it with a question mark. Unlock level 4 hides it.
        /// </summary>
        public void SetIntroducedAt(string resourceID)
        {
            var currentlevel = Jet.Singleton<Economy>.Instance().XpLevelTruncated;
            var introducedatlevel = Jet.Singleton<Economy>.Instance().GetResourceIntroducedAtLevel(resourceID);
            var introducestring = introducedatlevel + string.Empty;

            // -1 = uninit
            if(introducedatlevel < 1)
            {
                introducestring = "?";
            }

            m_UnlocksAt.SetVisible((introducedatlevel > currentlevel) || (introducedatlevel < 1));

            m_UnlocksAt.SetText( string.Format(Jet.SVG.DictionaryManager.Instance().GetDictionary().GetPhrase("ResourceSourceLevelUp"), introducestring));
            m_UnlocksAt.SetFillColour(GameConfig.COLOR_WARNING);
        }

        public void ShowRecycle(bool showRecycle)
        {
            m_Recycle.SetVisible(showRecycle);
        }

        public string ResourceId
        {
            get
            {
                return m_ResourceId;
            }
        }
    }

    public const int ITEMS_PER_ROW = 3;

    private Jet.SVG.SVGEntity m_Root;
    public StoreHouseItem[] m_Items = new StoreHouseItem[ITEMS_PER_ROW];
    private int m_Index = -1;

    public MenuOptionStoreRow()
    {
    }

    public override void SetMenuData(Jet.Menus.MenuLayer layer, Jet.SVG.SVGResource svg, System.Xml.XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        var str = element.GetAttribute("name");
        var entity = m_SVGEntity.Find(m_SVGEntity, str, typeof(Jet.SVG.SVGEntity));
        m_Root = entity;
        for(int i = 0; i < ITEMS_PER_ROW; ++i)
        {
            var itemEntity = entity.Find(entity, "Item" + i, typeof(Jet.SVG.SVGEntity));
            var newItem = new StoreHouseItem(itemEntity);
            m_Items[i] = newItem;
        }
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);

        m_Index = index;

        var resourcesStored = MenuLayerHUDStoreHouse.GetReourcesStored();
        // With no resources stored, the slots are left exactly as the previous refresh set them.
        if (resourcesStored.Count > 0)
        {
			// Example: row 2 starts at resource 6, so with 7 resources stored, slot 0 shows
			// resource 6 and slots 1 and 2 are hidden.
			int resIndex = index * ITEMS_PER_ROW;
				
            for(int i = 0; i < ITEMS_PER_ROW; ++i)
            {
				if (resIndex + i < resourcesStored.Count)
                {
					string resId = resourcesStored[resIndex + i];
					
					int amount = Jet.Singleton<Economy>.Instance().GetResourceAmount(resId);
					m_Items[i].SetItem(resId, amount);
                    m_Items[i].ShowRecycle(false);
                    // SetItem hides the unlock text first, so it reappears only when this check is
                    // on and SetIntroducedAt finds the level too high.
                    if (MenuLayerHUDStoreHouse.ShowIntroducedAtText())
                    {
                        m_Items[i].SetIntroducedAt(resId);
                    }
                }
                else 
                {
                    m_Items[i].HideItem();
                }
            }
        }
    }

    // returns -1 if not found.
    public int HitTestItems(UnityEngine.Vector2 touchPos)
    {
        // Tests each slot's frame in slot order and returns the first index hit, from 0 to 2.
        for(int i = 0; i < ITEMS_PER_ROW; ++i)
        {
            if(m_Items[i].m_BG.HitTest(touchPos))
            {
                return i;
            }
        }

        return -1;
    }

    public override void Process()
    {
        base.Process();

        if(m_Index >=0 )
        {
            if( m_Root != null)
            {

            }
        }
    }
}
