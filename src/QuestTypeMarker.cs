/*
 * Sets the quest to Claimed on its first Process call, after the tutorial base processing.
 */
using UnityEngine;

public class QuestTypeMarker : QuestTypeTutorial
{		
	public override void Process()
	{
		base.Process();
		
		if( m_State != QuestState.Claimed )
		{
			m_State = QuestState.Claimed;
		}
	}
}
