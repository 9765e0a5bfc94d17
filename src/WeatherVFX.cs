/*
 * Keeps a weather effect prefab following the camera and spawns rain splash billboards at random
 * screen points. Update moves the object, then compares the current weather ID with the last one.
 * On a change it loads the new prefab from Resources and parents it here, while the previous
 * effect has its particle emission turned off and stays alive until the next change destroys it.
 * ProcessRainDrops then spawns splashes at the rate the weather sets.
 */
using UnityEngine;

public class WeatherVFX : MonoBehaviour 
{
    private static WeatherVFX s_Instance;

    private GameObject m_WeatherVFX = null;
    private GameObject m_ToRemoveVFX = null;

    private string m_CurrentWeather = string.Empty;

    private float m_ForwardOffset = 0.0f;

    private float m_RainImpactRate = 0.0f;

    private float m_RainDropTimer = 0.0f;
    private float m_NextRainDropTime = 0.0f;

    public static WeatherVFX GetInstance()
    {
        return s_Instance;
    }

    void Start () 
    {
        s_Instance = this;
    }

    void Update () 
    {
        var cameraPos = CameraController.GetInstance().transform.position;

        Vector3 offset;
        // The camera's forward is flattened onto the ground plane before scaling, so the offset
        // stays horizontal whatever the camera pitch.
        if ( m_ForwardOffset != 0.0f )
        {
            offset = CameraController.GetInstance().transform.forward;
            offset.y = 0.0f;
            offset = offset.normalized * m_ForwardOffset;

            cameraPos += offset;
        }

        cameraPos.y += 1.0f;

        transform.position = cameraPos;

        // An empty ID stands for no weather, so losing the weather also counts as a change.
        string weatherID = string.Empty;

        var currentWeather = Jet.Singleton<WeatherManager>.Instance().GetCurrentWeather();
        if ( currentWeather != null )
        {
            weatherID = currentWeather.m_ID;
        }

        if ( weatherID != m_CurrentWeather )
        {
            m_CurrentWeather = weatherID;

            // Activate new prefab.
            GameObject newWeather = null;

            if ( currentWeather != null && currentWeather.m_VFX.Length > 0 )
            {
                newWeather = Resources.Load(currentWeather.m_VFX) as GameObject;
            }

            m_ForwardOffset = currentWeather != null ? currentWeather.m_VFXCameraOffset : 0.0f;

            m_RainImpactRate = currentWeather != null ? currentWeather.m_RainImpactRate : 0.0f;

            // Destroy the one we're hiding.
            if ( m_ToRemoveVFX != null )
            {
                // Only one retired effect is kept at a time; a change arriving before the previous
                // one is destroyed removes it immediately.
                Object.Destroy( m_ToRemoveVFX );
                m_ToRemoveVFX = null;
            }

            if ( m_WeatherVFX != null )
            {
                m_ToRemoveVFX = m_WeatherVFX;
            }
            m_WeatherVFX = null;

            if ( newWeather != null )
            {
                m_WeatherVFX = Object.Instantiate( newWeather );
                m_WeatherVFX.transform.parent = transform;
                m_WeatherVFX.transform.localPosition = new Vector3();
            }

            // Disable the particle emitters of our object.
            // We don't use SetActive as that prevents the fog from fading away properly
            // as it doesn't get time to update.
            if ( m_ToRemoveVFX != null )
            {
                // Only new emission stops; particles already alive play out.
                ParticleSystem[] emitters = m_ToRemoveVFX.GetComponentsInChildren<ParticleSystem>();

                // We just remove the old one, without any easing off, because that is hard to get.
                for ( int i = 0 ; i < emitters.Length ; ++i )
                {
                    ParticleSystem.EmissionModule emitter = emitters[i].emission;
                    emitter.enabled = false;
                }
            }
        }

        ProcessRainDrops();
    }

    void ProcessRainDrops()
    {
        if ( m_RainImpactRate <= 0.0f )
        {
            return;
        }

        // The impact rate scales time, so a rate of 2 spawns drops twice as often.
        m_RainDropTimer += Time.deltaTime * m_RainImpactRate;

        if ( m_RainDropTimer < m_NextRainDropTime )
        {
            return;
        }

        // Each drop consumes a random 0.001 to 0.01 of scaled time, and at most 10 drops spawn per
        // frame; any excess stays in the timer for later frames. Example: rate 1 and a 0.016 s
        // frame yield about three drops.
        int maxDrops = 10;

        // Possible that the framerate was low and our timer is huge.
        while ( m_RainDropTimer > m_NextRainDropTime && maxDrops > 0 )
        {
            maxDrops--;

            m_RainDropTimer -= m_NextRainDropTime;
            m_NextRainDropTime = Random.Range( 0.001f, 0.01f );

            SpawnRainDrop( Random.Range( 0.0f, Screen.width ), Random.Range( 0.0f, Screen.height ) );
        }
    }

    public void SpawnRainDrop( float xPos, float zPos )
    {
        Camera c = CameraController.GetInstance().GetCamera();
        // Screen coordinates are passed as a touch position, so each splash is placed at the
        // terrain point GameWorld reports under that screen point, lifted 0.1 above it.
        var posUnderTouch = GameWorld.GetInstance().GetTerrainPosUnderTouch( new Vector2( xPos, zPos ) );
        posUnderTouch.y += 0.1f;

        var normal = new Vector3( 0.0f, 1.0f, 0.0f );

        var rainDropShader = "RainSplash";
        int dropLifetime = 15;
        float deathVariance = 0.9f;
        // Width and height share one random factor between 0.1 and 1, so splashes vary in size but
        // keep equal proportions.
        Vector2 scale = new Vector2( 1.0f, 1.0f ) * Random.Range( 0.1f, 1.0f );

        BillboadManager.Billboard bill 
            = new BillboadManager.Billboard( posUnderTouch, scale, rainDropShader, 0.1f + Random.value * deathVariance, dropLifetime, 1, 
                                             normal, false, Color.white );
        BillboadManager.s_BillboadManager.AddBillboard( bill );
    }
}
