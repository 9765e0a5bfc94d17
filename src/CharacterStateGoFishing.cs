/*
 * Takes a character onto the shared fishing boat and keeps them seated there. On entry the
 * character registers with the boat singleton and a sub-state advances: if the boat is ashore or
 * returning, they walk to a beach boarding point and board once they have arrived while the boat
 * is on shore; if it is already out, they board at once. While on board, each tick snaps position
 * and rotation to the assigned seat, and the animation override plays rowing or fishing clips
 * chosen by seat and boat state. Losing the building allocation sends the character back to idle,
 * and leaving the state removes them from the boat.
 */
using UnityEngine;
using Jet;

public class CharacterStateGoFishing : CharacterStateBase
{
    /// <summary>
    /// Progress of this trip; reset to eInit on every enter.
    /// </summary>
    enum State
    {
        eInit = 0,
        eTravelToBoardLocation,
        eBoardBoat,
        eOnBoat,
    };

    State m_State;
    float m_Timer;
    Vector3 m_TargetPos = new Vector3();
    bool m_HasTargetPos;
    protected Building m_Building;

    public CharacterStateGoFishing()
        : base()
    {
    }

    public override void OnExit()
    {
        // Releases the character's place on the boat, pairing the registration made in OnEnter.
        FishingBoat.GetInstance().RemoveCharacter(m_Character);
    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);
        m_State = State.eInit;
        // Registration comes first because the seat lookups in Process are keyed by this
        // character.
        FishingBoat.GetInstance().RegisterCharacter(m_Character);
    }

    /// <summary>
    /// The boat, not navigation, drives the character's position, but only while seated.
    /// </summary>
    public override bool StateOverridesPosition()
    {
        return m_State == State.eOnBoat;
    }

    public override bool IsOnboardBoat()
    {
        return m_State == State.eOnBoat;
    }

    /// <summary>
    /// On resume the character goes straight into the seat, however far the approach had got; a
    /// character already seated is left unchanged.
    /// </summary>
    public override void OnReturnFromIdle()
    {
         base.OnReturnFromIdle();
        switch (m_State)
        {
            case State.eInit:
            case State.eTravelToBoardLocation:
            case State.eBoardBoat:
                m_State = State.eOnBoat;
                break;

            case State.eOnBoat:
                break;
        }
    }

    public override void Process()
    {
        FishingBoat boat = FishingBoat.GetInstance();
        switch (m_State)
        {
            case State.eInit:
                {
                    // Boat states not listed leave the sub-state at eInit, so the check repeats on
                    // the next tick.
                    switch( boat.GetState() )
                    {
                        case FishingBoat.BoatState.eOnShore:
                        case FishingBoat.BoatState.eReturningToShore:
                            {
                                // Both shore-side boat states send the character to the beach,
                                // where a returning boat is waited for.
                                m_Character.MoveToLocation(boat.GetBeachBoardLocation(m_Character));
                                m_State = State.eTravelToBoardLocation;
                                break;
                            }

                        // A boat that is already out cannot be walked to, so the character boards
                        // directly and is snapped to the seat on the following ticks.
                        case FishingBoat.BoatState.eOnWayToSpot:
                        case FishingBoat.BoatState.eAtFishingSpot:
                            {
                                m_State = State.eBoardBoat;
                                break;
                            }
                    }
                }
                break;

            case State.eTravelToBoardLocation:
                {
                    // Losing the building allocation while walking abandons the trip. The idle
                    // switch is queued, so OnExit, which removes the boat entry, runs on the next
                    // tick.
                    if (m_Character.GetPerson().GetAllocatedBuilding() == null)
                    {
                        m_StateMachine.ChangeState(typeof(CharacterStateIdle));
                    }
                    else
                    {
                        // Boarding needs both arrival and the boat on shore; a character who
                        // arrives while the boat is returning waits here.
                        if (m_Character.IsTravelling() == false)
                        {
                            if (boat.GetState() == FishingBoat.BoatState.eOnShore)
                            {
                                m_State = State.eBoardBoat;
                            }
                        }
                    }
                }
                break;

            case State.eBoardBoat:
                {
                    // A separate one-tick step between travel and being seated.
                    m_State = State.eOnBoat;
                    break;
                }

            case State.eOnBoat:
                {
                    // Match position with the boat (More seat position approach, probably can add anchor point if any special animation requires.
                    Vector3 pos = boat.GetSeatLocation(m_Character);
                    // Written every tick so the character rides along as the boat moves.
                    m_Character.transform.position = pos;

                    if (FishingBoat.GetInstance().GetState() == FishingBoat.BoatState.eAtFishingSpot)
                    {
                        switch (FishingBoat.GetInstance().GetSeatID(m_Character))
                        {
                            case FishingBoat.BoatSeat.eRightFront:
                            case FishingBoat.BoatSeat.eRightBack:
                                // At the fishing spot the side seats face outward: right seats
                                // turn +90 degrees about Y relative to the boat, left seats -90
                                // degrees, and the bow keeps the boat's heading.
                                m_Character.transform.rotation = boat.transform.rotation * Quaternion.Euler(0f, 90f, 0f);
                                break;
                            case FishingBoat.BoatSeat.eLeftFront:
                            case FishingBoat.BoatSeat.eLeftBack:
                                m_Character.transform.rotation = boat.transform.rotation * Quaternion.Euler(0f, -90f, 0f);
                                break;
                            case FishingBoat.BoatSeat.eBow:
                                m_Character.transform.rotation = boat.transform.rotation;
                                break;
                        }
                    }
                    else
                    {
                        if (FishingBoat.GetInstance().GetSeatID(m_Character) == FishingBoat.BoatSeat.eBow)
                        {
                            m_Character.transform.rotation = boat.transform.rotation;
                        }
                        else
                        {
                            // While under way, every seat except the bow faces backward, 180
                            // degrees from the boat's heading, as rowers do.
                            m_Character.transform.rotation = boat.transform.rotation * Quaternion.Euler(0f, 180f, 0f);
                        }
                    }

                    // An unallocated character only leaves once the boat is ashore. They are
                    // placed at the beach point, given it as their move target so navigation
                    // starts there, and then switched to idle.
                    if (m_Character.GetPerson().GetAllocatedBuilding() == null && boat.GetState() == FishingBoat.BoatState.eOnShore)
                    {
                        Vector3 beachLoc = boat.GetBeachBoardLocation(m_Character);
                        m_Character.transform.position = beachLoc;
                        m_Character.MoveToLocation(beachLoc);
                        m_StateMachine.ChangeState(typeof(CharacterStateIdle));
                    }
                    break;
                }
        }

        switch (FishingBoat.GetInstance().GetState())
        {
            case FishingBoat.BoatState.eOnShore:
                break;
            case FishingBoat.BoatState.eReturningToShore:
                break;
            case FishingBoat.BoatState.eOnWayToSpot:
                break;
            case FishingBoat.BoatState.eAtFishingSpot:
                {
                }
                break;
        }
    }

    protected virtual void SetLookAt()
    {
    }

    public override bool OverrideCharacterAnimations()
    {
        // Takes over animation only while seated; returning false lets the character's default
        // animation run.
        if (IsOnboardBoat())
        {
            if (FishingBoat.GetInstance().GetState() == FishingBoat.BoatState.eAtFishingSpot)
            {
                AnimationMappings.AnimationID m_CurrentAnimationID = m_Character.GetCurrentAnimationMapping();

                // Any other clip is replaced by the cast. Once a cast or fishing idle clip
                // finishes, Fishing_Idle plays, so a cast plays first and the idle clip then
                // repeats.
                if (m_CurrentAnimationID != AnimationMappings.AnimationID.Fishing_Idle
                    && m_CurrentAnimationID != AnimationMappings.AnimationID.Fishing_Cast)
                {
                    m_Character.PlayAnimation(AnimationMappings.AnimationID.Fishing_Cast, true);
                }
                else
                {
                    if (m_Character.IsAnimationFinished())
                    {
                        m_Character.PlayAnimation(AnimationMappings.AnimationID.Fishing_Idle, true);
                    }
                }
                return true;
            }
            else
            {
                // Right-side seats play the left rowing clip and left-side seats the right one. A
                // seat ID not listed falls through to return false.
                switch (FishingBoat.GetInstance().GetSeatID(m_Character))
                {
                    case FishingBoat.BoatSeat.eRightFront:
                    case FishingBoat.BoatSeat.eRightBack:
                        m_Character.PlayAnimation(AnimationMappings.AnimationID.RowingBoat_Left, true);
                        return true;

                    case FishingBoat.BoatSeat.eLeftFront:
                    case FishingBoat.BoatSeat.eLeftBack:
                        m_Character.PlayAnimation(AnimationMappings.AnimationID.RowingBoat_Right, true);
                        return true;

                    case FishingBoat.BoatSeat.eBow:
                        m_Character.PlayAnimation(AnimationMappings.AnimationID.Idle, true);
                        return true;
                }
            }
        }
        return false;
    }
}
