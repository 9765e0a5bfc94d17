using UnityEngine;
using System.Collections.Generic;
using Jet;
using Jet.Menus;

/// <summary>
/// Drives the main camera from touch and mouse: pan with momentum, pinch zoom and rotate, tap and
/// long-press on buildings, auto-scroll to targets, shake, and blend back from focus. It also
/// mirrors its properties onto registered slave cameras each frame.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour 
{
	public float m_NorthYRot = 10.0f;
	public float m_PreOverZoomMinFOV = 10f;
	public float m_PreOverZoomMaxFOV = 55f;
	public float m_OverZoomFOVResetSpeed = 35f;
	public float m_minFOV = 8f;
	public float m_maxFOV = 60f;
	public float m_DefaultFOV = 40f;
	public float m_MinPitch = 30f;
	public float m_MaxPitch = 60f;
	public float m_MaxViewX = 58f;
	public float m_MaxViewZ = 38f;
	public float m_MinViewX = -55f;
	public float m_MinViewZ = -60f;
	public float m_MomentumReductionRateDragging = 9f;
	public float m_MomentumReductionRate = 3f;
	public float m_MomentumAccumulationRate = 0.2f;
	public float m_DefaultCameraHeight = 30f;

	bool m_BlendingOutCamera = false;
	Vector3 m_BlendOutPosition = new Vector3();
	Quaternion m_BlendOutRotation = Quaternion.identity;
	float m_BlendOutInterp = 0;
	float m_BlendOutFOV = 50f;

	List<Camera> m_SlaveCameras = new List<Camera>();
	float m_ZoomRatio = 1f;

	Camera m_Camera;
	float m_ForwardYRot;
	float m_MinDragPx = 50f;
	bool m_InputBlocked;

	// Touch
	int m_NumTouches = 0;
	
	bool m_TwoFingerMode = false;
	bool m_Dragging = false;
	bool m_Zooming = false;
	float m_PinchZoomDist;
	Vector3 m_DragMomentum = new Vector3();
	/// <summary>
	/// Touch slots filled by InputUtils.PollTouchData. m_NumTouches says how many are live this
	/// frame.
	/// </summary>
	TouchData [] m_TouchData = new TouchData[4];
	Vector3 m_TouchStartPos = new Vector3();	// Store the screen position of where the touch started
	Plane m_TouchPlane = new Plane(new Vector3(0,1,0), new Vector3(0,0,0)); // Plane the input is taking place on, used for ray interseciton
	public Vector3 m_FocusOnLocation = new Vector3();
	bool m_EnableCameraInertia = true;

	Vector3 m_CameraDragTouchPos = new Vector3();
	Vector3 m_CameraDragTouchPosLastFrame = new Vector3();

	float m_CameraShakeTimeLeft = 0;
	float m_CameraShakeMaxOffset = 2.0f;
	Vector3 m_PreCameraShakePosition = new Vector3();
	bool m_PinchRotating;
	float m_PinchZoomStartAngle;
	float m_PinchZoomAngle;

	static CameraController s_Instance = null;
	
	bool m_RMBDown = false;
	Vector2 m_RMBTouchStartPos = new Vector2();

	float m_OpenMenuBoundsL;
	float m_OpenMenuBoundsR;
	bool m_RestrictInputForOpenMenu = false;

	Building m_TouchDownBuilding = null;
	float m_TimeTouchDownWithoutDrag = 0;
	float m_TouchRotationSpeed = 0.9f;
	float m_PinchZoomSpeed = 0.065f;

	Vector3 m_BuildingDragScreenOffset = new Vector3();
	AICharacter m_FocusOnCharacter = null;
	
	bool m_SuppressAutoScroll = false;

	float m_DragSelectionRatio = 0;
	float TOUCH_TIME_TO_ENTER_DRAG_MODE = 1f;

	bool m_TouchPolledThisFrame = false;
	bool m_TouchDownShouldCancelSelection = false;

	bool m_MenusHaveTouch = false;
	bool m_ResetCameraBearing = false;
	
	RenderTexture m_RT;

	GameObject m_AudioListenerObject;

	bool m_FocusOnCharacterReached = false;

	bool m_ShouldFocusOnLocationAutoRelease = false;
	bool m_ShouldFocusOnLocation = false;

	public Transform m_FollowTargetTransform = null;

	bool m_TutorialOverride = false;

	bool m_CreditsOverride = false;

	bool m_IsFullyInitalised = false;

	int m_LoadingTouchBugFrameDelay = 0;

	bool m_AutoScrollUsedThisFrame = false;

	public static CameraController GetInstance()
	{
		return s_Instance;
	}

	public void OnLoseFocus()
	{
		m_Dragging = false;
		m_Zooming = false;
		ResetTouchData();
	}

	public bool IsDragging()
	{
		return m_Dragging;
	}
	public bool IsZooming()
	{
		return m_Zooming;
	}
	public bool IsDraggingOrZooming()
	{
		return m_Dragging || m_Zooming;
	}
	public float GetDragSelectionRatio()
	{
		return m_DragSelectionRatio;
	}

	public void SetCreditsOverride(bool enable)
	{
		m_CreditsOverride = enable;
	}

	public bool GetCreditsOverride()
	{
		return m_CreditsOverride;
	}

	public void SetTutorialOverride(bool enable)
	{
		m_TutorialOverride = enable;
	}

	public bool GetTutorialOverride()
	{
		return m_TutorialOverride;
	}

	public void SuppressAutoScroll(bool suppress)
	{
		m_SuppressAutoScroll = suppress;
	}

	void Awake()
	{
		s_Instance = this;
	}

	public void SetMenusHasTouch()
	{
		m_MenusHaveTouch = true;
	}

	// Use this for initialization
	void Start()
	{
		m_Camera = GetComponent<Camera>();
		CreateRenderTarget();

		m_ForwardYRot = m_NorthYRot;
		SnapResetZoom();

		Transform audioListenerTransform = GetComponentInChildren<Transform>().Find("AudioListener");
		audioListenerTransform.position = TouchPlaneRayCast(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0));
		m_AudioListenerObject = audioListenerTransform.gameObject;
		SetAudioListenerHeight(0.0f);
	}

	public void CreateRenderTarget()
	{
		int renderWidth = LODManager.Instance().GetRenderBufferWidth();
		int renderHeight = LODManager.Instance().GetRenderBufferHeight();
		m_RT = new RenderTexture(renderWidth, renderHeight, 24);
		m_RT.antiAliasing = LODManager.Instance().GetRenderTargetAntiAliasing();
		m_Camera.targetTexture = m_RT;
	}

	public RenderTexture GetRenderTarget()
	{
		return m_RT;
	}

	public void TriggerCameraShake(float duration = 0.15f, float maxOffset = 1f, bool allowWhenDragging = false)
	{
		if (m_Dragging && !allowWhenDragging)
			return;

		if (GameWorld.GetInstance().GetDraggingBuilding() != null)
			return;

		// only trigger if we are not already shaking
		if (m_CameraShakeTimeLeft <= 0)
			m_PreCameraShakePosition = transform.localPosition;

		m_CameraShakeTimeLeft = duration;
		m_CameraShakeMaxOffset = maxOffset;
	}

	void ProcessCameraShake()
	{
		if (m_CameraShakeTimeLeft > 0)
		{
			transform.localPosition = m_PreCameraShakePosition + Random.insideUnitSphere * m_CameraShakeMaxOffset;
			m_CameraShakeTimeLeft -= Time.deltaTime;
		}
	}

	// Update is called once per frame
	void Update() 
	{
		if ( m_CreditsOverride || m_TutorialOverride )
			return;

		ProcessCameraShake();

		//set anti aliasing based on LOD changes
		if (m_RT.antiAliasing != LODManager.Instance().GetRenderTargetAntiAliasing())
			CreateRenderTarget();

		if (GameWorld.GetInstance().ShouldShowLoading())
			return;

		// Repeated once after loading ends, when the world's buildings can be looked up.
		if (!m_IsFullyInitalised)
		{
			SnapResetZoom();
			m_IsFullyInitalised = true;
		}

		// set post process enables

		if (!LODManager.Instance().GetPostEnabled())
		{
			if (m_Camera.targetTexture != null)
				m_Camera.targetTexture = null;
		}
		else if (m_Camera.targetTexture != m_RT)
		{
			m_Camera.targetTexture = m_RT;
		}

		m_InputBlocked = false;

		if (QuestManager.Instance().IsNonInteractiveMode ())
		{
			m_InputBlocked = true;
		}

		// get touches
		GetTouchData();

		if (!MenuLayerLoadScreen.GetInstance().IsFullyHidden())
		{
			m_InputBlocked = true;
			m_LoadingTouchBugFrameDelay = 5;
		}

		// resetting touches due to loading screen causing touch error issues
		if (m_LoadingTouchBugFrameDelay > 0)
		{
			OnLoseFocus();
			m_LoadingTouchBugFrameDelay--;
		}

		// While a building is carried, touches only edge-scroll the screen. All gesture state and
		// momentum are cleared so the camera does not resume panning after the drop.
		if (GameWorld.GetInstance().GetDraggingBuilding() != null)
		{
			if (m_NumTouches > 0)
			{
				CameraUtils.ScreenEdgeDrag(m_Camera, m_TouchPlane, m_TouchData[0].position, 0.15f, 0.3f);
				m_DragMomentum = new Vector3();
				m_Zooming = false;
				m_Dragging = false;
				m_TwoFingerMode = false;
				m_PinchRotating = false;
				m_ResetCameraBearing = false;
			}
		}
		else
		{
			ProcessNormalMode();

			if (m_ResetCameraBearing)
			{
				// The bearing reset ends once within 0.5 degrees of north. Starting a pinch
				// rotation also cancels it.
				RotateTowardsNorth(Time.deltaTime, 15);

				float delta = GetViewBearing();
				if (Mathf.Abs(delta) < 0.5f)
					m_ResetCameraBearing = false;
			}
		}

		ProcessOverZoomReset();

		// Auto-scroll moves the camera on its own, so the view-bounds clamp is skipped on frames
		// where it ran.
		if (!m_AutoScrollUsedThisFrame)
			CameraUtils.ClampCameraViewByCentre(m_Camera, m_TouchPlane, m_MinViewX, m_MaxViewX, m_MinViewZ, m_MaxViewZ);
	}

	public Vector3 GetBuildingScreenSpaceDragOffset()
	{
		return m_BuildingDragScreenOffset;
	}

	public void SetOpenMenuArea(float left, float right, bool restrictCamera)
	{
		m_RestrictInputForOpenMenu = restrictCamera;
		m_OpenMenuBoundsL = left; 
		m_OpenMenuBoundsR = right; 
	}

	public void SnapResetZoom()
	{
		Vector2 vLookPos = new Vector2(Screen.width, Screen.height) * 0.5f;

		// If the camp fire is found, snap the camera to look at it
		Building campFire = GameWorld.GetInstance().FindBuildingByID("CampFire");
		if(campFire)
		{
			Vector3 pos = campFire.transform.position;
			vLookPos.x = pos.x;
			vLookPos.y = campFire.transform.position.z;
			SetFocusOnLocation(true, campFire.transform.position, true);
		}

		m_Camera.fieldOfView = m_DefaultFOV;
		CameraUtils.ZoomPerspectiveCamera(m_Camera, m_TouchPlane, vLookPos, 0, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
	}


	// Update is called once per frame
	void LateUpdate()  
	{
		m_AutoScrollUsedThisFrame = false;

		// Apply camera properties to slaved cameras
		if (m_CreditsOverride)
		{
			foreach (Camera cam in m_SlaveCameras)
			{
				CameraUtils.CloneCameraProperties(m_Camera, cam);
			}

			return;
		}

		// return in the case where we haven't loaded game data yet
		if (GameWorld.GetInstance().ShouldShowLoading())
			return;

		// block inputs due to pause menu being pulled down
		bool inputConsumed = 
			m_MenusHaveTouch ||					// block touches from menus 
			InputManager.Instance().IsInputConsumed() ||	// block when screens demand all input focus
			Jet.Singleton<DebugMenu>.Instance().IsOpen() || // Debug menu is open
			MenuRoot.Instance().IsPopupShown(null)			// block touches when a modal popup is open
			;

		// cancel building selection, since touch data is not going to propogate to the building
		if (!inputConsumed && !m_InputBlocked && m_TouchDownShouldCancelSelection && m_TouchDownBuilding == null)
		{
			GameWorld.GetInstance().CancelCurrentSelection();
			m_TouchDownShouldCancelSelection = false;
		}

		//if we can select a building then select it
		//put this here so that it can select the building only due to the below code, which checks
		//the m_touchDownBuilding variable
		if (!inputConsumed && !m_InputBlocked && m_NumTouches == 0) 
		{			
			// didnt drag and touched down over a building, select it
			if (!m_Dragging && m_TouchDownBuilding != null)
			{
				if (GameWorld.GetInstance().GetDraggingBuilding() == null)
					GameWorld.GetInstance().OnCameraTapBuilding(m_TouchDownBuilding);
			}
			// didnt drag, touched down over no building, cancel selection 
			else if (m_TouchDownShouldCancelSelection)
			{
				GameWorld.GetInstance().CancelCurrentSelection();	
			}

			m_TouchDownShouldCancelSelection = false;
			m_TouchDownBuilding = null;
		}

		// a menu caused input to be blocked but we could still be in normal touch mode, dont process it
		if (inputConsumed)
		{
			m_TouchDownShouldCancelSelection = false;
		}

		// place building but stop dragging camera / zooming
		if (m_Dragging || m_PinchRotating || m_Zooming)
		{
			if (GameWorld.GetInstance().GetDraggingBuilding() != null)
				GameWorld.GetInstance().CancelCurrentSelection();
		}

		// reset
		if (GameWorld.GetInstance().GetDraggingBuilding() != null)
		{
			if (m_TouchDownBuilding != null)
				m_TouchDownBuilding = null;
		}

		// Blend out of focus mode
		if (m_BlendingOutCamera)
		{
			// A blend lasts 2 seconds (0.5 per second). Each frame it lerps from the captured pose
			// toward the pose the rest of the frame produced, so at 1 the camera is fully back to
			// normal control.
			m_BlendOutInterp += Time.deltaTime * 0.5f;

			float fovblend = m_BlendOutInterp;

			if (m_BlendOutInterp < 0.2f)
			{
				fovblend = 0;
			} else
			if (m_BlendOutInterp >= 1.0f)
			{
				m_BlendOutInterp = 1.0f;
				m_BlendingOutCamera = false;
			}
			else 
			{
				fovblend = (m_BlendOutInterp - 0.2f) / 0.8f;
			}

				transform.position = Vector3.Lerp(m_BlendOutPosition, transform.position, m_BlendOutInterp);

				Vector3 euler = transform.rotation.eulerAngles;
				euler.y = m_ForwardYRot;
				transform.rotation = Quaternion.Lerp(m_BlendOutRotation, Quaternion.Euler(euler), m_BlendOutInterp);
				m_Camera.fieldOfView = Mathf.Lerp(m_BlendOutFOV, m_Camera.fieldOfView, m_BlendOutInterp);
		}

		// Apply camera properties to slaved cameras
		foreach (Camera cam in m_SlaveCameras)
		{
			CameraUtils.CloneCameraProperties(m_Camera, cam);
		}

		// polling touch data is now safe for this frame
		m_TouchPolledThisFrame = false;

		// a popup during this frame may have consumed input, so make sure to reoopen input for next frame
		InputManager.Instance().UnConsumeInput();

		// Menus keep ownership until every finger is lifted, so a gesture that began on a menu
		// never turns into a camera pan.
		if (m_MenusHaveTouch && m_NumTouches == 0)
		{
			m_MenusHaveTouch = false;
		}

	}

	public Camera GetCamera()
	{
		return m_Camera;
	}

	/// <summary>
	/// Over-zoom snaps back only once the pinch has ended. The step grows with how deep into the
	/// over-zoom band the FOV is, and has a floor of 0.01 so it always finishes. At FOV 9 with
	/// bounds 10 and 8, q = 0.5, which moves 35 × 0.5 = 17.5 degrees per second. m_minFOV must stay
	/// below m_PreOverZoomMinFOV, and m_maxFOV above m_PreOverZoomMaxFOV, or the division breaks.
	/// </summary>
	void ProcessOverZoomReset()
	{
		if (!m_TwoFingerMode)
		{
			if (m_Camera.fieldOfView < m_PreOverZoomMinFOV)
			{
				float totaldiff = m_PreOverZoomMinFOV - m_Camera.fieldOfView;
				float q = totaldiff / (m_PreOverZoomMinFOV - m_minFOV);

				if (q < 0.01f)
					q = 0.01f;

				float amount = m_OverZoomFOVResetSpeed * Time.deltaTime * q;
				m_Camera.fieldOfView += amount;

				if (m_Camera.fieldOfView > m_PreOverZoomMinFOV)
					m_Camera.fieldOfView = m_PreOverZoomMinFOV;
			}
			else if (m_Camera.fieldOfView > m_PreOverZoomMaxFOV)
			{
				float totaldiff = m_Camera.fieldOfView - m_PreOverZoomMaxFOV;
				float q = totaldiff / (m_maxFOV - m_PreOverZoomMaxFOV);
				
				if(q < 0.01f)
				{
					q = 0.01f;
				}

				float amount = m_OverZoomFOVResetSpeed * Time.deltaTime * q;
				m_Camera.fieldOfView -= amount;

				if (m_Camera.fieldOfView < m_PreOverZoomMaxFOV)
					m_Camera.fieldOfView = m_PreOverZoomMaxFOV;
			}
		}
	}

	public Ray ScreenPointToRay(Vector2 screenPos)
	{
		return ScreenPointToRay(screenPos, m_Camera);
	}

	public static Ray ScreenPointToRay(Vector2 screenPos, Camera camera)
	{
		Vector2 adjustedPos = ScreenPosToRTPos(screenPos, camera);
		return camera.ScreenPointToRay(adjustedPos);
	}

	/// <summary>
	/// The camera may render into a render texture whose size differs from the screen, so screen
	/// pixels are scaled proportionally. With a 1920 px screen and a 960 px target, screen x 480
	/// becomes 240.
	/// </summary>
	public static Vector2 ScreenPosToRTPos(Vector2 screenPos, Camera camera)
	{
		float xscale = screenPos.x / UnityEngine.Screen.width;
		float yscale = screenPos.y / UnityEngine.Screen.height;

		return new Vector2(xscale * camera.pixelWidth, yscale * camera.pixelHeight);
	}

	public static Vector2 RTPosToScreenPos(Vector2 rtPos, Camera camera)
	{
		float xscale = rtPos.x / camera.pixelWidth;
		float yscale = rtPos.y / camera.pixelHeight;
		
		return new Vector2(xscale * UnityEngine.Screen.width, yscale * UnityEngine.Screen.height);
	}

	public Building RayCastPick(Vector2 screenPos)
	{
		Ray ray = this.ScreenPointToRay(screenPos);
		// Get all collisions along the ray 
		RaycastHit[] hitArray = Physics.RaycastAll(ray);

		// First pass look for an object to select
		for(int i = 0; i < hitArray.Length; i++)
		{
			if (hitArray[i].collider.gameObject != null)
			{
				Building building = hitArray[i].collider.gameObject.GetComponent<Building>();
				if(building != null)
				{
					if(building.IsPlacedInInvalidLocation())
					{
						return building;
					}
				} else if(hitArray[i].collider.gameObject.transform.parent != null && hitArray[i].collider.gameObject.transform.parent.gameObject != null) {
					building = hitArray[i].collider.gameObject.transform.parent.gameObject.GetComponent<Building>();
					if(building != null && building.IsPlacedInInvalidLocation())
					{
						return building;
					}
				}
			}
		}

		//Second pass if we hit fog of war, then cancel this pick
		bool hitFogOfWar = false;
		for(int i = 0; i < hitArray.Length; i++)
		{
			if (hitArray[i].collider.gameObject != null)
			{
				FogOfWar fogOfWarMesh = hitArray[i].collider.gameObject.GetComponent<FogOfWar>();
				if(fogOfWarMesh != null)
				{
					hitFogOfWar = true;				
				}
			}
		}

		RaycastHit hitInfo;
		if(Physics.Raycast(ray, out hitInfo))
		{
			// we hit something, check if its a building and return it
			if (!hitFogOfWar)
			{
				//find fishing jetty
				FishingJetty hitJetty = hitInfo.collider.gameObject.GetComponent<FishingJetty>();
				if (hitJetty != null)
				{
					hitJetty.OnTap();
				}
			}

			//find reward crate

			RewardCrate hitCrate = hitInfo.collider.gameObject.GetComponent<RewardCrate>();
			if(hitCrate != null)
			{
				if (hitCrate.OnTap())
				{
					return null;
				}
			}

			if (!hitFogOfWar)
			{
				// find building 
				Building building = hitInfo.collider.gameObject.GetComponent<Building>();
				if(building != null)
				{
					return building;
				} 
				else if(hitInfo.collider.gameObject.transform.parent != null && hitInfo.collider.gameObject.transform.parent.gameObject != null)
				{
					building = hitInfo.collider.gameObject.transform.parent.gameObject.GetComponent<Building>();
					if(building != null)
					{
						return building;
					}
				}
			}
		}

		// No object directly selected, find by closest
		Vector3 wp = GameWorld.GetInstance().GetTerrainPosUnderTouch(screenPos);
		return GameWorld.GetInstance().GetBuildingAtWorldPos(wp);
	}

	void ProcessNormalMode()
	{
		int numTouches = m_NumTouches;

		// Auto scroll region
		if (!m_SuppressAutoScroll)
			ProcessAutoScroll();

		if (numTouches <= 0 && m_DragMomentum.magnitude > 0)
			CameraUtils.ApplyMomentum(m_Camera, ref m_DragMomentum, m_MomentumReductionRate);

		// Block Drag with touches	
		if (!m_Dragging && !m_Zooming && !m_PinchRotating && !m_TwoFingerMode)
		{
			// block touches from other menus
			if (m_MenusHaveTouch)
			{
				numTouches = 0;
			}

			// Block touch owned by UI
			if (m_RestrictInputForOpenMenu)
			{
				for (int t = 0; t < numTouches; t++)
				{
					if (m_TouchData[t].position.x >= m_OpenMenuBoundsL && m_TouchData[t].position.x <= m_OpenMenuBoundsR)
					{
						numTouches = 0;
					}
				}
			}
		}

		if (!InputManager.Instance().IsInputConsumed() && !m_InputBlocked && !m_MenusHaveTouch)
		{
			// Dragging
			if (numTouches == 1)
			{
				// Get the data for the first touch
				TouchData data = m_TouchData[0];

				// first touch, raycast pick
				if (data.touchThisFrame)
				{
					m_TimeTouchDownWithoutDrag = 0;

					if (GameWorld.GetInstance().GetDraggingBuilding() == null &&
					    m_TouchDownBuilding == null)
					{
						Building building = RayCastPick(m_TouchData[0].position);
						if (building != null)
						{
								if (building.CanBeSelected())
								{
									m_TouchDownBuilding = building;
									m_DragSelectionRatio = 0;
								}
						}
					}
				}

				if (!m_Dragging)
				{
					m_TimeTouchDownWithoutDrag += Time.deltaTime;

					if(m_TouchDownBuilding != null)
					{
						if (m_TouchDownBuilding.CanBeMoved())
						{
							// Long-press progress from 0 to 1. After 0.5 s it is 0.5; past
							// TOUCH_TIME_TO_ENTER_DRAG_MODE (1 s) the building enters move mode.
							m_DragSelectionRatio = m_TimeTouchDownWithoutDrag / TOUCH_TIME_TO_ENTER_DRAG_MODE;

							if (m_TimeTouchDownWithoutDrag > TOUCH_TIME_TO_ENTER_DRAG_MODE)
							{
								m_TouchDownBuilding.StartMoveDrag();
								m_DragSelectionRatio = 0;

								Vector3 buildingPos = m_TouchDownBuilding.transform.position;
								buildingPos.y = GameWorld.GetInstance().GetTerrainHeight(buildingPos.x, buildingPos.z);
								Vector3 buildingScreenPos = m_Camera.WorldToScreenPoint(buildingPos);
								buildingScreenPos = RTPosToScreenPos(buildingScreenPos, m_Camera);
								// Keeps the building's screen position relative to the finger, so
								// the building does not snap under the touch when the move starts.
								m_BuildingDragScreenOffset = buildingScreenPos - m_TouchData[0].position;

							}
						} 
						else 
						{
							m_DragSelectionRatio = 0;
						}
					}
				}
				else 
				{
					m_TimeTouchDownWithoutDrag = 0;
					m_DragSelectionRatio = 0;
				}

				// if first touch this frame, or we are transitioning from zoom mode
				// to one finger mode set the start position but dont drag
				if (data.touchThisFrame || m_TwoFingerMode)
				{
					// cancel drag since it could have happened from zoom mode
					m_Dragging = false;
					m_TouchStartPos = data.position;
					m_TimeTouchDownWithoutDrag = 0;
				} 
				else 
				{
					Vector3 dragVec = (m_TouchStartPos - data.position);

					// One finger drag
					// Check if we should enter dragging mode, store the touch start position
					// set the fixed raw touch pos incase we and the window moving around in the UI
					if (!m_Dragging && dragVec.magnitude > m_MinDragPx)
					{
						m_Dragging = true;
						m_TouchStartPos = data.position;
						m_CameraDragTouchPos = m_TouchStartPos;
						m_CameraDragTouchPosLastFrame = m_TouchStartPos;
					} 
					// if we are dragging drag
					else if (m_Dragging)
					{
						// modification to camera input
						if (m_EnableCameraInertia)
						{
							//Simple weighting between last frame and this frame (low pass filter) 
							m_CameraDragTouchPos = Vector3.Lerp(m_CameraDragTouchPosLastFrame, data.position, 0.5f);

							CameraUtils.DragCamera(m_Camera, m_TouchPlane, m_CameraDragTouchPos, m_CameraDragTouchPosLastFrame,
							                       ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
						
							m_CameraDragTouchPosLastFrame = m_CameraDragTouchPos;
						}
						else
						{
							CameraUtils.DragCamera(m_Camera, m_TouchPlane, data.position, m_TouchStartPos, 
							                       ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
						}

						m_TouchStartPos = data.position;
						m_TouchDownBuilding = null;
					} 
					// only build up momentum
					else 
					{
						// Start and end are the same point, so this touch adds no pan
						// displacement.
						CameraUtils.DragCamera(m_Camera, m_TouchPlane, m_TouchStartPos, m_TouchStartPos, 
						                       ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate); 
					}
				}

				m_Zooming = false;
				m_TwoFingerMode = false;
				m_PinchRotating = false;

			}
			else if (numTouches == 2)
			{
				m_DragSelectionRatio = 0;

				TouchData dat0 = m_TouchData[0];
				TouchData dat1 = m_TouchData[1];

				Vector3 dragVec = dat1.position - dat0.position;
				Vector3 mid = dat0.position + dragVec * 0.5f;
	
				// Rotate
				float angle = MathUtils.GetBearing(dragVec) * Mathf.Rad2Deg;
				float angleChange = angle - m_PinchZoomStartAngle;

				// modulo
				while (angleChange < -180)
					angleChange += 360;
				while (angleChange > 180)
					angleChange -= 360;

				// here we are just initiating the zoom
				if (!m_TwoFingerMode)
				{
					m_PinchZoomStartAngle = angle;
					angleChange = 0;
				}

				float zoomActivatePx = 10.0f;
				float rotateActivateThreshold = 7.0f;

				m_TouchDownBuilding = null;

// DISMISS ROTATION
				if (!m_PinchRotating)
				{
					float absAngle = Mathf.Abs(angleChange);
					if (absAngle > rotateActivateThreshold)
					{
						m_PinchRotating = true;
						m_ResetCameraBearing = false;
						m_PinchZoomStartAngle = angle;
					}

					angleChange = 0;
				}

				// Finger separation scaled by m_PinchZoomSpeed. The 10-unit zoom threshold below
				// therefore needs about 10 / 0.065 ≈ 154 px change in separation.
				float zoomDist = dragVec.magnitude * m_PinchZoomSpeed;

				if (m_PinchRotating)
				{
					m_ForwardYRot += angleChange * m_TouchRotationSpeed;
					CameraUtils.ApplyCameraRotation(m_Camera, m_TouchPlane, mid, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);
					m_PinchZoomStartAngle = angle;

				}
//ENABLE ZOOM
				if (m_Zooming)
				{
					m_TouchDownBuilding = null;
					CameraUtils.ZoomPerspectiveCamera(m_Camera, m_TouchPlane, mid, m_PinchZoomDist - zoomDist, m_minFOV, m_maxFOV,
					                                  m_MinPitch, m_MaxPitch, m_ForwardYRot);
					m_PinchZoomDist = zoomDist;
				}
				else
				{
					float diff = m_PinchZoomDist - zoomDist;
					if (Mathf.Abs(diff) > zoomActivatePx)
					{
						m_PinchZoomDist = zoomDist;
						m_Zooming = true;
					}
				}


				// The first two-finger frame only records the midpoint. Later frames pan by how
				// far the midpoint moved.
				if (m_TwoFingerMode)
				{
						CameraUtils.DragCamera(m_Camera, m_TouchPlane, mid, m_TouchStartPos, 
						                       ref m_DragMomentum, m_MomentumReductionRateDragging, m_MomentumAccumulationRate);
				}
				
				m_TwoFingerMode = true;
				m_TouchStartPos = mid;
			}
			else 
			{
				bool isReleased = false;

				foreach(TouchData data in m_TouchData)
				{
					if (data.releaseThisFrame) 
						isReleased = true;
				}				
		
				// Reset only when no touch was released this frame, so LateUpdate still sees
				// m_Dragging and m_TouchDownBuilding on the release frame and can tell a tap on a
				// building from a pan.
				if (!isReleased && numTouches <= 0)
				{
					m_Zooming = false;
					m_TwoFingerMode = false;		
					m_Dragging = false;
					m_PinchRotating = false;
					m_TouchDownBuilding = null;
					m_DragSelectionRatio = 0;
					m_BuildingDragScreenOffset = new Vector3();

				}

			}
		}
		else
		{
			m_DragSelectionRatio = 0;
		}

		// cancel selection if the player pans or does anything other than tap a building
		if (!InputManager.Instance().IsInputConsumed() && !m_InputBlocked && GameWorld.GetInstance().GetSelectedBuilding() != null)
		{
			// Any pan, pinch or rotate, or a single touch on something other than the selected
			// building, marks the selection for cancelling in LateUpdate.
			if ( ( m_Dragging || m_Zooming || 
				   m_TwoFingerMode || m_PinchRotating ||
			       ( m_NumTouches == 1 && m_TouchDownBuilding != GameWorld.GetInstance().GetSelectedBuilding() ) ))
			{
				m_TouchDownShouldCancelSelection = true;
			}
		}

		// Compute zoom 
		float zoom = 0.0f;
		// Scroll wheel zoom. The returned ratio also drives the audio listener height.
		float mw = Input.GetAxis("Mouse ScrollWheel");
		zoom = -mw * 15;

		if (!m_MenusHaveTouch)
			m_ZoomRatio = CameraUtils.ZoomPerspectiveCamera(m_Camera, m_TouchPlane, Input.mousePosition, zoom, m_minFOV, m_maxFOV, m_MinPitch, m_MaxPitch, m_ForwardYRot);

		SetAudioListenerHeight(m_ZoomRatio);
	}


	void ProcessAutoScroll()
	{
		if(MenuLayerHUDLevelUp.IsShowing())
		{
			return;
		}

		// Priority order: fixed location, then character, then followed transform, then selected
		// building. Focus modes that call SetMenusHasTouch block touch panning while they run.
		if (m_ShouldFocusOnLocation)
		{
			if (m_ShouldFocusOnLocationAutoRelease)
				SetMenusHasTouch();

			if (ScrollTowardsWorldPoint(m_FocusOnLocation) && m_ShouldFocusOnLocationAutoRelease)
			{
				m_ShouldFocusOnLocation = false;
			}
		}
		else if (m_FocusOnCharacter != null)
		{
			Vector3 lookAtPos = m_FocusOnCharacter.transform.position;
			m_FocusOnCharacterReached = ScrollTowardsWorldPoint(lookAtPos, true);
		}
		// Track a transform position 
		else if (m_FollowTargetTransform != null)
		{
			if (ScrollTowardsWorldPoint(m_FollowTargetTransform.position, false))
			{
				// if camera tracking reaches it destination, clear it
				m_FollowTargetTransform = null;
			}

			SetMenusHasTouch();
		}
		else if (GameWorld.GetInstance().GetSelectedBuilding() != null)
		{
			if (GameWorld.GetInstance().GetSelectedBuilding().UseOffsetCameraWhenSelected())
			{
				string menuType = MenuRoot.Instance().GetCurrentMenuName();
				
				if (MenuRoot.Instance().IsChangingMenu())
				{
					menuType = MenuRoot.Instance().GetNextMenuName();
				}

				// workout offset
				if (menuType == "Upgrade")
				{
					Vector3 lookAtPos = GameWorld.GetInstance().GetSelectedBuilding().transform.position;
					ScrollTowardsWorldPoint(lookAtPos, new Vector3(m_Camera.pixelWidth * 0.25f, 0), false);
				}
				else
				{
					Vector3 lookAtPos = GameWorld.GetInstance().GetSelectedBuilding().transform.position;
					ScrollTowardsWorldPoint(lookAtPos, new Vector3(m_Camera.pixelWidth * -0.25f, 0, 0), false);
				}
			}
			else
			{
				Vector3 lookAtPos = GameWorld.GetInstance().GetSelectedBuilding().transform.position;
				ScrollTowardsWorldPoint(lookAtPos, false);
			}
	
		}
	}

	public void CameraTrackTransform(Transform target)
	{
		m_FollowTargetTransform = target;
	}

	public float GetZoomRatio(){return m_ZoomRatio;}

	public void ResetCameraBearing()
	{
		m_ResetCameraBearing = true;
	}

	public void RotateTowardsNorth(float delta, float speed = 0.5f)
	{
		float currentBearing = GetViewBearing();

		if (currentBearing > 180)
			m_ForwardYRot -= Time.deltaTime * currentBearing * speed;
		else
			m_ForwardYRot += Time.deltaTime * currentBearing * speed;

      	Vector2 vRotPos = new Vector2(Screen.width, Screen.height) * 0.5f;

        CameraUtils.ApplyCameraRotation(
			m_Camera, 
			m_TouchPlane, 
			vRotPos, 
			m_minFOV, 
			m_maxFOV, 
			m_MinPitch, 
			m_MaxPitch, 
			m_ForwardYRot);
	}

	public void ZoomToDefaultRatio(float delta, float speed = 5f)
	{
		Vector2 vZoomPos = new Vector2(Screen.width, Screen.height) * 0.5f;

		float currentFOV = m_Camera.fieldOfView;
		float diff = Mathf.Abs(m_DefaultFOV - currentFOV);
		
		if (currentFOV < m_DefaultFOV)
		{	
			// The step is proportional to the remaining gap and clamped at the default. With FOV
			// 20, default 40, delta 0.02 and speed 5, it rises by 4.
			currentFOV += delta * diff * speed;
			
			if (currentFOV > m_DefaultFOV)
				currentFOV = m_DefaultFOV;
		}
		else
		{	
			currentFOV -= delta * diff * speed;
			
			if (currentFOV < m_DefaultFOV)
				currentFOV = m_DefaultFOV;
		}
		
		m_Camera.fieldOfView = currentFOV;
		
		CameraUtils.ZoomPerspectiveCamera(
			m_Camera, 
			m_TouchPlane, 
			vZoomPos, 
			0, 
			m_minFOV, 
			m_maxFOV, 
			m_MinPitch, 
			m_MaxPitch, 
			m_ForwardYRot);
	}

	public float GetViewBearing()
	{
		// Wrapped to [-180, 180]. With north 10 and forward 350, the raw value -340 becomes +20.
		float diff = (m_NorthYRot) - m_ForwardYRot;
		while (diff < -180)
			diff += 360;
		while (diff > 180)
			diff -= 360;
		
		return diff;
	}

	// Returns true when it has reached its destination
	public bool ScrollTowardsWorldPoint(Vector3 wp, bool requireCentreLock = false)
	{
		return ScrollTowardsWorldPoint(wp, Vector3.zero, requireCentreLock);
	}

	public bool ScrollTowardsWorldPoint(Vector3 wp, Vector3 screenOffset, bool requireCentreLock = false)
	{
		// Get the point relative to the camera. This gives us the information we need to know
		// if the point is on screen, and where it is in relation to the centre
		Vector3 toPoint = m_Camera.WorldToScreenPoint(wp);

		bool isTargetOffScreen = false;

		// Is there any part of the objective that is off screen - if so, we need to move the camera so that 
		// Point that we're interpolating towards is the point closest to the centre of the screen on the 
		// Edge of the union of all the rects as possible (ie. is on screen if any part is offscreen). Luckily we can work this
		// using just vector math
		if (toPoint.x < 0 || toPoint.x > m_Camera.pixelWidth ||
		    toPoint.y < 0 || toPoint.y > m_Camera.pixelHeight)
		{
			Vector3 currCam = TouchPlaneRayCast(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0));
			Vector3 objVec = wp - currCam;
			toPoint = m_Camera.WorldToScreenPoint(currCam + objVec.normalized * 15);
			isTargetOffScreen = true;
		}

		// Calculate a offset to the centre of the screen - note the offset passed in to the camera needs to have +x to the right
		// however screen space is the opposite, hence the negative
		Vector2 offsetToCentre = new Vector3(m_Camera.pixelWidth * 0.5f, m_Camera.pixelHeight * 0.5f, 0) + screenOffset - toPoint;

		// 5% dead zone per axis when centring is not required, so a nearly centred target does not
		// cause constant small scrolls.
		if (!requireCentreLock && !isTargetOffScreen)
		{
			float x = (float)m_Camera.pixelWidth * 0.05f;
			float y = (float)m_Camera.pixelHeight * 0.05f;

			if (Mathf.Abs(offsetToCentre.x) < x)
				offsetToCentre.x = 0;

			if (Mathf.Abs(offsetToCentre.y) < y)
				offsetToCentre.y = 0;
		}
				
		// distance from target
		float dist = offsetToCentre.magnitude;
		
		// Speed is twice the screen height per second (2160 px/s at 1080 px high). It falls off
		// linearly within one screen width of the target and is capped at the remaining distance
		// so it never overshoots.
		float scrollSpeed = (float)m_Camera.pixelHeight * Time.deltaTime * 2;
		float narrowScrollZone = (float)m_Camera.pixelWidth;
				
		if (dist < narrowScrollZone)
			scrollSpeed *= dist / narrowScrollZone;

		// block
		if (scrollSpeed > dist)
			scrollSpeed = dist;

		offsetToCentre = offsetToCentre.normalized * scrollSpeed;

		Vector2 touchRef = new Vector2(m_Camera.pixelWidth * 0.5f, m_Camera.pixelHeight * 0.5f);

		CameraUtils.DragCamera(m_Camera, m_TouchPlane, touchRef, touchRef - offsetToCentre, 
		                       ref m_DragMomentum, m_MomentumReductionRate, m_MomentumAccumulationRate);
		
		m_AutoScrollUsedThisFrame = true;

		// Counts as arrived within 2.5% of the screen height, which is 27 px at 1080 px.
		return dist < ((float)m_Camera.pixelHeight * 0.025f);
	}


	public Vector3 TouchPlaneRayCast(Vector3 touchPos)
	{
		Ray ray = this.ScreenPointToRay(touchPos);
		float rayDist;
		m_TouchPlane.Raycast(ray, out rayDist);
		return ray.origin + ray.direction * rayDist;
	}


	public TouchData [] GetTouchData()
	{
		// Touches are polled at most once per frame; LateUpdate clears the flag. Callers that run
		// earlier in the frame get the same data, and ResetTouchData sets the flag so a reset
		// frame is not polled again.
		if (!m_TouchPolledThisFrame)
		{
			m_TouchPolledThisFrame = true;
			m_NumTouches = InputUtils.PollTouchData(m_TouchData);
		}

		return m_TouchData;
	}

	public void ResetTouchData()
	{
		MenuControllers.ResetTouchData();

		for (int t = 0; t < m_TouchData.Length; t++)
		{
			m_TouchData[t] = new TouchData();
		}
		
		m_NumTouches = 0;
		m_TouchPolledThisFrame = true;
	}

	public int GetNumTouches()
	{
		GetTouchData();
		return m_NumTouches;
	}

	public void AddSlaveCamera(Camera camera)
	{
		m_SlaveCameras.Add(camera);
	}
	//audio listener is a child of camera controller with a fixed loccal 0 rotation.
	void SetAudioListenerHeight(float ratio)
	{
		Vector3 pos = m_AudioListenerObject.transform.localPosition;
		// Listener local z runs from -10 at zoom ratio 1 to 35 at ratio 0.
		pos.z = -10f + 45 * (1.0f - m_ZoomRatio);
		m_AudioListenerObject.transform.localPosition = pos;
	}

	public void SetFocusOnCharacter(AICharacter ch)
	{
		m_FocusOnCharacterReached = false;
		m_FocusOnCharacter = ch;
		m_ShouldFocusOnLocation = false;
	}

	public void SetFocusOnLocation(bool shouldFocus)
	{
		m_ShouldFocusOnLocation = shouldFocus;
	}

	/// <summary>
	/// Always enables focus, whatever the first argument. With autoRelease, focus ends on arrival.
	/// </summary>
	public void SetFocusOnLocation(bool focus, Vector3 worldPos, bool autoRelease = false)
	{
		m_FocusOnLocation = worldPos;
		m_ShouldFocusOnLocation = true;
		m_ShouldFocusOnLocationAutoRelease = autoRelease;
	}

	// Hack for SDK captures
	public float GetCurrentRotaion()
	{
		return m_ForwardYRot;
	}

	public float SetCurrentRotaion(float rot)
	{
		return (m_ForwardYRot = rot);
	}

	public bool FocusOnCharacterReached()
	{
		return m_FocusOnCharacter != null && m_FocusOnCharacterReached;
	}

	/// <summary>
	/// Captures the current pose. LateUpdate then blends from it back to normal control over 2
	/// seconds.
	/// </summary>
	public void TriggerBlendIntoNormalMode()
	{
		m_BlendingOutCamera = true;
		m_BlendOutInterp = 0;

		m_BlendOutPosition = transform.position;
		m_BlendOutRotation = transform.rotation;
		m_BlendOutFOV = m_Camera.fieldOfView;
	}
}
