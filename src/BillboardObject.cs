/*
 * Spawns billboards through the manager singleton after a delay and moves the latest one with this
 * transform or at a fixed velocity. A looping effect creates one billboard, once. Other effects
 * create a new one each time the timer expires and respawn after a random delay if m_Respawn is
 * set. Earlier billboards stay in the manager until their lifetime ends.
 */
using System;
using UnityEngine;

public class BillboardObject : MonoBehaviour
{

	public bool m_CameraFacing = true;
	public float m_CameraFacingYDirScale = 1.0f;
    public string m_Texture = string.Empty;
	public float m_SequenceLengthSeconds = 1.0f;   
	public int m_NumFramesX = 1;
	public int m_NumFramesY = 1;
	public bool m_LoopingEffect = false;
	public bool m_Respawn = true;
	public float m_RespawnMinDelay = 0.5f;
	public float m_RespawnMaxDelay = 1.0f;
	
	public bool m_ApplyVelocity = false;
	
	public Vector3 m_Velocity = new Vector3();
	
	public bool m_AutoResize = false;
	
	protected BillboadManager.Billboard m_Billboard;
	
	private bool m_WaitingToSpawn = true;
	
	private float m_SpawnTimer = 0.0f;
	
	public virtual void Start()
	{
		m_SpawnTimer = m_RespawnMinDelay;
		m_WaitingToSpawn = true; 
	}
	
	public virtual void Update()
	{
		if(m_WaitingToSpawn)
		{
			m_SpawnTimer -= Time.deltaTime;
			if(m_SpawnTimer <= 0.0f)
			{
				// For a looping effect, a billboard is created only if none exists yet.
				if(m_Billboard == null || m_LoopingEffect==false) 
				{
					Vector3 myScale = transform.localScale;
					Vector3 pos = transform.position;
					Vector3 orientation = transform.forward;
			
					// This is the full size; the constructor halves it.
					Vector2 size = new Vector2(myScale.x, myScale.y);
						
					m_Billboard = new BillboadManager.Billboard(pos, size, 
														m_Texture,
														m_SequenceLengthSeconds,
														m_NumFramesX,
														m_NumFramesY, 
														orientation,														
														m_LoopingEffect,
														Color.white);
					m_Billboard.m_AutoBillboard = m_CameraFacing;
					m_Billboard.m_yAxisDirectionScale = m_CameraFacingYDirScale;
					m_Billboard.m_CanMove = true;
					BillboadManager.s_BillboadManager.AddBillboard(m_Billboard);
				}
				
				if(m_LoopingEffect)
				{
					m_WaitingToSpawn = false;
				}
				else if(m_Respawn)
				{
					m_WaitingToSpawn = true;
					m_SpawnTimer = UnityEngine.Random.Range(m_RespawnMinDelay, m_RespawnMaxDelay);	
				}
				else
				{
					m_WaitingToSpawn = false;
				}
			}
		}
		
		if(m_Billboard != null)
		{
			// With velocity applied, the centre drifts from its spawn point and ignores later
			// movement of the transform.
			if(m_ApplyVelocity)
			{
				m_Billboard.m_CentrePos += m_Velocity * UnityEngine.Time.deltaTime;
			}
			else
			{
				m_Billboard.m_CentrePos = transform.position;
			}
		}
		
		if(m_AutoResize)
		{
			Vector3 myScale = transform.localScale;
			Vector2 size = new Vector2(myScale.x, myScale.y);
			if(m_Billboard != null)
			{
				// Here localScale is stored directly as the half extent, so the quad becomes twice
				// as large as the same scale gives at spawn.
				m_Billboard.m_size = size;
				m_Billboard.GenerateVerts();
			}
		}
	}
	
	public virtual void OnDestroy()
	{
		if(BillboadManager.s_BillboadManager != null)
		{
			// Only the most recent billboard is removed; earlier non-looping ones expire on their
			// own.
			BillboadManager.s_BillboadManager.RemoveBillboard(m_Billboard);
		}
	}
}
