/// <summary>
/// Binds one crafting list slot to the recipe at its index and drives the card's per-frame update.
/// A static hint product id, shared by all slots, makes the card whose recipe produces that product
/// pulse.
/// </summary>
public class MenuOptionRecipeCard : Jet.Menus.MenuOption
{
    public static string s_HintMenuItemID = string.Empty;
    public static int m_HintAssignedTime = -1;

    private Jet.SVG.SVGEntity m_Root;

    private int m_Index = -1;

    public RecipeCard m_RecipeCard = new RecipeCard();

    public MenuOptionRecipeCard()
    {
    }

    public override void SetMenuData(Jet.Menus.MenuLayer layer, Jet.SVG.SVGResource svg, System.Xml.XmlElement element)
    {
        base.SetMenuData(layer, svg, element);
        var str = element.GetAttribute("name");
        var entity = m_SVGEntity.Find(m_SVGEntity, str, typeof(Jet.SVG.SVGEntity));
        m_Root = entity;
        m_RecipeCard.SetMenuData(m_Root);
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);
        m_Index = index;

        // Pulsing is cleared on every refresh, so a slot reused for another recipe, or past the
        // end of the list, stops pulsing. Only a slot whose product id equals the hint id turns it
        // back on.
        m_RecipeCard.SetPulsing(false);
        var recipes = MenuLayerHUDCrafting.GetRecipes();
        if(index < recipes.Count)
        {
            m_RecipeCard.SetRecipe(recipes[index]);
            if(!string.IsNullOrEmpty(s_HintMenuItemID))
            {
                m_RecipeCard.SetPulsing(s_HintMenuItemID == recipes[index].m_ProductId);
            }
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

        m_RecipeCard.Process();
    }
}
