/*
 * Drives a light's intensity toward the current weather's sky light level and adds decaying
 * lightning flashes on top; the instance registers itself statically in Start, so GetInstance
 * returns null before then.
 */
using UnityEngine;

public class SkyLight : MonoBehaviour 
{

    private Light m_Light;

    private float m_DefaultIntensity;
    private Vector3 m_DefaultOrientation = new Vector3();

    private float m_CurrentIntensity; 

    private float m_DesiredIntensity = 1.0f;
    private static SkyLight s_instance;
    private float m_Lightning = 0.0f;

    public static SkyLight GetInstance()
    {
        return s_instance;
    }

    private void Start()
    {
        m_Light = GetComponent< Light >();
        m_DefaultIntensity = m_Light.intensity;
        m_CurrentIntensity = m_DefaultIntensity;
        m_DefaultOrientation = transform.localRotation.eulerAngles;
        s_instance = this;
    }

    private void Update()
    {
        WeatherManager wm = Jet.Singleton< WeatherManager >.Instance();

        WeatherDatabase.WeatherEvent weather = wm.GetCurrentWeather();

        if ( weather != null )
        {
            if ( weather.m_SkyLightIntensity > 0.0f )
            {
                m_DesiredIntensity = weather.m_SkyLightIntensity;
            }
            else
            {
                m_DesiredIntensity = m_DefaultIntensity;
            }
        }

        // Moves a deltaTime fraction of the remaining gap each frame, so at 60 fps about 1.7% of
        // it closes per frame.
        m_CurrentIntensity = Mathf.Lerp( m_CurrentIntensity, m_DesiredIntensity, Time.deltaTime );

        m_Light.intensity = m_CurrentIntensity + m_Lightning;

        if ( m_Lightning > 0.0f )
        {
            // Shrinks the flash by a factor of 1 - 15 * deltaTime; at 60 fps 10 becomes 7.5 after
            // one frame, and frames longer than 1/15 s would push it negative, hence the clamp.
            m_Lightning -= Time.deltaTime * m_Lightning * 15.0f;
            if ( m_Lightning < 0.0f )
            {
                m_Lightning = 0.0f;
            }
        }
    }

    public void TriggerLightning()
    {
        m_Lightning = 10.0f;
    }

}
