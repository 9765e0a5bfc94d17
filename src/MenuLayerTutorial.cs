/*
 * Tutorial HUD layer that shows its root element only while the external sub-animation player is
 * still running; on iPad-shaped screens the left and right alignment groups are scaled to 80%.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerTutorial : MenuLayerHUDBase
{
	private enum AnimPlayer
	{
		eExternal,
	}
	
	private SVGEntity m_Root;
	public override bool Instance()
	{
		bool Ret = base.Instance();
		m_Root = GetSVGResource().Find(@"Root");
		return Ret;
	}

	public override void EnterPage()
	{
		base.EnterPage();

		if(MenuRoot.Instance().IsIPadAspect())
		{
			GetSVGResource().Find(@"Left:Align").SetScale(0.8f);
			GetSVGResource().Find(@"Right:Align").SetScale(0.8f);
		}
	}
	
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action)) return false;
	
		return true;
	}

	public override void Process()
	{
		base.Process();
		if(!HasFocus()) return;
	
		m_Root.SetVisible(!GetSubAnimationPlayer((int)AnimPlayer.eExternal).Finished());
	}
	
	public Jet.SVG.SVGSubAnimationPlayer GetSubAnimationPlayer()
	{
		// Hides the root before handing out the player, so it stays hidden until Process sees the
		// player unfinished.
		m_Root.SetVisible(false);
		return GetSubAnimationPlayer((int)AnimPlayer.eExternal);
	}
}
