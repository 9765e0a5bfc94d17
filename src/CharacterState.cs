/*
 * Runs one active AI state per character and defers every transition: ChangeState only records the
 * next state, and the following Process call exits the old state, enters the new one with the
 * owning character, then processes it in the same tick. States are cached by their runtime type,
 * one instance per type, and are created through reflection the first time a type is requested.
 * CharacterStateBase supplies default hooks that subclasses override for per-tick work, leave
 * vetoes, position and animation control.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jet;
using Debug = Jet.Debug;

public class CharacterStateMachine
{
    /// <summary>
    /// Current state, processed each tick; null until the first queued transition is applied, and
    /// again after Reset.
    /// </summary>
    protected CharacterStateBase m_State;
    /// <summary>
    /// Pending transition written by ChangeState and consumed by the next Process call.
    /// </summary>
    protected CharacterStateBase m_NextState;
    private AICharacter m_Character;

    /// <summary>
    /// Keyed by concrete state type, so there is at most one instance of each type per machine,
    /// reused across transitions.
    /// </summary>
    protected Dictionary<Type, CharacterStateBase> m_States = new Dictionary<Type, CharacterStateBase>();

    public CharacterStateMachine(AICharacter character)
    {
        m_Character = character;
    }

    public void AddState(CharacterStateBase state)
    {
        // A second state of the same type is rejected with an error, and the first instance is
        // kept.
        if (m_States.ContainsKey(state.GetType()))
        {
            Debug.LogError("State already exists");
            return;
        }
        m_States.Add(state.GetType(), state);
    }

    public void Process()
    {
        // Swapping here means OnExit and OnEnter happen at a tick boundary, not inside the state
        // that called ChangeState. Example: Idle calls ChangeState(GoFishing) during its Process,
        // and the swap happens on the next call, with GoFishing.Process running right after its
        // OnEnter.
        if (m_NextState != null)
        {
            if (m_State != null)
            {
                m_State.OnExit();
            }
            m_State = m_NextState;
            m_State.OnEnter(m_Character);
            m_NextState = null;
        }
        if (m_State != null)
        {
            m_State.Process();
        }
    }

    public CharacterStateBase GetState(Type state)
    {
        CharacterStateBase tempState = null;

        // An unknown type gives null, which ChangeState uses to decide whether to create the
        // state.
        if (!m_States.ContainsKey(state))
        {
            return null;
        }

        tempState = m_States[state];

        return tempState;
    }

    public CharacterStateBase GetState()
    {
        return m_State;
    }

    public Type GetCurrentState()
    {
        return m_State.GetType();
    }

    public void OnCharacterDataChange()
    {
        if (m_State != null)
        {
            m_State.OnCharacterDataChange();
        }
    }

    /// <summary>
    /// Clears both the current and the pending state, so Process does nothing until ChangeState is
    /// called again.
    /// </summary>
    public void Reset()
    {
        if (m_State != null)
        {
            m_State.OnExit();
        }
        m_State = null;
        m_NextState = null;
    }

    public bool ChangeState(Type newState, bool CanCreateState = true)
    {
        // The current state can veto the move, and with no current state any change is allowed. A
        // second call before Process replaces the pending state.
        if (m_State == null || m_State.CanLeaveState(newState))
        {
            m_NextState = GetState(newState);
            if (m_NextState == null)
            {
                if (CanCreateState)
                {
                    // newState must derive from CharacterStateBase and have a public parameterless
                    // constructor. The machine is attached before caching so the new state can
                    // request its own transitions.
                    CharacterStateBase state = (CharacterStateBase)Activator.CreateInstance(newState);
                    state.SetStateMachine(this);

                    AddState(state);
                    m_NextState = GetState(newState);
                }
                else
                {
                    Debug.LogError("Broken state change!");
                    return false;
                }
            }
            // True means the transition is queued, not yet applied.
            return true;
        }
        return false;
    }

    public void OnDespawn()
    {
        m_State.OnExit();
    }
}

public class CharacterStateBase
{
    protected CharacterStateMachine m_StateMachine;

    protected AICharacter m_Character;

    /// <summary>
    /// Set by the base OnEnter and cleared by the base OnExit; an override that skips the base call
    /// leaves it unchanged.
    /// </summary>
    private bool m_StateActive = false;

    public CharacterStateBase()
    {
    }

    ~CharacterStateBase()
    {
        OnExit();
    }

    public void SetStateMachine(CharacterStateMachine sm)
    {
        m_StateMachine = sm;
    }

    public virtual bool CanLeaveState(Type newState)
    {
        return true;
    }

    public virtual void OnReturnFromIdle()
    {
        // Method to call (Slightly misnamed) after state gets unpaused after coming back from Idle etc. 
        // Includes when character/person despawned so they have a target that is not weman or whatnot.
    }

    public bool StateActive()
    {
        return m_StateActive;
    }

    public virtual void OnExit()
    {
        m_StateActive = false;
    }
    public virtual bool StateOverridesPosition()
    {
        return false;
    }

    public virtual bool IsOnboardBoat()
    {
        return false;
    }

    public virtual void OnEnter(AICharacter character)
    {
        m_Character = character;
        m_StateActive = true;
    }

    public virtual void Process()
    {

    }

    public virtual void OnCharacterDataChange()
    {
    }

    public virtual AnimationMappings.AnimationID GetIdleAnimation()
    {
        return AnimationMappings.AnimationID.Idle;
    }

    public virtual bool OverrideCharacterAnimations()
    {
        return false;
    }

    /// <summary>
    /// Uses m_Character, so it relies on OnEnter having run first.
    /// </summary>
    public virtual AnimationMappings.AnimationID GetInteractionAnimation(Building b)
    {
        return b.GetAIInteractionAnimation(m_Character.GetPerson());
    }

};
