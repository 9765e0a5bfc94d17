/*
 * Each tick, checks whether an idle character should go back to work and otherwise lets them
 * wander. Checks run in priority order: an unfinished build-menu tutorial leads to the tutorial
 * state, an allocated building to fishing or at-building work, and a carried resource to the store
 * run. Only a character with none of these wanders. Wandering picks a target whenever none is
 * pending: sometimes the quest's focus building, otherwise the campfire or a random terrain point.
 * After arriving, the character waits out a timer before PickNextMove clears the target. A
 * campfire-move event, subscribed from OnEnter to OnExit, shortens that wait.
 */
using System;
using UnityEngine;
using Jet;

public class CharacterStateIdle : CharacterStateBase
{
    float m_IdleTimer;
    Vector3 m_TargetPos = new Vector3();
    bool m_HasTargetPos;

    /// <summary>
    /// Counts down idle animation loops until a special idle clip is chosen.
    /// </summary>
    int m_IdleLoopCounter;
    /// <summary>
    /// Moves made since the last quest-building visit; each one raises the chance of the next
    /// visit.
    /// </summary>
    int m_IdleMovementCount;
    /// <summary>
    /// Number of moves needed before a quest-building visit can happen: 1 to 3, because the integer
    /// Random.Range excludes its upper bound.
    /// </summary>
    int m_IdleMovesUntilTutorialHint;

    public CharacterStateIdle()
        : base()
    {
    }

