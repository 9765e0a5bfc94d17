/*
 * Keeps a slide-out menu tied to the building selected when it opens. On each focused frame it
 * closes once a popup shows, the selection changes or the building is being dragged, and then
 * starts the next menu, "HUD" by default.
 */
using UnityEngine;
using Jet;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerSlideOutMenu : MenuLayerHUDBase
{
	protected Building m_InstigatingBuilding;
	protected SVGEntity ho;

	protected float m_PopupShownTime;
	protected float m_PopupHiddenTime;
	/// <summary>
	/// Set on the first exit call so the swipe sound plays once per visit, even if base.ExitPage
	/// refuses and the exit is retried.
	/// </summary>
	private bool m_ExitSFX;
	protected bool m_PopupsModifyOpacity = true;


    public MenuLayerSlideOutMenu():base()
	{
	}

    public override bool Instance()
    {
        bool success = base.Instance();
        ho = GetSVGResource().Find("Root");
        return success;
	}

    public override void EnterPage()
    {
        base.EnterPage();
        AudioManager.Instance().PlaySFX("SFX_MenuSwipe", 1.0f, false);
        m_ExitSFX = false;
        m_PopupHiddenTime = 0.25f;
        // Captured once per entry, and Process compares later selections against it.
        m_InstigatingBuilding = GameWorld.GetInstance().GetSelectedBuilding();
	}


	public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
	{
		if( m_ExitSFX == false )
		{
			AudioManager.Instance().PlaySFX("SFX_MenuSwipe", 1.0f, false);
		}
		
		m_ExitSFX = true;
		if( base.ExitPage( action ) == false )
			return false;

		return true;
	}

    public override void Process()
    {
        base.Process();

        // Unfocused frames skip the close checks.
        if (HasFocus() == false)
            return;

        Building SelectedBuilding = GameWorld.GetInstance().GetSelectedBuilding();
        if (MenuRoot.Instance().IsPopupShown(null) == true || m_InstigatingBuilding == null
            || m_InstigatingBuilding != SelectedBuilding)
        {
            CloseMenu();
        }

        if (SelectedBuilding != null && SelectedBuilding.IsBeingDragged())
        {
            CloseMenu();
        }

    }
    protected void CloseMenu(string nextMenu = "HUD")
    {
        // Clears the selection only if it is still the instigating building, so a newly selected
        // one is kept.
        if (m_InstigatingBuilding == GameWorld.GetInstance().GetSelectedBuilding())
        {
            GameWorld.GetInstance().CancelCurrentSelection();
        }
        MenuRoot.Instance().StartMenu(nextMenu, false);
    }
}
