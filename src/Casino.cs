/*
 * Casino building that grants one free low-value spin per game day when the player has none, and
 * opens the Casino menu from its context button or its harvest action. Every entry point is gated
 * on the player's truncated XP level reaching the CASINO_MIN_XP_LEVEL setting. The last processed
 * game day is saved, so a reload on the same day does not grant again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jet;
using Jet.SVG;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


public class Casino : Building
{
	int m_GameDayLastUpdate = -1; // forces an initial update spin
	
	protected override void AddContextButtons(ref List<ContextButton> buttons)
	{
		base.AddContextButtons(ref buttons);
		
		// Below the level requirement no casino button is added, though the base buttons remain.
		if (Jet.Singleton<Economy>.Instance().XpLevelTruncated < SettingsDatabase.Instance().GetIntSetting("CASINO_MIN_XP_LEVEL"))
		{
			return;
		}
		
		if (!IsInBuildOrUpgradeState())
		{
			buttons.Add(new ContextButton("PlaySpinner", ContextButton.Icon.Casino, true, false, false));
		}
	}
	
	public override void OnContextButton(ContextButton button)
	{
		// Below the level requirement this also skips base handling, so no button on the casino
		// responds.
		if (Jet.Singleton<Economy>.Instance().XpLevelTruncated < SettingsDatabase.Instance().GetIntSetting("CASINO_MIN_XP_LEVEL"))
		{
			return;
		}
		
		if (button.m_ID == "PlaySpinner")
		{
			MenuRoot.Instance().StartMenu("Casino", false);
			return;
		}
		
		base.OnContextButton(button);
	}

	public override void Start()
	{
		base.Start();
	}
	
	public override void Update()
	{
		base.Update();
		// Runs once per change of game day: with day 5 stored and day 6 current, a spin is granted
		// if the balance is zero or less, and 6 is stored.
		if (m_GameDayLastUpdate != PlayerProfile.Instance().GetGameDay())
		{
			m_GameDayLastUpdate = PlayerProfile.Instance().GetGameDay();
			
			// dirty the data to force a save
			SaveDataDirty();
			
			// no casino spin available, give one
			if (Jet.Singleton<Economy>.Instance().CasinoSpins <= 0)
			{
				Jet.Singleton<Economy>.Instance().CasinoSpins = 1;
				Jet.Singleton<Economy>.Instance().CasinoIsLowValueMode = true;
			}
		}
		
	}
	
	public override bool UseOffsetCameraWhenSelected()
	{
		return false;
	}

	protected override void Serialize(ref Newtonsoft.Json.Linq.JObject data)
	{
		base.Serialize (ref data);
		
		data["m_GameDayLastUpdate"] = m_GameDayLastUpdate;
	}
	
	public override void DeSerialize(Newtonsoft.Json.Linq.JToken data)
	{
		base.DeSerialize(data);
		
		// A save without this key keeps -1, so the first Update after loading treats the day as
		// new.
		if (data["m_GameDayLastUpdate"] != null)
		{
			m_GameDayLastUpdate = (int)data["m_GameDayLastUpdate"];
		}
	}
	
	public override bool HasHarvestAction()
	{
		if (Jet.Singleton<Economy>.Instance().XpLevelTruncated < SettingsDatabase.Instance().GetIntSetting("CASINO_MIN_XP_LEVEL"))
		{
			return false;
		}

		return base.HasHarvestAction() || (this.GetBuildState() == BuildState.eBuildState_Idle && Jet.Singleton<Economy>.Instance().CasinoSpins > 0);
	}
	
	public override void SetHarvestItem(MenuLayerHUDProgressIndicators.HarvestItem item)
	{
		// The base display wins while a base harvest is pending or the building is not idle;
		// otherwise the item shows the spin count.
		if (base.HasHarvestAction() || this.GetBuildState() != BuildState.eBuildState_Idle)
		{
			base.SetHarvestItem(item);
		}
		else if (Jet.Singleton<Economy>.Instance().CasinoSpins > 0)
		{
			item.SetIcon("SVG/PNG/CasinoIcon.png");
			item.m_Label.SetText(String.Empty);
			item.m_Number.SetText(Jet.Singleton<Economy>.Instance().CasinoSpins.ToString());
			item.m_Icon.SetPositionY(-41);
			item.RefreshBG();
		}
	}
	
	public override bool Harvest()
	{
		if (GetBuildState() != BuildState.eBuildState_Idle)
		{
			return base.Harvest();
		}
			
		// When idle the menu opens even with zero spins.
		MenuRoot.Instance().StartMenu("Casino", false);
		return true;
	}

}
