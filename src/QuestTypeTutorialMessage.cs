/*
 * Two small quests for the message queue. QuestTypeTutorialMessage splits its data on ';',
 * dropping empty entries, queues each block through ParseAndQueueMessage and claims itself on its
 * first Process call. QuestTypeTutorialMessageCleared claims itself once the queue is empty.
 */
using System;
using UnityEngine;

public class QuestTypeTutorialMessage : QuestType
{
  enum Phase
  {
    eParseData,
  }

  Phase m_Phase = Phase.eParseData;

  public override void Init (QuestData data, int createdAtLevel)
  {
    base.Init (data, createdAtLevel);
  }
  
  public override void Process()
  {
    base.Process();
    switch (m_Phase)
    {
      case Phase.eParseData:
        //Split into message blocks
        string[] messages = m_Data.m_Data.Split(new char[1] {';'}, StringSplitOptions.RemoveEmptyEntries);
        //For each message split details
        foreach(string msg in messages)
        {
          MenuLayerMessage.ParseAndQueueMessage(msg);
        }

        m_State = QuestState.Claimed;
        break;
      default:
        break;
    }
  }
}

public class QuestTypeTutorialMessageCleared : QuestType
{
  public override void Process()
  {
    base.Process();
    if (MenuLayerMessage.GetMessageQueueCount() < 1)
    {
      m_State = QuestState.Claimed;
    }
  }
}
