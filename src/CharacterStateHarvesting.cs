/*
 * Overrides exit and tick with empty methods, so only the inherited CharacterStateAtBuilding entry
 * behaviour runs.
 */
using UnityEngine;
using Jet;

public class CharacterStateHarvesting : CharacterStateAtBuilding
{
    public CharacterStateHarvesting()
        : base()
    {
    }

    public override void OnExit()
    {
    }

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);
    }


    public override void Process()
    {
    }
}
