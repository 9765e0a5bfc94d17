/*
 * Composites the main render target with the cloud shadow texture after this camera renders,
 * adding the selection overlay while the selection camera is enabled. Update creates the two
 * materials lazily. OnRenderObject goes ahead only when post effects are on, the current camera is
 * this one and a cloud camera exists, and then blits through one of the two shaders.
 */
using UnityEngine;

public class YZPostProcess : MonoBehaviour 
{
    public float m_ShadowMultiplier = 2f;
    
    private Camera m_Camera;
    private Material m_Mat;
    private Material m_SelectionMat;
	
	private void Start () 
    {
        m_Camera = GetComponent<Camera>();
	}

    private void Update()
    {
        if (m_Mat == null)
        {
            // Both materials are created together once, on the first Update.
            m_Mat = new Material(Shader.Find("YZPost/YZStandardPost"));
            m_SelectionMat = new Material(Shader.Find("YZPost/YZSelectionPost"));
        }
    }
    
    private void OnRenderObject()
    {
        // OnRenderObject runs after each camera renders, so these checks limit the blit to one
        // pass per frame.
        if (!Jet.Singleton<LODManager>.Instance().GetPostEnabled())
        {
            return;
        }

        if (Camera.current != GetComponent<Camera>())
        {
            return;
        }

        if (CloudCamera.GetInstance() == null)
        {
            return;
        }

        RenderTexture shadowTex = CloudCamera.GetInstance().GetRenderTarget();
        RenderTexture main = CameraController.GetInstance().GetRenderTarget();

        Camera.main.targetTexture = null;
        
        bool isSelecting = false;
        // The selection overlay is used only when the selection camera exists and is enabled,
        // which its own Update allows only while a building is selected.
        isSelecting = SelectionCamera.GetInstance() != null && SelectionCamera.GetInstance().GetCamera() != null && SelectionCamera.GetInstance().GetCamera().enabled;
        
        // Without a shadow texture, no blit happens this frame.
        if (shadowTex != null)
        {
            if (isSelecting)
            {
                RenderTexture overlayTex = SelectionCamera.GetInstance().GetRenderTarget();
                m_SelectionMat.SetTexture("_OverlayTex", overlayTex);
                m_SelectionMat.SetTexture("_ShadowTex", shadowTex);
                // Blit binds main as the material's main texture; the shaders read the overlay and
                // shadow textures from the named slots.
                Graphics.Blit(main, m_SelectionMat);
            }
            else
            {
                m_Mat.SetTexture("_ShadowTex", shadowTex);
                Graphics.Blit(main, m_Mat);
            }
        }
    }
}
