/*
 * Makes a forest entry point whose harvest actions appear only while the quest manager shows the
 * entry-point harvest element. While harvesting, its AI interaction animation uses the axe variant
 * when the action's tool for the season in which harvesting started is "Axe".
 */
using UnityEngine;
using System.Collections.Generic;

public class ForestEntryPoint : HarvestableBuilding
{
    protected override List<HarvestAction> GetFilteredHarvestActions()
    {
        if (QuestManager.Instance().GetElementVisibility(UIElement.eAction_HarvestEntryPoint))
        {
            return base.GetFilteredHarvestActions();
        }
        return new List<HarvestAction>();
    }

    public override AnimationMappings.AnimationID GetAIInteractionAnimation(PeopleManager.Person person)
    {
        if (IsHarvesting())
        {
            if (m_HarvestAction.GetToolId(m_SeasonHarvestActionStarted) == "Axe")
                return AnimationMappings.AnimationID.Interact_WithAxe;

            return AnimationMappings.AnimationID.Interact;
        }

        return base.GetAIInteractionAnimation(person);
    }
}
