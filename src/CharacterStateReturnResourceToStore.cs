/*
 * Walks a character who is carrying a resource to the store, or to the campfire when there is no
 * store, and parks them there until the resource is collected. In eInit the state picks the
 * destination and registers the carrier with the store. In eTraveling it detects arrival or
 * nearness to the store, fires the harvest-return event, and moves the carrier from the store's
 * carrying list to a pending pile. In eWaitingForCollection it does nothing until
 * IsCarryingResource turns false, which queues a return to idle. A building-moved event,
 * subscribed for the state's lifetime, restarts the trip when the destination moves, and the first
 * member of a carrying group keeps the group's position at the members' average.
 */
using System;
using UnityEngine;
using Jet;
using Debug = Jet.Debug;

public class CharacterStateReturnResourceToStore : CharacterStateAtBuilding
{

    enum SubState
    {
        eInit,
        eTraveling,
        eWaitingForCollection,
    };

    SubState m_Substate;
    /// <summary>
    /// Group record shared with other carriers; null before registration, after drop-off and when
    /// no store exists.
    /// </summary>
    private Store.PendingResources m_CarryingResorces;

    public CharacterStateReturnResourceToStore()
        : base()
    {
    }

    public override void OnExit()
    {
        EventManager.Instance().DeRegisterForEvent(new CallBackManager.CallBackDelegate(OnBuildingMoved), "bmove");
    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);
        m_Substate = SubState.eInit;
        EventManager.Instance().RegisterForEvent(new CallBackManager.CallBackDelegate(OnBuildingMoved), "bmove");
    }


    private void OnBuildingMoved(System.Object o = null)
    {
        // The payload is the moved building; any other payload is ignored.
        if (o != null)
        {
            Building b = o as Building;
            if (b != null)
            {
                // When a store exists only a store move matters; the campfire is checked only
                // without a store, matching the destination eInit chose.
                if (Store.GetInstance() != null)
                {
                    if (b == Store.GetInstance())
                    {
                        // Going to Store - but it moved, so reset
                        m_Substate = SubState.eInit;
                        // Both store registrations are undone so that eInit can register the
                        // carrier again from scratch.
                        Store.GetInstance().RemoveFromPendingResources(m_Character.GetPerson());
                        Store.GetInstance().RemoveFromCarryingResource(m_CarryingResorces, m_Character.GetPerson());
                        m_CarryingResorces = null;
                    }
                }
                else if (b == CampFire.GetInstance() )
                {
                    m_Substate = SubState.eInit;
                }

            }
        }
    }

    public override void OnReturnFromIdle()
    {
        base.OnReturnFromIdle();

        // From eInit, Process runs once to choose a destination and register, so the teleport
        // below has a target.
        switch (m_Substate)
        {
            case SubState.eInit:
                // If we were still carrying.  Do everything here prior to final teleport.
                Process();
                break;

            case SubState.eTraveling:
                break;
            case SubState.eWaitingForCollection:
                break;
        }
        // Teleports to the current move target in every sub-state, ending any walk at once.
        m_Character.TeleportToTargetLocation();
    }

    public override void Process()
    {
        switch (m_Substate)
        {
            case SubState.eInit:
                {
                    Store store = Store.GetInstance();
                    CampFire campFire = CampFire.GetInstance();
                    // The fallback destination is the current position, used only when there is
                    // neither a store nor a campfire.
                    Vector3 dest = m_Character.transform.position;
                    m_Substate = SubState.eTraveling;
                    // With neither a store nor a campfire, travel is skipped and the state goes
                    // straight to waiting.
                    if (store != null)
                    {
                        dest = store.GetLocationForAIToVisit();
                    }
                    else if (campFire != null)
                    {
                        dest = campFire.GetLocationForAIToVisit();
                    }
                    else
                    {
                        // If we have no store or camp fire, deposit on the spot - DO NOTHING
                        m_Substate = SubState.eWaitingForCollection;
                    }

                    // The destination is snapped to the terrain height at its x/z.
                    dest.y = GameWorld.GetInstance().GetTerrainHeight(dest.x, dest.z);

                    m_Character.MoveToLocation(dest);

                    // Add to list of OTW people - for info
                    string carryingFrom = m_Character.GetPerson().GetCarryingFromBuilding();
                    // The person counts as a carrier only when they came from a building and a
                    // store exists.
                    if (carryingFrom != null && store != null)
                    {
                        m_CarryingResorces = Store.GetInstance().AddToCarryingResource(m_Character.GetPerson());
                    }

                }
                break;

            case SubState.eTraveling:
                bool nearStoreBuilding = false;
                if (Store.GetInstance() != null)
                {
                    Vector3 distToStore = Store.GetInstance().transform.position - m_Character.transform.position;
                    distToStore.y = 0;
                    // A horizontal distance under the store's grid x size counts as arrived.
                    // Example: grid x of 4 and the carrier 3 units away means near, even while
                    // still pathing.
                    if (distToStore.magnitude < Store.GetInstance().GetGridSize().x * 1f)
                    {
                        nearStoreBuilding = true;
                    }
                }

                if (m_Character.IsTravelling() == false || nearStoreBuilding)
                {
                    // Wait here until call collect
                    m_Substate = SubState.eWaitingForCollection; 
                    // Fired once per trip, on the move into waiting.
                    EventManager.Instance().TriggerEvent("hvstret", null); // "Harvest Return" event - Trigger Here -as he drops it off

                    if (Store.GetInstance() != null)
                    {
                        Store.GetInstance().RemoveFromCarryingResource(m_CarryingResorces, m_Character.GetPerson());
                        m_CarryingResorces = null;

                        // After drop-off the carrier walks to a random point within ±1 on x and z
                        // around the pending pile.
                        Store.PendingResources pr = Store.GetInstance().AddToPendingResource(m_Character.GetPerson());

                        if (pr != null)
                        {
                            m_Character.MoveToLocation(pr.m_Position + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)));
                        }

                    }
                    else
                    {
                        Debug.LogWarning("No Store - Just try to claim resources anyway ");
                        // Without a store the economy collects straight from the person; if that
                        // clears the carried resource, the check below returns the character to
                        // idle.
                        Singleton<Economy>.Instance().CollectResourceFromPerson(m_Character.GetPerson());
                    }
                }
                    break;

            case SubState.eWaitingForCollection:
                break;
        }

        // NOTE!!! We are in state of WAITING FOR COLLECTION
        // anything that happens to unset what is here -> we're outta here
        if (m_Character.GetPerson().IsCarryingResource() == false)
        {
            // Checked after every sub-state, so losing the resource at any point ends the state;
            // the switch takes effect on the next tick.
            m_StateMachine.ChangeState(typeof(CharacterStateIdle));
        }

        // Assume first person is the primary, and to move to first destination
        if (m_CarryingResorces != null && m_CarryingResorces.m_People.Count > 0 && m_Character == m_CarryingResorces.m_People[0].GetAICharacter())
        {
            // Only the group's first member recomputes, once per tick. Example: members at x 0 and
            // 4 give m_Position.x = 2.
            Vector3 avg = new Vector3();
            for (int i = 0; i < m_CarryingResorces.m_People.Count; i++)
            {
                avg += m_CarryingResorces.m_People[i].GetAICharacter().transform.position;
            }
            float c = m_CarryingResorces.m_People.Count;
            avg.x = avg.x / c;
            avg.y = avg.y / c;
            avg.z = avg.z / c;
            m_CarryingResorces.m_Position = avg;
        }
    }

    public override AnimationMappings.AnimationID GetIdleAnimation()
    {
        // The idle pose depends on the ID of the carried resource.
        return AnimationMappings.GetIdleAnimationForResource(m_Character.GetPerson().GetCarryingResourceID());
    }
}
