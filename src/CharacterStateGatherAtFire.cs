/*
 * Sends the character to a spot given by the camp fire, faces the fire on arrival and picks a new
 * spot after 10 to 45 seconds. It returns to the idle state once there is no camp fire or
 * gathering is disabled.
 */
using UnityEngine;

public class CharacterStateGatherAtFire : CharacterStateBase
{
    private float m_IdleTimer = 0.0f;
    private bool m_HasTargetPos = false;
    Vector3 m_TargetPos = new Vector3();

    #region Monobehaviour Functions
    public override void OnExit()
    {
        EventManager.Instance().DeRegisterForEvent(OnCampFireMove, "cfmove");
    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);

        // Registered here and removed in OnExit, so only the active state reacts to fire moves.
        EventManager.Instance().RegisterForEvent(OnCampFireMove, "cfmove");
        PickNextMove();
    }
    #endregion

    #region Idle Behaviour
    public override void Process()
    {
        if (CampFire.GetInstance() == null || !CampFire.GetInstance().IsGatherAtFireEnabled())
        {
            m_StateMachine.ChangeState(typeof(CharacterStateIdle), true);
            return;
        }

        ProcessIdleBehaviour();
    }

    public override AnimationMappings.AnimationID GetInteractionAnimation(Building b)
    {
        return AnimationMappings.AnimationID.Idle;
    }

    private void ProcessIdleBehaviour()
    {
        var fire = CampFire.GetInstance();
        if (fire != null && !m_HasTargetPos)
        {
            m_TargetPos = fire.GetLocationForAIToVisit();
            m_Character.MoveToLocation(m_TargetPos);
            m_HasTargetPos = true;
        }


        if (!m_Character.IsTravelling())
        {
            if (fire != null)
            {
                m_Character.LookAt(fire.transform.position);
            }
            m_IdleTimer -= Time.deltaTime;
            if (m_IdleTimer < 0.0f)
            {
                PickNextMove();
            }
        }
    }

    private void OnCampFireMove(object o = null)
    {
        if (m_HasTargetPos)
        {
            // A fire move cuts the wait to under 3 seconds, but the wait only counts down once the
            // character stops, so one already walking reaches the old spot first.
            m_IdleTimer = Random.Range(0.0f, 3.0f);
        }
    }

    private void PickNextMove()
    {
        m_IdleTimer = Random.Range(10.0f, 45.0f);
        m_HasTargetPos = false;
    }
    #endregion
}
