/*
 * Plays legacy clips on a character by name, registering each inspector remap as a clip named
 * after its animation ID. Start fills the Animation component and a name-to-remap lookup.
 * PlayAnimation records the name of the clip it starts, Update clears that name once nothing is
 * playing, and the speed and remap queries read it. Playback speed is scaled by the current
 * remap's sync factor.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent( typeof( Animation ) )]
public class SkinnedCharacterAnimation : MonoBehaviour
{
    private Animation m_Animation;

    [System.Serializable]
    public class AnimationRemap
    {
        private AnimationRemap()
        {
            m_RemapID = AnimationMappings.AnimationID.Invalid;
            m_SyncSpeed = 1.0f;
        }

        public AnimationClip m_SkinnedAnimationClip;

        public AnimationMappings.AnimationID m_RemapID = AnimationMappings.AnimationID.Invalid;

        /// <summary>
        /// Multiplier applied on top of the requested speed in SetSpeedModifier; values of zero or
        /// less make the requested speed apply unscaled.
        /// </summary>
        public float m_SyncSpeed = 1.0f;

        public bool m_ShouldHideProps = true;
    }

    public AnimationRemap[] m_Remaps = new AnimationRemap[ 0 ];
    /// <summary>
    /// Empty until PlayAnimation starts a clip, and reset to empty by Update once playback stops,
    /// so GetCurrentRemap then returns null.
    /// </summary>
    private string m_CurrentClipName = string.Empty;

    private Dictionary<string, AnimationRemap> m_RemapsByID = new Dictionary<string, AnimationRemap>();

    private void Start()
    {
        // PlayAnimation does nothing until this is set, so calls made before Start are dropped.
        m_Animation = GetComponent< Animation >();

        for ( int i = 0 ; i < m_Remaps.Length ; ++i )
        {
            if ( m_Remaps[i].m_RemapID == AnimationMappings.AnimationID.Invalid )
            {
                continue;
            }

            // When two remaps share an ID, the first one wins and later ones are logged and
            // skipped.
            if ( m_RemapsByID.ContainsKey( AnimationMappings.GetAnimationName( m_Remaps[i].m_RemapID ) ) )
            {
                Debug.LogError( "ALREADY HAVE ANIMATION REMAP FOR " + m_Remaps[i].m_RemapID + "  " + gameObject.name );
                continue;
            }

            var clipName = AnimationMappings.GetAnimationName( m_Remaps[i].m_RemapID );

            // Rename animation clip to the animation name, then add it as legacy.
            m_Remaps[i].m_SkinnedAnimationClip.name = clipName;
            // Registering under the mapped name is what lets PlayAnimation and HasAnimation find
            // the clip by that name.
            m_Animation.AddClip( m_Remaps[i].m_SkinnedAnimationClip, clipName );

            m_RemapsByID[AnimationMappings.GetAnimationName( m_Remaps[i].m_RemapID )] = m_Remaps[i];
        }
    }

    private void Update()
    {
        if ( IsAnimationFinished() )
        {
            m_CurrentClipName = string.Empty;
        }
    }

    public void PlayAnimation( string name, bool allowInterruption = false )
    {
        if ( m_Animation == null )
            return;

        // If interruption isn't allowed and we haven't finished playing the current one
        // then do nothing!
        if ( allowInterruption == false && IsAnimationFinished() == false )
        {
            return;
        }

        // Even with interruption allowed, asking for the clip that is still playing does not
        // restart it.
        if ( m_CurrentClipName == name && IsAnimationFinished() == false )
        {
            return;
        }

        var c = m_Animation.GetClip( name );
        if ( c != null )
        {
            m_CurrentClipName = name;
            // StopAll stops the animations previously started on this component, so only this clip
            // drives the character.
            m_Animation.Play( name, PlayMode.StopAll );

        }
    }

    public string GetCurrentAnimation()
    {
        return m_Animation.clip.name;
    }

    public AnimationRemap GetCurrentRemap()
    {
        if ( m_RemapsByID.ContainsKey( m_CurrentClipName ) )
        {
            return m_RemapsByID[m_CurrentClipName];
        }

        return null;
    }

    public bool HasAnimation( string name )
    {
        var c = m_Animation.GetClip( name );
        return ( c != null );
    }

    public bool IsAnimationFinished()
    {
        if ( m_Animation.isPlaying == false )
        {
            return true;
        }

        return false;
    }

    public void SetSpeedModifier( float speed )
    {
        if ( m_Animation.isPlaying == false )
        {
            return;
        }

        // Clamp it sensibly.
        if ( speed < 0.0f )
        {
            speed = 0.0f;
        }

        if ( speed > 100.0f )
        {
            speed = 100.0f;
        }

        // Example: speed 2 with a remap sync of 0.5 sets the state speed to 1; a name with no
        // remap gets sync 1 and keeps 2.
        float syncSpeed = GetSyncSpeed( m_CurrentClipName );
        if ( syncSpeed > 0.0f )
        {
            if ( m_Animation[m_CurrentClipName] != null )
            {
                m_Animation[m_CurrentClipName].speed = speed * syncSpeed;
            }
        }
        else
        {
            if ( m_Animation[m_CurrentClipName] != null )
            {
                m_Animation[m_CurrentClipName].speed = speed;
            }
        }
    }

    /// <summary>
    /// Returns the state's actual speed, which already includes the sync factor, so after
    /// SetSpeedModifier(2) with sync 0.5 this reads 1, not 2.
    /// </summary>
    public float GetSpeedModifier()
    {
        if ( m_Animation.isPlaying == false )
        {
            return 1.0f;
        }

        if ( m_Animation[m_CurrentClipName] != null )
        {
            return m_Animation[m_CurrentClipName].speed;
        }

        return 1.0f;
    }

    private float GetSyncSpeed( string animationName )
    {
        if ( m_RemapsByID.ContainsKey( animationName ) )
        {
            return m_RemapsByID[animationName].m_SyncSpeed;
        }

        return 1.0f;
    }

}
