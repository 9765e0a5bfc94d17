using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays layered mesh frame sequences by swapping each layer's MeshFilter mesh every frame; one
/// child object per layer is kept and reused across animations.
/// </summary>
public class MeshSequencer : MonoBehaviour {

	private MeshSequenceAnimationSet m_AnimationSet;
	
	public int m_DefaultAnimation = -1;
	public bool m_AutoPlay = true;
	public bool m_RotateFromZupToYup;

	private GameObject m_MeshRendererPrefab;
	private float m_FrameCounter;

	private int m_CurrentAnimationIndex = -1;

	private List<GameObject> m_RenderLayers = new List<GameObject>();
	private List<MeshFilter> m_MeshFilterLayers = new List<MeshFilter>();

	private MeshSequenceAnimation m_CurrentAnimation;

	float m_SpeedModifier = 1.0f;
	
	public void SetSpeedModifier(float modifier)
	{
		m_SpeedModifier = modifier;
	}
	public float GetSpeedModifier()
	{
		return m_SpeedModifier;
	}
	public void SetAnimationSet(MeshSequenceAnimationSet data)
	{
		m_AnimationSet = data;
		m_CurrentAnimation = null;
		m_CurrentAnimationIndex = -1;
		// Marking finished with no animation lets random replay logic idle until PlayAnimation
		// starts one.
		m_AnimationFinished = true;
	}

	public MeshSequenceAnimationSet GetAnimationSet()
	{
		return m_AnimationSet;
	}
	
	public Material m_Material;
	public Material[] m_Materials;
	
