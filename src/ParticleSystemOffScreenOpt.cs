/*
 * Stops the child particle systems that are playing when this object's renderer goes off screen,
 * and restarts exactly those systems when it becomes visible again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleSystemOffScreenOpt : MonoBehaviour 
{
    private List<ParticleSystem> m_StoppedParticleSystems = new List<ParticleSystem>();

	private void OnBecameVisible() 
    {
        for(int i = 0; i < m_StoppedParticleSystems.Count; i ++)
        {
            m_StoppedParticleSystems[i].Play();
        }
        // Clearing the list keeps a later visibility change from replaying systems a second time.
        m_StoppedParticleSystems.Clear();
    }
    
    private void OnBecameInvisible() 
    {
        ParticleSystem[] childSystems = GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < childSystems.Length; i++)
        {
            if (childSystems[i].isPlaying)
            {
                childSystems[i].Stop();
                // Only systems that were playing are recorded, so systems that were already
                // stopped stay stopped.
                m_StoppedParticleSystems.Add(childSystems[i]);
            }
        }
	}
}
