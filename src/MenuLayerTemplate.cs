/*
 * Bare menu layer in which each lifecycle override only calls the base class; Process also stops
 * at once when the layer lacks focus, leaving room for focused-only logic.
 */
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuLayerTemplate : MenuLayer
{
	public override bool Instance()
	{
		bool Ret = base.Instance();
		return Ret;
	}

	public override void EnterPage()
	{
		base.EnterPage();
	}
	
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action)) return false;
	
		return true;
	}
	
	public override bool Animate()
	{
		bool Ret = base.Animate();
		return Ret;
	}

	public override void Process()
	{
		base.Process();
		if(!HasFocus()) return;
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
