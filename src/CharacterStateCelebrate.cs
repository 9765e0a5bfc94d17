/*
 * Stops the character and has it face the camera, using the celebrate animation for both idle and
 * interaction. Once the global celebration ends, it waits 5 seconds and returns to the idle state.
 */
using UnityEngine;

public class CharacterStateCelebrate : CharacterStateBase
{
    private int m_IdleLoopCounter = 0;
    private float m_IdleTimer = 0.0f;
    private bool m_HasTargetPos = false;
    private float m_ExitTimer = 3.0f;
    Vector3 m_TargetPos = new Vector3();

    #region Monobehaviour Functions
    public override void OnExit()
    {
    }

    public override void OnEnter(AICharacter character)
    {
        m_ExitTimer = 5.0f;
        base.OnEnter(character);

        m_Character.CancelMovement();
    }
    #endregion

    #region Celebrate Behaviour
    public override void Process()
    {

        if (!AICharacter.GetGlobalCelebration())
        {
            // The countdown is not reset if a celebration starts again, so time spent outside
            // celebrations adds up toward the 5 seconds.
            m_ExitTimer -= Time.deltaTime;
            if (m_ExitTimer <= 0.0f)
            {
				m_StateMachine.ChangeState(typeof(CharacterStateIdle), true);
            }
        }

        m_Character.LookAt(CameraController.GetInstance().transform.position);
    }
    #endregion

    #region Animation Override
    public override AnimationMappings.AnimationID GetIdleAnimation()
    {
        return AnimationMappings.AnimationID.Celebrate;
    }

    public override AnimationMappings.AnimationID GetInteractionAnimation(Building b)
    {
        return GetIdleAnimation();
    }
    #endregion
}
