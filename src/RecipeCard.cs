/*
 * Drives one recipe card in the crafting shop UI: it binds named SVG children, fills them from a
 * recipe, decides whether the recipe is locked and shows why, and animates the icon's pulse.
 * SetMenuData must run first, since the other methods use the elements it finds. Process steps the
 * pulse by Time.deltaTime and acts only after SetPulsing(true).
 */
using UnityEngine;

using Jet;
using Jet.SVG;

//===============================================
// UI element for a 'recipe' in crafting shop
// Used for both unlocked recipes and new recipe shop
//===============================================
public class RecipeCard
{
	/// <summary>
	/// The pulse ratio moves this much per second, so one sweep between the minimum and maximum
	/// scale takes about 1.33 s; locked icons also use this value as their opacity.
	/// </summary>
	const float m_PulseScalePerSec = 0.75f;
	int m_RecipeTimeSeconds = 0;

	// SVG Design
	public SVGEntity m_Root;
	public SVGImage m_Image;
	public SVGText m_Title;
	public SVGText m_Time;
	public SVGText m_Qty;
	public SVGText m_LockReason;

	// State
	public bool m_IsLocked = false;
	bool m_IsPulsingImage = false;
	float m_PulseRatio = 0.0f;
	float m_PulseDirection = 1.0f;
	float m_PulseDefault = 1.0f;
	float m_PulseMax = m_PulseScalePerSec;
	float m_PulseMin = 0.65f;

	public RecipeCard()
	{

	}


	public void SetMenuData(SVGEntity root)
	{
		m_Root = root;
		m_Image = root.Find(root, "RecipeIcon", typeof(SVGImage)) as SVGImage;
		// The icon's scale at bind time, which is restored whenever pulsing is switched off.
		m_PulseDefault = m_Image.GetScale().x;
		m_Title = root.Find(root, "RecipeTitle", typeof(SVGText)) as SVGText;
		m_Qty = root.Find(root, "RecipeQty", typeof(SVGText)) as SVGText;
		m_Time = root.Find(root, "RecipeTime", typeof(SVGText)) as SVGText;
		m_LockReason = root.Find<SVGText>("Recipe_LevelLockText");
		m_Title.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
	}

	public void SetVisible(bool isVisible)
	{
		m_Root.SetVisible(isVisible);
	}

