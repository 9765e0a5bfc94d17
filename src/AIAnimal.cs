/*
 * Drives an animal character. On the first Update it creates its state machine in the animal state
 * and places itself at its parent building's animal spot, or at a random spot moved onto the nav
 * mesh. Each later Update runs the state machine instead. Assets are refreshed first whenever they
 * are flagged invalid. RefreshAnimations chooses idle, walk or run from how far the character
 * moved since the last frame and how far it is from its goal. It ends travel once the character is
 * within half a unit of that goal.
 */
using UnityEngine;

public class AIAnimal : AICharacter 
{
    int m_FrameCount = 0;

    // Use this for initialization
    public override void Start()
    {
        base.Start();
    }

    // Update is called once per frame
    public override void Update()
    {
        if (m_AssetsInvalid == true)
        {
            RefreshAssets();
        }

        ++m_FrameCount;

        if (m_Initialised == false)
        {
            // Initialise already runs the state machine once, so the first frame does not also
            // call Process.
            Initialise();
        }
        else
        {
            m_StateMachine.Process();
        }
    }

    // Update is called after all other updates
    public override void LateUpdate()
    {
        base.LateUpdate();
    }

    //------------------------------------------------------------
    public override void Initialise()
    {
        m_StateMachine = new CharacterStateMachine(this);
        m_StateMachine.ChangeState(typeof(CharacterStateAnimal));

        // Fallback spawn spot with x between 10 and 25 and z between -5 and 20; its height comes
        // from the terrain below.
        Vector3 newPos = new Vector3(Random.Range(10.0f, 25.0f), 0.0f, Random.Range(-5.0f, 20.0f));
        if (GetParentBuilding() != null)
        {
            newPos = GetParentBuilding().GetAnimalAIPos();
            newPos.y = GameWorld.GetInstance().GetTerrainHeight(newPos.x, newPos.z);
        }
        else
        {
            newPos.y = GameWorld.GetInstance().GetTerrainHeight(newPos.x, newPos.z);
            NavMeshHit outHit;
            // Moves to the nearest nav mesh point within 100 units; if none is found, the terrain
            // position is kept.
            if (NavMesh.SamplePosition(newPos, out outHit, 100.0f, NavMesh.AllAreas) == true)
            {
                newPos = outHit.position;
            }
        }

        transform.position = newPos;

        // The target starts at the spawn point, so the character begins with nowhere to walk.
        m_TargetPosition = transform.position;
        m_StateMachine.Process();

        m_Initialised = true;
    }

    //------------------------------------------------------------
    public override void RefreshAnimations()
    {
        if ( m_Travelling == true )
        {
            // A journey cannot end before its fourth travelling frame, even if it starts within
            // 0.5 units of the goal.
            if ( GetDistanceToDesiredLocaiton() < 0.5f && m_TravellingFrames > 3)
            {
                m_TargetPosition = transform.position;

                PlayAnimation(AnimationMappings.AnimationID.Idle);

                m_Travelling = false;
            }
            else
            {
                Vector3 moveDir = transform.position - m_PreviousFramePos;
                m_PreviousFramePos = transform.position;

                moveDir.y = 0.0f;
                // Horizontal speed per second from this frame's movement; for example, 0.05 units
                // in a 0.02 s frame gives 2.5.
                float velocityTest = moveDir.magnitude / Time.deltaTime;

                // While the path is still being computed, or the speed is at most 0.1, idle is
                // shown rather than walking on the spot.
                if (m_NavMeshAgent.pathPending == true || velocityTest <= 0.1f)
                {
                    PlayAnimation(AnimationMappings.AnimationID.Idle);
                }
                else
                {
                    // Beyond 4 units it runs; closer in it walks, and the agent speed is switched
                    // to match the animation.
                    if (GetDistanceToDesiredLocaiton() > 4.0f)
                    {
                        m_NavMeshAgent.speed = m_RunSpeed;
                        PlayAnimation(AnimationMappings.AnimationID.Run);
                    }
                    else
                    {
                        m_NavMeshAgent.speed = m_WalkSpeed;
                        PlayAnimation(AnimationMappings.AnimationID.Walk);
                    }

                    if (velocityTest > 0.0f)
                    {
                        SetAnimationSpeed(velocityTest);
                    }
                }
            }
        }

        if ( m_Travelling == false)
        {
            // When not travelling, the position is pinned to the target, which arrival set to the
            // stopping point.
            transform.position = m_TargetPosition;
            if (IsAnimationFinished() == true)
            {
                // When the current animation ends, the state's idle animation is played, or plain
                // idle if there is no state.
                if (m_StateMachine != null && m_StateMachine.GetState() != null)
                {
                    PlayAnimation(m_StateMachine.GetState().GetIdleAnimation());
                }
                else
                {
                    PlayAnimation(AnimationMappings.AnimationID.Idle);
                }
            }
        }
    }
}
