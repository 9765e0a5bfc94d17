/*
 * Scene node that draws an SVG hierarchy and drives it with an animation player. SetSVGFile loads
 * the geometry resource, and SetAnimationFile loads the animation resource and calls Bind. Bind
 * only connects the player when both resources are present, so the SVG file must be set first, or
 * Bind must be called again afterwards. Each frame, Animate advances the player by Unity's frame
 * delta and updates the hierarchy, and Render pushes the node's scale and opacity into the
 * hierarchy before drawing it. Both steps are timed under the SVGMetrics render timer.
 */
using UnityEngine;
using Jet.SVG;

namespace Jet.SVG
{
    public class SVGNode : JETNode
    {
        /// <summary>
        /// Read only in Animate; while it is false, its default, the player updates the hierarchy
        /// there every frame.
        /// </summary>
        bool m_UpdateHierarchyInRender;
        /// <summary>
        /// SetScale sets only x and y; z and w stay at 1.
        /// </summary>
        Vector4 m_Scale = new Vector4(1f, 1, 1f, 1);
        float m_Opacity = 1.0f;

        bool m_TestMode;
        bool m_WorldSpace;
        /// <summary>
        /// Index of the next sequence to play in test mode.
        /// </summary>
        int m_Sequence;
        /// <summary>
        /// When true, Bind starts playback as soon as the player is bound.
        /// </summary>
        bool m_AutoPlay = true;
        SVGResource m_SVGResource;
        SVGAnimationResource m_SVGAnimationResource;
        SVGAnimationPlayer m_AnimationPlayer;

        public SVGNode()
            : base()
        {
            m_AnimationPlayer = new SVGAnimationPlayer();
        }
        
        public virtual void SetScale(float x, float y)
        {
            m_Scale.x = x;
            m_Scale.y = y;
        }
        public virtual Vector4 GetScale()
        {
            return m_Scale;
        }
        public void SetViewOpacity(float o)
        {
            m_Opacity = o;
        }
        public float GetViewOpacity()
        {
            return m_Opacity;
        }
        public void SetTestMode(bool test)
        {
            m_TestMode = test;
        }

        ~SVGNode()
        {
            m_AnimationPlayer = null;
        }
        public void SetSequence(int id)
        {
        }
        public void SetLooping(bool loop)
        {
        }

        public bool GetLooping()
        {
            return true;
        }
        public void SetPlayRate(float rate) { }
        public float GetPlayRate() { return 1f; }
        /// <summary>
        /// Looping is applied only when the player accepts the sequence; on false, the looping
        /// setting is left untouched.
        /// </summary>
        public bool PlaySequence(string name, bool looping)
        {
            if (m_AnimationPlayer.PlaySequence(name))
            {
                m_AnimationPlayer.Looping(looping);
                return true;
            }
            return false;
        }
        public bool PlaySequence(int seq, bool looping)
        {
            if (m_AnimationPlayer.PlaySequence(seq))
            {
                m_AnimationPlayer.Looping(looping);
                return true;
            }
            return false;
        }
        public void SetAutoPlay(bool b)
        {
            m_AutoPlay = b;
        }
        public bool PlaySequence(SVGAnimation<SVGAnimationFrame> sequence, bool looping = false)
        {
            if (m_AnimationPlayer.PlaySequence(sequence))
            {
                m_AnimationPlayer.Looping(looping);
                return true;
            }
            return false;
        }
        public int GetNumSequences()
        {
            return 0;
        }

        public void SetSVGFile(string fileName)
        {
            m_SVGResource = new SVGResource();
            m_SVGResource.Load(fileName);
        }

        public void SetAnimationFile(string fileName)
        {
            m_SVGAnimationResource = new SVGAnimationResource();
            m_SVGAnimationResource.Load(fileName);

            Bind();
        }

        public string GetAnimationFile()
        {
            return null;
        }

        public SVGAnimationPlayer GetAnimationPlayer()
        {
            return m_AnimationPlayer;
        }

        public SVGResource GetSVGResource()
        {
            return m_SVGResource;
        }
        /// <summary>
        /// Only stores the resource; call Bind afterwards to connect it to the player.
        /// </summary>
        public void SetAnimationResource(SVGAnimationResource resource)
        {
            m_SVGAnimationResource = resource;
        }
        public SVGAnimationResource GetSVGAnimationResource()
        {
            return m_SVGAnimationResource;
        }

        /// <summary>
        /// Does nothing unless both resources are loaded. It can be called again: it hands the
        /// animation resource to the player, then unbinds the player before binding it to the
        /// current hierarchy.
        /// </summary>
        public void Bind()
        {
            if (m_SVGAnimationResource != null && m_SVGResource != null)
            {
                m_AnimationPlayer.SetAnimationResource(m_SVGAnimationResource);
                SVGHierarchy h = m_SVGResource.GetHierarchy();
                m_AnimationPlayer.UnBind();
                m_AnimationPlayer.BindToHierarchy(h);
                if (m_AutoPlay)
                {
                    m_AnimationPlayer.Play();
                }
            }
        }

        public override bool Instance()
        {
            if (!base.Instance())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The timer stops before base.Animate, so only this node's own work is counted; the base
        /// result is returned.
        /// </summary>
        public override bool Animate()
        {
            SVGMetrics.BeginRenderTimer();
            m_AnimationPlayer.Animate(UnityEngine.Time.deltaTime);
            // Test mode turns looping off and, each time the current sequence completes, plays the
            // next one in order and wraps back to zero. With three sequences it plays 0, 1 and 2,
            // then m_Sequence resets to 0 and the cycle starts over; with no sequences, nothing is
            // played.
            if (m_TestMode)
            {
                m_AnimationPlayer.Looping(false);
                if (m_SVGAnimationResource != null)
                {
                    int num = m_SVGAnimationResource.GetNumSequences();
                    if (m_AnimationPlayer.IsComplete() && m_Sequence < num)
                    {
                        m_AnimationPlayer.PlaySequence(m_Sequence++);
                        if (m_Sequence >= num)
                        {
                            m_Sequence = 0;
                        }
                    }
                }

            }
            if (!m_UpdateHierarchyInRender)
            {
                m_AnimationPlayer.UpdateHierarchy();
            }
            SVGMetrics.EndRenderTimer();
            return base.Animate();
        }

        public SVGHierarchy GetHierarchy()
        {
            if (m_SVGResource != null)
            {
                return m_SVGResource.GetHierarchy();
            }
            return null;
        }
        /// <summary>
        /// Scale and opacity are reapplied to the hierarchy before each draw, so SetScale and
        /// SetViewOpacity take effect on the next Render. Without a resource or hierarchy, only the
        /// base render runs.
        /// </summary>
        public override void Render(float Delta)
        {
            SVGMetrics.BeginRenderTimer();
            if (m_SVGResource != null)
            {
                SVGHierarchy h = m_SVGResource.GetHierarchy();
                if (h != null)
                {
                    h.SetScale(GetScale());
                    h.SetOpacity(GetViewOpacity());
                    h.Render();
                }
            }
            SVGMetrics.EndRenderTimer();
            base.Render(Delta);

        }
    }
}
