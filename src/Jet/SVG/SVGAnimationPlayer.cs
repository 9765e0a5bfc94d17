using System.Collections.Generic;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// Plays the sequences of an animation resource on the entities of a bound hierarchy or group.
	/// Each track of a sequence drives the entity that carries the track's name; the binding is
	/// worked out once per sequence. Animate moves the play head; UpdateHierarchy writes the
	/// interpolated pose (position, scale, rotation, opacity) to the bound entities, only when the
	/// play head moved or SetDirty/Hold asked for it, so a finished sequence leaves the entities
	/// alone.
	/// </summary>
	public class SVGAnimationPlayer
	{
		private SVGAnimationResource m_AnimationResource;
		private SVGEntity m_Root;
		/// <summary>
		/// When set, a track that names no entity under the bound group drives the group itself.
		/// </summary>
		private bool m_UnmatchedTracksDriveRoot;

		private SVGAnimation<SVGAnimationFrame> m_Sequence;
		private float m_Time;
		private float m_PlayRate = 1.0f;
		private bool m_Looping;
		private bool m_Playing;
		private bool m_Looped;
		private int m_LoopCount;
		private bool m_Quantized;
		private bool m_Dirty;

		private Dictionary<SVGAnimation<SVGAnimationFrame>, SVGEntity[]> m_Bindings = new Dictionary<SVGAnimation<SVGAnimationFrame>, SVGEntity[]>();
		private AnimState<SVGAnimationFrame> m_State = new AnimState<SVGAnimationFrame>();

		public SVGAnimationPlayer()
		{
		}

		// ---------------------------------------------------------------------------------------
		// resource and binding

		/// <summary>
		/// The resource's first sequence becomes the current one, unplayed, until another is played.
		/// </summary>
		public void SetAnimationResource(SVGAnimationResource resource)
		{
			m_AnimationResource = resource;
			m_Bindings.Clear();
			m_Sequence = (resource != null && resource.GetNumSequences() > 0) ? resource.GetSequence(0) : null;
		}

		public SVGAnimationResource GetAnimationResource()
		{
			return m_AnimationResource;
		}

		public void SetHierarchy(SVGHierarchy hierarchy)
		{
			BindToHierarchy(hierarchy);
		}

		public void BindToHierarchy(SVGHierarchy hierarchy)
		{
			m_Root = hierarchy;
			m_UnmatchedTracksDriveRoot = false;
			m_Bindings.Clear();
			m_Dirty = true;
		}

		/// <summary>
		/// Binds to the entities under group; unless matchRootByName is set, tracks that name no
		/// entity there drive the group itself.
		/// </summary>
		public void BindToGroup(SVGGroup group, bool matchRootByName)
		{
			m_Root = group;
			m_UnmatchedTracksDriveRoot = !matchRootByName;
			m_Bindings.Clear();
			m_Dirty = true;
		}

		public void UnBind()
		{
			m_Root = null;
			m_Bindings.Clear();
		}

		private SVGEntity[] GetBinding(SVGAnimation<SVGAnimationFrame> sequence)
		{
			SVGEntity[] binding;
			if (m_Bindings.TryGetValue(sequence, out binding))
			{
				return binding;
			}

			binding = new SVGEntity[sequence.NumNodes()];
			for (int i = 0; i < binding.Length; i++)
			{
				string name = sequence.GetNode(i).GetName();
				if (name != null)
				{
					binding[i] = m_Root.Find(m_Root, name, typeof(SVGEntity));
				}
				if (binding[i] == null && m_UnmatchedTracksDriveRoot)
				{
					binding[i] = m_Root;
				}
			}
			m_Bindings[sequence] = binding;
			return binding;
		}

		// ---------------------------------------------------------------------------------------
		// playback

		public bool PlaySequence(string name)
		{
			if (m_AnimationResource == null)
			{
				return false;
			}
			return PlaySequence(m_AnimationResource.FindSequence(name));
		}

		public bool PlaySequence(int id)
		{
			if (m_AnimationResource == null || id < 0 || id >= m_AnimationResource.GetNumSequences())
			{
				return false;
			}
			return PlaySequence(m_AnimationResource.GetSequence(id));
		}

		/// <summary>
		/// Starts the sequence from its start (from its end when the play rate is negative). The
		/// looping setting is kept.
		/// </summary>
		public bool PlaySequence(SVGAnimation<SVGAnimationFrame> sequence)
		{
			if (sequence == null)
			{
				return false;
			}

			m_Sequence = sequence;
			m_Time = m_PlayRate < 0.0f ? sequence.GetLength() : 0.0f;
			m_LoopCount = 0;
			m_Looped = false;
			m_Playing = true;
			m_Dirty = true;
			return true;
		}

		/// <summary>
		/// Resumes the current sequence, if there is one.
		/// </summary>
		public void Play()
		{
			if (m_Sequence != null)
			{
				m_Playing = true;
				m_Dirty = true;
			}
		}

		public void Stop()
		{
			m_Playing = false;
			m_Looped = false;
		}

		/// <summary>
		/// Back to the start of the current sequence, with the loop count cleared.
		/// </summary>
		public void Reset()
		{
			m_Time = 0.0f;
			m_LoopCount = 0;
			m_Looped = false;
			m_Dirty = true;
		}

		/// <summary>
		/// Keeps the current pose applied on the next UpdateHierarchy.
		/// </summary>
		public void Hold()
		{
			m_Dirty = true;
		}

		public void SetDirty()
		{
			m_Dirty = true;
		}

		public void Looping(bool loop)
		{
			m_Looping = loop;
		}

		public bool Looping()
		{
			return m_Looping;
		}

		public bool IsPlaying()
		{
			return m_Playing;
		}

		/// <summary>
		/// True when no sequence is running: none was started, or it reached its end or was
		/// stopped.
		/// </summary>
		public bool IsComplete()
		{
			return !m_Playing;
		}

		/// <summary>
		/// True when the last Animate wrapped a looping sequence round.
		/// </summary>
		public bool Looped()
		{
			return m_Looped;
		}

		/// <summary>
		/// How many times the sequence wrapped round since it was started.
		/// </summary>
		public int LoopCount()
		{
			return m_LoopCount;
		}

		public SVGAnimation<SVGAnimationFrame> GetCurrentSequence()
		{
			return m_Sequence;
		}

		public float GetSequenceLength()
		{
			return m_Sequence != null ? m_Sequence.GetLength() : 0.0f;
		}

		public float GetSequenceTime()
		{
			return m_Time;
		}

		public void SetSequenceTime(float time)
		{
			m_Time = time;
			m_Dirty = true;
		}

		public void SetPlayRate(float rate)
		{
			m_PlayRate = rate;
		}

		public float GetPlayRate()
		{
			return m_PlayRate;
		}

		/// <summary>
		/// When set, poses are taken at whole frames of the sequence's frame rate.
		/// </summary>
		public void SetQuantized(bool quantized)
		{
			m_Quantized = quantized;
		}

		public bool GetQuantized()
		{
			return m_Quantized;
		}

		/// <summary>
		/// Moves the play head by delta seconds times the play rate. At the end (the start, when
		/// playing backwards) a looping sequence wraps round; any other stops there.
		/// </summary>
		public void Animate(float delta)
		{
			m_Looped = false;
			if (!m_Playing || m_Sequence == null)
			{
				return;
			}

			if (EngineConfig.SVG_CLAMP_ANIMATION_DELTA && delta > EngineConfig.SVG_MAX_ANIMATION_DELTA)
			{
				delta = EngineConfig.SVG_MAX_ANIMATION_DELTA;
			}

			float length = m_Sequence.GetLength();
			m_Time += delta * m_PlayRate;
			m_Dirty = true;

			if (m_PlayRate >= 0.0f && m_Time >= length)
			{
				if (m_Looping)
				{
					m_Time = length > 0.0f ? m_Time % length : 0.0f;
					m_LoopCount++;
					m_Looped = true;
				}
				else
				{
					m_Time = length;
					m_Playing = false;
				}
			}
			else if (m_PlayRate < 0.0f && m_Time <= 0.0f)
			{
				if (m_Looping)
				{
					m_Time = length > 0.0f ? length + (m_Time % length) : 0.0f;
					m_LoopCount++;
					m_Looped = true;
				}
				else
				{
					m_Time = 0.0f;
					m_Playing = false;
				}
			}
		}

		// ---------------------------------------------------------------------------------------
		// applying

		public void UpdateHierarchy()
		{
			if (!m_Dirty || m_Sequence == null || m_Root == null)
			{
				return;
			}
			m_Dirty = false;

			float time = m_Time;
			if (m_Quantized && m_Sequence.GetFrameRate() > 0.0f)
			{
				time = Mathf.Floor(time * m_Sequence.GetFrameRate()) / m_Sequence.GetFrameRate();
			}

			SVGEntity[] binding = GetBinding(m_Sequence);
			for (int i = 0; i < binding.Length; i++)
			{
				SVGEntity entity = binding[i];
				if (entity == null)
				{
					continue;
				}

				SVGAnimationFrame frame = Evaluate(m_Sequence.GetNode(i), time);
				if (frame == null)
				{
					continue;
				}

				Vector4 position = entity.GetPosition();
				position.x = frame.m_Position.x;
				position.y = frame.m_Position.y;
				entity.SetPosition(position);

				Vector4 scale = entity.GetScale();
				scale.x = frame.m_Scale.x;
				scale.y = frame.m_Scale.y;
				entity.SetScale(scale);

				entity.SetRotation(Quaternion.Euler(0, 0, frame.m_Rotation * Mathf.Rad2Deg));
				entity.SetOpacity(frame.m_Colour.a);
			}
		}

		/// <summary>
		/// The track's pose at time: the keys around it blended, held at the first and last key.
		/// </summary>
		private SVGAnimationFrame Evaluate(AnimNode<SVGAnimationFrame> track, float time)
		{
			int numKeys = track.NumKeys();
			if (numKeys == 0)
			{
				return null;
			}

			AnimKey<SVGAnimationFrame> first = track.GetKey(0);
			if (numKeys == 1 || time <= first.Time)
			{
				return first.Data;
			}

			AnimKey<SVGAnimationFrame> last = track.GetKey(numKeys - 1);
			if (time >= last.Time)
			{
				return last.Data;
			}

			int next = 1;
			while (next < numKeys - 1 && track.GetKey(next).Time <= time)
			{
				next++;
			}

			AnimKey<SVGAnimationFrame> from = track.GetKey(next - 1);
			AnimKey<SVGAnimationFrame> to = track.GetKey(next);
			float span = to.Time - from.Time;
			float weight = span > 0.0f ? (time - from.Time) / span : 1.0f;

			m_State.m_CurrentKeyFrame = next - 1;
			m_State.m_NextKeyFrame = next;
			m_State.m_LastKeyFrame = numKeys - 1;
			m_State.m_CurrentTimeDelta = time - from.Time;
			Interpolator<SVGAnimationFrame>.Interpolate(from.Data, to.Data, weight, ref m_State);
			return m_State.m_Result;
		}
	}
}
