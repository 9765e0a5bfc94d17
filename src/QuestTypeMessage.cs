/*
 * Sets the quest to Complete on its first Process call after base processing, and reports a fixed
 * messages HUD icon.
 */
using UnityEngine;

public class QuestTypeMessage : QuestType
{
	public override void Process()
	{
		base.Process();
		
		if( m_State != QuestState.Complete )
		{
			m_State = QuestState.Complete;
		}
	}
	
	public override string GetIcon()
	{
		return "HUD_Icon_Messages.png";
	}
}
