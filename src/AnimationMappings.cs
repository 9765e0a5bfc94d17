/*
 * Maps character animation IDs to the clip-name strings used for playback, and chooses walk or
 * idle animations based on the carried resource. GetAnimationName converts an AnimationID into a
 * name by indexing s_AnimationNames with the enum's integer value. The two resource helpers map a
 * resource string to a carrying variant, or to the plain walk or idle animation when nothing is
 * carried.
 */
using UnityEngine;

public class AnimationMappings
{
    /// <summary>
    /// Each value before Invalid is used as an index into s_AnimationNames, so adding, removing or
    /// reordering values means changing the array to match.
    /// </summary>
    public enum AnimationID
    {
        Celebrate,
        Walk,
        Run,
        Idle,
        Idle_Special,
        Idle_Special2,
        Interact,
        Carry_Water,
        Carry_Wood,
        Carry_Box,
        IdleWith_Water,
        IdleWith_Wood,
        IdleWith_Box,
        Interact_WithAxe,
        Interact_WithHammer,
        RowingBoat_Left,
        RowingBoat_Right,
        Interact_WithScythe,
        Interact_WithSpade,
        Interact_Build,
        Interact_Build2,
        Interact_WithBucket,
        Fishing_Cast,
        Fishing_Idle,
        Interact_Scavenge,

        /// <summary>
        /// Invalid has no entry in s_AnimationNames; GetAnimationName returns an empty string for
        /// it instead of reading past the 25 names.
        /// </summary>
        Invalid,
    }

    /// <summary>
    /// Entries are in the same order as AnimationID: for example, Carry_Wood has the value 8 and
    /// index 8 holds "Carry_Wood".
    /// </summary>
    public static string[] s_AnimationNames = 
    {
        "celebrate",
        "walk",
        "Run",
        "idle",
        "idle_special",
        "idle_special2",
        "interact",
        "Carry_Water",
        "Carry_Wood",
        "Carry_Box",
        "IdleWith_Water",
        "IdleWith_Wood",
        "IdleWith_Box",
        "Interact_WithAxe",
        "Interact_WithHammer",
        "RowingBoat_Left",
        "RowingBoat_Right",
        "Interact_WithScythe",
        "Interact_WithSpade",
        "Interact_Build",
        "Interact_Build2",
        "Interact_WithBucket",
        "Fishing_Cast",
        "Fishing_Idle",
        "Interact_Scavenge"
    };


    public static string GetAnimationName(AnimationID id)
    {
        if(id == AnimationID.Invalid)
        {
            return string.Empty;
        }

        return s_AnimationNames[(int)id];
    }

    public static AnimationID GetWalkAnimationForResource(string resource)
    {
        // A null or empty resource means nothing is carried, so the plain walk is used.
        if (resource == null || resource.Length <= 0)
        {
            return AnimationID.Walk;
        }

        if (resource == "Water")
        {
            return AnimationID.Carry_Water;
        }
        else if (resource == "Wood")
        {
            return AnimationID.Carry_Wood;
        }
        else
        {
            // Any other non-empty resource, such as "Stone", falls through to the box-carrying
            // walk.
            return AnimationID.Carry_Box;
        }
    }

    public static AnimationID GetIdleAnimationForResource(string resource)
    {
        if (resource == null || resource.Length <= 0)
        {
            return AnimationID.Idle;
        }

        if (resource == "Water")
        {
            return AnimationID.IdleWith_Water;
        }
        else if (resource == "Wood")
        {
            return AnimationID.IdleWith_Wood;
        }
        else
        {
            // Same fallback as the walk mapping: unrecognised resources use the box variant.
            return AnimationID.IdleWith_Box;
        }
    }
}
