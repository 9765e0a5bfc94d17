/*
 * Tutorial that asks the player to rotate a building after picking one up. The pickup event queues
 * the rotate hint only when the message queue is empty. Process then waits for the queue to empty,
 * moves to eDone, and on the next Active call sets the quest to Claimed.
 */
using UnityEngine;

public class QuestTypeTutorialRotateBuilding : QuestType
{
	private enum Stage
	{
		eWaitForEvent,
		eWaitForMessage,
		eDone
	};
	
	private Stage m_Stage;
	
	public QuestTypeTutorialRotateBuilding()
	{
	}
	
	public override void Init( QuestData data, int createdAtLevel )
	{
		base.Init (data, createdAtLevel);
		EventManager.Instance().RegisterForEvent(OnPickupBuilding, "bup");
	}
	
	public override void Release()
	{
		base.Release();
	}
	
	public override void Process()
	{
		base.Process ();
		
		// Stages advance only while Active; eWaitForEvent has no case because OnPickupBuilding
		// moves it on.
		if( m_State == QuestState.Active )
		{
			switch( m_Stage )
			{
			case Stage.eWaitForMessage:
				// An empty queue moves the stage to eDone, and the following call claims the
				// quest.
				if( MenuLayerMessage.GetMessageQueueCount() < 1 )
				{
					m_Stage = Stage.eDone;
				}
				break;
			case Stage.eDone:
				m_State = QuestState.Claimed;
				break;
			}
		}
	}
	
	public void OnPickupBuilding( object data )
	{
		if( m_Stage == Stage.eWaitForEvent )
		{
			// A pickup while any message is queued is ignored, leaving the stage at eWaitForEvent
			// for a later pickup.
			if( MenuLayerMessage.GetMessageQueueCount() < 1 )
			{
				MenuLayerMessage.QueueMessage( Jet.SVG.DictionaryManager.GetPhraseFromDefultDictionary( "TutorialRotateBuilding" ), MenuLayerMessage.Location.eTutorialBottom, -1 );
				m_Stage = Stage.eWaitForMessage;
			}
		}
	}
}
