/// <summary>
/// Binds one inbox list slot to the message at its index. Setup hands the option's SVG entity to an
/// InboxCard, and each refresh passes the matching message when that index exists.
/// </summary>
public class MenuOptionInboxCard: Jet.Menus.MenuOption
{
    private InboxCard m_Item = new InboxCard();

    public MenuOptionInboxCard()
    {
    }

    public override void SetMenuData(Jet.Menus.MenuLayer layer, Jet.SVG.SVGResource svg, System.Xml.XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        m_Item.SetMenuData(m_SVGEntity);
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);
        var dataIgnoringFilter = MenuLayerHUDInbox.GetMessages();
        if (index < dataIgnoringFilter.Count)
        {
            m_Item.SetMessageData(dataIgnoringFilter[index]);
        }
    }
}