    public override void OnExit()
    {
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnCampFireMove), "cfmove");
    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnCampFireMove), "cfmove");
        // Integer range, so 2 to 9.
        m_IdleLoopCounter = UnityEngine.Random.Range(2, 10);
        m_IdleMovementCount = 0;
        m_IdleMovesUntilTutorialHint = UnityEngine.Random.Range(1, 4);
        PickNextMove();

        // Marks a target as pending without moving, so the character first stands for the 0.5–5 s
        // timer set below, which replaces the one from PickNextMove.
        m_HasTargetPos = true;
        m_IdleTimer = UnityEngine.Random.Range(0.5f, 5f);
    }

    public override void Process()
    {
        PeopleManager.Person person = m_Character.GetPerson();
        if (person != null)
        {
            // Quickly keep trying to get them back to work.

            // Check Building first.
            if (QuestManager.Instance().IsTutorialQuestComplete("TutorialBuildMenu") == false)
            {
                // Not completed tutorial, wait for complete
                m_StateMachine.ChangeState(typeof(CharacterStateTutorial));
            }
            else
            {
                if (person.GetAllocatedBuilding() != null)
                {
                    // An exact type comparison, so only a FishingSpot itself routes to fishing.
                    if (person.GetAllocatedBuilding().GetType() == typeof(FishingSpot))
                    {
                        m_StateMachine.ChangeState(typeof(CharacterStateGoFishing));
                    }
                    else
                    {
                        m_StateMachine.ChangeState(typeof(CharacterStateAtBuilding));
                    }
                }
                else if (person.IsCarryingResource())
                {
                    // Check Resource next.
                    m_StateMachine.ChangeState(typeof(CharacterStateReturnResourceToStore));
                }
                else
                {
                    ProcessIdleBehaviour();
                }
            }
        }
        else
        {
            // For spawn boat
            ProcessIdleBehaviour();
        }
    }

    private void ProcessIdleBehaviour()
    {
        // Holding Space and the left mouse button sends every idle character that processes this
        // tick to the terrain under the cursor.
        if (Input.GetKey(KeyCode.Space))
        {
            if (Input.GetMouseButton(0))
            {
                m_TargetPos = GameWorld.GetInstance().GetTerrainPosUnderTouch(Input.mousePosition);
                m_Character.MoveToLocation(m_TargetPos);
                m_HasTargetPos = true;
            }
        }

        CampFire campFire = CampFire.GetInstance();
        Building buildingToVisit = null;

        // A visit needs no pending target, more moves than the threshold, and a roll:
        // Random.Range(0,100) gives 0–99, plus 5 per move, must exceed 50. Example: after 4 moves
        // the bonus is 20, so rolls 31–99 pass, a 69% chance.
        if (m_HasTargetPos == false && m_IdleMovementCount > m_IdleMovesUntilTutorialHint && UnityEngine.Random.Range(0, 100) + (m_IdleMovementCount * 5) > 50)
        {
            string buildingQuestID = QuestManager.Instance().GetQuestBuildingFocusId();
            if (buildingQuestID != null && buildingQuestID.Length > 0)
            {
                // Get building
                buildingToVisit = GameWorld.GetInstance().FindBuildingByID(buildingQuestID);
            }
        }

        if (buildingToVisit != null)
        {
            if (m_HasTargetPos == false)
            {
                // A visit resets the move count and sets a short 0.5–3 s linger in place of the
                // 10–45 s from PickNextMove.
                m_TargetPos = buildingToVisit.GetLocationForAIToVisit();
                m_Character.MoveToLocation(m_TargetPos);
                m_HasTargetPos = true;
                m_IdleMovementCount = 0;
                m_IdleTimer = UnityEngine.Random.Range(0.5f, 3f);
            }
        }
        else if (campFire != null)
        {
            if (m_HasTargetPos == false)
            {
                m_TargetPos = campFire.GetLocationForAIToVisit();
                m_Character.MoveToLocation(m_TargetPos);
                m_HasTargetPos = true;
                m_IdleMovementCount++;
            }
        }
        else
        {
            if (m_HasTargetPos == false)
            {
                Vector2 target = new Vector2();
                target.x = UnityEngine.Random.Range(0f, Screen.width);
                target.y = UnityEngine.Random.Range(0f, Screen.height);
                Vector3 terrainPos = GameWorld.GetInstance().GetTerrainPosUnderTouch(target);

                // Points at height 1 or lower are rejected without moving, but the target still
                // counts as set, so the timer runs and the character retries once it expires.
                if (terrainPos.y > 1.0f)
                {
                    m_TargetPos = terrainPos;
                    m_Character.MoveToLocation(m_TargetPos);
                    m_IdleMovementCount++;
                }
                m_HasTargetPos = true;
            }
        }

        // The timer only runs once the character has stopped; while waiting they face the
        // campfire.
        if (m_Character.IsTravelling() == false)
        {
            if (campFire != null)
            {
                m_Character.LookAt(campFire.transform.position);
            }
            m_IdleTimer -= Time.deltaTime;
            if (m_IdleTimer < 0f)
            {
                PickNextMove();
            }
        }
    }

    private void OnCampFireMove(System.Object o = null)
    {
        // Only characters that already have a target are affected; their wait is cut to 0–3 s so
        // they soon choose a new target.
        if (m_HasTargetPos == true)
        {
            m_IdleTimer = UnityEngine.Random.Range(0f, 3f);
        }
    }

    private void PickNextMove()
    {
        // Clearing the target makes the next ProcessIdleBehaviour choose a destination. For
        // campfire or random moves, this 10–45 s becomes the wait after arriving.
        m_IdleTimer = UnityEngine.Random.Range(10f, 45f);
        m_HasTargetPos = false;
    }

    public override AnimationMappings.AnimationID GetIdleAnimation()
    {
        // Called once per idle loop. Plain Idle plays until the counter reaches zero; then the
        // counter resets to 2–4 and a special clip is chosen. Example: counter 1 drops to 0, and a
        // roll of 0–39 (40%) gives Idle_Special, otherwise Idle_Special2.
        m_IdleLoopCounter--;
        if (m_IdleLoopCounter > 0)
        {
            return AnimationMappings.AnimationID.Idle;
        }

        m_IdleLoopCounter = UnityEngine.Random.Range(2, 5);
        int randLoop = UnityEngine.Random.Range(0, 100);
        if (randLoop < 40)
        {
            return AnimationMappings.AnimationID.Idle_Special;
        }
        return AnimationMappings.AnimationID.Idle_Special2;
    }

}
