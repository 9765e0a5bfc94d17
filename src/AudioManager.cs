/*
 * Plays music and sound effects loaded from resources under m_AudioRoot, and runs a narration
 * queue on top of the effects. Each effect path is loaded on first use into a cache, and each
 * cache entry owns one AudioSource on its own GameObject, so a path plays on a single source at a
 * time. Update counts down delayed effects and per-clip replay delays, steps the music fade-in and
 * fade-out, then advances the narration queue. The class is not a MonoBehaviour, so a caller must
 * run Update each frame. Music uses one AudioSource made from a prefab and reused across tracks.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager {

	public AudioSource m_FadingOut;
	public AudioSource m_FadingIn;
	
	/// <summary>
	/// Cache entry for one path; m_ReplayDelay must count down to zero before PlaySFX will play
	/// that path again.
	/// </summary>
	class AudioClipCache{

		public AudioSource m_AudioSource;
		public float m_ReplayDelay;
		public AudioClip m_Clip;
		public string m_Path;

		public AudioClipCache(AudioClip clip, string path, AudioSource audios, float replayDelay){
			m_Clip = clip;
			m_Path = path;
			m_ReplayDelay = replayDelay;
			m_AudioSource = audios;
			m_AudioSource.clip = m_Clip;
		}
	}

	class DelayedSFX{
		public float m_Delay = 0.0f;
		public string m_EventName = string.Empty;
		public float m_Volume = 1.0f;
	}
	
	public string m_AudioRoot = "Audio/";
	
	private static Camera s_Camera;
	private static AudioManager s_Instance;
	
	private Dictionary<string,AudioClipCache> m_SFXCache = new Dictionary<string, AudioClipCache>();
	private List<DelayedSFX> m_DelayedSFX = new List<DelayedSFX>();
	
	private AudioSource m_MusicAudioSource;
	private string m_CurrentMusic = string.Empty;
	private float m_MasterVolume = 1.0f;
	/// <summary>
	/// Minimum gap in seconds between plays of the same effect; PlaySFX writes it into the entry's
	/// replay delay.
	/// </summary>
	private float m_MaxSFXReplayFrequency =0.01f;
	/// <summary>
	/// PlayMusic writes the requested volume here already scaled by master volume, and Update uses
	/// it as part of the fade-in target.
	/// </summary>
	private float m_MusicVolume = 0.2f;
	private bool m_MuteMusic = false;
	private bool m_MuteSFX = false;
	
	private AudioManager()
	{	
	}
	
	/// <summary>
	/// Created on the first call; the constructor is private, so this is the only way to get an
	/// instance.
	/// </summary>
	public static AudioManager Instance() {
		if(s_Instance==null)
		{
			s_Instance = new AudioManager();			
		}
		return s_Instance;
	}
	
	public void SetMasterVolume(float vol)
	{
		m_MasterVolume = vol;
	}
	

	public void MuteMusic(bool mute)
	{
		m_MuteMusic = mute;
		
		// When music is not playing, only the flag is kept, and PlayMusic applies it to the source
		// on the next play.
		if(IsMusicPlaying())
		{
			m_MusicAudioSource.mute = mute;
		}
	}
	public bool IsMusicMuted()
	{
		return m_MuteMusic;
	}

	/// <summary>
	/// Only blocks new plays; effects that are already playing keep sounding.
	/// </summary>
	public void MuteSFX(bool mute)
	{
		m_MuteSFX = mute;
	}
	public bool IsSFXMuted()
	{
		return m_MuteSFX;
	}

	/// <summary>
	/// Returns the cached entry if there is one. Otherwise it loads the clip and, when create is
	/// true, builds an entry with a new source. It returns null if the clip is missing, or if
	/// create is false and the path is not cached.
	/// </summary>
	private AudioClipCache GetAudioClip(string clipPath, bool create = true)
	{
		AudioClipCache ac = null;

		// See if we've already got this clip
		if (m_SFXCache.ContainsKey(clipPath))
		{
			ac = m_SFXCache[clipPath];
			return ac;
		}

		// Check for the clip
		AudioClip clip = (AudioClip) PlatformUtils.LoadResource(m_AudioRoot+clipPath, typeof(AudioClip));
		if (clip != null)
		{
			// Found it! If we were asked to create it, do an "actxin trix!
			if(create)
			{
				{
					// Attach an instance of the clip to the camera
					GameObject node = new GameObject("Audio:"+clipPath);
					node.AddComponent<AudioSource>();

					ac = new AudioClipCache(clip, clipPath, node.GetComponent<AudioSource>(), 0.0f);
					m_SFXCache.Add(clipPath, ac);
				}
				return ac;
			}
		}
		return null;
	}
	
	public void Update()
	{
		// Iterates backwards so RemoveAt does not shift entries that are still to be visited.
		for(int a=m_DelayedSFX.Count-1;a>=0;--a)
		{
			m_DelayedSFX[a].m_Delay -= Time.deltaTime;
			if(m_DelayedSFX[a].m_Delay<=0.0f)
			{
				PlaySFX(m_DelayedSFX[a].m_EventName,m_DelayedSFX[a].m_Volume);
				m_DelayedSFX.RemoveAt(a);
			}
		}
		foreach(KeyValuePair<string,AudioClipCache> kvp in m_SFXCache)
		{
			AudioClipCache clip = kvp.Value;
			if(clip.m_ReplayDelay>0.0f)
			{
				clip.m_ReplayDelay -= Time.deltaTime;
			}
		}

		//hack - simple cross fade
		if(m_FadingIn!=null)
		{
			float vol = m_FadingIn.volume;
			float dt = Time.deltaTime / 1;	// Time to fade in seconds
			// Frames longer than 0.05 s advance the fade by 0.05 s only, so a hitch cannot jump the
			// volume.
			vol += Mathf.Min(dt, 0.05f);
			// The target is master times m_MusicVolume, which already includes master; with volume
			// 0.5 and master 0.8, the target is 0.8 × 0.4 = 0.32.
			if(vol>=m_MasterVolume*m_MusicVolume)
			{
				vol = m_MasterVolume*m_MusicVolume;
				m_FadingIn.volume = vol;
				m_FadingIn = null;
			}
			else
			{
				m_FadingIn.volume = vol;
			}
		}

		if(m_FadingOut!=null)
		{
			float vol = m_FadingOut.volume;
			float dt = Time.deltaTime / 1;	// Time to fade out in seconds
			// A frame of 0.05 s or longer leaves the fade-out volume unchanged for that frame.
			if(dt< 0.05f)
			{
				vol -= dt;
			}
			if(vol<=0.0f)
			{
				m_FadingOut.Stop();
				m_FadingOut = null;
			}
			else
			{
				m_FadingOut.volume = vol;
			}
		}

		ProcessNarration();
	}
	
	public void PlayMusic(string eventName, float volume= 0.5f, bool loop= true)
	{
		// The music source is built once from the MusicAudioSource prefab and kept for later
		// tracks.
		if(m_MusicAudioSource==null)
		{
			GameObject gameObject = (GameObject) PlatformUtils.LoadResource("Audio/MusicAudioSource", typeof(GameObject));
			GameObject instance = (GameObject) GameObject.Instantiate(gameObject);
			m_MusicAudioSource = instance.GetComponent<AudioSource>();
		}
		
		if (IsMusicPlaying())
		{
			// Asking for the track that is already playing does nothing, so repeated calls do not
			// restart it.
			if(m_CurrentMusic == eventName)
			{
				return;
			}
			StopMusic();
		}
		
		AudioClip clip = (AudioClip) PlatformUtils.LoadResource(m_AudioRoot+eventName, typeof(AudioClip));
		// If the clip is missing, the source keeps its previous clip and plays that.
		if (clip != null)
		{
			m_MusicAudioSource.clip = clip;
		}
		
		m_MusicAudioSource.loop = loop;
		m_MusicAudioSource.spatialBlend = 0;
		m_MusicAudioSource.enabled = true;
		
		m_CurrentMusic = eventName;
		// m_MusicVolume captures the scaled volume here; the source itself is set to zero below
		// and raised by Update's fade-in.
		m_MusicAudioSource.volume = volume * m_MasterVolume;
		m_MusicVolume = m_MusicAudioSource.volume;
		m_MusicAudioSource.Play();
		m_MusicAudioSource.mute = m_MuteMusic;
		
		// Only one source fades in at a time; a different source that is still fading in is
		// stopped.
		if(m_FadingIn!=null && m_FadingIn!=m_MusicAudioSource)
		{
			m_FadingIn.Stop();
		}
		m_FadingIn = m_MusicAudioSource;
		m_MusicAudioSource.volume = 0.0f;
	}
	
	public void StopMusic()
	{
		if (m_MusicAudioSource != null)
		{
			m_CurrentMusic = string.Empty;
			if(m_FadingOut!=null && m_MusicAudioSource != m_FadingOut)
			{
				Jet.Debug.Log("Already fading out an object - Stopped it.");
				m_FadingOut.Stop();
			}
			// Stops the music source at once rather than handing it to the fade-out.
			m_MusicAudioSource.Stop();
			// Leave the audio instance, as it can be reused
		}
	}
	
	public bool IsMusicPlaying()
	{
		return m_MusicAudioSource != null && m_MusicAudioSource.isPlaying;
	}

	public string GetCurrentMusic()
	{
		return m_CurrentMusic;
	}
	
	public void SetCamera(Camera cam)
	{
		s_Camera = cam;
	}
	
	/// <summary>
	/// Update plays each queued entry through PlaySFX once its delay runs out, so mute and replay
	/// checks apply at that moment.
	/// </summary>
	public void PlayDelayedSX(string eventName, float delay = 0.0f, float volume = 1.0f)
	{
		DelayedSFX delayed = new DelayedSFX();
		delayed.m_Delay = delay;
		delayed.m_EventName = eventName;
		delayed.m_Volume = volume;
		m_DelayedSFX.Add(delayed);
	}
	
	public AudioClip PlaySFX(string eventName, float volume = 1.0f, bool looping=false)
	{
		if(m_MuteSFX)
		{
			return null;
		}
		Vector3 position = Vector3.zero;
		
		// Uses Camera.main when no camera was set, and the world origin when there is neither.
		Camera use = null;
		
		// Play the sfx near the camera, as it's badically at the head
		if (s_Camera != null)
		{
			use = s_Camera;
		}
		else
		{
			use = Camera.main;
		}

		if (use != null)
		{
			position = use.transform.position;
		}

		return PlaySFX(eventName, position, volume, looping);
	}
	
	public AudioClip PlaySFX(string eventName, Vector3 position, float volume= 1.0f, bool looping=false)
	{
		if(m_MuteSFX)
		{
			return null;
		}
		

		AudioClipCache audioClip  = GetAudioClip(eventName, true);
		
		// A play that comes inside the replay delay is dropped and returns null; with the 0.01 s
		// gap, a second call in the same frame does nothing.
		if (audioClip != null && audioClip.m_ReplayDelay<=0.0f)
		{
			audioClip.m_AudioSource.Play();
			audioClip.m_AudioSource.transform.position = position;
			// Scaled by the SFX master volume, not by m_MasterVolume.
			audioClip.m_AudioSource.volume = volume * m_SFXMasterVolume;
			audioClip.m_ReplayDelay = m_MaxSFXReplayFrequency;
			audioClip.m_AudioSource.loop = looping;
			return audioClip.m_Clip;
		}
		return null;
	}

	public void SetSFXVolume(AudioClip clip, float volume)
	{
		if (clip != null)
		{
			// The cache is keyed by the path given to PlaySFX, so this finds the entry only when
			// that path equals the clip's name; otherwise it loads the clip and caches it under
			// its name.
			AudioClipCache audioClip  = GetAudioClip(clip.name, true);				 
			if (audioClip != null)
			{
				audioClip.m_AudioSource.volume = volume * m_SFXMasterVolume;
			}
		}
	}

	public float GetSFXVolume(AudioClip clip)
	{
		if (clip != null)
		{
			AudioClipCache audioClip  = GetAudioClip(clip.name, true);				 
			if (audioClip != null)
			{
				// Returns 0 when master is zero or negative, which avoids dividing by it.
				// Otherwise it undoes the scaling: a source volume of 0.3 with master 0.5 gives
				// 0.6. It returns -1 when the clip is null or cannot be loaded.
				if(m_SFXMasterVolume <= 0.0f)
				{
					return 0.0f;
				}
				return audioClip.m_AudioSource.volume / m_SFXMasterVolume;
			}
		}
		return -1.0f;
	}
	
	public bool IsSFXPlaying(string eventName)
	{
		// create is false, so a path that is not cached reports false without building a source.
		AudioClipCache audioClip  = GetAudioClip(eventName,false);
		
		if (audioClip != null)
		{
			if(audioClip.m_AudioSource.isPlaying)
			{
				return true;
			}
		}
		return false;
	}

	public void StopSFX(string eventName)
	{
		AudioClipCache audioClip  = GetAudioClip(eventName);
		
		if (audioClip != null)
		{
			audioClip.m_AudioSource.Stop();
		}
	}
	
	public void RestrictClipReplay(string eventName, float time)
	{
		AudioClipCache audioClip  = GetAudioClip(eventName);
		
		if (audioClip != null)
		{
			// Sets the gap before the next play only; the next PlaySFX resets it to
			// m_MaxSFXReplayFrequency.
			audioClip.m_ReplayDelay = time;
		}
	}
	
	public void PlaySFX(List<string> data, Vector3 position = default(Vector3), float volume = 1.0f)
	{
		if(m_MuteSFX)
		{
			return;
		}
		if(data!=null && data.Count>0)
		{
			int num = data.Count;
			// Random.Range with int bounds excludes the maximum, so the index stays below Count.
			int rand = Random.Range(0, num);
			
			PlaySFX(data[rand], position);
		}
	}

	/// <summary>
	/// Queue entry: m_Delay counts down before the clip starts, then m_TimeLeft counts down the
	/// clip length while m_Triggered is set.
	/// </summary>
	class Narration{
		
		public string m_EventName = string.Empty;

		public float m_TimeLeft = 0.5f;
		public float m_Delay = 0.0f;
		public bool m_Triggered = false;

		public AudioClip m_Clip = null;
		

	}

	private List<Narration> m_Narration = new List<Narration>();

	/// <summary>
	/// Format applied to each narration name to build the clip path; "{0}" gives the plain name.
	/// </summary>
	private string m_LocalisedFormat = "{0}";

	bool m_NarrationQueuePaused = false;
	
	public void ClearNarrationQueue(bool keepFirst = false)
	{
		if(keepFirst)
		{
			// Keeping the first entry lets a narration that is already playing finish.
			if(m_Narration.Count>1)
			{
				m_Narration.RemoveRange(1,m_Narration.Count-1);
			}
		}
		else
		{
			m_Narration.Clear();
		}
	}
	
	public void PauseNarrationQueue(bool pause)
	{
		m_NarrationQueuePaused = pause;
	}

	public void QueueNarration(string narration, float delay = 0.0f)
	{
		Narration data = new Narration();
		data.m_EventName = narration;
		data.m_Delay = delay;
		data.m_Triggered = false;
		m_Narration.Add(data);
	}

	public void QueuePriorityNarration(string narration, float delay = 0.0f)
	{
		Narration data = new Narration();
		data.m_EventName = narration;
		data.m_Delay = delay;
		data.m_Triggered = false;
		// If the head entry has already started, it keeps its place and the new entry goes second;
		// otherwise the new entry becomes the head.
		if(m_Narration.Count>0){
			if(m_Narration[0].m_Triggered){
				m_Narration.Insert(1, data);
			} else {
				m_Narration.Insert(0, data);
			}
		} else {
			m_Narration.Add(data);
		}
	}

	public void StopNarration()
	{
		if(m_Narration.Count>0)
		{
			Narration data = m_Narration[0];
			// Stops only the head entry's clip, since that is the only one that can be sounding,
			// then empties the queue.
			StopSFX(data.m_EventName);
			ClearNarrationQueue();
		}
	}
	
	public bool IsPlayingNarration()
	{
		// Returns true while anything is queued, including entries still waiting on their delay or
		// held by a paused queue.
		return (m_Narration.Count>0);
	}

	public void ProcessNarration()
	{
		float deltaTime = Time.deltaTime;
		// A frame longer than 0.5 s counts as zero time, so a long stall does not use up delays or
		// clip time.
		if(deltaTime>0.5f)
		{
			deltaTime = 0.0f;
		}

		if(m_Narration.Count>0)
		{
			Narration data = m_Narration[0];
			if(!data.m_Triggered)
			{
				if(!m_NarrationQueuePaused)
				{
					data.m_Delay -= deltaTime;
					
					if(data.m_Delay<=0.0f)
					{
						string finalNarration = string.Format(m_LocalisedFormat,data.m_EventName);
						
						// PlaySFX returns null when effects are muted, the play is throttled or
						// the clip is missing, and each of these leads to the fallback below.
						data.m_Clip = PlaySFX(finalNarration,1.0f);
						
						if(data.m_Clip == null)
						{
							// With a non-default format, retries the plain name; with the default
							// format, the retry would load the same path.
							if(m_LocalisedFormat != "{0}")
							{
								data.m_Clip = PlaySFX(data.m_EventName);
							}

							if(data.m_Clip == null)
							{
								// An entry that cannot play is dropped so the queue moves on.
								m_Narration.RemoveAt(0);
								return;
							}
							
							data.m_TimeLeft = data.m_Clip.length;
							data.m_Triggered = true;
						}
						else
						{
							// Stores the resolved name so StopNarration stops the clip that
							// actually played.
							data.m_EventName = finalNarration;
							data.m_TimeLeft = data.m_Clip.length;
							data.m_Triggered = true;
						}
					}
				}
			}
			else
			{
				data.m_TimeLeft -= deltaTime;
				if(data.m_TimeLeft<=0.0f)
				{
					m_Narration.RemoveAt(0);
				}
			}
		}
	}

	private float m_SFXMasterVolume = 1.0f;

	public void SetSFXMasterVolume(float volume)
	{
		m_SFXMasterVolume = volume;
	}

	public void SetLocalisedFormat(string format)
	{
		m_LocalisedFormat = format;
	}


}
