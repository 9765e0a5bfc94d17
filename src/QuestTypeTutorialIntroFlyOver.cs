using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Jet.SVG;
internal class QuestTypeTutorialIntroFlyOver : QuestTypeTutorial
{
	private const float m_MsgTimeLong = 6f;
	private const float m_MsgTimeShort = 3f;
	private QuestTypeTutorialIntroFlyOver.Phase m_Phase;
	private float m_PhaseTimer;
	private AICharacter m_CharacterToFollow;
	private float m_KeyFrameInterp;
	private bool m_CameraPathEnabled;
	private float m_CameraSpeed;
	private bool m_LanguageMenuOpened;
	private bool m_FollowEnable;
	private Vector3 m_CameraMovementDirection = new Vector3(0f, 0f, 0f);
	private List<AICharacter> m_AllAI = new List<AICharacter>();
	private List<QuestTypeTutorialIntroFlyOver.CameraKeyFrame> m_Keyframes = new List<QuestTypeTutorialIntroFlyOver.CameraKeyFrame>();
	/// <summary>
	/// -1 means the camera has not been placed on a keyframe yet; the path code snaps to keyframe 0
	/// when it sees it.
	/// </summary>
	private int m_KeyFrame = -1;
	public QuestTypeTutorialIntroFlyOver()
	{
	}
	public override void Process()
	{
		base.Process();
		// Autosave stays off for every phase before eFinish.
		GameWorld.GetInstance().AutoSave = (this.m_Phase == QuestTypeTutorialIntroFlyOver.Phase.eFinish);
		// Nothing runs until the world is fully loaded, unless a scene load is in progress.
		bool flag = !GameWorld.GetInstance().IsFullyLoaded() && !Game.Instance().IsLoadingScene();
		if (flag)
		{
			return;
		}
		bool flag2 = this.m_CharacterToFollow == null;
		if (flag2)
		{
			// The first person is followed. This indexes an empty people list as well, so at least
			// one person must exist once the world has loaded.
			this.m_CharacterToFollow = GameWorld.GetInstance().GetPeopleManager().GetAllPeople()[0].GetAICharacter();
		}
		bool flag3 = this.m_CharacterToFollow == null;
		if (flag3)
		{
			return;
		}
		CameraController.GetInstance().SetMenusHasTouch();
		bool flag4 = this.m_FollowEnable;
		if (!flag4)
		{
			// This runs before the phase switch and fills m_Keyframes when it is empty, so the
			// m_Keyframes[0] reads below depend on it. Once m_FollowEnable is set, the fly-over is
			// never processed again.
			this.ProcessCameraFlyOver();
		}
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
			// When the path reaches the last keyframe, control hands over to normal camera mode
			// for good.
			bool flag5 = this.m_KeyFrame >= this.m_Keyframes.Count - 1 && this.m_CameraPathEnabled;
			if (flag5)
			{
				this.m_CameraPathEnabled = false;
				this.m_FollowEnable = true;
				CameraController.GetInstance().TriggerBlendIntoNormalMode();
			}
			// A yaw of 180 matches the yaw of the last keyframe, where the fly-over ends.
			CameraController.GetInstance().SetCurrentRotaion(180f);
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
			// villagers num is 2, so indices 3 and 4 move. With 4 villagers only index 3 moves.
			int num = Mathf.FloorToInt((float)this.m_AllAI.Count * 0.5f);
			for (int j = 0; j < this.m_AllAI.Count; j++)
			{
				bool flag6 = j > num;
				if (flag6)
				{
					this.m_AllAI[j].TeleportToLocation(new Vector3(QuestTypeTutorial.GetFuzzyFloat(-28f, 0.15f), 5f, QuestTypeTutorial.GetFuzzyFloat(10f, 0.15f)));
				}
			}
			QuestManager.Instance().SetShouldShowLoading(false);
			this.SendStepCompleteAnalytic("StartUp");
			this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eCheckLangauge;
			break;
		}
		case QuestTypeTutorialIntroFlyOver.Phase.eCheckLangauge:
			if (GameWorld.GetInstance().IsFullyLoaded())
			{
				bool flag7 = PlayerProfile.Instance().GetLanguage() == PlayerProfile.Language.eNotSet;
				if (flag7)
				{
					// Both branches advance only while the LanguageSelect menu is not open. With
					// no language set, the menu is shown; otherwise the language steps are
					// skipped.
					bool flag8 = MenuRoot.Instance().GetCurrentMenuName() != "LanguageSelect";
					if (flag8)
					{
						this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eShowLanguage;
						this.SendStepCompleteAnalytic("CheckLangauge");
					}
				}
				else
				{
					bool flag9 = MenuRoot.Instance().GetCurrentMenuName() != "LanguageSelect";
					if (flag9)
					{
						this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToRocks;
						this.SendStepCompleteAnalytic("CheckLangauge");
					}
				}
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eShowLanguage:
			// The language menu opens only after the load screen has fully hidden.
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
			// The phase holds here, with the camera pinned to the first keyframe, until
			// HasSeenIAPWarning is true. Only then does the path start and the villagers walk.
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
				this.m_CameraPathEnabled = true;
				MenuLayer2DSpotlight.GetInstance().SetLetterBox(PlayerProfile.Instance().HasSeenIAPWarning());
				for (int k = 0; k < this.m_AllAI.Count; k++)
				{
					this.m_AllAI[k].MoveToLocation(new Vector3(QuestTypeTutorial.GetFuzzyFloat(16.78f, 0.15f), 3.25f, QuestTypeTutorial.GetFuzzyFloat(-6.64f, 0.15f)));
				}
				// The narrator lines play in queue order; the last one is shown for a shorter
				// time.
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
			bool flag10 = !this.m_CharacterToFollow.IsTravelling();
			if (flag10)
			{
				AICharacter.SetGlobalCelebration(true);
				this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eWaitForAI;
				// The villagers celebrate for half a second before heading to camp.
				this.m_PhaseTimer = 0.5f;
				this.SendStepCompleteAnalytic("TrackAIToRocks");
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eWaitForAI:
			this.m_PhaseTimer -= Time.deltaTime;
			bool flag11 = this.m_PhaseTimer <= 0f;
			if (flag11)
			{
				AICharacter.SetGlobalCelebration(false);
				this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToCamp;
				this.SendStepCompleteAnalytic("WaitForAI");
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eMoveAIToCamp:
			for (int l = 0; l < this.m_AllAI.Count; l++)
			{
				this.m_AllAI[l].MoveToLocation(new Vector3(QuestTypeTutorial.GetFuzzyFloat(this.m_FocalPoint.x, 0.2f), this.m_FocalPoint.y, QuestTypeTutorial.GetFuzzyFloat(this.m_FocalPoint.z, 0.2f)));
			}
			MenuLayerMessage.QueueMessage(DictionaryManager.GetPhraseFromDefultDictionary("Story1_5"), MenuLayerMessage.Location.eObjective, 6f);
			this.SendStepCompleteAnalytic("MoveAIToCamp");
			this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eTrackAIToCamp;
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eTrackAIToCamp:
			CameraController.GetInstance().SetFocusOnCharacter(this.m_CharacterToFollow);
			// The step finishes only when the followed villager has stopped and every queued
			// message, including Story1_5, has been shown.
			bool flag12 = this.m_CharacterToFollow.IsTravelling() || MenuLayerMessage.GetMessageQueueCount() >= 1;
			if (!flag12)
			{
				this.SendStepCompleteAnalytic("TrackAIToCamp");
				this.m_Phase = QuestTypeTutorialIntroFlyOver.Phase.eFinish;
			}
			break;
		case QuestTypeTutorialIntroFlyOver.Phase.eFinish:
			CameraController.GetInstance().SetFocusOnCharacter(null);
			MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
			GameWorld.GetInstance().AutoSave = true;
			FogOfWar.s_TutorialHideFog = false;
			// Claimed marks this tutorial step as done.
			this.m_State = QuestType.QuestState.Claimed;
			break;
		}
	}
	public override void Init(QuestData data, int createdAtLevel)
	{
		base.Init(data, createdAtLevel);
		// The loading screen stays up from creation until the eStartUp phase turns it off.
		QuestManager.Instance().SetShouldShowLoading(true);
	}
	public void ProcessCameraFlyOver()
	{
		// The arrow keys step through keyframes, clamped to the list, and Return toggles the path.
		bool keyUp = Input.GetKeyUp(KeyCode.UpArrow);
		if (keyUp)
		{
			this.m_KeyFrameInterp = 0f;
			this.m_KeyFrame++;
			bool flag = this.m_KeyFrame > this.m_Keyframes.Count - 1;
			if (flag)
			{
				this.m_KeyFrame = this.m_Keyframes.Count - 1;
			}
		}
		else
		{
			bool keyUp2 = Input.GetKeyUp(KeyCode.DownArrow);
			if (keyUp2)
			{
				this.m_KeyFrameInterp = 0f;
				this.m_KeyFrame--;
				bool flag2 = this.m_KeyFrame < 0;
				if (flag2)
				{
					this.m_KeyFrame = 0;
				}
			}
		}
		bool keyUp3 = Input.GetKeyUp(KeyCode.Return);
		if (keyUp3)
		{
			this.m_CameraPathEnabled = !this.m_CameraPathEnabled;
			this.m_KeyFrameInterp = 0f;
		}
		bool flag3 = this.m_Keyframes.Count <= 0;
		if (flag3)
		{
			// There are three viewpoints, each a position plus Euler angles in degrees.
			this.m_Keyframes.Add(new QuestTypeTutorialIntroFlyOver.CameraKeyFrame(new Vector3(-65.75854f, 35f, -78.07384f), new Vector3(59.985f, 38.669f, 0f)));
			this.m_Keyframes.Add(new QuestTypeTutorialIntroFlyOver.CameraKeyFrame(new Vector3(-41.47881f, 25f, -28.44798f), new Vector3(41.152f, 38.937f, 0f)));
			this.m_Keyframes.Add(new QuestTypeTutorialIntroFlyOver.CameraKeyFrame(new Vector3(17.27858f, 29.99998f, 25.29004f), new Vector3(50.81f, 180f, -0.132f)));
		}
		bool cameraPathEnabled = this.m_CameraPathEnabled;
		if (cameraPathEnabled)
		{
			Camera camera = CameraController.GetInstance().GetCamera();
			bool flag4 = this.m_KeyFrame < 0;
			if (flag4)
			{
				QuestTypeTutorialIntroFlyOver.CameraKeyFrame cameraKeyFrame = this.m_Keyframes[0];
				this.m_KeyFrame = 0;
				this.m_KeyFrameInterp = 0f;
				camera.transform.rotation = Quaternion.Euler(cameraKeyFrame.m_Rotation);
				camera.transform.position = cameraKeyFrame.m_Position;
			}
			QuestTypeTutorialIntroFlyOver.CameraKeyFrame cameraKeyFrame2 = this.m_Keyframes[this.m_KeyFrame];
			camera.fieldOfView = 55f;
			bool flag5 = false;
			Vector3 vector = camera.transform.position;
			bool flag6 = this.m_KeyFrame < this.m_Keyframes.Count - 1;
			if (flag6)
			{
				QuestTypeTutorialIntroFlyOver.CameraKeyFrame cameraKeyFrame3 = this.m_Keyframes[this.m_KeyFrame + 1];
				// The turn rate grows as the camera leaves the current keyframe: d = min(0.2, dist
				// * 0.3) + 0.01. At 0.5 units d is 0.16, and from about 0.67 units on it stays at
				// 0.21.
				float magnitude = (camera.transform.position - cameraKeyFrame2.m_Position).magnitude;
				float d = Mathf.Min(0.2f, magnitude * 0.3f) + 0.01f;
				camera.transform.rotation = Quaternion.Slerp(camera.transform.rotation, Quaternion.Euler(cameraKeyFrame3.m_Rotation), Time.deltaTime * d);
				vector = cameraKeyFrame3.m_Position;
			}
			else
			{
				// At the last keyframe, the camera turns toward that keyframe's own rotation at a
				// fixed rate of 0.5.
				camera.transform.rotation = Quaternion.Slerp(camera.transform.rotation, Quaternion.Euler(cameraKeyFrame2.m_Rotation), Time.deltaTime * 0.5f);
				vector = cameraKeyFrame2.m_Position;
			}
			Vector3 vector2 = vector - camera.transform.position;
			float num = 0.8f * Time.deltaTime;
			// The target speed is 0.4 * distance, clamped to 3.5..8. For example, 10 units away
			// gives 4, 25 units gives 8, and 2 units gives 3.5. m_CameraSpeed eases toward it, so
			// speed changes smoothly between keyframes.
			float num2 = Mathf.Max(3.5f, Mathf.Min(vector2.magnitude * 0.4f, 8f));
			this.m_CameraSpeed = Mathf.Lerp(this.m_CameraSpeed, num2, Time.deltaTime);
			num2 = this.m_CameraSpeed * Time.deltaTime;
			// If this frame's step would overshoot, snap onto the target and advance to the next
			// keyframe below.
			bool flag7 = vector2.magnitude < num2;
			if (flag7)
			{
				flag5 = true;
				camera.transform.position = vector;
			}
			else
			{
				// Each component of the travel direction moves toward the target direction by at
				// most 0.8 * deltaTime per frame and is then renormalised, so the camera curves
				// onto a new heading instead of turning at once. The stored direction starts as
				// zero, and normalising a zero vector gives zero, so the first frames build up
				// from no heading.
				Vector3 normalized = vector2.normalized;
				Vector3 normalized2 = this.m_CameraMovementDirection.normalized;
				bool flag8 = normalized2.x < normalized.x;
				if (flag8)
				{
					normalized2.x += num;
					bool flag9 = normalized2.x > normalized.x;
					if (flag9)
					{
						normalized2.x = normalized.x;
					}
				}
				else
				{
					bool flag10 = normalized2.x > normalized.x;
					if (flag10)
					{
						normalized2.x -= num;
						bool flag11 = normalized2.x < normalized.x;
						if (flag11)
						{
							normalized2.x = normalized.x;
						}
					}
				}
				bool flag12 = normalized2.y < normalized.y;
				if (flag12)
				{
					normalized2.y += num;
					bool flag13 = normalized2.y > normalized.y;
					if (flag13)
					{
						normalized2.y = normalized.y;
					}
				}
				else
				{
					bool flag14 = normalized2.y > normalized.y;
					if (flag14)
					{
						normalized2.y -= num;
						bool flag15 = normalized2.y < normalized.y;
						if (flag15)
						{
							normalized2.y = normalized.y;
						}
					}
				}
				bool flag16 = normalized2.z < normalized.z;
				if (flag16)
				{
					normalized2.z += num;
					bool flag17 = normalized2.z > normalized.z;
					if (flag17)
					{
						normalized2.z = normalized.z;
					}
				}
				else
				{
					bool flag18 = normalized2.z > normalized.z;
					if (flag18)
					{
						normalized2.z -= num;
						bool flag19 = normalized2.z < normalized.z;
						if (flag19)
						{
							normalized2.z = normalized.z;
						}
					}
				}
				this.m_CameraMovementDirection = normalized2.normalized;
				camera.transform.position += this.m_CameraMovementDirection * num2;
			}
			bool flag20 = flag5;
			if (flag20)
			{
				this.m_KeyFrameInterp = 0f;
				this.m_KeyFrame++;
				// The index clamps at the last keyframe, so the camera then keeps snapping to that
				// final viewpoint. That lets the handover to follow mode in Process fire.
				bool flag21 = this.m_KeyFrame > this.m_Keyframes.Count - 1;
				if (flag21)
				{
					this.m_KeyFrame = this.m_Keyframes.Count - 1;
				}
			}
		}
	}
	public override void DeSerialize(JToken data)
	{
		base.DeSerialize(data);
		// A quest that loads already complete never runs eStartUp, so the loading screen is turned
		// off here instead.
		bool flag = this.IsComplete();
		if (flag)
		{
			QuestManager.Instance().SetShouldShowLoading(false);
		}
	}
	/// <summary>
	/// A viewpoint on the fly-over path; m_Rotation is Euler angles in degrees.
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
