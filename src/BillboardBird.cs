/*
 * Flies a flat billboard in a straight line on a random compass bearing at a fixed height, growing
 * it in as it goes. It destroys its GameObject once the bird has stayed out of the camera view
 * long enough. Spawning and position tracking come from BillboardObject.
 */
using System;
using UnityEngine;

public class BillboardBird : BillboardObject
{
	private float m_Bearing;
	
	private float m_Speed = 4.0f;
	
	private Vector3 m_Direction = new Vector3();
	
	/// <summary>
	/// Starting at 1, a bird that never enters view is destroyed after about one second; each frame
	/// in view resets it to 2.
	/// </summary>
	private float m_DespawnTimer = 1.0f;
	
	private float m_Scale = 0.01f;
	
	public BillboardBird ()
	{
	}
	
	public override void Start()
	{
		m_CameraFacing = false;
		m_Bearing = UnityEngine.Random.Range(0.0f, 360f);
		Quaternion rot = Quaternion.Euler(0.0f, m_Bearing, 0.0f);
		m_Direction = rot * new Vector3(1.0f, 0.0f, 0.0f);
		m_Scale = 0.0f;
		m_RespawnMinDelay = 0.1f;
		m_RespawnMaxDelay = 0.1f;
		base.Start();
		
		Vector3 pos = transform.position;
		pos += m_Direction * Time.deltaTime * m_Speed;
		pos.y = 9.0f;
		transform.position = pos;
		
		
		
	}
	
	// Update is called once per frame
	public override void Update ()
	{
		Vector3 pos = transform.position;
		pos += m_Direction * Time.deltaTime * m_Speed;
		transform.position = pos;
		if(m_Scale < 1.0f)
		{
			// At 5 per second the half size reaches about 1 within 0.2 s.
			m_Scale += Time.deltaTime * 5.0f;
		}
		if(m_Billboard != null)
		{
			m_Billboard.SetSize(new Vector2(m_Scale, m_Scale));
		}
		// did we fly into the camera frustum yet?
		Camera cam = CameraController.GetInstance().GetCamera();
		Vector3 projectedPos = cam.WorldToViewportPoint(pos);
		
		if(projectedPos.x > 0.0f && projectedPos.x < 1.0f && projectedPos.y > 0.0f && projectedPos.y < 1.0f)
		{
			// reset timer.
			m_DespawnTimer = 2.0f;
		}
		else
		{
			m_DespawnTimer -= Time.deltaTime;
			if(m_DespawnTimer < 0.0f)
			{
				// destroy this.
				GameObject.Destroy(this.gameObject);
				return;
			}
		}
		
		if(m_Billboard != null)
		{
			// Pitching by -90 turns the quad's normal straight up, so the bird lies flat and is
			// seen from above.
			m_Billboard.OverrideOrientation(Quaternion.Euler(-90f, this.m_Bearing, 0.0f));
		}
		
		base.Update ();
	}
}
