/*
 * Renders this camera into an off-screen texture sized from the screen and a LOD scale. It
 * publishes itself through a static accessor so the post-process pass can fetch that texture as
 * its cloud shadow input.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CloudCamera : SlaveCamera 
{
    private static CloudCamera s_Instance;
    public static CloudCamera GetInstance()
    {
        return s_Instance;
    }

    private RenderTexture m_RT;
    private Camera m_Camera;
    
    private int m_FrameCounter = 0;
    private int m_UpdateFrequency = 1;
    
	private void Awake () 
    {
        // The most recently awakened instance replaces any earlier one.
        s_Instance = this;
	}
    
    private void Start()
    {
        m_Camera = GetComponent<Camera>();
        // The cast truncates, so a 1920-wide screen at scale 0.5 gives 960; the texture has no
        // depth buffer.
        int width = (int)(Screen.width * Jet.Singleton<LODManager>.Instance().GetCloudShadowRenderTargetScale());
        int height = (int)(Screen.height * Jet.Singleton<LODManager>.Instance().GetCloudShadowRenderTargetScale());
        m_RT = new RenderTexture(width, height, 0);
        m_Camera.targetTexture = m_RT;
    }
    
    public RenderTexture GetRenderTarget()
    {
        return m_RT;
    }
}
