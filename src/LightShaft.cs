/*
 * Fades a light-shaft mesh in and out along the positive half of a sine wave, and only starts new
 * shafts while the current weather enables them. On its first visible frame it jumps to the
 * terrain under a random point in the middle of the screen and picks a new speed. While it is
 * shown it enlarges the mesh bounds so the camera does not cull it.
 */
using UnityEngine;

public class LightShaft : MonoBehaviour 
{
    public float m_yAngle = 90f;

    private Renderer m_Renderer;
    private MeshFilter m_MeshFilter;
    private float m_Speed = 0.3f;
    private float m_OffSpeedIncrease = 1f;

    private Material m_Mat;

    private float m_Timer = 0f;
    private float m_Fade = 0f;
    private bool m_Visible = false;
	// Use this for initialization
	void Start () 
    {
        m_MeshFilter = GetComponentInChildren<MeshFilter>();
        m_Renderer = GetComponentInChildren<Renderer>();
        m_Mat = m_Renderer.material;

        // A random starting phase keeps several shafts from pulsing in step.
        m_Timer = Random.Range(0f, 5f);
	}
    
	// Update is called once per frame
	void Update () 
    {
        bool enableShaft = false;
        if (Jet.Singleton<WeatherManager>.Instance() != null && Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather() != null)
        {
            enableShaft = Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather().m_LightShafts;
        }

        // The timer keeps running while the fade is positive after shafts are switched off, so a
        // visible shaft finishes fading instead of freezing part way.
        if (enableShaft || m_Fade > 0f)
        {
            m_Timer += Time.deltaTime * m_Speed;
        }
        
        m_Fade = Mathf.Sin(m_Timer);

        if (m_Fade < 0f)
        {
            m_Mat.color = new Color(0f, 1f, 0f, 0f);
            if (enableShaft)
            {
                // During the dark half of the wave this adds 1 per second on top, which shortens
                // the gap between shafts.
                m_Timer += Time.deltaTime * m_OffSpeedIncrease;
            }
        }
        else
        {
            if (!enableShaft)
            {
                // This adds 5 per second, so a shaft that is switched off while showing disappears
                // quickly.
                m_Timer += Time.deltaTime * 5f;
            }

            // m_Visible still holds last frame's state here, so this block runs only on the frame
            // a shaft reappears.
            if (!m_Visible)
            {
                Vector2 hitPos = new Vector2(Random.Range(Screen.width * 0.3f, Screen.width * 0.7f), Random.Range(Screen.height * 0.3f, Screen.height * 0.7f));
                transform.position = GameWorld.GetInstance().GetTerrainPosUnderTouch(hitPos);
                m_Speed = Random.Range(0.1f, 0.6f);
            }
            m_Mat.color = new Color(0f, 1f, 0f, m_Fade);
            BypassFrustrumCull();
        }
        m_Visible = m_Fade > 0f;
        m_Renderer.enabled = m_Visible;
    }

    private void BypassFrustrumCull()
    {
        // The bounds are 10000 units across and centred halfway between the near and far planes
        // along the main camera's forward axis, so they always overlap the view.
        float size = 10000;
        Transform t = Camera.main.transform;
        float distance = (Camera.main.farClipPlane - Camera.main.nearClipPlane) / 2;
        Vector3 center = t.position + (t.forward * distance);
        m_MeshFilter.sharedMesh.bounds = new Bounds(center, Vector3.one * size);
    }
}
