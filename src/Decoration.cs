/*
 * Decorative building whose only extra action is a sell button, shown outside build and upgrade
 * states, that asks for confirmation through a generic popup before calling SellBuilding.
 */
using System.Collections.Generic;
using UnityEngine;
using Jet;
using Jet.SVG;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Decoration : Building
{
	public override bool UseOffsetCameraWhenSelected()
	{
		return false;
	}
	
	protected override void AddContextButtons(ref List<ContextButton> buttons)
	{
		base.AddContextButtons(ref buttons);
		
		if (!IsInBuildOrUpgradeState())
		{	
			buttons.Add(new ContextButton("SellDecor", ContextButton.Icon.Sell, true, false, false));
		}
	}
	
	public override void OnContextButton(ContextButton button)
	{
		// The sell button is handled here alone; every other button goes to the base.
		if (button.m_ID == "SellDecor")
		{
			ConfirmSale();
		}
	else
		{
			base.OnContextButton(button);
		}
	}
	
	public override Vector3 GetPlotMarkerLocalOffset()
	{
		// Lifts the plot marker 0.002 units above the building's origin.
		return new Vector3(0, 0.002f, 0);
	}
	
	private void ConfirmSale()
	{
		MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
		
		data.m_Title = "SellDecorPopupTitle";
		data.m_Message = "SellDecorPopupMsg";
		data.AddOption("Yes", new MenuLayerGenericPopup.PopupData.GenericPopupCallback(OnConfirmSale), "SVG/PNG/Lozenge_Button.png");
		// The No option has no callback, so declining just closes the popup.
		data.AddOption("No", null, "SVG/PNG/Lozenge_Button.png");
			
		MenuLayerGenericPopup.QueuePopup(data);
	}

	private void OnConfirmSale(MenuLayerGenericPopup.PopupData data)
	{
		SellBuilding();
	}
	
	public override bool ShouldReOpenBuildMenuOnPurchase()
	{
		return true;
	}
}
