/*
 * A shelter building that registers itself as the single instance reachable through GetInstance,
 * with the most recently started one replacing any earlier one. From XP level 2 it offers a People
 * button, and when selected undamaged it opens the People tab of the camp status menu.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class SleepingShelter : Building
{

	public override void OnDestroy()
	{
		// An instance is cleared only if it is still the registered one, so destroying an older
		// duplicate leaves the newer registration in place.
		if (s_Instance == this)
			s_Instance = null;

		base.OnDestroy();
	}
	
	public override void Start()
	{
		if (s_Instance != null)
			Debug.LogWarning("There are multiple SleepingShelters, the most recent one will be used");
		
		s_Instance = this;

		// The label flag is set before base.Start runs.
		m_ShowLabel = true;

		base.Start();
	}
	
	// Handle context menu responses
    protected override void AddContextButtons(ref System.Collections.Generic.List<ContextButton> buttons)
	{
		base.AddContextButtons(ref buttons);

		if (Economy.Instance().XpLevelTruncated < 2)
			return;	// fail at first hurdle
		string parentMenu = MenuRoot.Instance().GetCurrentMenuName();
		// The People button is left out when the camp status menu is already open.
		if (parentMenu != "CampStatus")
			buttons.Add(new ContextButton("People", ContextButton.Icon.People, true));
	}
	
	public override void OnContextButton(ContextButton button)
	{
		base.OnContextButton(button);
		
        if (button.m_ID == "People")
        {
			MenuLayerHUDCampStatus.OpenMenu(MenuLayerHUDCampStatus.Tab.ePeople);
        }
	}

	protected override void ShowWhenSelected()
    {
		base.ShowWhenSelected();
		// ShowRepairMenu is called only when the building is damaged and not already being
		// repaired, and its success skips the camp status menu. The empty branch exists for that
		// short-circuit.
		if (GetHealthBarPercent() < 1.0f && !IsBeingRepaired() && ShowRepairMenu(false, string.Empty))
		{ // Can repair.
		}
		else if (IsNotBeingBuilt())
        {
	        if (MenuRoot.Instance().GetCurrentMenuName() != "CampStatus")
	        {
				MenuLayerHUDCampStatus.OpenMenu(MenuLayerHUDCampStatus.Tab.ePeople);
			}
		}
	}

    private static SleepingShelter s_Instance;
    public static SleepingShelter GetInstance()
    {
        return s_Instance;
    }
}
