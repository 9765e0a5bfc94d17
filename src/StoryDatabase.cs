/*
 * Loads story messages keyed by player level from the cloud Quests.Story table and plays them when
 * the level-up screen closes. The constructor subscribes to the "lvlClose" event. OnLevelUpClosed
 * then picks the story for the current truncated XP level and starts a small state machine. Update
 * must be called regularly to drive that machine. It waits until the letterbox is shown, queues
 * the messages and focuses the camera on an optional building, then waits for the message queue to
 * empty before releasing the camera and letterbox.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoryDatabase : CSVDatabase
{
	private static StoryDatabase s_Instance;
	
	private Dictionary<int, StoryMessageData> m_MessageData = new Dictionary<int, StoryMessageData>();
	
	
	StoryMessageData m_CurrentStory = null;
	
	enum State
	{
		eIdle,
		eWaitingForLetterBox,
		eWaitingForMessages
	}
	
	State m_State = State.eIdle;
	
	StoryDatabase()
	{
		// The listener exists from the first Instance call, even before LoadDatabase. A level with
		// no loaded story is simply ignored.
		EventManager.Instance().RegisterForEvent(OnLevelUpClosed, "lvlClose");
	}

	public static StoryDatabase Instance ()
	{
		if (s_Instance == null) {
			s_Instance = new StoryDatabase();
		}
		return s_Instance;
	}


	public void LoadDatabase ()
	{
		string data = CloudDatabaseManager.Instance ().GetDatabase ("Quests.Story");
		
		LoadFromData (data, false, false);
		
		UnloadCSVData();
	}
	
	protected override void ParseRow (CSVRow entry)
	{
		StoryMessageData data = new StoryMessageData(entry);
		
		// Dictionary.Add throws on a repeated level, so each level holds exactly one story.
		m_MessageData.Add(data.m_Level, data);
	}
	
	private void OnLevelUpClosed(object o)
	{
		int level = Economy.Instance().XpLevelTruncated;
		
		if(HasStoryForLevel(level))
		{
			m_CurrentStory = GetStoryForLevel(level);
			
			MenuLayer2DSpotlight.GetInstance().SetLayerBehindMessages();
			
			m_State = State.eWaitingForLetterBox;
		}
	}
	
	public void Update()
	{
		switch(m_State)
		{
			case State.eIdle:
			break;
			
			case State.eWaitingForLetterBox:
			{
				// While SetLetterBox(true) returns false the state stays the same, and the next
				// Update tries again.
				if(!MenuLayer2DSpotlight.GetInstance().SetLetterBox(true))
				{
					return;
				}
				
				//queue the messages
				for(int i = 0; i < m_CurrentStory.m_Messages.Count; ++i)
				{
					MenuLayerMessage.ParseAndQueueMessage(m_CurrentStory.m_Messages[i]);
				}
				
				//Move the camera
				if(!string.IsNullOrEmpty(m_CurrentStory.m_BuildingFocus))
				{
					Building build = GameWorld.GetInstance().FindBuildingByID(m_CurrentStory.m_BuildingFocus);
					if(build!= null)
					{
						CameraController.GetInstance().SetFocusOnLocation(true, build.transform.position, false);
					}
				}
				
				m_State = State.eWaitingForMessages;
			}
			break;
			
			case State.eWaitingForMessages:
			{
				int queuedMessages = MenuLayerMessage.GetMessageQueueCount();
								
				if(queuedMessages < 1)
				{
					CameraController.GetInstance().SetFocusOnLocation(false);
					MenuLayer2DSpotlight.GetInstance().SetLetterBox(false);
					
					m_State = State.eIdle;
				}
			}
			break;
		}
	}
	
	

	
	public bool HasStoryForLevel(int level)
	{ 
		return m_MessageData.ContainsKey(level);
	}
	
	public StoryMessageData GetStoryForLevel(int level)
	{ 
		if(HasStoryForLevel(level))
		{
			return m_MessageData[level];
		}
		
		return null;
	}
	
}
