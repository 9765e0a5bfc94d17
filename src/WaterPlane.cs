using UnityEngine;

/// <summary>
/// The sea's waves. WeatherManager sets the desired wave settings for the weather; the current ones
/// ease toward them and are passed to the water material each frame. With movement disabled the
/// waves settle flat.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class WaterPlane : MonoBehaviour
{
	private static WaterPlane s_Instance = null;

	/// <summary>
	/// Fraction of the remaining difference covered per second.
	/// </summary>
	public float m_EaseRate = 0.5f;

	public bool m_MovementEnabled = true;

	public float m_DesiredWaveSpeedX = -1.0f;
	public float m_DesiredWaveSpeedZ = 0.001f;
	public float m_DesiredWaveFreq = 1.0f;
	public float m_DesiredWaveFreq2 = 0.01f;
	public float m_DesiredWaveHeight = 0.05f;
	public float m_DesiredNormalBiasA = 1.8f;
	public float m_DesiredNormalBiasB = 0.14f;

	private float m_WaveSpeedX;
	private float m_WaveSpeedZ;
	private float m_WaveFreq;
	private float m_WaveFreq2;
	private float m_WaveHeight;
	private float m_NormalBiasA;
	private float m_NormalBiasB;

	private Vector2 m_WaveOffset = Vector2.zero;
	private Material m_Material;

	public static WaterPlane GetInstance()
	{
		return s_Instance;
	}

	private void Awake()
	{
		s_Instance = this;

		m_WaveSpeedX = m_DesiredWaveSpeedX;
		m_WaveSpeedZ = m_DesiredWaveSpeedZ;
		m_WaveFreq = m_DesiredWaveFreq;
		m_WaveFreq2 = m_DesiredWaveFreq2;
		m_WaveHeight = m_DesiredWaveHeight;
		m_NormalBiasA = m_DesiredNormalBiasA;
		m_NormalBiasB = m_DesiredNormalBiasB;
	}

	private void Start()
	{
		m_Material = GetComponent<Renderer>().material;
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	private void Update()
	{
		float t = Mathf.Clamp01(m_EaseRate * Time.deltaTime);

		// Disabled movement eases the wave height to flat; the rest keep their last targets.
		float desiredHeight = m_MovementEnabled ? m_DesiredWaveHeight : 0.0f;

		m_WaveSpeedX = Mathf.Lerp(m_WaveSpeedX, m_DesiredWaveSpeedX, t);
		m_WaveSpeedZ = Mathf.Lerp(m_WaveSpeedZ, m_DesiredWaveSpeedZ, t);
		m_WaveFreq = Mathf.Lerp(m_WaveFreq, m_DesiredWaveFreq, t);
		m_WaveFreq2 = Mathf.Lerp(m_WaveFreq2, m_DesiredWaveFreq2, t);
		m_WaveHeight = Mathf.Lerp(m_WaveHeight, desiredHeight, t);
		m_NormalBiasA = Mathf.Lerp(m_NormalBiasA, m_DesiredNormalBiasA, t);
		m_NormalBiasB = Mathf.Lerp(m_NormalBiasB, m_DesiredNormalBiasB, t);

		if (m_MovementEnabled)
		{
			m_WaveOffset.x += m_WaveSpeedX * Time.deltaTime;
			m_WaveOffset.y += m_WaveSpeedZ * Time.deltaTime;
		}

		m_Material.SetVector("_WaveOffset", new Vector4(m_WaveOffset.x, m_WaveOffset.y, 0.0f, 0.0f));
		m_Material.SetFloat("_WaveFreq", m_WaveFreq);
		m_Material.SetFloat("_WaveFreq2", m_WaveFreq2);
		m_Material.SetFloat("_WaveHeight", m_WaveHeight);
		m_Material.SetFloat("_NormalBiasA", m_NormalBiasA);
		m_Material.SetFloat("_NormalBiasB", m_NormalBiasB);
	}
}
