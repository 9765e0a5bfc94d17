/// <summary>
/// Positions and animates one quest card on the quest board. Refresh takes the board's sorted entry
/// at this row's index and fills the card. Process runs every update to show or hide the card,
/// slide and fade it by the entry's removal ratio, and tick its timer.
/// </summary>
public class MenuOptionQuestCard : Jet.Menus.MenuOption
{
    public class Data
    {
        public QuestType m_QuestData;
        public bool m_ToBeRemoved;
        public float m_YOffsetRatio;
        public float m_YOffset;
        /// <summary>
        /// Starts at 1, which Process draws fully off-screen and fully transparent.
        /// </summary>
        public float m_RemovalRatio = 1;
    }

    private const float c_DefultPosX = 684.6f;
    private const float c_OffScreenPoxX = 2082f;

    private float m_DefaultYPos;
    private Data m_Data;
    private QuestCard m_Card = new QuestCard();

    public MenuOptionQuestCard()
    {
    }

    public override void SetMenuData(Jet.Menus.MenuLayer layer, Jet.SVG.SVGResource svg, System.Xml.XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        var str = element.GetAttribute("name");
        var entity = m_SVGEntity.Find(m_SVGEntity, str, typeof(Jet.SVG.SVGEntity));
        // The card's starting Y is kept so that Process can add the entry's Y offset to it.
        m_DefaultYPos = entity.GetPosition().y;
        m_Card.SetMenuData(entity);
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);
        m_Data = null;
        var sortedQuests = MenuLayerHUDQuestBoard.GetSortedQuests();
        if(index < sortedQuests.Count)
        {
            m_Data = sortedQuests[index];
            m_Card.SetQuest(m_Data.m_QuestData);
        }
    }

    public override void Process()
    {
        base.Process();
        m_Card.m_Root.SetVisible(m_Data != null);
        if(!GameCheats.SHOW_ALL_QUESTS_AT_BOARD && m_Data != null)
        {
            // Example: ratio 0 gives X 684.6 and opacity 1; ratio 0.5 gives X 1383.3 and opacity
            // 0.5; ratio 1 gives X 2082 and opacity 0.
            m_Card.m_Root.SetPositionX(UnityEngine.Mathf.Lerp(c_DefultPosX, c_OffScreenPoxX, m_Data.m_RemovalRatio));
            m_Card.m_Root.SetOpacity(1-m_Data.m_RemovalRatio);
            m_Card.m_Root.SetPositionY(m_Data.m_YOffset + m_DefaultYPos );
        }

        m_Card.UpdateTimer();
    }
}
