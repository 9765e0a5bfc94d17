/*
 * Shows the remove context control in Init. Each Process call then checks whether the selected
 * building is an Obstacle, and the first time it is, queues the obstacle message with a negative
 * duration and claims the quest.
 */
using UnityEngine;

public class QuestTypeTutorialObstacles : QuestType
{  
  public override void Init (QuestData data, int createdAtLevel)
  {
    base.Init (data, createdAtLevel);
    QuestManager.Instance().SetElementVisibility(UIElement.eContext_Remove, true);
  }
  
  public override void Process()
  {
    base.Process();

    if(m_State == QuestState.Claimed) return;

    Obstacle obstacle = GameWorld.GetInstance().GetSelectedBuilding() as Obstacle;

    if(obstacle != null)
    {
      MenuLayerMessage.QueueMessage(MenuLayerMessage.GetPhrase("TutorialObstacles"), MenuLayerMessage.Location.eTutorialBottom, -1.0f);
      m_State = QuestState.Claimed;
    }
  }
}
