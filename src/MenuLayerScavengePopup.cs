/*
 * Shows what a scavenge or bundle reward contains, and grants it when the popup is closed. One of
 * the two static SetData overloads must be called before entry, and each clears the data of the
 * other kind. EnterPage fills up to three slots in the order resources, coins, premium, then
 * shifts the slot row so the filled slots are centred. The Exit event grants the reward and awards
 * XP for a single scavenge reward before removing the popup.
 */
using UnityEngine;
using System.Xml.Xsl;
using System.Collections.Generic;
using Jet;
using Jet.SVG;
using Jet.Menus;

public class MenuLayerScavengePopup : MenuLayerMessageBox
{

    //-----------------------------------------------------------------------------------------
    // Data:
    //-----------------------------------------------------------------------------------------

    static ScavengeRewardData m_Reward;
    /// <summary>
    /// The reward data is static, so it can be set before the popup is shown. It stays until the
    /// next SetData call.
    /// </summary>
    static EconomyLevelData m_BuildingData;
    static ResourceBundle m_BundleReward;

    /// <summary>
    /// Parallel per-slot lists filled by Instance: index 0, 1 and 2 refer to the same slot in each
    /// list.
    /// </summary>
    List<SVGText> m_ResourceAmountText = new List<SVGText>();
    List<SVGText> m_ResourceNameText = new List<SVGText>();
    List<SVGImage> m_ResourceIcon = new List<SVGImage>();
    List<SVGEntity> m_Slot = new List<SVGEntity>();

    List<SVGPanel> m_HUD_MedMeterFrame = new List<SVGPanel>();
    SVGEntity m_SlotsAlignNull;
    SVGParticleSystem m_ParticleSystem;

    private enum MenuAction : int
    {
        eNone = 0,
        eExit = 10000,
    }

