/*
 * A camp sign whose name is saved and loaded and pushed to a child EdenSign component. A NameCamp
 * button opens a popup for renaming.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class VillageSign : Building
{
	public string Name
	{
		get
		{
			return m_Name;
		}
		set
		{
			m_Name = value;
			// The child sign is looked up lazily and cached. If none exists, only the stored name
			// changes.
			if (m_Sign == null)
				m_Sign = GetComponentInChildren<EdenSign>();
			
			if (m_Sign != null)
				m_Sign.m_DesiredText = m_Name;
		}
	}
	
	protected override void OnAssetsReloaded()
	{
		base.OnAssetsReloaded();
		
		// The cached sign is dropped, and the name is reassigned so the setter finds the reloaded
		// child and reapplies the text.
		m_Sign = null;
		Name = m_Name;
	}
	
	// Handle context menu responses
	protected override void AddContextButtons(ref List<ContextButton> buttons)
	{
		base.AddContextButtons(ref buttons);
		ContextButton name = new ContextButton("NameCamp", "SVG/PNG/HUDIconContext_Info_White.png");
		name.m_Title = "NameCamp";
		buttons.Add(name);
	}
	
	public override void OnContextButton(ContextButton button)
	{
		base.OnContextButton(button);
		if (button.m_ID == "NameCamp")
		{
			MenuLayerCampNamePopup.ShowPopup(this);
		}
	}
	
	protected override void Serialize(ref JObject data)
	{
		base.Serialize(ref data);
		data["CampName"] = Name;
	}
	
	public override void DeSerialize(JToken data)
	{
		// Null data returns before the base loader runs. A missing CampName keeps the default of
		// EDEN.
		if (data == null)
			return;
		
		base.DeSerialize(data);
		
		if (data["CampName"] != null)
			Name = (string) data["CampName"];
	}
	
	EdenSign m_Sign;
	string m_Name = "EDEN";
}
