/*
 * Stores the state of one 2D particle as public fields: position, rotation and their speeds and
 * accelerations, caps, size range, colour gradient and lifetime.
 */
using UnityEngine;

public class Jet2dParticle {
	public Vector2 m_Position = new Vector2();
	public float m_EulerRotation = 0.0f;
	public Vector2 m_Velocity = new Vector2();
	public float m_EulerRotationSpeed = 0.0f;
	public Vector2 m_Acceleration = new Vector2();
	public float m_EulerRotationAcceleration = 0.0f;
	/// <summary>
	/// Starts at float.MaxValue, so speed is effectively unlimited until set.
	/// </summary>
	public float m_MaxSpeed = 3.40282347E+38f;
	public Jet2dParticleGradient m_Gradient = null;
	public Vector2 m_StartSize = new Vector2( 100.0f, 100.0f );
	public Vector2 m_EndSize = new Vector2( 100.0f, 100.0f );
	public float m_MaxEulerRotationSpeed = 3.40282347E+38f;
	public float m_StartLifeTime = 10.0f;
	/// <summary>
	/// Starts equal to m_StartLifeTime; both default to 10.
	/// </summary>
	public float m_LifeTimeLeft = 10.0f;
	public float m_RatioUsed = 0.0f;
	
	public Jet2dParticle () {
	}
}
