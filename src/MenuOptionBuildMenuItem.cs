/*
 * Each instance drives one build-menu slot. SetMenuData looks up its SVG child elements once.
 * After that, Refresh redraws the slot from a slot index or a building database ID.
 * Refresh(String) loads the building render, the built count, cost, build time and description. It
 * then chooses a display state from the tech tree's upgrade availability. Two static fields,
 * shared by all slots, decide whether this slot pulses: a hint ID and a pulse ID list. Process
 * animates that pulse every frame on either the upgrade button or the item image. The alert badge
 * is updated both by Refresh and by the REFRESH_CAN_BUILD event.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Jet;
using Jet.SVG;
using Jet.Menus;

public class MenuOptionBuildMenuItem : Jet.Menus.MenuOption
{
	// Constants
	const float SELECTED_SCALE					= 0.6f;
	const float DESELECTED_SCALE				= 0.5f;
	
	/// <summary>
	/// Shared by every slot; a slot whose ID is in this list pulses, but only while
	/// s_HintMenuItemID is empty.
	/// </summary>
	public static List<String> s_PulseItemIDs 	= new List<String>();
	
	/// <summary>
	/// When non-empty this overrides s_PulseItemIDs, so only the slot showing exactly this ID
	/// pulses.
	/// </summary>
	public static String s_HintMenuItemID = String.Empty;
	/// <summary>
	/// Ratio change per second of pulse; at 0.75 one swing from 0 to 1 takes about 1.33 seconds. It
	/// also seeds m_PulseMax before SetPulsing first overwrites it.
	/// </summary>
	const float m_PulseScalePerSec				= 0.75f;
	
	// Members
	public SVGEntity	m_Root;
	public SVGImage		m_Image;
	public SVGText		m_Label;
	public SVGText		m_Count;
	
	public SVGText		m_Description;
	public SVGText		m_UpgradeAtText;
	public SVGText		m_UnlockAtText;
	SVGEntity 			m_SlotOpacityNull;
	public SVGEntity	m_CoinsDisplay;
	public SVGEntity	m_TimeDisplay;
	public SVGText		m_Coins;
	public SVGText		m_Time;
	public SVGText		m_DateRestrictionText;
	
	public SVGEntity	m_UpgradeButton;
	public SVGImage 	m_UpgradeButtonBG;
	public SVGText		m_UpgradeText;
	public SVGEntity	m_PadlockIcon;
	public SVGEntity	m_AlertIcon;
	public SVGText		m_AlertNumber;
	SVGImage			m_HUD_Icon_Currency;
	/// <summary>
	/// Set true by every locked state and also by SetUpgradeAvailable; only SetCanBeBuilt clears
	/// it.
	/// </summary>
	public bool 		m_IsLocked = false;
	
	/// <summary>
	/// Holds the last ID given to Refresh(String), even an empty one, so RefreshCanBuild can
	/// re-query the badge count later.
	/// </summary>
	public String		m_CurrentObjectID = String.Empty;
	private bool 		m_IsPulsingImage = false;
	/// <summary>
	/// Position in the pulse cycle, kept within 0 to 1 by Process.
	/// </summary>
	private float 		m_PulseRatio = 0.0f;
	private float 		m_PulseDirection = 1.0f;
	private float 		m_PulseMax = m_PulseScalePerSec;
	private float 		m_PulseMin = 0.65f;
	
	/// <summary>
	/// Elements under the name given by the element's name attribute are searched within that root;
	/// the rest are found by name anywhere in m_SVGEntity. These lookups must run before any
	/// Refresh, which uses the fields directly.
	/// </summary>
	public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element )
	{
		base.SetMenuData(layer, svg, element);
		
		string name = element.GetAttribute("name");
		
		SVGEntity root 		= m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));
		m_Root 				= root;
		m_Image 			= m_SVGEntity.Find(root, "ItemImage", typeof(SVGImage)) as SVGImage;
		m_Label 			= m_SVGEntity.Find(root, "ItemName", typeof(SVGText)) as SVGText;
		m_Count 			= m_SVGEntity.Find(root, "ItemCount", typeof(SVGText)) as SVGText;
		
		m_Description		= m_SVGEntity.Find(root, "VAR:ItemLocked", typeof(SVGText)) as SVGText;
		m_UpgradeAtText 	= m_SVGEntity.Find<SVGText>("UpgradeLevel_Text");
		m_UnlockAtText 		= m_SVGEntity.Find<SVGText>("UnlockLevel_Text");
		m_SlotOpacityNull	= m_SVGEntity.Find<SVGEntity>("SlotOpacity_NULL");
		
		m_CoinsDisplay		= m_SVGEntity.Find<SVGEntity>("Coins_NULL");
		m_Coins 			= m_SVGEntity.Find(root, "ItemCoins", typeof(SVGText)) as SVGText;
		m_TimeDisplay		= m_SVGEntity.Find<SVGEntity>("Time_NULL");
		m_Time 				= m_SVGEntity.Find(root, "ItemTime", typeof(SVGText)) as SVGText;

		m_UpgradeButton		= m_SVGEntity.Find<SVGEntity>("UpgradeButton_NULL");	
		m_UpgradeButtonBG	= m_SVGEntity.Find<SVGImage>("Lozenge_Button");
		m_UpgradeText		= m_SVGEntity.Find<SVGText>("Upgrade");
		
		m_PadlockIcon		= m_SVGEntity.Find<SVGEntity>("PadlockIcon");		
		m_AlertIcon			= m_SVGEntity.Find<SVGEntity>("AlertIcon");
		m_AlertNumber		= m_SVGEntity.Find<SVGText>("AlertNumber");

		m_AlertNumber.SetTextBoxType( SVGTextBoxType.SVGTextBox_Fit );

		m_HUD_Icon_Currency		= m_SVGEntity.Find<SVGImage>("HUD_Icon_Currency");

		m_DateRestrictionText	= m_SVGEntity.Find<SVGText>("DateRestrictionText");
		m_DateRestrictionText.SetTextBoxType( SVGTextBoxType.SVGTextBox_Fit );

		// From here on, each REFRESH_CAN_BUILD event makes this slot re-query its badge count for
		// m_CurrentObjectID.
		EventManager.Instance().RegisterForEvent(RefreshCanBuild, MenuLayerHUDBuildMenu.REFRESH_CAN_BUILD_EVENT_ID);
	}
	
	/// <summary>
	/// A null category list or an index past its end leaves the slot exactly as it was.
	/// </summary>
	public override void Refresh(int index)
	{
		base.Refresh(index);
		
		List<String> categoryData = MenuLayerHUDBuildMenu.GetCurrentCategoryData();
		
		if(categoryData != null && categoryData.Count > index)
		{
			Refresh(categoryData[index]);
		}
	}

	/// <summary>
	/// The parameter is ignored; it exists so this method can serve as the event callback. Only
	/// m_AlertIcon is null-checked before m_AlertNumber is also used.
	/// </summary>
	public void RefreshCanBuild(object o = null)
	{
		if(m_AlertIcon != null)
		{
			int count =  TechTree.Instance().GetBuildMenuNotificationCount(m_CurrentObjectID);
			
			m_AlertIcon.SetVisible(count > 0);
			m_AlertNumber.SetText(count.ToString());
		}

	}

	/// <summary>
	/// Moves m_PulseRatio back and forth between 0 and 1, eases it, and maps it onto the range
	/// m_PulseMin to m_PulseMax.
	/// </summary>
	public override void Process()
	{
		base.Process();
		if (m_IsPulsingImage)
		{
			// The direction is flipped before stepping, so a ratio clamped to 1 on the previous
			// frame starts heading back down.
			if (m_PulseRatio >= 1.0f)
			m_PulseDirection = -1.0f;
			else if (m_PulseRatio <= 0.0f)
			m_PulseDirection = 1.0f;
			
			m_PulseRatio += m_PulseScalePerSec * Time.deltaTime * m_PulseDirection;
			m_PulseRatio = Mathf.Clamp(m_PulseRatio, 0.0f, 1.0f);
			float easedPulse = MathUtils.Easing.EaseIn(m_PulseRatio, MathUtils.EasingType.Quadratic);
			
			float scale = m_PulseMin + (m_PulseMax - m_PulseMin) * easedPulse;
			
			// Scales the same element SetPulsing chose, so the pulse lands on the upgrade button
			// when it is shown.
			if (m_UpgradeButton.IsVisible())
			{
				m_UpgradeButton.SetScale(scale);	
			}
			else
			{
				m_Image.SetScale(scale);	
			}
		}		
	}

	public void Refresh(String databaseID)
	{
		m_CurrentObjectID = databaseID;
		// Hidden first so an empty ID leaves no stale badge from a previous item.
		m_AlertIcon.SetVisible(false);
		
		if (databaseID.Length > 0)
		{
			int count =  TechTree.Instance().GetBuildMenuNotificationCount(databaseID);
			
			m_AlertIcon.SetVisible(count > 0);
			m_AlertNumber.SetText(count.ToString());

			Newtonsoft.Json.Linq.JToken building = Singleton<ObjectDatabase>.Instance().GetBuildingData(databaseID);

			// Casting to object makes this a plain reference null check rather than anything
			// JToken defines for comparisons.
			if ((object)building != null)
			{
				Texture2D buildingRender = GetBuildingRender(databaseID);
				
				if (buildingRender != null)
				{
					m_Image.SetTexture(buildingRender, "Custom/SpriteShader");
				}
				else
				{
					m_Image.SetTextureFromPath("SVG/PNG/BuildingRenders/TestCube_3x3");
				}

				UpdateLayout(databaseID);
			}
			else
			{
				// An ID with no building data hides the whole slot and skips layout.
				m_Root.SetVisible(false);
			}

            // Clearing first restores the visible element's resting scale. Only then may the next
            // call capture m_PulseMin from that scale. This runs after UpdateLayout, so the
            // upgrade button's visibility is already decided.
            SetPulsing(false);
			if ( !String.IsNullOrEmpty(s_HintMenuItemID) )
			{
				SetPulsing(s_HintMenuItemID == databaseID);
			}
			else
			{
				SetPulsing(s_PulseItemIDs.Contains(databaseID));
			}
		}
		else
		{
			m_Root.SetVisible(false);
		}

	}

	/// <summary>
	/// Tries the full ID, then up to three shorter IDs. For example, "Hut3" tries "Hut3", then
	/// "Hut", "Hu" and "H". It stops at the first texture found or when the ID runs out, and
	/// returns null if none loads.
	/// </summary>
	public static Texture2D GetBuildingRender(String databaseID)
	{
		String renderRoot = EngineConfig.ASSET_MANAGER_ROOT + "SVG/PNG/BuildingRenders/";
		Texture2D render = PlatformUtils.LoadResource(renderRoot + databaseID, typeof(Texture2D)) as Texture2D;
		
		// Fall back to shorter IDs, trimming one trailing character at a time
		String baseID = databaseID;
		for (int attempt = 0; render == null && attempt < 3 && baseID.Length > 0; attempt++)
		{
			baseID = baseID.Substring(0, baseID.Length - 1);
			render = PlatformUtils.LoadResource(renderRoot + baseID, typeof(Texture2D)) as Texture2D;
		}
		
		return render;
	}

	/// <summary>
	/// SetCanBeBuilt runs first to restore the default visible state. The later switch then
	/// switches elements off or on from that baseline.
	/// </summary>
	private void UpdateLayout(String databaseID)
	{
		m_Label.Touch();
		m_UpgradeText.Touch();
		SetCanBeBuilt();
		
		// Count of built
		int peakLevel = TechTree.Instance().GetBuildingPeakLevel(databaseID);
		// Cost, time and description come from the peak-level entry; this may be null, which takes
		// the zero branch below.
		EconomyLevelData buildingInfo = EconomyDatabase.Instance().GetEntry(databaseID, peakLevel);
		int built = TechTree.Instance().GetBuildingCount(databaseID);
		int buildLimit = TechTree.Instance().GetCampFireBuildLimit(buildingInfo);

		SetCount(built, buildLimit);
		// The "have / max" count is made transparent when at most one can be built.
		m_Count.SetOpacity(buildLimit <= 1 ? 0.0f : 1.0f);

		m_Label.SetTextTag(databaseID);

		m_DateRestrictionText.SetVisible(false);
		
		// Info from peak level
		if (buildingInfo != null)
		{
			// We use the build count to work out which tier of cost needs to be shown
			EconomyLevelData peakTierData = buildingInfo.GetTierData(built);

			// A nonzero premium cost takes precedence and swaps the currency icon; otherwise the
			// coin cost is shown.
			if( peakTierData.BuildCostPremium > 0 )
			{
				m_Coins.SetText(peakTierData.BuildCostPremium.ToString());
				m_HUD_Icon_Currency.SetTexture("HUD_Icon_PremiumCurrency.png");
			}
			else
			{
				m_Coins.SetText(peakTierData.BuildCostCoins.ToString());
				m_HUD_Icon_Currency.SetTexture("HUD_Icon_Currency.png");
			}

			m_Time.SetNumber(buildingInfo.GetBuildTime(), SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);

			SetDescription( buildingInfo.GetLocalisedDescription() );
			m_DateRestrictionText.SetVisible(buildingInfo.m_PurchaseDateRestrictionEnabled);
			if ( buildingInfo.m_PurchaseDateRestrictionEnabled )
			{
				int daysLeft = buildingInfo.GetDateRestrictionDaysLeft();
				// One day or fewer uses the fixed "today only" text. Otherwise the count, for
				// example 5, fills the placeholder of the localized "available until" phrase.
				if ( daysLeft <= 1 )
				{
					m_DateRestrictionText.SetTextTag("BuildingAvailableTodayOnly");
				}
				else
				{
					string phrase = DictionaryManager.GetPhraseFromDefultDictionary("BuildingAvailableUntil");
					string fullText = String.Format( phrase, daysLeft );
					m_DateRestrictionText.SetText( fullText );
				}
			}
		}
		else
		{
			m_Coins.SetText("0");
			m_Time.SetText("0");
		}
		
		// The last argument is true only while the build menu's current category index is 1.
		TechTree.UpgradePotential upgradePotential = TechTree.Instance().GetUpgradePotential(databaseID, true, MenuLayerHUDBuildMenu.GetInstance().GetCurrentCategory() == 1);

		switch(upgradePotential.GetAvailability())
		{
			case(TechTree.UpgradePotential.Availability.eAvailableToBuild):
			{
				SetCanBeBuilt();
				break;
			}

			case(TechTree.UpgradePotential.Availability.eBuiltAndCanUpgrade):
			{
				// Upgrade cost and time come from the entry one level above the peak.
				SetUpgradeAvailable(EconomyDatabase.Instance().GetEntry(databaseID, peakLevel + 1));
				break;
			}

			case(TechTree.UpgradePotential.Availability.eBuiltAndUpgradeLevelLocked):
			{
				SetUpgradeLevelLocked(EconomyDatabase.Instance().GetEntry(databaseID, peakLevel + 1));
				break;
			}

			case(TechTree.UpgradePotential.Availability.eBuildAndUpgradeBuildingLocked):
			{
				SetUpgradeBuildingLocked(upgradePotential.GetDisplayString());
                break;
			}

			// These three availabilities share the locked display, using the tech tree's own
			// display string as the reason.
			case(TechTree.UpgradePotential.Availability.eCannotBuildYet):
			case(TechTree.UpgradePotential.Availability.eFullyUpgraded):
			case(TechTree.UpgradePotential.Availability.eInProgress):
			{
				SetLocked(upgradePotential.GetDisplayString());
				break;
			}

			// Any other availability falls back to the buildable display.
			default:
			{
				SetCanBeBuilt();
			}
			break;
		}

	}

	private void SetCount(int have, int max)
	{
		// For example 2 built out of a limit of 5 shows "2 / 5".
		m_Count.SetText(string.Format("{0} / {1}", have, max));
	}
	
	/// <summary>
	/// An empty reason shows the description instead of the unlock text. Only the slot group is
	/// dimmed to half opacity; the padlock and image opacity are left as they were.
	/// </summary>
	private void SetLocked(String reason)
	{
		m_Description.SetVisible(false);
		m_UnlockAtText.SetVisible(true);
		m_UpgradeAtText.SetVisible(false);
		m_CoinsDisplay.SetVisible(false);
		m_TimeDisplay.SetVisible(false);
		m_UpgradeButton.SetVisible(false);
		
		if(reason.Length > 0)
		{
			m_UnlockAtText.SetText(reason);
		}
		else
		{
			m_Description.SetVisible(true);
			m_UnlockAtText.SetVisible(false);
		}
		
		m_SlotOpacityNull.SetOpacity(0.5f);
		m_IsLocked = true;
	}
	
	/// <summary>
	/// Resets every element this class toggles to the plain buildable look, including white tint
	/// and full opacity.
	/// </summary>
	private void SetCanBeBuilt()
	{
		m_Root.SetVisible(true);
		m_Root.SetColour(Color.white);
		m_Description.SetVisible(true);
		m_UnlockAtText.SetVisible(false);
		m_UpgradeAtText.SetVisible(false);
		m_CoinsDisplay.SetVisible(true);
		m_TimeDisplay.SetVisible(true);
		m_UpgradeButton.SetVisible(false);
		m_SlotOpacityNull.SetOpacity(1.0f);
		m_Image.SetOpacity(1.0f);
		m_PadlockIcon.SetVisible(false);
		m_IsLocked = false;
	}

	/// <summary>
	/// nextLevel is dereferenced, so an entry must exist for the next level. Its prerequisite level
	/// fills the localized "UpgradeAtLevel" phrase.
	/// </summary>
	private void SetUpgradeLevelLocked(EconomyLevelData nextLevel)
	{
		m_IsLocked = true;
		m_Description.SetVisible(false);
		m_UnlockAtText.SetVisible(true);
		m_UpgradeAtText.SetVisible(false);
		m_CoinsDisplay.SetVisible(false);
		m_TimeDisplay.SetVisible(false);
		m_UpgradeButton.SetVisible(false);
		m_PadlockIcon.SetVisible(true);
		m_Image.SetOpacity(0.5f);

		String phrase 		= DictionaryManager.GetPhraseFromDefultDictionary("UpgradeAtLevel");
		m_UnlockAtText.SetVisible(true);
		m_UnlockAtText.SetText(String.Format(phrase, nextLevel.m_PreReqLevel ));
	}
	
	/// <summary>
	/// The tech tree's display string is shown as the unlock text, with padlock and half-opacity
	/// image.
	/// </summary>
	private void SetUpgradeBuildingLocked(string description)
	{
		m_IsLocked = true;
		m_Description.SetVisible(false);
		m_UnlockAtText.SetVisible(true);
		m_UpgradeAtText.SetVisible(false);
		m_CoinsDisplay.SetVisible(false);
		m_TimeDisplay.SetVisible(false);
		m_UpgradeButton.SetVisible(false);
		m_PadlockIcon.SetVisible(true);
		m_Image.SetOpacity(0.5f);

		m_UnlockAtText.SetVisible(true);
		m_UnlockAtText.SetText( description );
	}
	
	private void SetUpgradeInProgress(String description)
	{
		m_IsLocked = true;
		m_Description.SetVisible(false);
		m_CoinsDisplay.SetVisible(false);
		m_TimeDisplay.SetVisible(false);
		m_Image.SetOpacity(0.5f);
		m_UpgradeAtText.SetVisible(false);
		m_UpgradeButton.SetVisible(false);
		m_UnlockAtText.SetText(description);
		m_UnlockAtText.SetVisible(true);
	}

 	/// <summary>
 	/// Overwrites the peak-level cost, time and description with the next level's values. The coin
 	/// icon is always used here, even where the peak tier showed premium.
 	/// </summary>
 	private void SetUpgradeAvailable(EconomyLevelData nextLevel)
	{
		// Then show the upgrade cost and time
        m_IsLocked = true;
        m_Coins.SetText(nextLevel.BuildCostCoins.ToString());
		m_HUD_Icon_Currency.SetTexture("HUD_Icon_Currency.png");
		m_Time.SetNumber(nextLevel.GetBuildTime(), SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
		SetDescription(nextLevel.GetLocalisedDescription());
		m_UpgradeButton.SetVisible(true);
		m_UpgradeButtonBG.SetTexture("Lozenge_Button.png");
	}

	/// <summary>
	/// When stopping, the button returns to scale 1.0, or the image to 0.65. When starting, the
	/// current scale becomes the minimum.
	/// </summary>
	private void SetPulsing(bool shouldPulse)
	{
		m_IsPulsingImage = shouldPulse;
		if (!shouldPulse)
		{
			if (m_UpgradeButton.IsVisible())
			{
				m_UpgradeButton.SetScale(1.0f);
			}
			else
			{
				m_Image.SetScale(0.65f);
			}
		}
		else
		{
			if (m_UpgradeButton.IsVisible())
			{
				m_PulseMin = m_UpgradeButton.GetScale().x;
			}
			else
			{
				m_PulseMin = m_Image.GetScale().x;
			}
			// The maximum is 20% above the minimum; for example, an image resting at 0.65 pulses
			// up to 0.78.
			m_PulseMax = m_PulseMin + (m_PulseMin * 0.2f);
		}
	}

	private void SetDescription(string description)
	{
		m_Description.SetVisible(true);
		m_Description.SetText(description);
	}

	public void SetSelected(bool selected)
	{
	}
	
	public String GetCurrentObjectID()
	{
		return m_CurrentObjectID;
	}
}
