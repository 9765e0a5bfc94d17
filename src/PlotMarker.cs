/*
 * Shows a flat coloured marker over a grid area. SetState places it at a position plus a stored
 * offset, scales it to the grid size and tiles its texture to match, and SetVisible shows or hides
 * it. The renderer is hidden at Start until SetVisible turns it on.
 */
using UnityEngine;

public class PlotMarker : MonoBehaviour 
{
	private Renderer 	m_Renderer;
	private Vector3		m_Offset = Vector3.zero;

	// Use this for initialization
	void Start () 
	{
        m_Renderer = GetComponent<Renderer>();

        m_Renderer.enabled = false;
    }
	
	// Update is called once per frame
	void Update () 
	{
	}

	//---------------------------------------------------------------------
	public void SetVisible(bool visible)
	{
		m_Renderer.enabled = visible;
        gameObject.SetActive(visible);
	}

	//---------------------------------------------------------------------
	public void SetState(Vector3 pos, Vector2 gridSize, Color colour)
	{
		transform.position = pos + m_Offset;
		// A height scale of 0.001 keeps the marker almost flat; x and z take the grid's width and
		// depth.
		transform.localScale = new Vector3(gridSize.x, 0.001f,gridSize.y);

		// The texture repeats gridSize times on each axis, so a 3 by 2 grid tiles it 3 by 2.
		m_Renderer.material.mainTextureScale = gridSize;
        m_Renderer.material.color = colour;
    }

	//---------------------------------------------------------------------
	public void SetOffset(Vector3 offset)
	{
		// The offset takes effect at the next SetState, not immediately.
		m_Offset = offset;
	}

	//---------------------------------------------------------------------
	public Color GetColor()
	{
		return m_Renderer.material.color;
	}

	//---------------------------------------------------------------------
	public Vector3 GetPosition()
	{
		return transform.position;
	}
}
