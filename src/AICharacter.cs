using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// A villager (or, through AIAnimal, an animal) walking the camp: it moves with its NavMeshAgent,
/// runs its CharacterStateMachine each Update and picks its animation each LateUpdate. Its look is
/// an asset prefab from the CharacterDatabase, made a child of this object.
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
public class AICharacter : MonoBehaviour
{
	/// <summary>
	/// While set, every villager that is not aboard the boat or inside a building celebrates.
	/// </summary>
	private static bool s_GlobalCelebration = false;

	public float m_WalkSpeed = 1.5f;
	public float m_RunSpeed = 3.5f;

	protected CharacterStateMachine m_StateMachine;
	protected NavMeshAgent m_NavMeshAgent;

	protected Vector3 m_TargetPosition;
	protected Vector3 m_PreviousFramePos;
	protected bool m_Travelling = false;
	protected int m_TravellingFrames = 0;

	protected bool m_Initialised = false;
	protected bool m_AssetsInvalid = false;

	protected string m_CharacterID = string.Empty;
	protected Building m_ParentBuilding;
	protected PeopleManager.Person m_Person;
	protected bool m_InsideBuilding = false;

	protected GameObject m_Asset;
	protected SkinnedCharacterAnimation m_SkinnedAnimation;
	private Animation m_Animation;
	private WeatherManager.Season m_AssetsSeason = WeatherManager.Season.eUnknown;
	private AnimationMappings.AnimationID m_CurrentAnimationID = AnimationMappings.AnimationID.Invalid;

	private int m_LastUpdateTimeCheck;

	// -------------------------------------------------------------------------
	// Global celebration
	public static void SetGlobalCelebration(bool bFlag)
	{
		s_GlobalCelebration = bFlag;
	}

	public static bool GetGlobalCelebration()
	{
		return s_GlobalCelebration;
	}

	// -------------------------------------------------------------------------
	// Monobehaviour functions
	private void Awake()
	{
		// Fetched here rather than in Start: a character can be moved or teleported by a quest in the
		// frame it is spawned, before its Start has run.
		m_NavMeshAgent = GetComponent<NavMeshAgent>();
	}

	public virtual void Start()
	{
		m_NavMeshAgent.speed = m_WalkSpeed;
		m_PreviousFramePos = transform.position;
	}

	public virtual void Update()
	{
		if (m_AssetsInvalid == true)
		{
			RefreshAssets();
		}

		if (m_Initialised == false)
		{
			Initialise();
			return;
		}

		// A gap of over 30 game seconds since the last update means the app was idle; the state
		// then puts the character where it would have got to meanwhile.
		int gameTime = PlayerProfile.Instance().GetGameTime();
		int delta = gameTime - m_LastUpdateTimeCheck;
		m_LastUpdateTimeCheck = gameTime;
		if (delta > 30 && m_StateMachine.GetState() != null)
		{
			m_StateMachine.GetState().OnReturnFromIdle();
		}

		if (s_GlobalCelebration == true && IsOnboardBoat() == false && IsInsideBuilding() == false
			&& (m_StateMachine.GetState() is CharacterStateCelebrate) == false)
		{
			Celebrate();
		}

		m_StateMachine.Process();

		// A state that places the character itself (on the boat) must not be fought by the agent.
		bool positionOverridden = m_StateMachine.GetState() != null && m_StateMachine.GetState().StateOverridesPosition();
		if (m_NavMeshAgent.enabled == positionOverridden)
		{
			m_NavMeshAgent.enabled = !positionOverridden;
			if (positionOverridden == false && m_Travelling == true)
			{
				m_NavMeshAgent.SetDestination(m_TargetPosition);
			}
		}
	}

	public virtual void LateUpdate()
	{
		if (m_Initialised == false)
		{
			return;
		}

		if (m_Travelling == true)
		{
			++m_TravellingFrames;
		}

		RefreshAnimations();

		// The season's outfit is swapped in on the next Update.
		if (m_Asset != null && m_AssetsSeason != WeatherManager.Instance().GetCurrentSeason())
		{
			m_AssetsInvalid = true;
		}
	}

