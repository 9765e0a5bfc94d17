/*
 * Shows the resources the player lacks for a cost bundle, prices each shortfall in premium
 * currency, and lets the player pay premium, watch an advert instead, or close. The caller must
 * pass the costs and callbacks through SetData before the page is entered. EnterPage then calls
 * UpdateItems, which fills the item slots and totals the premium price. Process reacts to menu
 * events and earned advert rewards each frame, and PerformConversion spends the resources. Running
 * the conversion callback suppresses the cancel callback that ExitPage would otherwise fire, and
 * ExitPage clears the costs and callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet.Menus;
using Jet;
using Jet.SVG;

/////////////////////////////////// EXCHANGE RESOURCES POPUP ////////////////////////////////////
public class MenuLayerExchangePopup : MenuLayerMessageBox
{
	/// <summary>
	/// Process casts the shared MenuEvent integer to this enum, so these are the values the popup's
	/// buttons raise.
	/// </summary>
	private enum MenuAction
	{
		eExit = 10000,
		eExchange = 10001,
		eAdvert = 10002,
		eItem0 = 10010,
		eItem1 = 10011,
		eItem2 = 10012,
		eItem3 = 10013,
		eItem4 = 10014
	}
	SVGText m_Exchange;
	ResourceBundle m_Costs;
	/// <summary>
	/// Sum of the premium costs of every listed shortfall. UpdateItems recalculates it, and
	/// PerformConversion zeroes it for an advert-paid conversion.
	/// </summary>
	int m_TotalPremium;
	ResourceBundle.SpendResourcesDelegate m_OnConversion;
	ResourceBundle.SpendResourcesDelegate m_OnCancel;

	SVGEntity m_Items_Null;
	SVGEntity m_SpeedUpButton;
	SVGEntity m_AdvertButton;
	bool m_AdvertOptionEnabled = true;
	SVGText m_TotalCost;

	public class ExchangeResource
	{
		public SVGEntity m_Root;
		public SVGText m_Title;
		public SVGText m_Quantity;
		public SVGText m_Cost;
		public SVGImage m_Icon;
		public SVGImage m_CurrencyIcon;
		public SVGEntity m_SmallFrame;
		public SVGEntity m_LargeFrame;

		public bool m_IsEnabled;

		public ExchangeResource(SVGResource svgResource, string rootName)
		{
			m_Root = svgResource.Find(rootName);
			m_Title = svgResource.FindText(string.Format("{0}_Title", rootName));
			m_Quantity = svgResource.FindText(string.Format("{0}_Count", rootName));
			m_Cost = svgResource.FindText(string.Format("{0}_Cost", rootName));
			m_Icon = svgResource.FindImage(string.Format("{0}_Icon", rootName));
			m_CurrencyIcon = svgResource.FindImage(string.Format("{0}_PCIcon", rootName));

			m_SmallFrame = svgResource.Find(string.Format("{0}_SmallFrame", rootName));
			m_LargeFrame = svgResource.Find(string.Format("{0}_LargeFrame", rootName));
			
			m_Title.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
		}

		/// <summary>
		/// Disabling hides the slot's contents but keeps its frames on screen, dimmed from 0.4 to
		/// 0.2 opacity.
		/// </summary>
		public void SetEnabaled(bool enabled)
		{
			m_Title.SetVisible(enabled);
			m_Quantity.SetVisible(enabled);
			m_Icon.SetVisible(enabled);
			m_Cost.SetVisible(enabled);
			m_CurrencyIcon.SetVisible(enabled);
			m_SmallFrame.SetOpacity(enabled ? 0.4f : 0.2f);
			m_LargeFrame.SetOpacity(enabled ? 0.4f : 0.2f);
			m_IsEnabled = enabled;
		}

		public bool IsEnabaled()
		{
			return m_IsEnabled;
		}

		public void SetTitle(string text)
		{
			m_Title.SetTextTag(text);
		}

		/// <summary>
		/// Setting a quantity or a cost re-enables the slot, so UpdateItems only needs to disable
		/// slots up front.
		/// </summary>
		public void SetQuanitiy(int required)
		{
			m_Quantity.SetText(required.ToString());
			SetEnabaled(true);
		}

		public void SetPremiumCost(int cost)
		{
			m_Cost.SetText(cost.ToString());
			SetEnabaled(true);
		}

		public void SetIcon(string name)
		{
			Singleton<Economy>.Instance().SetResourceIcon(m_Icon, name);
		}
	}

	List<ExchangeResource> m_Items = new List<ExchangeResource>();

	/// <summary>
	/// Cleared when the conversion callback runs so that ExitPage does not also fire the cancel
	/// callback. EnterPage sets it again.
	/// </summary>
	bool m_AllowCancel = true;

	public override bool Instance()
	{
		bool res = base.Instance();

		m_Items.Add(new ExchangeResource(GetSVGResource(), "Item0"));
		m_Items.Add(new ExchangeResource(GetSVGResource(), "Item1"));
		m_Items.Add(new ExchangeResource(GetSVGResource(), "Item2"));
		m_Items.Add(new ExchangeResource(GetSVGResource(), "Item3"));
		m_Items.Add(new ExchangeResource(GetSVGResource(), "Item4"));

		m_TotalCost = GetSVGResource().FindText("Item6_Cost");

		m_Items_Null = GetSVGResource().Find("Items_Null");
		m_SpeedUpButton = GetSVGResource().Find("Exchange_Null");
		m_AdvertButton = GetSVGResource().Find("AdvertButton");

		m_Exchange = GetSVGResource().FindText("Exchange");
		SetAutoFontSize(m_Exchange, GetSVGResource().Find("Large_Lozenge_Button"));

		SVGText exchangeScale = GetSVGResource().FindText("Exchange_Copy");
		SetAutoFontSize(m_Exchange, GetSVGResource().Find("Large_Lozenge_Button_Copy"));

		SVGText infoText = GetSVGResource().FindText("ResourceExchange_Explanation");
		infoText.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
		return res;
	}

	/// <summary>
	/// Fits the text to the button's bounds scaled by boundsScale. For example, a 200x60 button
	/// with the default 0.85 gives a 170x51 text area.
	/// </summary>
	void SetAutoFontSize(SVGText textBox, SVGEntity button, float boundsScale = 0.85f)
	{
		Vector2 minBounds;
		Vector2 maxBounds;
		button.GetBounds(out minBounds, out maxBounds);
		Vector2 size = maxBounds - minBounds;
		size *= boundsScale;
		textBox.SetAutoFontSize(size);
		textBox.Touch();
	}

	/// <summary>
	/// Reads m_TotalPremium, so it must run after the deficits have been summed. With the advert
	/// option, the exchange button mirrors the advert button, so an advert button at x=120 puts the
	/// exchange button at x=-120. Without it, the exchange button is centred.
	/// </summary>
	void InitAdvertOption()
	{
		//Work our if adverts speedups are a thing
		m_AdvertOptionEnabled = Singleton<AdvertisingManager>.Instance().CanAdvertBeUsedToSpeedUp(m_TotalPremium);
		m_AdvertButton.SetVisible(m_AdvertOptionEnabled);

		//Layout the UI
		if (m_AdvertOptionEnabled)
		{
			m_SpeedUpButton.SetPositionX(-m_AdvertButton.GetPosition().x);
		}
		else
		{
			m_SpeedUpButton.SetPositionX(0.0f);
		}
	}

	public override void EnterPage()
	{
		// Discards rewards earned before the popup opened, so Process does not treat an earlier
		// advert as payment for this exchange.
		Singleton<AdvertisingManager>.Instance().ResetUnclaimedRewards();
		base.EnterPage();
		
		Jet.Debug.Assert(m_Costs != null, "Costs cannot be null. Did you call SetCost?");
		UpdateItems();

		m_AllowCancel = true;
		EventManager.Instance().TriggerEvent("opnmissm",null);
	}

	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if (!base.ExitPage(action))
		{
			return false;
		}

		// Fires on every exit that did not run the conversion callback, including the close button
		// and the bounce to the IAP store.
		if (m_AllowCancel && m_OnCancel != null)
		{
			m_OnCancel();
		}

		// After this, SetData must be called again before the next EnterPage, or the assert there
		// fails.
		m_Costs = null;
		m_OnConversion = null;
		m_OnCancel = null;

		return true;
	}

	public override bool Animate()
	{
		bool res = base.Animate();
		return res;
	}

	public override void Process()
	{
		base.Process();

		// Input and advert rewards are ignored while an advert is on screen. They are handled on a
		// later frame once the advert has closed.
		if (Singleton<AdvertisingManager>.Instance().IsShowingAdvert())
		{
			return;
		}

		//If an advert reward has been earned we take it first
		if (m_AdvertOptionEnabled && Singleton<AdvertisingManager>.Instance().GetNumUnclaimedRewards() > 0)
		{
			Singleton<AdvertisingManager>.Instance().ResetUnclaimedRewards();
			MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuActionExt.eEXPopupNull;
			PerformConversion(true);
			InvokeOnConversionCallback();
			MenuRoot.Instance().RemovePopup("MenuLayerExchangePopup");
		}
		else //Otherwise respond to the player clicks
		{
			MenuAction menuEvent = (MenuAction)MenuRoot.Instance().GetMenuVars().MenuEvent;

			switch (menuEvent)
			{
				case MenuAction.eExit:
				{	
					MenuRoot.Instance().RemovePopup("MenuLayerExchangePopup");
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuActionExt.eEXPopupNull;
				}
				break;

				case MenuAction.eExchange:
				{
					//Check player has enough coins, otherwise bounce to IAP
					if (m_TotalPremium <= Singleton<Economy>.Instance().Premium)
					{
						PerformConversion();
						InvokeOnConversionCallback();
					}
					else
					{
						MenuRoot.Instance().StartMenu("IAP", false);
					}

					MenuRoot.Instance().RemovePopup("MenuLayerExchangePopup");
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuActionExt.eEXPopupNull;
				}
				break;

				case MenuAction.eAdvert:
				{
					if (m_AdvertOptionEnabled)
					{
						// This only starts the advert. The reward is collected on a later frame by
						// the unclaimed-reward branch above.
						Singleton<AdvertisingManager>.Instance().AttemptToShowAdvert(true, 0);
					}
					MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuActionExt.eEXPopupNull;
				}
				break;

				default:
				{
					break;
				}
			}
		}
	}

	void InvokeOnConversionCallback()
	{
		if (m_OnConversion != null)
		{
			m_AllowCancel = false;
			m_OnConversion();
		}
	}

	/// <summary>
	/// Disables all five slots, then fills them in order: coins, people, then each resource in
	/// m_Costs.m_Resources. The button reads either the premium price or GoToStore, depending on
	/// whether the player can afford the total.
	/// </summary>
	public void UpdateItems()
	{
		m_TotalPremium = 0;

		for (int index = 0; index < m_Items.Count; ++index)
		{
			m_Items[index].SetEnabaled(false);
		}		

		int itemIndex = 0;
		CreateItemOnDeficitFixedRate("Coins", Singleton<Economy>.Instance().Coins,m_Costs.m_Coins, SettingsDatabase.Instance().GetFloatSetting("COIN_TO_PREMIUM"), ref itemIndex);
		CreateItemOnDeficitFixedRate("People", GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount(), m_Costs.m_People, SettingsDatabase.Instance().GetFloatSetting("PERSON_TO_PREMIUM"), ref itemIndex);

		foreach(var keyValue in m_Costs.m_Resources)
		{
			CreateItemOnDeficit(keyValue.Key, Singleton<Economy>.Instance().GetResourceAmount(keyValue.Key), keyValue.Value, ref itemIndex);
		}

		if (m_TotalPremium <= Singleton<Economy>.Instance().Premium)
		{
			m_Exchange.SetText(string.Format(DictionaryManager.Instance().GetDictionary().GetPhrase("ExchangeForPremium"), m_TotalPremium));
		}
		else
		{
			m_Exchange.SetTextTag("GoToStore");
		}

		InitAdvertOption();

		m_TotalCost.SetText(m_TotalPremium.ToString());
	}

	/// <summary>
	/// For example, a cost of 250 coins with 100 owned and a rate of 0.03 gives a deficit of 150
	/// and a cost of CeilToInt(4.5) = 5 premium. The cost is computed even when the deficit is not
	/// positive, but only a positive deficit fills a slot and adds to the total. Once all slots are
	/// full, further deficits are logged and left off the list and the total.
	/// </summary>
	void CreateItemOnDeficitFixedRate(string title, int owned, int required, float exchangeRate, ref int itemIndex)
	{
		int deficit = required - owned;
		int premiumCost = Mathf.CeilToInt(exchangeRate * deficit);

		if (deficit > 0)
		{
			if (itemIndex >= m_Items.Count)
			{
				Jet.Debug.LogError("Too many items to exchange, player will not be offered " + title);
				return;
			}

			m_Items[itemIndex].SetIcon(title);
			m_Items[itemIndex].SetTitle(title);
			m_Items[itemIndex].SetQuanitiy(deficit);
			m_Items[itemIndex].SetPremiumCost(premiumCost);

			++itemIndex;
			m_TotalPremium += premiumCost;
		}
	}

	/// <summary>
	/// Same as the fixed-rate version, except that Economy prices the deficit for this resource ID.
	/// </summary>
	void CreateItemOnDeficit(string itemID, int owned, int required, ref int itemIndex)
	{
		int deficit = required - owned;
		int premiumCost = Singleton<Economy>.Instance().GetPremiumCostForResource(itemID, deficit);

		if (deficit > 0)
		{
			if (itemIndex >= m_Items.Count)
			{
				Jet.Debug.LogError("Too many items to exchange, player will not be offered " + itemID);
				return;
			}

			m_Items[itemIndex].SetIcon(itemID);
			m_Items[itemIndex].SetTitle(itemID);
			m_Items[itemIndex].SetQuanitiy(deficit);
			m_Items[itemIndex].SetPremiumCost(premiumCost);

			++itemIndex;
			m_TotalPremium += premiumCost;
		}
	}

	/// <summary>
	/// Spends whatever the player owns of each cost, capped at the cost, plus m_TotalPremium
	/// premium for the rest. For example, 250 coins required with 100 owned spends 100 coins and
	/// the premium. The analytics event is recorded before an advert conversion zeroes the premium,
	/// so it logs the price that was waived.
	/// </summary>
	void PerformConversion(bool fromAdvert = false)
	{
		//Record Analytics
		AnalyticsEvent actionSkipped = new AnalyticsEvent("actionSkipped");
		actionSkipped.SetParameter("action", "ExchangePremium");
		actionSkipped.SetParameter("adWatched", fromAdvert);
		actionSkipped.SetParameter("premiumCurrencyCost", m_TotalPremium);
		actionSkipped.AddResources(m_Costs);

		Singleton<Analytics>.Instance().RecordEvent(actionSkipped);

		if (fromAdvert)
		{
			m_TotalPremium = 0;
		}

		ResourceBundle costs = new ResourceBundle();
		if (m_Costs != null)
		{
			costs.m_Coins = System.Math.Min(m_Costs.m_Coins, Singleton<Economy>.Instance().Coins);
			costs.m_People = System.Math.Min(m_Costs.m_People, GameWorld.GetInstance().GetPeopleManager().GetAvailablePeopleCount());
		}

		costs.m_Premium = m_TotalPremium;

		if (m_Costs != null && m_Costs.m_Resources != null)
		{
			foreach (var keyValue in m_Costs.m_Resources)
			{
				costs.m_Resources.Add(keyValue.Key, System.Math.Min(keyValue.Value, Singleton<Economy>.Instance().GetResourceAmount(keyValue.Key)));
			}
		}

		Singleton<Economy>.Instance().SpendResources(costs, OnSpend);
	}

	public void OnAward(ResourceBundle change)
	{
	}

	public void OnSpend()
	{
	}

	/// <summary>
	/// Must be called before the popup is entered. The costs are read by UpdateItems and
	/// PerformConversion.
	/// </summary>
	public void SetData(ResourceBundle costs, ResourceBundle.SpendResourcesDelegate onConversion, ResourceBundle.SpendResourcesDelegate onCancel)
	{
		m_Costs = costs;
		m_OnConversion = onConversion;
		m_OnCancel = onCancel;
	}

	public ResourceBundle GetCosts()
	{
		return m_Costs;
	}

	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
