/// <summary>
/// Shows one person's status row in a scrolling list. A static list of RowData, set through
/// SetData, is shared by every row, and Refresh picks the entry at the row's index. SetMenuData
/// must run before Refresh, because it finds the SVG parts that Refresh writes to and registers the
/// row for the rename event. That event redraws the name and portrait for the person shown by the
/// last Refresh, held in m_Person.
/// </summary>
public class MenuOptionPeopleStatusRow : Jet.Menus.MenuOption
{
    public const string REFRESH_NAME_EVENT_ID = "MenuOptionPeopleStatusRowRefresh";
    private Jet.SVG.SVGEntity m_Root;
    private Jet.SVG.SVGText m_Name;
    private Jet.SVG.SVGText m_Message;
    /// <summary>
    /// Shared by all rows. Each Refresh reads it by row index, and a null list is handled the same
    /// as an empty one.
    /// </summary>
    private static System.Collections.Generic.List<RowData> s_Data;

    private System.Collections.Generic.List<Jet.SVG.SVGText> m_Status = new System.Collections.Generic.List<Jet.SVG.SVGText>();
    private System.Collections.Generic.List<Jet.SVG.SVGImage> m_Icons = new System.Collections.Generic.List<Jet.SVG.SVGImage>();

    private PeopleManager.Person m_Person;

    //OPTIONAL
    private Jet.SVG.SVGEntity m_ActionIconFrame;
    private Jet.SVG.SVGImage m_ActionIcon;

    public static void SetData(System.Collections.Generic.List<RowData> data)
    {
        s_Data = data;
    }

    /// <summary>
    /// Event handler for REFRESH_NAME_EVENT_ID. The argument is ignored, and a row whose last
    /// Refresh found no person does nothing.
    /// </summary>
    public void RefreshNameCallBack(object o)
    {
        if(m_Person != null)
        {
            m_Name.SetText(m_Person.Name);
            m_Icons[0].SetTextureFromPath("SVG/PNG/CharacterRenders/" + m_Person.CharacterAssetID);
        }
    }

    private bool m_Registered;

    public override void SetMenuData(Jet.Menus.MenuLayer layer, Jet.SVG.SVGResource svg, System.Xml.XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        var str = element.GetAttribute("name");
        var entity = m_SVGEntity.Find(m_SVGEntity, str, typeof(Jet.SVG.SVGEntity));
        m_Root = entity;

        // The flag keeps a row that gets SetMenuData more than once from registering the callback
        // twice.
        if(!m_Registered)
        {
            EventManager.Instance().RegisterForEvent(RefreshNameCallBack, REFRESH_NAME_EVENT_ID);
            m_Registered = true;
        }

        // Each call appends one icon and one status entry. Refresh writes to entry 0, and its
        // empty-data branch hides every entry.
        m_Icons.Add( entity.Find(entity, "Icon0", typeof(Jet.SVG.SVGImage)) as Jet.SVG.SVGImage );
        m_Status.Add( entity.Find(entity, "Status", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText );

        m_Name = entity.Find(entity, "Name", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_Message = entity.Find(entity, "Message", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_ActionIconFrame = entity.Find(entity, "ActionIconFrame", typeof(Jet.SVG.SVGEntity));
        m_ActionIcon = entity.Find(entity, "ActionIcon", typeof(Jet.SVG.SVGImage)) as Jet.SVG.SVGImage;
        m_ActionIconFrame.SetVisible(false);
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);

        // Cleared first so the rename callback has nothing to act on unless this refresh finds a
        // person.
        m_Person = null;

        // Example: with 4 entries, rows 0 to 3 take this branch and row 4 hides all its parts
        // below.
        if (s_Data != null && s_Data.Count > index)
        {
            var item = s_Data[index];
            // Every part is hidden first, so an entry with a null person leaves a blank row
            // instead of the previous occupant's parts.
            var icnIdx = 0;

            //default:
            m_Status[icnIdx].SetVisible(false);
            m_Icons[icnIdx].SetVisible(false);
            m_Name.SetVisible(false);
            m_Message.SetVisible(false);
            m_ActionIconFrame.SetVisible(false);


            if (item.m_Person != null)
            {
                m_Status[icnIdx].SetVisible(true);
                m_Icons[icnIdx].SetVisible(true);
                m_Icons[icnIdx].SetTextureFromPath("SVG/PNG/CharacterRenders/" + item.m_Person.CharacterAssetID);
                m_Name.SetVisible(true);
                m_Status[icnIdx].SetText(item.m_Person.GetStatusText());
                m_Name.SetText(item.m_Person.Name);

                // optional:
                m_Message.SetVisible(true);
                m_Message.SetText(item.m_PeopleStatusMessage);

                m_Person = item.m_Person;

                // The action frame, hidden above, is shown only when the person returns a
                // non-empty icon name, which is passed to SetTexture rather than loaded from a
                // path.
                var actionIcon = m_Person.GetActionIcon();
                // Set visible if there is something.
                if (!string.IsNullOrEmpty(actionIcon))
                {
                    m_ActionIconFrame.SetVisible(true);
                    m_ActionIcon.SetTexture(actionIcon);
                }
            }
        }
        else
        {
            for(int i = 0; i < m_Status.Count; ++i)
            {
                m_Status[i].SetVisible(false);
                m_Icons[i].SetVisible(false);
            }

            m_Name.SetVisible(false);
            m_Message.SetVisible(false);
            m_ActionIconFrame.SetVisible(false);
        }
    }

    public class RowData
    {
        public PeopleManager.Person m_Person;
        public string m_PeopleStatusMessage = string.Empty;
    }
}
