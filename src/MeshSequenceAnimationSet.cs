using UnityEngine;

/// <summary>
/// The animations a MeshSequencer can play, picked by index or by name.
/// </summary>
public class MeshSequenceAnimationSet : ScriptableObject
{
	public MeshSequenceAnimation[] m_Animations = new MeshSequenceAnimation[0];

	public int Length
	{
		get { return m_Animations.Length; }
	}

	public MeshSequenceAnimation this[int i]
	{
		get { return m_Animations[i]; }
	}
}
