using UnityEngine;

/// <summary>
/// One layer of a mesh sequence animation: a mesh per frame, shown in turn by its own renderer.
/// </summary>
[System.Serializable]
public class MeshSequenceLayer
{
	public Mesh[] m_Frames = new Mesh[0];
}
