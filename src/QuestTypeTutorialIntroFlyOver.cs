/*
 * Runs the opening tutorial as a state machine driven by Process each frame: it first moves or
 * pins the camera, then advances a Phase through language selection, walking all villagers to the
 * rocks under narrated messages, a short celebration and a walk to the focal point, before marking
 * the quest Claimed. ProcessCameraFlyOver builds a three-keyframe path on its first call and flies
 * the camera along it while m_CameraPathEnabled is set. Once the last keyframe is reached during
 * the villager phases, Process hands the camera to following the first villager and stops calling
 * the fly-over. Init raises the loading flag, which eStartUp clears, or DeSerialize clears for an
 * already complete quest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Jet.SVG;
internal class QuestTypeTutorialIntroFlyOver : QuestTypeTutorial
{
	private const float m_MsgTimeLong = 6f;
	private const float m_MsgTimeShort = 3f;
	/// <summary>
	/// Starts at eStartUp, the enum's zero value, so a new instance begins at the first phase.
	/// </summary>
	private QuestTypeTutorialIntroFlyOver.Phase m_Phase;
	/// <summary>
	/// Countdown in seconds, used only by eWaitForAI.
	/// </summary>
	private float m_PhaseTimer;
	/// <summary>
	/// First person in the people list; the camera follows it, and its arrival gates the two
	/// tracking phases.
	/// </summary>
	private AICharacter m_CharacterToFollow;
	private float m_KeyFrameInterp;
	private bool m_CameraPathEnabled;
	/// <summary>
	/// Smoothed speed in units per second; it starts at 0, so the camera accelerates from rest.
	/// </summary>
	private float m_CameraSpeed;
	private bool m_LanguageMenuOpened;
	/// <summary>
	/// Set once the path reaches its last keyframe during a villager phase; from then on Process no
	/// longer calls ProcessCameraFlyOver.
	/// </summary>
	private bool m_FollowEnable;
	private Vector3 m_CameraMovementDirection = new Vector3(0f, 0f, 0f);
	private List<AICharacter> m_AllAI = new List<AICharacter>();
	private List<QuestTypeTutorialIntroFlyOver.CameraKeyFrame> m_Keyframes = new List<QuestTypeTutorialIntroFlyOver.CameraKeyFrame>();
	/// <summary>
	/// -1 means the path has not started; ProcessCameraFlyOver snaps to keyframe 0 when it sees a
	/// negative index while the path is enabled.
	/// </summary>
	private int m_KeyFrame = -1;
	public QuestTypeTutorialIntroFlyOver()
	{
	}
	public override void Process()
	{
		base.Process();
		// Set before the load check, so autosave stays off in every phase but eFinish, even on
		// frames that return early.
		GameWorld.GetInstance().AutoSave = (this.m_Phase == QuestTypeTutorialIntroFlyOver.Phase.eFinish);
		// Returns only when the world is not loaded and no scene load is running, so the tutorial
		// keeps running during a scene load.
		if (!GameWorld.GetInstance().IsFullyLoaded() && !Game.Instance().IsLoadingScene())
		{
			return;
		}
		if (this.m_CharacterToFollow == null)
		{
			// Retried each frame until the first person has an AI character; the next check waits
			// until then.
			this.m_CharacterToFollow = GameWorld.GetInstance().GetPeopleManager().GetAllPeople()[0].GetAICharacter();
		}
		if (this.m_CharacterToFollow == null)
		{
			return;
		}
		CameraController.GetInstance().SetMenusHasTouch();
		// Must run before the first switch: on the first frame it builds the keyframe list that
		// eStartUp reads at index 0.
		if (!this.m_FollowEnable)
		{
			this.ProcessCameraFlyOver();
		}
		// This switch sets fog and camera state for the current phase every frame; the second
		// switch advances the phase.
		switch (this.m_Phase)
		{
		case QuestTypeTutorialIntroFlyOver.Phase.eStartUp:
		{
			FogOfWar.s_TutorialHideFog = true;
			CameraController.GetInstance().SetTutorialOverride(false);
			Camera camera = CameraController.GetInstance().GetCamera();
			QuestTypeTutorialIntroFlyOver.CameraKeyFrame cameraKeyFrame = this.m_Keyframes[0];
			this.m_KeyFrame = 0;
			this.m_KeyFrameInterp = 0f;
			camera.transform.rotation = Quaternion.Euler(cameraKeyFrame.m_Rotation);
			camera.transform.position = cameraKeyFrame.m_Position;
			break;
		}
		case QuestTypeTutorialIntroFlyOver.Phase.eCheckLangauge:
		case QuestTypeTutorialIntroFlyOver.Phase.eShowLanguage:
		// While a language is chosen, the camera is pinned to keyframe 0 and the index reset each
		// frame, so the fly-over makes no progress.
		case QuestTypeTutorialIntroFlyOver.Phase.eWaitForLanguage:
		{
			FogOfWar.s_TutorialHideFog = true;
			CameraController.GetInstance().SetTutorialOverride(true);
			Camera camera = CameraController.GetInstance().GetCamera();
			QuestTypeTutorialIntroFlyOver.CameraKeyFrame cameraKeyFrame = this.m_Keyframes[0];
			this.m_KeyFrame = 0;
			this.m_KeyFrameInterp = 0f;
			camera.transform.rotation = Quaternion.Euler(cameraKeyFrame.m_Rotation);
			camera.transform.position = cameraKeyFrame.m_Position;
			break;
		}
		case QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToRocks:
		case QuestTypeTutorialIntroFlyOver.Phase.eTrackAIToRocks:
		case QuestTypeTutorialIntroFlyOver.Phase.eWaitForAI:
		case QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToCamp:
		case QuestTypeTutorialIntroFlyOver.Phase.eTrackAIToCamp:
		{
			FogOfWar.s_TutorialHideFog = true;
			// Hand-off point. With three keyframes it fires once the fly-over has advanced the
			// index to 2, and only once, since it clears m_CameraPathEnabled.
			if (this.m_KeyFrame >= this.m_Keyframes.Count - 1 && this.m_CameraPathEnabled)
			{
				this.m_CameraPathEnabled = false;
				this.m_FollowEnable = true;
				CameraController.GetInstance().TriggerBlendIntoNormalMode();
			}
			CameraController.GetInstance().SetCurrentRotaion(180f);
			// The override holds while the path runs; after the hand-off it depends only on
			// HasSeenIAPWarning.
			CameraController.GetInstance().SetTutorialOverride(this.m_CameraPathEnabled || PlayerProfile.Instance().HasSeenIAPWarning());
			break;
		}
		case QuestTypeTutorialIntroFlyOver.Phase.eFinish:
			CameraController.GetInstance().SetTutorialOverride(false);
			FogOfWar.s_TutorialHideFog = false;
			break;
		}
		switch (this.m_Phase)
		{
		// eStartUp lasts one frame: it fills m_AllAI, spreads the villagers and moves on.
		case QuestTypeTutorialIntroFlyOver.Phase.eStartUp:
		{
			MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
			List<PeopleManager.Person> allPeople = GameWorld.GetInstance().GetPeopleManager().GetAllPeople();
			this.m_AllAI.Clear();
			for (int i = 0; i < allPeople.Count; i++)
			{
				this.m_AllAI.Add(allPeople[i].GetAICharacter());
			}
			// Villagers with index above half the count are moved away from the rest. With 5
			// villagers middleIndex is 2, so indices 3 and 4 move. With 4 villagers only index 3 moves.
			int middleIndex = Mathf.FloorToInt((float)this.m_AllAI.Count * 0.5f);
			for (int j = 0; j < this.m_AllAI.Count; j++)
			{
				if (j > middleIndex)
				{
					this.m_AllAI[j].TeleportToLocation(new Vector3(QuestTypeTutorial.GetFuzzyFloat(-28f, 0.15f), 5f, QuestTypeTutorial.GetFuzzyFloat(10f, 0.15f)));
				}
			}
			// Clears the loading flag raised in Init.
			QuestManager.Instance().SetShouldShowLoading(false);
			this.SendStepCompleteAnalytic("StartUp");
			this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eCheckLangauge;
			break;
		}
		case QuestTypeTutorialIntroFlyOver.Phase.eCheckLangauge:
			// Both branches wait until the LanguageSelect menu is not current, and both send the
			// same analytic step.
			if (GameWorld.GetInstance().IsFullyLoaded())
			{
				if (PlayerProfile.Instance().GetLanguage() == PlayerProfile.Language.eNotSet)
				{
					if (MenuRoot.Instance().GetCurrentMenuName() != "LanguageSelect")
					{
						this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eShowLanguage;
						this.SendStepCompleteAnalytic("CheckLangauge");
					}
				}
				else
				{
					if (MenuRoot.Instance().GetCurrentMenuName() != "LanguageSelect")
					{
						this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToRocks;
						this.SendStepCompleteAnalytic("CheckLangauge");
					}
				}
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eShowLanguage:
			// The menu opens only after the load screen is fully hidden.
			if (GameWorld.GetInstance().IsFullyLoaded() && MenuLayerLoadScreen.GetInstance().IsFullyHidden())
			{
				MenuRoot.Instance().StartMenu("LanguageSelect", false);
				this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eWaitForLanguage;
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eWaitForLanguage:
			if (PlayerProfile.Instance().GetLanguage() != PlayerProfile.Language.eNotSet)
			{
				this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToRocks;
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToRocks:
			// Until HasSeenIAPWarning is true, the phase stays here and the camera is held at
			// keyframe 0 each frame.
			if (!PlayerProfile.Instance().HasSeenIAPWarning())
			{
				Camera camera = CameraController.GetInstance().GetCamera();
				QuestTypeTutorialIntroFlyOver.CameraKeyFrame cameraKeyFrame = this.m_Keyframes[0];
				this.m_KeyFrame = 0;
				this.m_KeyFrameInterp = 0f;
				camera.transform.rotation = Quaternion.Euler(cameraKeyFrame.m_Rotation);
				camera.transform.position = cameraKeyFrame.m_Position;
			}
			else
			{
				// Starts the fly-over path. SetLetterBox receives true, because this branch runs
				// only when the warning has been seen.
				this.m_CameraPathEnabled = true;
				MenuLayer2DSpotlight.GetInstance().SetLetterBox(PlayerProfile.Instance().HasSeenIAPWarning());
				for (int k = 0; k < this.m_AllAI.Count; k++)
				{
					this.m_AllAI[k].MoveToLocation(new Vector3(QuestTypeTutorial.GetFuzzyFloat(16.78f, 0.15f), 3.25f, QuestTypeTutorial.GetFuzzyFloat(-6.64f, 0.15f)));
				}
				// Four narrator messages are queued: 6 + 6 + 6 + 3 = 21 seconds of text, which
				// eTrackAIToCamp later waits to drain.
				MenuLayerMessage.QueueMessage(DictionaryManager.GetPhraseFromDefultDictionary("Story1_1"), MenuLayerMessage.Location.eNarrator, 6f);
				MenuLayerMessage.QueueMessage(DictionaryManager.GetPhraseFromDefultDictionary("Story1_2"), MenuLayerMessage.Location.eNarrator, 6f);
				MenuLayerMessage.QueueMessage(DictionaryManager.GetPhraseFromDefultDictionary("Story1_3"), MenuLayerMessage.Location.eNarrator, 6f);
				MenuLayerMessage.QueueMessage(DictionaryManager.GetPhraseFromDefultDictionary("Story1_4"), MenuLayerMessage.Location.eNarrator, 3f);
				this.SendStepCompleteAnalytic("MoveAIToRocks");
				this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eTrackAIToRocks;
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eTrackAIToRocks:
			CameraController.GetInstance().SetFocusOnCharacter(this.m_CharacterToFollow);
			// Only the followed character is checked; the other villagers may still be walking.
			if (!this.m_CharacterToFollow.IsTravelling())
			{
				AICharacter.SetGlobalCelebration(true);
				this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eWaitForAI;
				// The celebration lasts 0.5 seconds of frame time before eWaitForAI ends it.
				this.m_PhaseTimer = 0.5f;
				this.SendStepCompleteAnalytic("TrackAIToRocks");
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eWaitForAI:
			this.m_PhaseTimer -= Time.deltaTime;
			if (this.m_PhaseTimer <= 0f)
			{
				AICharacter.SetGlobalCelebration(false);
				this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToCamp;
				this.SendStepCompleteAnalytic("WaitForAI");
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToCamp:
			for (int l = 0; l < this.m_AllAI.Count; l++)
			{
				// m_FocalPoint comes from the base class; each villager gets its own fuzzed
				// destination around it, with the height taken unchanged.
				this.m_AllAI[l].MoveToLocation(new Vector3(QuestTypeTutorial.GetFuzzyFloat(this.m_FocalPoint.x, 0.2f), this.m_FocalPoint.y, QuestTypeTutorial.GetFuzzyFloat(this.m_FocalPoint.z, 0.2f)));
			}
			MenuLayerMessage.QueueMessage(DictionaryManager.GetPhraseFromDefultDictionary("Story1_5"), MenuLayerMessage.Location.eObjective, 6f);
			this.SendStepCompleteAnalytic("MoveAIToCamp");
			this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eTrackAIToCamp;
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eTrackAIToCamp:
			CameraController.GetInstance().SetFocusOnCharacter(this.m_CharacterToFollow);
			// Moves on only when the character has arrived and the message queue is empty, meaning
			// Story1_5 and any narration still queued have finished.
			if (!(this.m_CharacterToFollow.IsTravelling() || MenuLayerMessage.GetMessageQueueCount() >= 1))
			{
				this.SendStepCompleteAnalytic("TrackAIToCamp");
				this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eFinish;
			}
			break;
		// Runs again on every later call to Process, reapplying the same end state: camera focus
		// released, letterbox off, autosave and fog restored, quest Claimed.
		case QuestTypeTutorialIntroFlyOver.Phase.eFinish:
			CameraController.GetInstance().SetFocusOnCharacter(null);
			MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
			GameWorld.GetInstance().AutoSave = true;
			FogOfWar.s_TutorialHideFog = false;
			this.m_State = QuestType.QuestState.Claimed;
			break;
		}
	}
	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		// Cleared again in eStartUp, or in DeSerialize when the restored quest is complete.
		QuestManager.Instance().SetShouldShowLoading(true);
	}
	public void ProcessCameraFlyOver()
	{
		// Up and Down arrows step the keyframe by hand, clamped to 0 to Count-1; Return toggles
		// the path on and off.
		if (Input.GetKeyUp(KeyCode.UpArrow))
		{
			this.m_KeyFrameInterp = 0f;
			this.m_KeyFrame++;
			if (this.m_KeyFrame > this.m_Keyframes.Count - 1)
			{
				this.m_KeyFrame = this.m_Keyframes.Count - 1;
			}
		}
		else
		{
			if (Input.GetKeyUp(KeyCode.DownArrow))
			{
				this.m_KeyFrameInterp = 0f;
				this.m_KeyFrame--;
				if (this.m_KeyFrame < 0)
				{
					this.m_KeyFrame = 0;
				}
			}
		}
		if (Input.GetKeyUp(KeyCode.Return))
		{
			this.m_CameraPathEnabled = !this.m_CameraPathEnabled;
			this.m_KeyFrameInterp = 0f;
		}
		// Built on first use. Each entry is a world position and Euler angles in degrees.
		if (this.m_Keyframes.Count <= 0)
		{
			this.m_Keyframes.Add(new QuestTypeTutorialIntroFlyOver.CameraKeyFrame(new Vector3(-65.75854f, 35f, -78.07384f), new Vector3(59.985f, 38.669f, 0f)));
			this.m_Keyframes.Add(new QuestTypeTutorialIntroFlyOver.CameraKeyFrame(new Vector3(-41.47881f, 25f, -28.44798f), new Vector3(41.152f, 38.937f, 0f)));
			this.m_Keyframes.Add(new QuestTypeTutorialIntroFlyOver.CameraKeyFrame(new Vector3(17.27858f, 29.99998f, 25.29004f), new Vector3(50.81f, 180f, -0.132f)));
		}
		if (this.m_CameraPathEnabled)
		{
			Camera camera = CameraController.GetInstance().GetCamera();
			if (this.m_KeyFrame < 0)
			{
				QuestTypeTutorialIntroFlyOver.CameraKeyFrame cameraKeyFrame = this.m_Keyframes[0];
				this.m_KeyFrame = 0;
				this.m_KeyFrameInterp = 0f;
				camera.transform.rotation = Quaternion.Euler(cameraKeyFrame.m_Rotation);
				camera.transform.position = cameraKeyFrame.m_Position;
			}
			QuestTypeTutorialIntroFlyOver.CameraKeyFrame currentKeyFrame = this.m_Keyframes[this.m_KeyFrame];
			// The field of view is forced to 55 every frame while the path runs.
			camera.fieldOfView = 55f;
			bool reachedKeyFrame = false;
			Vector3 target = camera.transform.position;
			if (this.m_KeyFrame < this.m_Keyframes.Count - 1)
			{
				QuestTypeTutorialIntroFlyOver.CameraKeyFrame nextKeyFrame = this.m_Keyframes[this.m_KeyFrame + 1];
				float magnitude = (camera.transform.position - currentKeyFrame.m_Position).magnitude;
				// The turn rate grows as the camera leaves the current keyframe. At 0 units away d
				// = 0.01, at 0.5 units d = 0.16, and past about 0.67 units it caps at 0.21.
				float d = Mathf.Min(0.2f, magnitude * 0.3f) + 0.01f;
				camera.transform.rotation = Quaternion.Slerp(camera.transform.rotation, Quaternion.Euler(nextKeyFrame.m_Rotation), Time.deltaTime * d);
				target = nextKeyFrame.m_Position;
			}
			else
			{
				// At the last keyframe there is no next frame, so the camera eases into that
				// frame's own rotation and position.
				camera.transform.rotation = Quaternion.Slerp(camera.transform.rotation, Quaternion.Euler(currentKeyFrame.m_Rotation), Time.deltaTime * 0.5f);
				target = currentKeyFrame.m_Position;
			}
			Vector3 toTarget = target - camera.transform.position;
			float turnStep = 0.8f * Time.deltaTime;
			// Desired speed is 0.4 × distance, limited to 3.5 to 8. At 30 units away that gives
			// 12, capped to 8; at 5 units it gives 2, raised to 3.5.
			float step = Mathf.Max(3.5f, Mathf.Min(toTarget.magnitude * 0.4f, 8f));
			// Lerping by deltaTime moves the speed a fraction of the way per frame, so speed
			// changes stay smooth.
			this.m_CameraSpeed = Mathf.Lerp(this.m_CameraSpeed, step, Time.deltaTime);
			step = this.m_CameraSpeed * Time.deltaTime;
			// Snaps when this frame's step would reach or pass the target, so the camera never
			// overshoots.
			if (toTarget.magnitude < step)
			{
				reachedKeyFrame = true;
				camera.transform.position = target;
			}
			else
			{
				// Each component of the travel direction moves toward the target direction by at
				// most 0.8 * deltaTime per frame and is then renormalised, so the camera curves
				// onto a new heading instead of turning at once. The stored direction starts as
				// zero, and normalising a zero target gives zero, so the first frames build up
				// from no heading.
				Vector3 targetDirection = toTarget.normalized;
				Vector3 direction = this.m_CameraMovementDirection.normalized;
				if (direction.x < targetDirection.x)
				{
					direction.x += turnStep;
					if (direction.x > targetDirection.x)
					{
						direction.x = targetDirection.x;
					}
				}
				else
				{
					if (direction.x > targetDirection.x)
					{
						direction.x -= turnStep;
						if (direction.x < targetDirection.x)
						{
							direction.x = targetDirection.x;
						}
					}
				}
				if (direction.y < targetDirection.y)
				{
					direction.y += turnStep;
					if (direction.y > targetDirection.y)
					{
						direction.y = targetDirection.y;
					}
				}
				else
				{
					if (direction.y > targetDirection.y)
					{
						direction.y -= turnStep;
						if (direction.y < targetDirection.y)
						{
							direction.y = targetDirection.y;
						}
					}
				}
				if (direction.z < targetDirection.z)
				{
					direction.z += turnStep;
					if (direction.z > targetDirection.z)
					{
						direction.z = targetDirection.z;
					}
				}
				else
				{
					if (direction.z > targetDirection.z)
					{
						direction.z -= turnStep;
						if (direction.z < targetDirection.z)
						{
							direction.z = targetDirection.z;
						}
					}
				}
				this.m_CameraMovementDirection = direction.normalized;
				camera.transform.position += this.m_CameraMovementDirection * step;
			}
			if (reachedKeyFrame)
			{
				this.m_KeyFrameInterp = 0f;
				this.m_KeyFrame++;
				// The index stays clamped at the last keyframe, which is the condition Process
				// watches for the hand-off.
				if (this.m_KeyFrame > this.m_Keyframes.Count - 1)
				{
					this.m_KeyFrame = this.m_Keyframes.Count - 1;
				}
			}
		}
	}
	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);
		// A completed quest loaded from save never reaches eStartUp, so the loading flag is
		// cleared here instead.
		if (this.IsComplete())
		{
			QuestManager.Instance().SetShouldShowLoading(false);
		}
	}
	/// <summary>
	/// Rotation holds Euler angles in degrees, as passed to Quaternion.Euler.
	/// </summary>
	public class CameraKeyFrame
	{
		public Vector3 m_Position;
		public Vector3 m_Rotation;
		public CameraKeyFrame(Vector3 position, Vector3 rotation)
		{
			this.m_Position = position;
			this.m_Rotation = rotation;
		}
	}
	/// <summary>
	/// Declared in the order Process moves through them; eShowLanguage and eWaitForLanguage are
	/// skipped when a language is already set.
	/// </summary>
	private enum Phase
	{
		eStartUp,
		eCheckLangauge,
		eShowLanguage,
		eWaitForLanguage,
		eMoveAIToRocks,
		eTrackAIToRocks,
		eWaitForAI,
		eMoveAIToCamp,
		eTrackAIToCamp,
		eFinish
	}
}