	void Start () {
		
		if(m_MeshRendererPrefab==null)
		{
			m_MeshRendererPrefab = (GameObject)PlatformUtils.LoadResource("MeshRendererPrefab",typeof(GameObject));
			if(m_MeshRendererPrefab==null)
			{
				Jet.Debug.LogError("There must be a prefab called MeshRendererPrefab utilising a meshFilter in a Resourced folder");
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		m_FrameCounter += Time.deltaTime; 
		UpdateAnimation();
	}

	private bool m_AnimationFinished;
	
	private void UpdateAnimation()
	{
		if(m_CurrentAnimation!=null)
		{
			// Frame index is elapsed seconds times FPS times speed, e.g. 0.5 s at 24 fps and speed
			// 1 gives frame 12.
			float framecount = m_FrameCounter*m_CurrentAnimation.m_FPS * m_SpeedModifier;
			for(int m=0;m<m_MeshFilterLayers.Count;++m)
			{
				// Assumes the animation has at least as many layers as filter layers;
				// PlayAnimation keeps the counts equal.
				MeshSequenceLayer layer = m_CurrentAnimation.m_MeshSequenceLayers[m];

				if(layer!=null)
				{
					int frame = 0;

					if(m_CurrentAnimation.m_LoopAnim==false)
					{
						frame = (int)framecount;
						// Non-looping layers hold their last frame; any layer running out marks
						// the whole animation finished.
						if((frame) > layer.m_Frames.Length-1)
						{
							frame = layer.m_Frames.Length-1;
							m_AnimationFinished = true;
						}
					}
					else
					{					
						// Looping wraps per layer, so layers with different frame counts cycle
						// independently.
						frame = (int)(framecount%layer.m_Frames.Length);
					}

					if(m_MeshFilterLayers[m]!=null)
					{
						m_MeshFilterLayers[m].mesh = layer.m_Frames[frame];
					}
				}
			}
		}
		
		if(m_AnimationFinished)
		{
			// Resetting the counter restarts playback after a random delay between the min and max
			// replay delays; the first replay happens at once because the timer starts at zero.
			if(m_CurrentAnimation != null && m_CurrentAnimation.m_RandomReplay)
			{
				m_RandomReplayTimer -= Time.deltaTime ;
				if(m_RandomReplayTimer<=0.0f)
				{
					m_RandomReplayTimer = m_CurrentAnimation.m_RandomReplayMinDelay+ (Random.value * (m_CurrentAnimation.m_RandomReplayMaxDelay - m_CurrentAnimation.m_RandomReplayMinDelay));
					m_FrameCounter = 0;
				}
			}
		}
	}
	
	private float m_RandomReplayTimer = 0.0f;
	
	public bool IsAnimationFinished()
	{
		return m_AnimationFinished;
	}
	
	/// <summary>
	/// Throws if no animation has been played.
	/// </summary>
	public string GetCurrentAnimation(){
		return m_CurrentAnimation.m_Name;
	}
	
	public int GetCurrentAnimationIndex()
	{
		return m_CurrentAnimationIndex;
	}
	
	public int GetCurrentAnimationFrame()
	{
		return (int) (m_FrameCounter*m_CurrentAnimation.m_FPS * m_SpeedModifier);
	}
	public void SetCurrentAnimationFrame(int frame)
	{
		Jet.Debug.LogError("TODO");
	}
	public void SetAnimationByIndex(int index)
	{
		PlayAnimation(index);
	}

	public float GetCurrentAnimationCycleTime()
	{
		float acceleration = 0;
		if(m_CurrentAnimation != null)
		{
			for(int m=0;m<m_MeshFilterLayers.Count;++m)
			{
				MeshSequenceLayer layer = m_CurrentAnimation.m_MeshSequenceLayers[m];
				if(layer!=null)
				{
					// Frame count divided by FPS gives the layer's cycle time in seconds; 48
					// frames at 24 fps gives 2.
					float timeOfLayer = layer.m_Frames.Length / m_CurrentAnimation.m_FPS;
					if(timeOfLayer>acceleration)
					{
						acceleration = timeOfLayer;
					}
				}
			}
		}
		return acceleration;
	}
	public void PlayAnimation(string anim, bool restart = true)
	{
		if(m_AnimationSet == null || m_AnimationSet.Length<=0)
			return;
		for(int a=0;a<m_AnimationSet.Length;++a)
		{
			if(m_AnimationSet[a].m_Name==anim)
			{
				PlayAnimation(a,restart);
				return;
			}
		}
	}
	public bool HasAnimation(string anim)
	{
		if(m_AnimationSet == null || m_AnimationSet.Length<=0)
			return false;
		for(int a=0;a<m_AnimationSet.Length;++a)
		{
			if(m_AnimationSet[a].m_Name==anim)
			{
				return true;
			}
		}
		return false;
	}
	
	public void PlayAnimation(int index, bool restart = true)
	{
		if(m_AnimationSet == null)
			return;
		// Negative indices are not rejected here.
		if(m_AnimationSet.Length>index)
		{
			m_CurrentAnimationIndex = index;
			
			MeshSequenceAnimation anim = m_AnimationSet[index];
			// Replaying the same animation with restart false keeps the current frame counter and
			// layers.
			bool same_anim = anim==m_CurrentAnimation;
			
			//hack to always replay animation first time by setting m_CurrentAnimation to null
			if(!same_anim || restart)
			{
				m_AnimationFinished = false;
				if(anim.m_RandomStart)
				{
					// Random start puts the counter at a random value below the first layer's
					// frame count, measured in seconds, so it is scaled by FPS when read.
					m_FrameCounter = Random.value * anim.m_MeshSequenceLayers[0].m_Frames.Length;
				}
				else
				{
					m_FrameCounter = 0;
				}
			}

			if(m_MeshRendererPrefab==null)
			{
				m_MeshRendererPrefab = (GameObject)PlatformUtils.LoadResource("MeshRendererPrefab",typeof(GameObject));
				if(m_MeshRendererPrefab==null)
				{
					Jet.Debug.LogError("There must be a prefab called MeshRendererPrefab utilising a meshFilter in a Resourced folder");
				}
			}
			
			if(!same_anim && anim!=null)
			{
				m_CurrentAnimation = anim;
				
				//each mesh sequence animation has multiple  layers with potentially different materials. We should create new GameObjects off the base MeshRenderer node, then create new layers then renderers as appropriate
				
				//because we are reusing the nodes for each layer we need to check
				//and generate new layers as we play new animations
				while(m_RenderLayers.Count<m_CurrentAnimation.m_MeshSequenceLayers.Length && m_MeshRendererPrefab!=null)
				{
					Quaternion layerrot = Quaternion.identity;
					
					GameObject land = (GameObject)Instantiate(m_MeshRendererPrefab,this.transform.position,layerrot);
					
					if(land!=null)
					{
						land.transform.parent = this.transform;
						
						land.transform.localRotation = Quaternion.identity;
						land.transform.localPosition = new Vector3();
						land.transform.localScale = new Vector3(1,1,1);
						
						land.gameObject.layer = this.gameObject.layer;
						
						//grab the meshFilter so that we can update the mesh over time
						m_RenderLayers.Add(land);
						m_MeshFilterLayers.Add(land.GetComponent<MeshFilter>());
					}
				}
				
				//destroy excess layers group and its mesh filter if there are less layers on the new animation
				while(m_RenderLayers.Count>m_CurrentAnimation.m_MeshSequenceLayers.Length)
				{
					// Excess layers are removed from the front, so the remaining filters shift
					// down one index each time.
					GameObject.Destroy(m_RenderLayers[0]);
					
					m_RenderLayers.Remove(m_RenderLayers[0]);
					m_MeshFilterLayers.Remove(m_MeshFilterLayers[0]);
				}
				
				//reset materials so they have the new animation data materials assigned on the renderers
				RefreshMaterials();
				
				//force update so we dont wait for the next update
				UpdateAnimation();
			}
		}
	}
	
	public void RefreshMaterials()
	{
		//each mesh sequence animation has multiple  layers with potentially different materials. We should create new GameObjects off the base MeshRenderer node, then create new layers then renderers as appropriate

		for(int m=0;m<m_MeshFilterLayers.Count;++m)
		{
			MeshSequenceLayer layer = m_CurrentAnimation.m_MeshSequenceLayers[m];
			
			if(layer!=null)
			{
				if(m_MeshFilterLayers[m]!=null)
				{
					// A per-layer material wins; layers beyond the array fall back to the single
					// shared material.
					if(m_Materials!=null && m_Materials.Length>m)
					{
						m_MeshFilterLayers[m].GetComponent<Renderer>().material = m_Materials[m];
					}
					else
					{
						m_MeshFilterLayers[m].GetComponent<Renderer>().material = m_Material;
					}
				}
			}
		}
	}
}
