/*
 * Drives an animal's wandering: an animal tied to a building is kept within 2 units of it and sent
 * to a spot the building supplies, while a free animal picks a random screen point and walks to
 * the terrain under it. Once it stops, it waits 5 to 30 seconds before choosing again, and
 * GetIdleAnimation mixes plain idles with two special ones.
 */
using UnityEngine;

public class CharacterStateAnimal : CharacterStateBase
{
    private int m_IdleLoopCounter = 0;
    private float m_IdleTimer = 0.0f;
    private bool m_HasTargetPos = false;
    Vector3 m_TargetPos = new Vector3();

    #region Monobehaviour Functions
    public override void OnExit()
    {
    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);

        // DEFAULT IDLE...
        m_IdleLoopCounter = Random.Range(2, 10);
        // The counter is decremented before it is checked, so a start of 2 to 9 gives 1 to 8 plain
        // idles before the first special one.
        PickNextMove();
    }
    #endregion

    public override void Process()
    {
        ProcessIdleBehaviour();
    }

    #region Idle Behaviour
    private void ProcessIdleBehaviour()
    {
        // DEBUG TEST
        if (Input.GetKey(KeyCode.Space) && m_Character.GetParentBuilding() == null)
        {
            if (Input.GetMouseButton(0))
            {
                m_TargetPos = GameWorld.GetInstance().GetTerrainPosUnderTouch(Input.mousePosition);
                m_Character.MoveToLocation(m_TargetPos);
                m_HasTargetPos = true;
            }
        }

        if (m_Character.GetParentBuilding() != null)
        {
            // Straying more than 2 units snaps the animal back onto the building, and moving to
            // its own position stops any walk in progress.
            if ((m_Character.GetParentBuilding().transform.position - m_Character.transform.position).magnitude > 2.0f)
            {
                m_Character.CancelInvoke();
                m_Character.transform.position = m_Character.GetParentBuilding().transform.position;
                m_Character.MoveToLocation(m_Character.transform.position);
                m_HasTargetPos = false;
            }
        }

        if (!m_HasTargetPos)
        {
            if (m_Character.GetParentBuilding() != null)
            {
                m_TargetPos = m_Character.GetParentBuilding().GetAnimalAIPos();
                
                m_TargetPos.y = GameWorld.GetInstance().GetTerrainHeight(m_TargetPos.x, m_TargetPos.z);
                m_Character.MoveToLocation(m_TargetPos);
                m_HasTargetPos = true;
            }

            else
            {
                Vector2 rand = new Vector2(Random.Range(0.0f, (float)Screen.width), Random.Range(0.0f,(float)Screen.height));
                Vector3 pos = GameWorld.GetInstance().GetTerrainPosUnderTouch(rand);

                // Points at or below height 1.0 are rejected, yet m_HasTargetPos is still set, so
                // the animal stays put until the idle timer runs out.
                if (pos.y > 1.0f)
                {
                    m_TargetPos = pos;
                    m_Character.MoveToLocation(m_TargetPos);
                }

                m_HasTargetPos = true;
            }
        }

        if (!m_Character.IsTravelling())
        { 
            // The timer only runs while the animal stands still, so a long walk does not shorten
            // the wait.
            m_IdleTimer -= Time.deltaTime;
            if (m_IdleTimer < 0.0f)
            {
                PickNextMove();
            }
        }
    }

    private void PickNextMove()
    {
        m_IdleTimer = Random.Range(5.0f, 30.0f);
        m_HasTargetPos = false;
    }
    #endregion

    #region Animation Override
    public override AnimationMappings.AnimationID GetIdleAnimation()
    {
        // A counter of 3 gives Idle, Idle, then a special idle on the third call, after which the
        // counter restarts at 2 to 4.
        m_IdleLoopCounter--;

        if (m_IdleLoopCounter > 0)
        {
            return AnimationMappings.AnimationID.Idle;
        }
        else
        {
            m_IdleLoopCounter = Random.Range(2, 5);
            int rand = Random.Range(0, 100);
            // Values 0 to 39 out of 0 to 99 give Idle_Special 40% of the time, and Idle_Special2
            // the rest.
            if (rand < 40)
            {
                return AnimationMappings.AnimationID.Idle_Special;
            }
       
            return AnimationMappings.AnimationID.Idle_Special2;
        }
    }
    #endregion
}