	public void SetRecipe(CraftingData recipe)
	{
		Economy.Instance().SetResourceIcon(m_Image,recipe.m_ProductId);
		m_Title.SetTextTag(recipe.m_ProductId);
		m_Qty.SetText(("x" + recipe.m_RewardAmount));
		m_Qty.SetFillColour(Color.white);

        // Get crafting time from Crafting Data and apply the building's production time penalty
        m_RecipeTimeSeconds = recipe.TimeInSeconds;
        // This needs a building selected in GameWorld, because its penalty ratio lengthens the
        // displayed time.
        float productionTimePenaltyRatio = GameWorld.GetInstance().GetSelectedBuilding().GetProductionTimePenaltyRatio();

        // The penalty is rounded to whole seconds and added to the base: 100 s with a ratio of
        // 0.25 gives 25, so 125 s is shown.
        int PenaltyTime = Mathf.RoundToInt((float)m_RecipeTimeSeconds * productionTimePenaltyRatio);
        m_Time.SetNumber(recipe.TimeInSeconds + PenaltyTime, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2 );

		bool toolAlreadyAtTownHall = false;
		// A tool counts as already owned when it is in the tools list and the economy holds at
		// least one.
		if (SettingsDatabase.Instance().GetToolsList().Contains(recipe.m_ProductId) && Economy.Instance().GetResourceAmount(recipe.m_ProductId) > 0) {
			toolAlreadyAtTownHall = true;
		}
		
		bool isLockedByXpLevel = recipe.m_UnlocksAtXpLevel > Economy.Instance().XpLevelTruncated;
		
		bool isLockedForOtherReasons = false;
		string lockReasonTemp = string.Empty;

		// Building checks run in order and stop at the first failure, so lockReasonTemp holds only
		// that failure's message; a check fails when no such building exists or its peak level is
		// below the required level.
		if ( !isLockedForOtherReasons )
		{
			if (!string.IsNullOrEmpty(recipe.m_BuildingId))
			{
				if (TechTree.Instance().GetBuildingCount(recipe.m_BuildingId) < 1 || TechTree.Instance().GetBuildingPeakLevel(recipe.m_BuildingId) < recipe.m_BuildingLevel)
				{
					isLockedForOtherReasons = true;
					string youNeedToBeALevelPhrase = DictionaryManager.Instance().GetDictionary().GetPhrase("YouNeedALevel");
					string reqBuildingName = DictionaryManager.Instance().GetDictionary().GetPhrase(recipe.m_BuildingId);
					lockReasonTemp = string.Format(youNeedToBeALevelPhrase, recipe.m_BuildingLevel, reqBuildingName);
				}
			}
		}
		
		if ( !isLockedForOtherReasons )
		{
			if (!string.IsNullOrEmpty(recipe.m_PreReqBuilding))
			{
				if (TechTree.Instance().GetBuildingCount(recipe.m_PreReqBuilding) < 1 || TechTree.Instance().GetBuildingPeakLevel(recipe.m_PreReqBuilding) < recipe.m_PreReqBuildingLevel)
				{
					isLockedForOtherReasons = true;
					string youNeedToBeALevelPhrase = DictionaryManager.Instance().GetDictionary().GetPhrase("YouNeedALevel");
					string reqBuildingName = DictionaryManager.Instance().GetDictionary().GetPhrase(recipe.m_PreReqBuilding);
					lockReasonTemp = string.Format(youNeedToBeALevelPhrase, recipe.m_PreReqBuildingLevel, reqBuildingName);
				}
			}
		}
		
		m_IsLocked = isLockedByXpLevel || toolAlreadyAtTownHall || isLockedForOtherReasons;

		// A locked card fades to half opacity, and its icon turns grey at 0.75 opacity.
		m_Root.SetOpacity(m_IsLocked ? 0.5f : 1.0f);
		m_Image.SetOpacity(m_IsLocked ? m_PulseScalePerSec : 1.0f );
		m_Image.SetColour(m_IsLocked ? Color.grey : Color.white );

		// The reason text is hidden by default, and at most one reason is shown: building
		// requirements first, then XP level, then an owned tool.
		m_LockReason.SetVisible(false);
		if (isLockedForOtherReasons)
		{
			m_LockReason.SetVisible(true);
			m_LockReason.SetFillColour(GameConfig.COLOR_WARNING);
			m_LockReason.SetText(lockReasonTemp);
		}
		else if (isLockedByXpLevel)
		{
			m_LockReason.SetVisible(true);
			m_LockReason.SetFillColour(GameConfig.COLOR_WARNING);
			m_LockReason.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("cantPlaceBuildingNotEnoughXP"), recipe.m_UnlocksAtXpLevel));
		}
		else if (toolAlreadyAtTownHall)
		{
			m_LockReason.SetVisible(true);
			m_LockReason.SetFillColour(GameConfig.COLOR_WARNING);
			m_LockReason.SetText(string.Format(DictionaryManager.GetPhraseFromDefultDictionary("ToolOwned"), recipe.m_UnlocksAtXpLevel));
		}

	}

	public void SetPosition(Vector2 pos)
	{
		m_Root.SetPos(pos);
	}

	public void SetPulsing(bool shouldPulse)
	{
		m_IsPulsingImage = shouldPulse;
		if (!shouldPulse)
		{
			// Turning pulsing off snaps the icon back to its bind-time scale; the current ratio is
			// kept, so the next pulse resumes from it.
			m_Image.SetScale(m_PulseDefault);
		}
		else
		{
			// The range starts at the current scale and grows by 20%: a scale of 1.0 pulses
			// between 1.0 and 1.2.
			m_PulseMin = m_Image.GetScale().x;
			m_PulseMax = m_PulseMin + (m_PulseMin * 0.2f);
		}
	}

	public void Process()
	{
		if (m_IsPulsingImage)
		{
			// Direction flips on the frame after a bound is reached, before stepping, so the ratio
			// bounces between 0 and 1 instead of sticking at an end.
			if (m_PulseRatio >= 1.0f)
			{
				m_PulseDirection = -1.0f;
			}
			else if (m_PulseRatio <= 0.0f)
			{
				m_PulseDirection = 1.0f;
			}
			m_PulseRatio += ((m_PulseScalePerSec * Time.deltaTime) * m_PulseDirection);
			m_PulseRatio = Mathf.Clamp(m_PulseRatio, 0.0f, 1.0f);
			// The ease-in shapes the motion so that the scale changes slowly near the minimum.
			float easeIn = MathUtils.Easing.EaseIn(m_PulseRatio, MathUtils.EasingType.Quadratic);

			// map this normalised easing value into min/max for icon scale
			float newScale = m_PulseMin + (m_PulseMax - m_PulseMin) * easeIn;
			m_Image.SetScale(newScale);
		}
	}
}
