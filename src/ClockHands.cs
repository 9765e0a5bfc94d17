/*
 * Each frame, sets the two hand objects' local rotations from the system clock's local time, so
 * they read as a twelve-hour clock.
 */
using UnityEngine;
using System;

public class ClockHands : MonoBehaviour
{
	public GameObject m_HourHand;
	public GameObject m_MinuteHand;
	
	void Update ()
	
	{
		if(m_HourHand != null && m_MinuteHand != null)
			{
			DateTime dt = DateTime.Now;
			
			float minute = (float)((((float)dt.Minute+((float)dt.Second/60.0f))/60.0f));
			float hour = dt.Hour;
			if(hour >12)
				hour -= 12;
			// Minutes move the hour hand between marks: at 15:30 the hour becomes 3, then (3 +
			// 30/60) / 12 ≈ 0.29 of a turn.
			hour = (float)(((float)hour + ((float)dt.Minute/60.0f))/12.0f);

			m_HourHand.transform.localRotation = Quaternion.Euler(0, 180, hour*360);
			m_MinuteHand.transform.localRotation = Quaternion.Euler(0, 180, minute*360);
			} 
	}
}
