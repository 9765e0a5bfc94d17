/*
 * Stretches the foam's x scale back and forth between zero and its original width at a random
 * rate. Each time it collapses, it is spun by a random angle about its x axis.
 */
using UnityEngine;

public class SeaFoam : MonoBehaviour 
{
    public float m_StartInterp = 1f;
    private float m_Interp = 0f;

    private Vector3 m_DefaultScale = new Vector3();
    
    float m_Direction = 1f;
	// Use this for initialization
	void Start () 
    {
        m_Interp = m_StartInterp;
        m_DefaultScale = transform.localScale;
        // A rate of 0.9 to 1.1 per second makes each stretch or shrink take about one second.
        m_Direction = Random.Range(0.9f, 1.1f);
	}
	
	// Update is called once per frame
	void Update () 
    {
        m_Interp += m_Direction * Time.deltaTime;

        Vector3 value = m_DefaultScale;
        value.x *= m_Interp;
        transform.localScale = value;

        // The direction flips only when the value has passed a bound while moving outward, so an
        // overshoot cannot flip it twice; x scale can briefly go just above 1 or below 0.
        if (m_Interp > 1f && m_Direction > 0f)
        {
            m_Direction *= -1f;
        }
        else if (m_Interp < 0f && m_Direction < 0f)
        {
            m_Direction *= -1f;
            transform.Rotate(new Vector3(Random.Range(0f, 180f), 0f, 0f));
        }
	}
}
