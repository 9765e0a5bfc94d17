/*
 * Animates this renderer's texture offset. It either slides the offset along a flow direction,
 * wrapping each component into 0 to 1, or rotates it in a circle.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class ScrollingWater : MonoBehaviour 
{
    public Vector2 m_FlowDir = new Vector2(0f, 1f);
    public float m_Speed = 1f;
    public bool m_CircularFlow = false;
    
    private Material m_mat;
    
    private Vector2 m_Offset = new Vector2();
	// Use this for initialization
	void Start () 
    {
        m_mat = GetComponent<Renderer>().material;
        if(m_CircularFlow)
        {
            // In circular mode the flow direction is the starting offset, so its length sets the
            // circle's radius.
            m_Offset = m_FlowDir;
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        
        if(!m_CircularFlow)
        {
            m_Offset += m_FlowDir * Time.deltaTime * m_Speed;

            // The while loops keep the offset in range even after a large step, such as a long
            // frame.
            while(m_Offset.y > 1f)
            {
                m_Offset.y -= 1f;
            }
            while(m_Offset.y < 0f)
            {
                m_Offset.y += 1f;
            }
            while(m_Offset.x > 1f)
            {
                m_Offset.x -= 1f;
            }
            while(m_Offset.x < 0f)
            {
                m_Offset.x += 1f;
            }
        }
        else
        {
            // Rotates the offset about Z by m_Speed degrees per second while keeping its length;
            // at 90, it completes a circle every 4 s.
            m_Offset = (Quaternion.Euler(0f, 0f, Time.deltaTime * m_Speed) * (Vector3)m_Offset);
        }
        
        m_mat.mainTextureOffset = m_Offset;

	}
}
