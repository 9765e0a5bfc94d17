/*
 * When the tool shed is selected, the repair menu appears if it is damaged and not already being
 * repaired. Otherwise it opens the storehouse menu in tools mode.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

using Jet.SVG;

public class ToolShed : Building
{
	protected override void ShowWhenSelected()
	{
		base.ShowWhenSelected();
		
		if (GetHealthBarPercent() < 1.0f && !IsBeingRepaired() && ShowRepairMenu(false, "ToolShed"))
		{ // Can repair.
		}
		else
		{ // show tool shed
            MenuLayerHUDStoreHouse.SetMode(MenuLayerHUDStoreHouse.StorageDisplay.eTools);
			MenuRoot.Instance().StartMenu("ToolShed", true);
		}
	}
}
