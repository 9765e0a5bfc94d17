/*
 * Switches a terrain piece's material to match the current season. The season is checked every
 * frame, but materials change only when it differs from the last one applied. A season with no
 * material assigned, or eUnknown, falls back to the material the renderer had at Start.
 */
using UnityEngine;
using Jet;

public class TerrainTier : MonoBehaviour
{
    public bool m_CanBuildOn    = true;
    public bool m_IsShore       = false;
    public bool m_BlocksSea     = true;

    public Material m_SpringMaterial = null;
    public Material m_SummerMaterial = null;
    public Material m_AutumnMaterial = null;
    public Material m_WinterMaterial = null; 

    Material m_DefaultMat = null;
    Renderer m_Renderer;
    /// <summary>
    /// Starts as eUnknown, so the first frame with a known season applies that season's material.
    /// While the season stays eUnknown, nothing changes.
    /// </summary>
    WeatherManager.Season m_Season = WeatherManager.Season.eUnknown;

    void Start()
    {
        m_Renderer     = GetComponent<Renderer>();
        // Captured once, so the fallback restores the material the renderer started with.
        m_DefaultMat   = m_Renderer.material;
    }

    void Update()
    {
        if (m_Season != Singleton<WeatherManager>.Instance().GetCurrentSeason())
        {
            Material mat = null;
            switch (Singleton<WeatherManager>.Instance().GetCurrentSeason())
            {
                case WeatherManager.Season.eSpring: mat = m_SpringMaterial; break;
                case WeatherManager.Season.eSummer: mat = m_SummerMaterial; break;
                case WeatherManager.Season.eAutumn: mat = m_AutumnMaterial; break;
                case WeatherManager.Season.eWinter: mat = m_WinterMaterial; break;
                case WeatherManager.Season.eUnknown: mat = null; break;
            }

            if (mat != null)
            {
                m_Renderer.material = mat;
            }
            else
            {
                m_Renderer.material = m_DefaultMat;
            }

            // Copies the main material into every slot and assigns the array back, because
            // Renderer.sharedMaterials returns a copy.
            Material[] mats = m_Renderer.sharedMaterials;
            for (int i = 0; i < mats.Length; i++)
            {
                mats[i] = m_Renderer.sharedMaterial;
            }
            m_Renderer.sharedMaterials = mats;

            m_Season = Singleton<WeatherManager>.Instance().GetCurrentSeason();
        }
    }	
}
