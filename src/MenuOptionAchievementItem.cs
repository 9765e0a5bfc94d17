/*
 * Displays one achievement row in a list. SetMenuData finds the title, description, progress,
 * reward, claim and star elements under the child named by the XML "name" attribute.
 * Refresh(index) then fills them from the achievement at that index in the database, showing
 * claimed milestones as stars and choosing between the progress bar and the claim button.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using UnityEngine;
using Jet.Menus;
using Jet.SVG;

public class MenuOptionAchievementItem : MenuOption
{
    /// <summary>
    /// Number of star milestones; sizes m_Stars and bounds the index into m_Claimed.
    /// </summary>
    const int m_MaxStars = 3;

    SVGText m_Title;
    SVGText m_Count;
    SVGText m_Description;
    SVGText m_Reward;
    SVGEntity m_RewardNull;
    SVGEntity m_ProgressBar;
    SVGEntity m_ClaimButton;
    SVGPanel m_CountFill;
    SVGEntity m_CountBackground;
    public SVGEntity[] m_Stars;

    public MenuOptionAchievementItem()
    {
        m_Stars = new SVGEntity[m_MaxStars];
    }

    public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element)
    {
        base.SetMenuData(layer, svg, element);

        string name = element.GetAttribute("name");
        SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name);

        m_Title = root.Find(root, "AchievementTitle") as SVGText;

        m_Description = root.Find(root, "AchievementDescription") as SVGText;
        m_Count = root.Find(root, "VAR:Progress") as SVGText;

        m_Reward = root.Find(root, "VAR:Reward") as SVGText;
        m_RewardNull = root.Find<SVGEntity>("Reward_Null");
        m_ProgressBar = root.Find(root, "Progress_Null");
        m_ClaimButton = root.Find(root, "Claim_Null");

        m_CountFill = root.Find(root, "ProgressFill") as SVGPanel;
        m_CountBackground = root.Find<SVGEntity>("ProgressBG");

        SVGText rewardTitle = root.Find(root, "Reward") as SVGText;
        rewardTitle.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);

        for (int i = 0; i < m_MaxStars; ++i)
        {
            // Star elements are named from one, Star1 to Star3.
            int starIndex = i + 1;
            m_Stars[i] = root.Find(root, "Star" + starIndex);
        }
    }

    public override void Refresh(int index)
    {
        base.Refresh(index);

        ReadOnlyCollection<AchievementData> achievements = AchievementsDatabase.Instance().GetAchievements();

        // An index past the end of the list leaves the row showing whatever it held before.
        if (achievements.Count > index)
        {
            AchievementData achievementData = achievements[index];

            m_Title.SetTextTag(achievementData.GetTitleTag());
            m_Description.SetTextTag(achievementData.GetDescriptionTag());
            m_Reward.SetText(achievementData.GetNextReward().ToString());
            m_RewardNull.SetVisible(true);
            m_Count.SetText(string.Format("{0} / {1}", achievementData.GetCount(), achievementData.GetTarget()));
            m_Count.SetVisible(true);

            //Show milestones.
            int stars = 0;

            for(int i = 0; i < m_MaxStars; ++i)
            {
                // Each star is visible only when its milestone is claimed, and stars counts the
                // claimed ones.
                m_Stars[i].SetVisible(achievementData.m_Claimed[i]);
                if (achievementData.m_Claimed[i])
                    ++stars;
            }

            //Show progress bar.
            float ratio = achievementData.GetCompletionRatio();
            m_CountFill.SetHorizontalFillCrop(ratio);
            m_CountFill.SetVisible(true);
            m_CountBackground.SetVisible(true);

            // The claim button replaces the progress bar while a star is waiting to be claimed.
            m_ProgressBar.SetVisible(!achievementData.IsWaitingToClaimStar());
            m_ClaimButton.SetVisible(achievementData.IsWaitingToClaimStar());

            // More than two stars means all three are claimed, so the progress area stays visible
            // but its fill, background, count, reward and claim button are hidden.
            if(stars > 2)
            {
                m_ProgressBar.SetVisible(true);
                m_ClaimButton.SetVisible(false);

                m_CountFill.SetVisible(false);
                m_CountBackground.SetVisible(false);
                m_Count.SetVisible(false);
                m_RewardNull.SetVisible(false);
            }
        }
    }
}
