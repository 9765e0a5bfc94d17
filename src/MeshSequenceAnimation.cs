using UnityEngine;

/// <summary>
/// A named mesh sequence animation made of layers played together at m_FPS frames per second.
/// </summary>
[System.Serializable]
public class MeshSequenceAnimation
{
	public string m_Name = string.Empty;
	public float m_FPS = 30.0f;
	public bool m_LoopAnim = true;

	/// <summary>
	/// Starts at a random frame, so copies of one animation are out of step.
	/// </summary>
	public bool m_RandomStart = false;

	/// <summary>
	/// A finished (non-looping) animation plays again after a random delay between the two.
	/// </summary>
	public bool m_RandomReplay = false;
	public float m_RandomReplayMinDelay = 0.0f;
	public float m_RandomReplayMaxDelay = 0.0f;

	public MeshSequenceLayer[] m_MeshSequenceLayers = new MeshSequenceLayer[0];
}