	private void OnDestroy()
	{
		// Lets the current state let go of what it holds (events, the boat seat).
		if (m_StateMachine != null && m_StateMachine.GetState() != null)
		{
			m_StateMachine.OnDespawn();
		}
	}

	// -------------------------------------------------------------------------
	// Initialise - runs on the first Update, once the spawner has placed the character
	public virtual void Initialise()
	{
		m_StateMachine = new CharacterStateMachine(this);
		m_StateMachine.ChangeState(typeof(CharacterStateIdle));

		m_TargetPosition = transform.position;
		m_PreviousFramePos = transform.position;
		m_LastUpdateTimeCheck = PlayerProfile.Instance().GetGameTime();
		m_StateMachine.Process();

		m_Initialised = true;
	}

	// -------------------------------------------------------------------------
	// SetDefaults - the character database id of the look, and the building an animal belongs to
	public void SetDefaults(string characterID, Building parentBuilding)
	{
		m_CharacterID = characterID;
		m_ParentBuilding = parentBuilding;
		m_AssetsInvalid = true;
	}

	public void SetCharacterAsset(string characterID)
	{
		m_CharacterID = characterID;
		m_AssetsInvalid = true;
	}

	public void SetPerson(PeopleManager.Person person)
	{
		m_Person = person;
	}

	public PeopleManager.Person GetPerson()
	{
		return m_Person;
	}

	public Building GetParentBuilding()
	{
		return m_ParentBuilding;
	}

	public bool IsInsideBuilding()
	{
		return m_InsideBuilding;
	}

	/// <summary>
	/// A character inside a building is hidden.
	/// </summary>
	public void SetInsideBuilding(bool inside)
	{
		m_InsideBuilding = inside;
		if (m_Asset != null)
		{
			m_Asset.SetActive(!inside);
		}
	}

	public bool IsOnboardBoat()
	{
		return m_StateMachine != null && m_StateMachine.GetState() != null && m_StateMachine.GetState().IsOnboardBoat();
	}

	public void Celebrate()
	{
		if (m_StateMachine != null)
		{
			m_StateMachine.ChangeState(typeof(CharacterStateCelebrate));
		}
	}

	// -------------------------------------------------------------------------
	// Movement
	public void MoveToLocation(Vector3 pos)
	{
		m_TargetPosition = pos;
		m_PreviousFramePos = transform.position;
		m_Travelling = true;
		m_TravellingFrames = 0;

		// A disabled agent (while a state places the character) gets the destination when it is
		// enabled again.
		if (m_NavMeshAgent.enabled == true)
		{
			m_NavMeshAgent.SetDestination(pos);
		}
	}

	public void TeleportToLocation(Vector3 pos)
	{
		CancelMovement();
		transform.position = pos;
		m_TargetPosition = pos;
		m_PreviousFramePos = pos;
	}

	/// <summary>
	/// Puts the character straight at the place it was heading for.
	/// </summary>
	public void TeleportToTargetLocation()
	{
		TeleportToLocation(m_TargetPosition);
	}

	public void CancelMovement()
	{
		if (m_NavMeshAgent.enabled == true)
		{
			m_NavMeshAgent.ResetPath();
		}
		m_TargetPosition = transform.position;
		m_Travelling = false;
	}

	public bool IsTravelling()
	{
		return m_Travelling;
	}

	/// <summary>
	/// Distance on the ground plane; the height of the target and of the agent may differ.
	/// </summary>
	public float GetDistanceToDesiredLocaiton()
	{
		Vector3 toTarget = m_TargetPosition - transform.position;
		toTarget.y = 0.0f;
		return toTarget.magnitude;
	}