    //---------------------------------------------------------------------------------
    //
    //---------------------------------------------------------------------------------
    public MenuLayerScavengePopup()
    {
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override bool Instance()
    {
        bool bRes = base.Instance();

        m_ResourceIcon.Add(GetSVGResource().FindImage("VAR:Icon"));
        m_ResourceNameText.Add(GetSVGResource().FindText("VAR:Name"));

        m_ResourceIcon.Add(GetSVGResource().FindImage("VAR:Icon02"));
        m_ResourceNameText.Add(GetSVGResource().FindText("VAR:Name02"));

        m_ResourceIcon.Add(GetSVGResource().FindImage("VAR:Icon03"));
        m_ResourceNameText.Add(GetSVGResource().FindText("VAR:Name03"));

        m_ResourceAmountText.Add(GetSVGResource().FindText("VAR:Amount"));
        m_ResourceAmountText.Add(GetSVGResource().FindText("VAR:Amount02"));
        m_ResourceAmountText.Add(GetSVGResource().FindText("VAR:Amount03"));

        m_Slot.Add(GetSVGResource().Find("Slot01_NULL"));
        m_Slot.Add(GetSVGResource().Find("Slot02_NULL"));
        m_Slot.Add(GetSVGResource().Find("Slot03_NULL"));

		m_HUD_MedMeterFrame.Add(GetSVGResource().Find("HUD_MedMeterFrame1") as SVGPanel);
		m_HUD_MedMeterFrame.Add(GetSVGResource().Find("HUD_MedMeterFrame2") as SVGPanel);
		m_HUD_MedMeterFrame.Add(GetSVGResource().Find("HUD_MedMeterFrame3") as SVGPanel);

        m_SlotsAlignNull = GetSVGResource().Find("SlotsAlignNull");

        // The sparkle particle system is created once here. EnterPage reloads and triggers it on
        // every opening.
        m_ParticleSystem = new SVGParticleSystem();
        GetSVGResource().Find("VFX_SparkleExplosion_NULL").AddChild(m_ParticleSystem);

        return bRes;
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override void EnterPage()
    {
        base.EnterPage();
        Jet.Debug.Assert(m_Reward != null || m_BundleReward != null, "No reward has been set. Did you call SetData?");

        m_ParticleSystem.LoadSystem("2DVFX/LevelUpExplosion");
        m_ParticleSystem.Trigger();

        // All slots are hidden first so content from an earlier opening does not stay visible.
        for (int i = 0; i < m_ResourceIcon.Count; ++i)
        {
            m_ResourceIcon[i].SetVisible(false);
            m_ResourceNameText[i].SetVisible(false);
            m_ResourceNameText[i].SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
            m_ResourceAmountText[i].SetVisible(false);
            m_Slot[i].SetVisible(false);
        }

        // A single scavenge reward uses only slot 0, with no amount text, and the slot row is not
        // shifted.
        if (m_Reward != null)
        {
            Singleton<Economy>.Instance().SetResourceIcon(m_ResourceIcon[0], m_Reward.m_Reward);

            m_ResourceNameText[0].SetTextTag(m_Reward.m_Reward);
            m_SlotsAlignNull.SetPositionX(0.0f);
            m_Slot[0].SetVisible(true);
            m_ResourceIcon[0].SetVisible(true);
            m_ResourceNameText[0].SetVisible(true);
        }
        else if (m_BundleReward != null)
        {
            // idx counts the filled slots. Bundle resources come first, then coins, then premium.
            int idx = 0;
            if (m_BundleReward.m_Resources.Count > 0)
            {
                foreach (var bundle in m_BundleReward.m_Resources)
                {
                    Singleton<Economy>.Instance().SetResourceIcon(m_ResourceIcon[idx], bundle.Key);
                    m_ResourceNameText[idx].SetTextTag(bundle.Key);

                    // The amount text appears only for quantities above 1, so a single item shows
                    // just its icon and name.
                    if (bundle.Value > 1)
                    {
                        m_ResourceAmountText[idx].SetVisible(true);
                        m_ResourceAmountText[idx].SetText(bundle.Value.ToString());
                    }

                    m_ResourceIcon[idx].SetVisible(true);
                    m_ResourceNameText[idx].SetVisible(true);
                    m_Slot[idx].SetVisible(true);
                    ++idx;
                }
            }

            if (m_BundleReward.m_Coins > 0)
            {
                m_ResourceIcon[idx].SetTexture("SVG/PNG/ResourceIcon_Coins.png");
                m_ResourceNameText[idx].SetTextTag("Coins");
                m_ResourceAmountText[idx].SetText(m_BundleReward.m_Coins.ToString());

                m_ResourceIcon[idx].SetVisible(true);
                m_ResourceNameText[idx].SetVisible(true);
                m_ResourceAmountText[idx].SetVisible(true);
                m_Slot[idx].SetVisible(true);
                ++idx;
            }

            if (m_BundleReward.m_Premium > 0)
            {
                m_ResourceIcon[idx].SetTexture("SVG/PNG/ResourceIcon_Premium.png");
                m_ResourceNameText[idx].SetTextTag("Premium");
                m_ResourceAmountText[idx].SetText(m_BundleReward.m_Premium.ToString());

                m_ResourceIcon[idx].SetVisible(true);
                m_ResourceNameText[idx].SetVisible(true);
                m_ResourceAmountText[idx].SetVisible(true);
                m_Slot[idx].SetVisible(true);
                ++idx;
            }

			// The row is shifted by 185 units for each filled slot beyond the first: one slot
			// gives 0, two give -185, three give -370.
			if (idx <= 1)
			{
				m_SlotsAlignNull.SetPositionX (0);
			}
			else if (idx == 2)
			{
				m_SlotsAlignNull.SetPositionX (-185);
			}
			else
				m_SlotsAlignNull.SetPositionX (-370);

			int i;
			for (i=0; i<m_ResourceNameText.Count; ++i)
			{
				// The background refresh runs on all three name texts, including those of hidden
				// slots.
				MenuLayerHUDProgressIndicators.HarvestItem.RefreshBG(m_ResourceNameText[i], m_HUD_MedMeterFrame[i]);
			}
        }
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }
        return true;
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public override void Process()
    {
        base.Process();
        if (!HasFocus())
        {
            return;
        }
        CameraController.GetInstance().SetMenusHasTouch();

        int menuEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuEvent != (int)MenuAction.eNone)
        {
            MenuAction action = (MenuAction)menuEvent;
            switch (action)
            {
                case MenuAction.eExit:
                    // Nothing is granted before this point, so closing the popup in any way other
                    // than the Exit event grants no reward.
                    if (m_BundleReward != null)
                    {
                        Singleton<Economy>.Instance().AwardResources(m_BundleReward);
                    }

                    if (m_Reward != null)
                    {
                        // A single scavenge reward always adds exactly one unit of its resource.
                        Singleton<Economy>.Instance().ModifyResourceAmount(m_Reward.m_Reward, 1, false);

                        if (m_BuildingData != null)
                        {
                            // The XP comes from the building's removal time converted by the
                            // Economy. Without building data, a flat 1 XP is awarded.
                            int buildingXP = Singleton<Economy>.Instance().ConvertTimeToXP(m_BuildingData.m_RemovalTimeSecs);

                            Singleton<Economy>.Instance().AwardXP(buildingXP);
                        }
                        else
                        {
                            Singleton<Economy>.Instance().AwardXP(1);
                        }
                    }

                    MenuRoot.Instance().RemovePopup("MenuLayerScavengePopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)MenuAction.eNone;
                    break;
            }
        }
    }

    //-----------------------------------------------------------------------------------------
    // 
    //-----------------------------------------------------------------------------------------
    public static void SetData(ScavengeRewardData reward, EconomyLevelData buildingLevelData)
    {
        // Selects a single scavenge reward, with optional building data for the XP amount, and
        // clears any bundle.
        m_Reward = reward;
        m_BuildingData = buildingLevelData;
        m_BundleReward = null;
    }

    /// <summary>
    /// Selects a bundle reward and clears the single reward and the building data, so that
    /// EnterPage and Exit take the bundle path.
    /// </summary>
    public static void SetData(ResourceBundle bundleReward)
    {
        m_Reward = null;
        m_BuildingData = null;
        m_BundleReward = bundleReward;
    }
}
