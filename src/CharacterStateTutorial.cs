/*
 * Holds a character until the build-menu tutorial is complete or tutorials are disabled, then
 * queues a return to idle, which re-checks for work.
 */
using UnityEngine;
using Jet;

class CharacterStateTutorial : CharacterStateBase
{
    public CharacterStateTutorial() : base()
	{
	}

	public override void Process()
	{
        base.Process();

        if ( GameConfig.TUTORIAL_ENABLED == false  || QuestManager.Instance().IsTutorialQuestComplete("TutorialBuildMenu") == true)
        {
            // Tutorial over - back to idle
            m_StateMachine.ChangeState(typeof(CharacterStateIdle));
        }
	}
}
