/*
 * Scrolls a cloud shadow texture across this renderer and crossfades to a new cloud texture when
 * the weather changes. Each frame it takes the scroll speed from the current weather, advances a
 * static offset and applies that offset to its own material and a secondary one. On a weather
 * change, the old texture moves to the secondary clouds, which fade out over four seconds while
 * the primary material fades in with the newly loaded texture. While post effects are disabled, it
 * only hides the renderer.
 */
using UnityEngine;
using Jet;

public class ScrollingClouds : MonoBehaviour 
{
    public float m_ScrollSpeed = 0.003f;
    public float m_FogSpeed = 0.01f;
    public Vector2 m_ScrollDir = new Vector2();

    public GameObject m_SecondaryClouds;
    private float m_secondaryFade = 0f;
    
    private Material m_Mat;
    private Material m_SecondaryMaterial;
    
    private static bool m_CurrentActiveCloud = true;
    /// <summary>
    /// The offset is static, so every instance adds its own step each frame and all of them share
    /// one offset.
    /// </summary>
    private static Vector2 m_offset = new Vector2();
    private string m_WeatherID = string.Empty;
    // Use this for initialization
    private void Start () 
    {
        m_ScrollDir = m_ScrollDir.normalized;
    }

    /// <summary>
    /// The direction is stored raw and normalized on the next Update; while a weather is set,
    /// Update overwrites the speed every frame.
    /// </summary>
    public void SetDirection(float x, float z, float speed)
    {
        m_ScrollDir.x = x;
        m_ScrollDir.y = z;
        m_ScrollSpeed = speed;
    }

    // Update is called once per frame
    private void Update () 
    {
        WeatherDatabase.WeatherEvent weather = Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather();
        if (weather != null)
        {
            m_ScrollSpeed = Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather().m_CloudShadowSpeed;
        }

        // Returning here skips the weather check, so a change made while post effects are off is
        // applied once they are back on.
        GetComponent<Renderer>().enabled = Jet.Singleton<LODManager>.Instance().GetPostEnabled();
        if (!Jet.Singleton<LODManager>.Instance().GetPostEnabled())
        {
            return;
        }

        if (m_Mat == null)
        {
            m_Mat = GetComponent<Renderer>().material;    
        }

        if (m_SecondaryMaterial == null && m_SecondaryClouds != null)
        {
            m_SecondaryMaterial = m_SecondaryClouds.GetComponent<Renderer>().material;
        }
        
        m_ScrollDir = m_ScrollDir.normalized;
       
        m_offset += m_ScrollDir * m_ScrollSpeed * Time.deltaTime;
        // Subtracting once keeps each component within about -1 to 1, provided the per-frame step
        // stays below 1.
        if (m_offset.x > 1)
        {
            m_offset.x -= 1;
        }
        
        if (m_offset.x < -1)
        {
            m_offset.x += 1;
        }
        
        if (m_offset.y > 1)
        {
            m_offset.y -= 1;
        }

        if (m_offset.y < -1)
        {
            m_offset.y += 1;
        }

        m_Mat.mainTextureOffset = m_offset;
        if (m_SecondaryMaterial != null)
        {
            m_SecondaryMaterial.mainTextureOffset = m_offset;
        }

        // Only one crossfade runs at a time; a change that arrives mid-fade is picked up once the
        // fade ends. m_WeatherID starts empty, so the first weather seen always loads its texture.
        if (weather != null && weather.m_ID != m_WeatherID && m_secondaryFade <= 0f)
        {
            Texture shadowTexture = null;
            if (m_SecondaryMaterial != null)
            {
                // The outgoing texture is copied to the secondary material before the primary
                // material's texture is replaced.
                m_SecondaryMaterial.mainTexture = m_Mat.mainTexture;
                m_secondaryFade = 1f;
            }

            if(weather.m_CloudShadow.Length > 0)
            {
                shadowTexture = Resources.Load(weather.m_CloudShadow) as Texture;
            }

            if(shadowTexture == null)
            {
                // Used when the weather names no texture or when loading it fails.
                shadowTexture = Resources.Load("WorldEffects/CloudMap") as Texture;
            }

            m_Mat.mainTexture = shadowTexture;
            m_WeatherID = weather.m_ID;
        }

        if (m_SecondaryMaterial != null)
        {
            m_SecondaryMaterial.color = new Color(1f, 1f, 1f, m_secondaryFade);
        }
        // The two alphas always sum to 1, so the total cloud density stays constant during the
        // fade.
        m_Mat.color = new Color(1f, 1f, 1f, 1f - m_secondaryFade);

        if (m_secondaryFade > 0f)
        {
            m_SecondaryClouds.SetActive(true);
            // At 0.25 per second, the fade from 1 to 0 takes four seconds.
            m_secondaryFade -= Time.deltaTime * 0.25f;
            if (m_secondaryFade <= 0f)
            {
                m_secondaryFade = 0f;
                m_SecondaryClouds.SetActive(false);
            }
        }
    }
}
