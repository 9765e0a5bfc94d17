/// <summary>
/// Fills a quest card's SVG parts from a QuestType. SetMenuData must run once first to find the
/// parts and size the resource name text. SetQuest then sets quantity, icon, rewards, blurb, title
/// and buttons, and UpdateTimer can be called each frame to keep the countdown current. Rewards go
/// through shared state: TrySetReward fills slots in call order using m_ResourceIndex, and
/// HideUnusedRewards hides what is left and resets the index for the next quest.
/// </summary>
public class QuestCard
{
    public QuestType m_Quest;

    public Jet.SVG.SVGEntity m_Root;
    public Jet.SVG.SVGText m_Timer;
    public Jet.SVG.SVGText m_Qty;
    private Jet.SVG.SVGText m_QuestTitle;
    private Jet.SVG.SVGText m_QuestBlurb;
    private Jet.SVG.SVGImage m_Icon;
    private Jet.SVG.SVGText m_IconName;
    private Jet.SVG.SVGEntity m_IconNamePlate;
    private Jet.SVG.SVGEntity m_HintButton;
    private Jet.SVG.SVGEntity m_ClaimButton;
    private Jet.SVG.SVGEntity m_DismissButton;
    private Jet.SVG.SVGText m_ClaimLabel;
    private Jet.SVG.SVGEntity m_Tick;

    /// <summary>
    /// Next free reward slot. It is meaningful only between the first TrySetReward call of a
    /// SetQuest and the HideUnusedRewards call that follows.
    /// </summary>
    private int m_ResourceIndex = 0;

    private const int m_RewardCount = 2; // Cannot display a 3rd, the 2nd in the list removed.
    private Jet.SVG.SVGImage[] m_RewardIcon = new Jet.SVG.SVGImage[m_RewardCount];
    private Jet.SVG.SVGText[] m_RewardQty = new Jet.SVG.SVGText[m_RewardCount];
    private Jet.SVG.SVGEntity[] m_RewardFrame = new Jet.SVG.SVGEntity[m_RewardCount];