	/// <summary>
	/// Turns about the vertical axis to face the point.
	/// </summary>
	public void LookAt(Vector3 pos)
	{
		Vector3 dir = pos - transform.position;
		dir.y = 0.0f;
		if (dir.sqrMagnitude < 0.0001f)
		{
			return;
		}
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), Mathf.Clamp01(Time.deltaTime * 5.0f));
	}

	// -------------------------------------------------------------------------
	// Animation
	public void PlayAnimation(AnimationMappings.AnimationID id, bool allowInterruption = false)
	{
		if (m_SkinnedAnimation == null)
		{
			return;
		}

		// Without interruption the request is dropped while a clip plays, as the player does.
		if (allowInterruption == false && IsAnimationFinished() == false)
		{
			return;
		}

		m_CurrentAnimationID = id;
		m_SkinnedAnimation.PlayAnimation(AnimationMappings.GetAnimationName(id), allowInterruption);

		SkinnedCharacterAnimation.AnimationRemap remap = m_SkinnedAnimation.GetCurrentRemap();
		SetPropsVisible(remap != null && remap.m_ShouldHideProps == false);
	}

	/// <summary>
	/// The mapping last played; it stays set after the clip ends.
	/// </summary>
	public AnimationMappings.AnimationID GetCurrentAnimationMapping()
	{
		return m_CurrentAnimationID;
	}

	/// <summary>
	/// Reads the asset's Animation directly: its SkinnedCharacterAnimation only caches it in its own
	/// Start, a frame after the asset is made.
	/// </summary>
	public bool IsAnimationFinished()
	{
		return m_Animation == null || m_Animation.isPlaying == false;
	}

	public void SetAnimationSpeed(float speed)
	{
		if (m_SkinnedAnimation != null && IsAnimationFinished() == false)
		{
			m_SkinnedAnimation.SetSpeedModifier(speed);
		}
	}

	/// <summary>
	/// Detects arrival, then plays walk or run while travelling and, standing, the work animation at
	/// the allocated building or the state's idle. A state that overrides animations plays its own.
	/// </summary>
	public virtual void RefreshAnimations()
	{
		CharacterStateBase state = m_StateMachine.GetState();
		bool animationsOverridden = state != null && state.OverrideCharacterAnimations();
		string carrying = (m_Person != null) ? m_Person.GetCarryingResourceID() : string.Empty;

		if (m_Travelling == true)
		{
			// More than 3 travelling frames, so a short trip is not over on the frame it starts.
			if (GetDistanceToDesiredLocaiton() < 0.5f && m_TravellingFrames > 3)
			{
				m_TargetPosition = transform.position;
				m_Travelling = false;
			}
			else if (animationsOverridden == false)
			{
				Vector3 moveDir = transform.position - m_PreviousFramePos;
				m_PreviousFramePos = transform.position;
				moveDir.y = 0.0f;
				float velocity = (Time.deltaTime > 0.0f) ? moveDir.magnitude / Time.deltaTime : 0.0f;

				if (m_NavMeshAgent.pathPending == true || velocity <= 0.1f)
				{
					PlayAnimation(AnimationMappings.GetIdleAnimationForResource(carrying), true);
				}
				else
				{
					// Runs when more than 4 units away, unless carrying something.
					if (GetDistanceToDesiredLocaiton() > 4.0f && string.IsNullOrEmpty(carrying))
					{
						m_NavMeshAgent.speed = m_RunSpeed;
						PlayAnimation(AnimationMappings.AnimationID.Run, true);
					}
					else
					{
						m_NavMeshAgent.speed = m_WalkSpeed;
						PlayAnimation(AnimationMappings.GetWalkAnimationForResource(carrying), true);
					}
					SetAnimationSpeed(velocity);
				}
			}
		}

		if (m_Travelling == false && animationsOverridden == false)
		{
			// On arrival the walk is cut short; after that each clip plays to its end.
			AnimationMappings.AnimationID current = m_CurrentAnimationID;
			bool wasMoving = current == AnimationMappings.AnimationID.Run || current == AnimationMappings.GetWalkAnimationForResource(carrying);
			if (wasMoving == true || IsAnimationFinished() == true)
			{
				if (state == null)
				{
					PlayAnimation(AnimationMappings.AnimationID.Idle, true);
				}
				else if (m_Person != null && m_Person.IsAtAllocatedBuilding() == true)
				{
					PlayAnimation(state.GetInteractionAnimation(m_Person.GetAllocatedBuilding()), true);
				}
				else
				{
					PlayAnimation(state.GetIdleAnimation(), true);
				}
			}
		}
	}

	/// <summary>
	/// The props the animations carry (bucket, crate, rod, tools...) are scaled to zero unless the
	/// playing animation's remap asks to show them.
	/// </summary>
	private void SetPropsVisible(bool visible)
	{
		if (m_Asset == null)
		{
			return;
		}

		for (int i = 0; i < CharacterRenderTool.s_PropBoneNames.Length; i++)
		{
			Transform t = m_Asset.transform.FindRecursive(CharacterRenderTool.s_PropBoneNames[i]);
			if (t != null)
			{
				t.localScale = visible ? Vector3.one : Vector3.zero;
			}
		}
	}

	// -------------------------------------------------------------------------
	// Assets
	/// <summary>
	/// Rebuilds the look from the database entry: the season's prefab (AssetPrefabWinter...) or the
	/// base AssetPrefab, and the optional Material. Stays invalid, and is retried, while the entry or
	/// the prefab is missing.
	/// </summary>
	public void RefreshAssets()
	{
		if (m_Asset != null)
		{
			Destroy(m_Asset);
			m_Asset = null;
		}
		m_SkinnedAnimation = null;
		m_Animation = null;
		m_CurrentAnimationID = AnimationMappings.AnimationID.Invalid;

		JToken data = Jet.Singleton<CharacterDatabase>.Instance().GetCharacterObject(m_CharacterID);
		if (data == null)
		{
			Debug.LogError("Missing character data for " + m_CharacterID);
			return;
		}

		WeatherManager.Season season = WeatherManager.Instance().GetCurrentSeason();
		string seasonName = string.Empty;
		switch (season)
		{
		case WeatherManager.Season.eSummer: seasonName = "Summer"; break;
		case WeatherManager.Season.eWinter: seasonName = "Winter"; break;
		case WeatherManager.Season.eSpring: seasonName = "Spring"; break;
		case WeatherManager.Season.eAutumn: seasonName = "Autumn"; break;
		}

		string assetPrefabName = (data["AssetPrefab" + seasonName] != null) ? data["AssetPrefab" + seasonName].ToString() : data["AssetPrefab"].ToString();

		string materialName = string.Empty;
		if (data["Material" + seasonName] != null)
		{
			materialName = data["Material" + seasonName].ToString();
		}
		else if (data["Material"] != null)
		{
			materialName = data["Material"].ToString();
		}

		GameObject prefab = PlatformUtils.LoadResource(assetPrefabName, typeof(GameObject)) as GameObject;
		if (prefab == null)
		{
			return;
		}

		m_Asset = Instantiate(prefab) as GameObject;
		m_Asset.transform.parent = transform;
		m_Asset.transform.localPosition = Vector3.zero;
		m_Asset.transform.localRotation = Quaternion.identity;

		if (materialName.Length > 0)
		{
			Material mat = Resources.Load(materialName) as Material;
			if (mat != null)
			{
				foreach (Renderer r in m_Asset.GetComponentsInChildren<Renderer>())
				{
					r.material = mat;
				}
			}
		}

		m_SkinnedAnimation = m_Asset.GetComponent<SkinnedCharacterAnimation>();
		m_Animation = m_Asset.GetComponent<Animation>();

		SetPropsVisible(false);
		m_Asset.SetActive(!m_InsideBuilding);

		m_AssetsSeason = season;
		m_AssetsInvalid = false;
	}
}
