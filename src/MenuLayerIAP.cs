/*
 * Shows a store page of purchasable bundles, binding each "IAP<n>" group in the SVG layout to one
 * product from the IAP database in product-id order. Instance builds the item list once and
 * registers for the "iapy" purchase event. EnterPage fills the items from live store data, or with
 * IAP disabled from database data behind a timed "connecting" popup, then queues staggered
 * scale-pop animations. Process reads the shared menu event each frame and starts a real purchase,
 * a simulated confirmation, or a description popup, clearing the event after each handled case. A
 * successful purchase sets a close flag that Process acts on only once pending premium particles
 * are gone.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Purchasing;
using UnityEngine;
using Jet.SVG;
using Jet.Menus;
using Jet;
using System.Globalization;

// Menu for purchasing IAP bundles.
public class MenuLayerIAP : MenuLayerYZMenu
{
	// One IAP list item.
	private class IAPItem
	{
		/// <summary>
		/// Handles to the SVG children of one item group, filled by Instance; SetProductData
		/// dereferences them without null checks, so each named child has to exist in every group.
		/// </summary>
		public SVGEntity	m_Root;
		public SVGImage		m_Icon;
		public SVGImage		m_PremiumIcon;
		public SVGText		m_Title;
		public SVGText		m_Price;
		public SVGText		m_Qty;
		public SVGEntity	m_QtyFrame;
		public SVGEntity    m_Badge;
		public SVGText      m_BadgeText;
		public SVGEntity	m_Sunshine;
		public SVGText		m_SunshineTime;

        public SVGEntity    m_SaleNull;
        public SVGText      m_SaleText;
        /// <summary>
        /// Bonus percent from the current offers for this item's product, 0 when there is none;
        /// Process passes it to SetExtraIAPPercentFree when the item is bought.
        /// </summary>
        public int          m_BonusOfferPercent;
        public SVGImage     m_IAP_DealStamp;

		/// <summary>
		/// Null means the slot is hidden and its buy and blurb actions are ignored by Process.
		/// </summary>
		private IAPProductData m_Product;
		/// <summary>
		/// Created on the first non-null product and kept, so later refreshes of the same item do
		/// not add more particle systems.
		/// </summary>
		private SVGParticleSystem m_Particles;

		/// <summary>
		/// Null hides the whole item. Otherwise it fills icon, title, price and quantity, and for
		/// products with a premium reward shows either an offer bonus badge, when the economy has
		/// current offers, or a saving stamp measured against the product named by m_ShowSavingVS.
		/// </summary>
		public void SetProductData( IAPProductData product )
		{
			m_Product = product;
			if(product != null)
			{
				m_Root.SetVisible(true);

				m_Icon.SetTextureFromPath("SVG/PNG/IAP_Icons/"+product.m_Icon);
				m_Title.SetText(product.GetTitle());
				m_Price.SetText(product.GetPrice());
				m_Qty.SetText(product.m_PremiumReward.ToString());
                
                if (!string.IsNullOrEmpty(product.m_BadgePhrase))
                {
                    m_Badge.SetVisible(true);
                    m_BadgeText.SetTextTag(product.m_BadgePhrase);
                }
                else
                {
                    m_Badge.SetVisible(false);
                }

                m_Sunshine.SetVisible(false);

                // Items with no premium reward hide quantity, frame and premium icon, and skip the
                // sale and saving logic below.
                bool haveQty = product.m_PremiumReward > 0;
                m_Qty.SetVisible(haveQty);
                m_QtyFrame.SetVisible(haveQty);
				m_PremiumIcon.SetVisible(haveQty);

				if(m_Particles == null)
				{
					m_Particles = new SVGParticleSystem();
					m_Root.AddChild(m_Particles);
					m_Particles.SetPosition(Vector4.zero);
					m_Particles.LoadSystem( "2DVFX/IAPStoreParticles" );	
					m_Particles.Trigger();
				}

                // Reset before recomputing so a refresh never keeps a bonus or badge left over
                // from the previous product in this slot.
                m_BonusOfferPercent = 0;
                m_SaleNull.SetVisible(false);



                if (haveQty)
                {
                    // Whenever offer data exists, the saving comparison is skipped entirely, even
                    // if this product has no bonus entry; the badge then stays hidden.
                    OffersDatabase.OfferData offerData = Jet.Singleton<Economy>.Instance().GetCurrentOffers();
                    if (offerData != null)
                    {
                        if (offerData != null && offerData.m_BonusPercentages.ContainsKey(product.m_ProductId))
                        {
                            m_BonusOfferPercent = offerData.m_BonusPercentages[product.m_ProductId];
                        }

                        m_SaleNull.SetVisible(m_BonusOfferPercent > 0);
                        if (m_BonusOfferPercent > 0)
                        {
                            // The phrase is a format string whose {0} receives the bonus percent.
                            string saleText = DictionaryManager.GetPhraseFromDefultDictionary("IAPSaleBadge");
                            m_SaleText.SetText(string.Format(saleText, m_BonusOfferPercent));
                            m_IAP_DealStamp.SetTexture("SVG/PNG/IAP_DealStamp.png");
                        }
                    }
                    else if( ! string.IsNullOrEmpty( product.m_ShowSavingVS ) )
                    {
                        // Example: this product "$4.99" for 500, comparison "$0.99" for 80. Per
                        // unit 0.00998 vs 0.012375, so the comparison is dearer; adjusted =
                        // 0.012375*500 = 6.1875, change = 1 - 4.99/6.1875 ≈ 0.1935,
                        // CeilToInt(19.35) = 20 percent.
                        IAPProductData productCalc = IAPDatabase.Instance().GetProductData(product.m_ShowSavingVS);
                        if (productCalc != null)
                        {
                            int percentSaving = 0;
                            float price = PriceToFloat(product.GetPrice());
                            float priceCalcTo = PriceToFloat(productCalc.GetPrice());
                            float bucks = price / product.m_PremiumReward;
                            float bucksCalcTo = priceCalcTo / productCalc.m_PremiumReward;
                            // When the comparison product is cheaper per unit the saving is 0, and
                            // the stamp is hidden below.
                            if( bucksCalcTo < bucks )
                            {
                                percentSaving = 0;
                            }
                            else
                            {
                                float priceCalcToAdjusted = bucksCalcTo * product.m_PremiumReward;
                                float percentChange = 1.0f - (price/priceCalcToAdjusted );
                                percentSaving = Mathf.CeilToInt( percentChange * 100.0f );
                            }

                            string phrase = DictionaryManager.GetPhraseFromDefultDictionary("IAPSaving");
                            m_SaleText.SetText(string.Format(phrase, percentSaving));
                            // Text and stamp texture are set in any case, but the sale group is
                            // only visible for a positive saving.
                            m_SaleNull.SetVisible(percentSaving > 0);
                            m_IAP_DealStamp.SetTexture("SVG/PNG/IAP_SavingStamp.png");
                        }
                    }
                }
			}
			else
			{
				m_Root.SetVisible(false);
			}
		}


        /// <summary>
        /// Keeps only digits and '.', then parses with the invariant culture, e.g. "$1,299.99"
        /// becomes "1299.99" and 1299.99; input that still fails to parse gives 0.
        /// </summary>
        public static float PriceToFloat( string input )
        {
            string onlyDigits = ToDigitsOnly(input);

            float output = 0.0f;
            float.TryParse(onlyDigits, NumberStyles.Float, CultureInfo.InvariantCulture, out output);

            return output;
        }

        /// <summary>
        /// Accesses input.Length, so input must not be null. Builds the result by string
        /// concatenation, one character at a time.
        /// </summary>
        public static string ToDigitsOnly( string input )
        {
            string output = string.Empty;
            for (int i = 0; i < input.Length; i++)
            {
                if (char.IsDigit(input[i]) || input[i] == '.')
                {
                    output += input[i];
                }
            }
            return output;
        }

		public bool HasValidProduct()
		{
			return m_Product != null;
		}

		public IAPProductData Product
		{
			get { return m_Product; }
		}
	}

	/// <summary>
	/// One entry per "IAP&lt;n&gt;" group in index order; index i matches the eIap&lt;i&gt; and
	/// eIap&lt;i&gt;Blurb actions and the i-th product id.
	/// </summary>
	private List<IAPItem> m_Items = new List<IAPItem>();

	/// <summary>
	/// Countdown in seconds for the simulated connecting popup, decreased each frame by
	/// FetchDataUpdate.
	/// </summary>
	private float m_FakeIAPTimer = 0f;

	/// <summary>
	/// Product picked by the last buy or blurb action; ConfirmPurchase awards this one, so it must
	/// be set before the confirm popup is answered.
	/// </summary>
	private IAPProductData m_Product = null;

	private bool m_ShouldClose			= false;
	/// <summary>
	/// Static, so shared by every instance of this menu; while true, EnterPage skips copying store
	/// products into the database.
	/// </summary>
	static private bool m_HaveCachedData = false;

	//parameter form ui
	public static Vector2 s_LastPressedButtonLocation  = Vector2.zero;

	// Initialize the menu.
	override public bool Instance()
	{
		// Let base initialize.
		bool success = base.Instance ();

		// Go through the SVG definition looking for IAP bundle entries.
		for(int i=0; true; ++i)
		{
			// The search stops at the first missing index, so groups must be numbered contiguously
			// from IAP0; a gap drops every later group.
			SVGEntity item = this.GetSVGResource().Find( "IAP"+i );
			if(item == null)
			{
				break;
			}

			IAPItem newItem = new IAPItem();

			newItem.m_Root = item;
			newItem.m_Icon = item.Find( item, "IAP_Icon", typeof(SVGImage) ) as SVGImage;
			newItem.m_PremiumIcon = item.Find( item, "IAP_Icon_Copy", typeof(SVGImage)) as SVGImage;
            newItem.m_SaleNull = item.Find(item, "IAP_SALE", typeof(SVGEntity));
            newItem.m_SaleText = item.Find(item, "IAPSaleBadge", typeof(SVGText)) as SVGText;
            newItem.m_IAP_DealStamp = item.Find(item, "IAP_DealStamp", typeof(SVGImage)) as SVGImage;
			newItem.m_Title = item.Find( item, "IAP_Title", typeof(SVGText) ) as SVGText;
			newItem.m_Price = item.Find( item, "IAP_Price", typeof(SVGText) ) as SVGText;
			newItem.m_Qty = item.Find( item, "IAP_Qty", typeof(SVGText) ) as SVGText;
			newItem.m_QtyFrame = item.Find(item, "HUD_MedMeterFrame", typeof(SVGEntity));
		    newItem.m_Badge = item.Find(item, "IAP_Badge", typeof(SVGEntity));
			newItem.m_BadgeText = item.Find( item, "IAP_BadgeText", typeof(SVGText) ) as SVGText; 
            newItem.m_BadgeText.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);

			newItem.m_Sunshine = item.Find( item, "IAP_Sunshine", typeof(SVGEntity) );
			newItem.m_SunshineTime = item.Find( item, "IAP_SunshineTime", typeof(SVGText) ) as SVGText;

			// Items start hidden until RefreshItems assigns products.
			newItem.SetProductData( null );

			SVGEntity blurb = item.Find( item, "IAP_Blurb", typeof(SVGEntity) );
			// Only the first item's blurb is shown.
			blurb.SetVisible( i == 0 );

			m_Items.Add( newItem );
		}

		// The "iapy" event routes to OnPurchaseSuccess, which only sets the close flag.
		EventManager.Instance().RegisterForEvent( OnPurchaseSuccess , "iapy");
		return success;
	}

	// Called just before this menu is displayed.
	override public void EnterPage()
	{
		// Set false only on the store-unavailable path, which then clears the in and out
		// animations.
		bool showIAPSplash = true;
		Singleton<AdvertisingManager>.Instance().PollOfferWallRewards(false);

		// With IAP disabled the items come from the database alone; the connecting popup appears
		// only while the first item still has no product, so later visits open directly.
		if(GameConfig.IAP_ENABLED == false)
		{
			// NOT ENABLED
			if(!m_Items[0].HasValidProduct())
			{
				// show connecting popup for first item (used to reveal the items)
				m_PopupHiddenTime = 0.0f;
				m_PopupShownTime = 0.25f;
				m_PopupsModifyOpacity = false;
				m_Root.SetOpacity(0f);

				// Shown in the popup with two decimals, e.g. "Connecting to store... 0.75";
				// FetchDataUpdate closes the popup once it reaches zero or below.
				m_FakeIAPTimer = 0.75f;
				MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
				popup.m_Message = "Connecting to store... " + string.Format("{0:0.00}", m_FakeIAPTimer);
				popup.m_UpdateCallback = FetchDataUpdate;
				
				popup.AddOption("Cancel", FetchDataCancel, "SVG/PNG/Lozenge_Button.png");
				MenuLayerGenericPopup.QueuePopup(popup);
			}

			// load simulated items
			RefreshItems();
		}
		else
		{

			if(IAPManager.Instance().IsInitialized())
			{
				if(!m_HaveCachedData)
				{
					// load data from store initialization - needed to get currency type for behaviors
					ReadOnlyCollection<string> ids = IAPDatabase.Instance().GetProductIds();
					for(int i=0; i<ids.Count; ++i)
					{
						// Attaches the store Product to the matching database entry; ids missing
						// on either side are skipped.
						IAPProductData productData = IAPDatabase.Instance().GetProductData(ids[i]);
						Product product = IAPManager.Instance().GetProductById(ids[i]);
				
						if(productData != null && product != null)
						{
							productData.m_Product = product;
						}
					}
				}
				
				// load iap live data from IAPManager
				RefreshItems();
			}
			else
			{
				// show error popup
				MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
				popup.m_Title = "ServiceUnavailable_Title";
				popup.m_Message = "StoreUnavailable";
				popup.AddOption("OK", OnStoreUnavailable, "SVG/PNG/Lozenge_Button.png");
				MenuLayerGenericPopup.QueuePopup(popup);
				
				// do not show splash
				showIAPSplash = false;
			}
		}

		if(showIAPSplash)
		{
			SetInAnimation("In");
			SetOutAnimation("Out");
		}
		else
		{
			SetInAnimation(string.Empty);
			SetOutAnimation(string.Empty);
		}

		m_ShouldClose		= false;

		base.EnterPage();
		IAPManager.Instance().GenerateIAPCrate(true);

		// Cleared first so re-entering the page does not stack entries from an earlier visit.
		ClearScalePopEntryQueue();

		// With six items, items pop at 0.1, 0.15 … 0.35 s; the time then becomes 0.5, and sale
		// groups pop in reverse order: the last item at 0.5, the next at 0.575, and so on.
		float scalePopTime = 0.1f;
		for( int i=0; i<m_Items.Count; ++i )
		{
			QueueScalePopEntry( m_Items[i].m_Root, Vector2.zero,  m_Items[i].m_Root.GetScale(), scalePopTime, false, 0.3f );
			scalePopTime += 0.05f;
		}
        scalePopTime += 0.1f;
		for (int i = m_Items.Count - 1; i >= 0; i--)
		{
			QueueScalePopEntry(m_Items[i].m_SaleNull, Vector2.zero, new Vector2(1.0f, 1.0f), scalePopTime, false, 0.3f);
            scalePopTime += 0.075f;
		}
		
	}
	
	override protected bool ScalePopBlocked()
	{
		return MenuRoot.Instance().IsPopupShown(null);
	}

	/// <summary>
	/// Refuses to exit while premium particles are pending, even after the base class agreed.
	/// </summary>
	override public bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		if(!base.ExitPage(action))
		{
			return false;
		}

		if( (MenuLayerParticles.GetInstance() != null) && (MenuLayerParticles.GetInstance().GetPendingPremium() > 0) )
		{
			// don't close menu until all particles are gone
			return false;
		}
		
		return true;
	}

	// Called once per frame.
	override public void Process()
	{
		// Ensure base updates.
		base.Process ();
	
		// Nothing below runs without focus, including a pending close.
		if(!HasFocus())
		{
			return;
		}

		// Waits for premium particles before switching to the HUD.
		if(m_ShouldClose)
		{
			if( (MenuLayerParticles.GetInstance() != null) && (MenuLayerParticles.GetInstance().GetPendingPremium() > 0) )
			{
				// don't close menu until all particles are gone
				return;
			}

			MenuRoot.Instance().StartMenu( "HUD", false );
			return;
		}

		// Check for button presses.
		int MenuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		// The event value is shared through MenuVars; each handled case resets it to 0, while
		// values not matched here are left in place.
		if (MenuEvent != 0)
		{
			switch ((MenuAction)MenuEvent)
			{
				case MenuAction.eExit:
				{
					MenuRoot.Instance().StartMenu( "HUD", false );
					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				}

				case MenuAction.eIap0:
				case MenuAction.eIap1:
				case MenuAction.eIap2:
				case MenuAction.eIap3:
				case MenuAction.eIap4:
				case MenuAction.eIap5:
				{
					// e.g. 1112 - 1110 = 2. The index is used without a bounds check, so every
					// action id in use needs a matching item.
					int itemIdx = MenuEvent - (int) MenuAction.eIap0;
					if(m_Items[itemIdx].HasValidProduct())
					{
						//for purchase anim position. 
						s_LastPressedButtonLocation = m_Items[itemIdx].m_Root.GetWorldPosition();

						// Records the bonus percent before the purchase starts, on both the real
						// and the simulated path.
						Singleton<Economy>.Instance().SetExtraIAPPercentFree( m_Items[itemIdx].Product.m_ProductId, m_Items[itemIdx].m_BonusOfferPercent );

						if(GameConfig.IAP_ENABLED)
						{
							IAPManager.Instance().PurchaseById( m_Items[itemIdx].Product.m_ProductId );
						}
						else
						{
							// fake iap confirm
							m_Product = m_Items[itemIdx].Product;
							string title = m_Product.GetTitle();

							// show purchase confirmation
							MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
							popup.m_Title = "Confirm Purchase";
							popup.m_Message = string.Format("Buy {0} for {1}?", title, m_Product.GetPrice() );
							
							popup.AddOption("Cancel", null, "SVG/PNG/Lozenge_Button.png");
							// ConfirmPurchase reads m_Product, set just above.
							popup.AddOption("Confirm", ConfirmPurchase, "SVG/PNG/Lozenge_Button.png");
							MenuLayerGenericPopup.QueuePopup(popup);
						}
					}

					MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
					break;
				}
				
				case MenuAction.eIap0Blurb:
				case MenuAction.eIap1Blurb:
				case MenuAction.eIap2Blurb:
				case MenuAction.eIap3Blurb:
				case MenuAction.eIap4Blurb:
				case MenuAction.eIap5Blurb:
			{
				// e.g. 1123 - 1120 = 3.
				int itemIdx = MenuEvent - (int) MenuAction.eIap0Blurb;
				if(m_Items[itemIdx].HasValidProduct())
				{
					m_Product = m_Items[itemIdx].Product;
					
					// show item blurb
					MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
					popup.m_TitleFontSize = 65;
					popup.m_Title = m_Product.GetTitle();
					popup.m_Message = m_Product.GetDescription();
					popup.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
					MenuLayerGenericPopup.QueuePopup(popup);
				}

				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				break;
			}
			}
		}
	}
	
	// CALLBACK FOR FETCHING DATA FOR FIRST TIME
	private void FetchDataUpdate( MenuLayerGenericPopup.PopupData data )
	{
		// Runs each frame as the popup's update callback; setting m_ForceClosed closes the popup
		// after the items are refreshed.
		m_FakeIAPTimer -= Time.deltaTime;
		if( m_FakeIAPTimer <= 0.0f )
		{
			RefreshItems();
			data.m_ForceClosed = true;
		}
		
		data.m_Message = "Connecting to store... " + string.Format("{0:0.00}", m_FakeIAPTimer);
	}
	
	// CALLBACK FOR FETCHING DATA CANCEL BUTTON
	private void FetchDataCancel( MenuLayerGenericPopup.PopupData data )
	{
		MenuRoot.Instance().StartMenu( "HUD", false );
	}

	/// <summary>
	/// Awards the chosen product directly, then shows a popup whose OK goes to OnPurchaseSuccess,
	/// the same close path the real "iapy" event takes.
	/// </summary>
	private void ConfirmPurchase(MenuLayerGenericPopup.PopupData data)
	{
	 	Singleton<Economy>.Instance().AwardPurchase(m_Product);

		// show confirm
		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		popup.m_Message = "Congratulations, Purchase Confirmed!";
		popup.AddOption("OK", OnPurchaseSuccess, "SVG/PNG/Lozenge_Button.png");
		MenuLayerGenericPopup.QueuePopup(popup);
	}

	/// <summary>
	/// The argument is ignored, which lets this serve both as event handler and as popup callback.
	/// </summary>
	private void OnPurchaseSuccess(object data)
	{
		m_ShouldClose = true;
	}

	private void OnStoreUnavailable( MenuLayerGenericPopup.PopupData data )
	{
		MenuRoot.Instance().StartMenu( "HUD", false );
	}

	// Actions.
	private enum MenuAction
	{
		/// <summary>
		/// Compared against MenuVars.MenuEvent; the eIapN and eIapNBlurb values run consecutively
		/// from their bases so Process can subtract the base to get an item index.
		/// </summary>
		eExit = 1101,  // triggered when back button pressed

		eIap0 = 1110, // purchase button 1
		eIap1,
		eIap2,
		eIap3,
		eIap4,
		eIap5,

		eIap0Blurb = 1120, // touching name, icon, or quantity 1
		eIap1Blurb,
		eIap2Blurb,
		eIap3Blurb,
		eIap4Blurb,
		eIap5Blurb,
	}

	/// <summary>
	/// Pairs item i with the i-th product id; items past the id count get null and are hidden, and
	/// ids past the item count are not shown. Afterwards restores popup opacity handling, which the
	/// simulated path turned off.
	/// </summary>
	void RefreshItems()
	{
		ReadOnlyCollection<string> ids = IAPDatabase.Instance().GetProductIds();
		for(int i=0; i<m_Items.Count; ++i)
		{
			if(i < ids.Count)
			{
				m_Items[i].SetProductData( IAPDatabase.Instance().GetProductData( ids[i] ) );
			}
			else
			{
				m_Items[i].SetProductData( null );
			}
		}
		
		m_PopupsModifyOpacity = true;
	}
}
