/*
 * Renders into a texture with a 24-bit depth buffer, sized from the LOD manager's render buffer.
 * It enables itself only while post effects are on and a building is selected, and the
 * post-process pass reads its texture as the selection overlay.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SelectionCamera : SlaveCamera 
{
    private static SelectionCamera s_Instance;
    public static SelectionCamera GetInstance()
    {
        return s_Instance;
    }

    private RenderTexture m_RT;
    private Camera m_Camera;
	
	private void Awake () 
    {
        // Awake destroys this camera's GameObject.
        Destroy(gameObject);
	}
    
    private void Start()
    {
        m_Camera = GetComponent<Camera>();
        int width = Jet.Singleton<LODManager>.Instance().GetRenderBufferWidth();
        int height = Jet.Singleton<LODManager>.Instance().GetRenderBufferHeight();
        m_RT = new RenderTexture(width, height, 24);
        m_Camera.targetTexture = m_RT;
    }

    public override void Update()
    {
        // The enabled state is recomputed each frame before SlaveCamera's update runs.
        m_Camera.enabled = Jet.Singleton<LODManager>.Instance().GetPostEnabled() && GameWorld.GetInstance() != null && GameWorld.GetInstance().GetSelectedBuilding() != null;
        
        base.Update();
    }
    
    public RenderTexture GetRenderTarget()
    {
        return m_RT;
    }

    public Camera GetCamera()
    {
        return m_Camera;
    }
}