    public void SetMenuData(Jet.SVG.SVGEntity root)
    {
        m_Root = root;
        m_Qty = root.Find(root, "VAR:Qty", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_Timer = root.Find(root, "VAR:Timer", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_QuestTitle = root.Find(root, "VAR:QuestTitle", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_QuestBlurb = root.Find(root, "VAR:QuestBlurb", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_HintButton = root.Find(root, "Hint_Null", typeof(Jet.SVG.SVGEntity));
        m_ClaimButton = root.Find(root, "Claim_Null", typeof(Jet.SVG.SVGEntity));
        m_DismissButton = root.Find(root, "Discard_Null", typeof(Jet.SVG.SVGEntity));
        m_Icon = root.Find(root, "VAR:ResourceIcon", typeof(Jet.SVG.SVGImage)) as Jet.SVG.SVGImage;
        m_IconName = root.Find<Jet.SVG.SVGText>("ResourceName");
        m_IconNamePlate = root.Find<Jet.SVG.SVGEntity>("HUD_MedMeterFrame_001");
        
        UnityEngine.Vector2 min, max;
        m_IconNamePlate.GetBounds(out min, out max);
        // The text is fitted into 85% of the name plate's bounds, with font size kept between 20
        // and 35. Example: a 200 by 40 plate gives a 170 by 34 area.
        UnityEngine.Vector2 size = (max - min) * .85f ;
        
        m_IconName.SetAutoFontSize(size, 20, 35);

        m_ClaimLabel = root.Find(root, "TaskButton_Text", typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        m_Tick = root.Find(root, "Icon_Tick", typeof(Jet.SVG.SVGEntity));

        m_ClaimLabel.SetTextTag("CollectOrderQuest");

        for (int i = 0; i < m_RewardCount; ++i)
        {
            // Slot names count from 1, so slot 0 uses ResourceIcon01 and VAR:Reward1.
            int iconNo = i + 1;
            m_RewardIcon[i] = root.Find(root, "ResourceIcon0" + iconNo, typeof(Jet.SVG.SVGImage)) as Jet.SVG.SVGImage;
            m_RewardQty[i] = root.Find(root, "VAR:Reward" + iconNo, typeof(Jet.SVG.SVGText)) as Jet.SVG.SVGText;
        }

        // Frames are looked up by name separately: slot 0 uses the Copy frame and slot 1 the plain
        // one.
        m_RewardFrame[0] = root.Find<Jet.SVG.SVGEntity>("HUD_MedMeterFrame_Copy");
        m_RewardFrame[1] = root.Find<Jet.SVG.SVGEntity>("HUD_MedMeterFrame");
    }

    public void SetQuest(QuestType quest)
    {
        m_Quest = quest;

        // The quest is processed before anything below reads IsComplete or ExpiresAt.
        m_Quest.Process();

        var isGatherOrder = quest is QuestTypeGather;
        var isWaitOrder = quest is QuestTypeWait;
        var isPopulationOrder = quest is QuestTypePopulation;

        m_Root.SetVisible(true);

        var orderQuantity = quest.Data.CalculateQuantityNeeded(quest.CreatedAtLevel);

        // The quantity is shown only for gather and population quests that need more than zero.
        m_Qty.SetVisible( (orderQuantity > 0) && (isGatherOrder || isPopulationOrder) );
        m_Qty.SetText( "" + orderQuantity);
        m_ClaimLabel.SetVisible(false);
        m_Tick.SetVisible(true);

        UpdateTimer();

        m_Icon.SetVisible(true);
        {
            // Icon fallbacks, in order: the quest texture when no icon path is set, then the file
            // under the asset root, then the building render for the needed item, then a fixed
            // building render path.
            if(string.IsNullOrEmpty(quest.GetIconPath()))
            {
                m_Icon.SetTexture(quest.GetIconTexure(), "Custom/SpriteShader");
            }
            else
            {
                var txt = PlatformUtils.LoadTexture(Jet.EngineConfig.ASSET_MANAGER_ROOT + quest.GetIconPath(), true);
                
                if(txt != null )
                {
                    m_Icon.SetTexture(txt, "Custom/SpriteShader");
                }
                else
                {
                    txt = MenuOptionBuildMenuItem.GetBuildingRender( quest.Data.m_ItemNeeded );
                    // If icon is using a texture instead of a resource, build type quests for example.
                    if(txt != null)
                    {
                        m_Icon.SetTexture(txt, "Custom/SpriteShader");
                    }
                    else
                    {
                        m_Icon.SetTextureFromPath("SVG/PNG/BuildingRenders/TestCube_3x3");
                    }
                }
            }
        }

        m_IconName.SetTextTag(quest.Data.GetResourceNameTag());
        m_IconNamePlate.SetVisible(true);

        int level = Jet.Singleton<Economy>.Instance().XpLevelTruncated;

        // Rewards take slots in this order, skipping zero amounts. Example: premium 0, coins 50
        // and XP 20 fill slot 0 with coins and slot 1 with XP. Adding premium 5 leaves XP out.
        TrySetReward(quest.Data.CalculateRewardPremium(level), "ResourceIcon_Premium.png");
        TrySetReward(quest.Data.CalculateRewardCoins(level), "ResourceIcon_Coins.png");
        TrySetReward(quest.Data.CalculateRewardXp(level), "ResourceIcon_XP.png");

        // Must follow the TrySetReward calls, so that spare slots are hidden and the next SetQuest
        // starts at slot 0.
        HideUnusedRewards();

        if(quest.IsComplete())
        {
            m_QuestBlurb.SetTextTag(isGatherOrder ? "GatherCompleteBlurb" : "QuestCompleteBlurb");
        }
        else
        {
            m_QuestBlurb.SetText(quest.Data.GetBlurbForQuantity(orderQuantity));
        }

        m_QuestTitle.SetTextTag( quest.Data.m_TitleTag );

        // Wait quests never show the claim button, even when complete.
        m_ClaimButton.SetVisible(quest.IsComplete() && !isWaitOrder);
        
        // Dismiss button not shown in first session.
        m_DismissButton.SetVisible(Jet.Singleton<Economy>.Instance().XpLevelTruncated >= 3);
        
        // Hint button not shown for wait type orders and in first session. (First session ends at lvl2)
        m_HintButton.SetVisible(!quest.IsComplete() && !isWaitOrder && Jet.Singleton<Economy>.Instance().XpLevelTruncated >= 2);
        
        // Runs after the reward calls, so for wait quests it overrides the icons and amounts those
        // calls showed.
        if(quest is QuestTypeWait)
        {
            // Can't dismiss wait type orders
            m_DismissButton.SetVisible(false);

            // No icons for wait type orders
            m_IconNamePlate.SetVisible(false);

            for(int i = 0 ; i < m_RewardIcon.Length ; ++i)
            {
                m_RewardIcon[i].SetVisible(false);
                m_RewardQty[i].SetVisible(false);
            }
        }
    }

    public void UpdateTimer()
    {
        if(m_Quest != null)
        {
            // The countdown is ExpiresAt minus the current game time. It is visible only for
            // quests that have a timer and are not complete, though the number is written either
            // way.
            m_Timer.SetVisible(m_Quest.Data.m_TimerInSecs > 0 && !m_Quest.IsComplete());
            m_Timer.SetNumber(m_Quest.ExpiresAt - PlayerProfile.Instance().GetGameTime(), Jet.SVG.SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
        }
    }

    public void TrySetReward(int qty, string iconPath)
    {
        // An amount of zero or less, or a call made once both slots are used, changes nothing.
        if(qty > 0 && m_ResourceIndex < m_RewardCount)
        {
            m_RewardIcon[m_ResourceIndex].SetTexture(iconPath);
            m_RewardQty[m_ResourceIndex].SetText( "" + qty );

            m_RewardIcon[m_ResourceIndex].SetVisible(true);
            m_RewardQty[m_ResourceIndex].SetVisible(true);
            m_RewardFrame[m_ResourceIndex].SetVisible(true);
            m_ResourceIndex++;
        }
    }

    public void HideUnusedRewards()
    {
        while(m_ResourceIndex < m_RewardCount)
        {
            m_RewardIcon[m_ResourceIndex].SetVisible(false);
            m_RewardQty[m_ResourceIndex].SetVisible(false);
            m_RewardFrame[m_ResourceIndex].SetVisible(false);
            m_ResourceIndex++;
        }

        m_ResourceIndex = 0;
    }
}
