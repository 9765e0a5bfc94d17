/*
 * Registers this object's camera with the camera controller once that controller exists, and
 * optionally copies the controller camera's render target every frame so both render into the same
 * texture.
 */
using UnityEngine;

public class SlaveCamera : MonoBehaviour
{
    private bool m_Registered;
    public bool m_UseControllersRT;

    public virtual void Update()
    {
        if ( m_Registered == false && CameraController.GetInstance() != null )
        {
            CameraController.GetInstance().AddSlaveCamera( GetComponent< Camera >() );
            m_Registered = true;
        }

        if ( m_UseControllersRT && CameraController.GetInstance() != null ) 
        {
            GetComponent< Camera >().targetTexture = CameraController.GetInstance().GetCamera().targetTexture;
        }
    }
}
