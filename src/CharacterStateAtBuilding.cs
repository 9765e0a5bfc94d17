/*
 * Keeps a person working at their allocated building: the character walks to a spot the building
 * chooses, faces it on arrival and picks a new spot after 10 to 45 seconds. While active it
 * listens for "bmove" to re-target when that building moves, and it drops to the idle state once
 * the person has no building.
 */
using UnityEngine;

public class CharacterStateAtBuilding : CharacterStateBase
{
    private float m_Timer = 0.0f;
    private bool m_HasTargetPos = false;
    Vector3 m_TargetPos = new Vector3();
    protected Building m_Building = null;

    #region Monobehaviour Functions
    public override void OnExit()
    {
        EventManager.Instance().DeRegisterForEvent(OnBuildingMoved, "bmove");
    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);

        EventManager.Instance().RegisterForEvent(OnBuildingMoved, "bmove");
        m_HasTargetPos = false;
    }
    #endregion

    #region Movement Processing
    public override void Process()
    {
        PeopleManager.Person p = m_Character.GetPerson();
        if (p == null)
            return;

        if (p.GetAllocatedBuilding() == null) // No longer allocated to a building??
        {
            m_StateMachine.ChangeState(typeof(CharacterStateIdle), true);    
            return;
        }


        if (!m_HasTargetPos)
        {
            MoveToBuilding();
        }

        if (!m_Character.IsTravelling())
        {
            if (m_Building != null)
            {
                SetLookAt();
            }

            // The wait only counts down while the character stands still, and m_Timer is not reset
            // on entry, so a first arrival with the timer at 0 picks a new spot at once.
            m_Timer -= Time.deltaTime;
            if (m_Timer < 0.0f)
            {
                PickNextMove();
            }
        }
    }

	protected virtual void SetLookAt()
	{
        // At a fishing spot the character looks away from it: the look target is its own position
        // pushed further along the building-to-character direction.
        if (m_Building.GetType() == typeof(FishingSpot))
        {
            Vector3 awayFromBuilding = m_Character.transform.position - m_Building.transform.position;
            m_Character.LookAt(m_Character.transform.position + awayFromBuilding);
        }

        else
        {
    		m_Character.LookAt(m_Building.transform.position);
        }
	}

    private void OnBuildingMoved(object o = null)
    {
        if (o == null)
            return;

        Building b = o as Building;
        if (b == null)
            return;

        PeopleManager.Person p = m_Character.GetPerson();
        // Only a move of this person's own building triggers re-targeting.
        if (p == null || p.GetAllocatedBuilding() != b)
            return;

        MoveToBuilding();
    }

    public override void OnReturnFromIdle()
    {
        base.OnReturnFromIdle();
        if (m_HasTargetPos)
        {
            // A character that already had a target is placed there at once instead of walking.
            m_Character.TeleportToTargetLocation();
        }
    }

    protected void MoveToBuilding()
    {
        m_Building = m_Character.GetPerson().GetAllocatedBuilding();
        m_TargetPos = m_Building.GetLocationForAIToVisit();
        m_Character.MoveToLocation(m_TargetPos);
        m_HasTargetPos = true;
    }

    protected void PickNextMove()
    {
        m_Timer = Random.Range(10.0f, 45.0f);
        m_HasTargetPos = false;
    }
    #endregion
}
