/*
 * Destroys its GameObject once the attached particle system and all of its child systems have
 * finished emitting.
 */
using UnityEngine;

public class AutoDestroyVFX : MonoBehaviour 
{
    void Start()
    {
        m_ParticleSystem = GetComponent<ParticleSystem>();
    }

    void Update()
    {
        if(m_ParticleSystem.IsAlive(true))
        {
            return;
        }

        Destroy(this.gameObject);
    }

    private ParticleSystem m_ParticleSystem;
}
