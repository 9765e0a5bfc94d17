/*
 * Tracks one quest's lifecycle. Init sets an expiry time from the quest data's timer. Process
 * moves an Active quest to Expired once game time reaches that expiry, and raises a "qstComp"
 * event the first time it sees the Complete state. Claim pays the rewards for a Complete quest and
 * moves it to Claimed. Serialize and DeSerialize store and restore the state, expiry and creation
 * level under short keys and state codes.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class QuestType
{
	/// <summary>
	/// The declared order matters: Cancel tests for states below Claimed and IsComplete tests for
	/// states at or above Complete, so a Claimed quest also counts as complete. InProgress is only
	/// another name for Active.
	/// </summary>
	public enum QuestState
	{
		Active = 0,
		Expired,
		Canceled,
		Complete,
		Claimed,
		InProgress = Active
	};

	protected QuestData 	m_Data;
	protected QuestState 	m_State;
	/// <summary>
	/// Starts as Active, so Process raises "qstComp" only after the state changes. A quest loaded
	/// as Complete raises it on its first Process call.
	/// </summary>
	private	  QuestState	m_PrevState;
	
	protected int 			m_ExpiresAt = -1; // Unix ts GameTime, -1 denotes no expire.
	protected int			m_CreatedAtLevel = 1;
	
	public	  QuestData		Data 		{ get { return m_Data; } }
	public	  int			ExpiresAt 	{ get { return m_ExpiresAt; } }
	public	  int			CreatedAtLevel { get { return m_CreatedAtLevel; }	}
	
	public virtual void OnLevelUP()
	{
		if(m_Data.m_TimerInSecs > 0)
		{
			// For example, an expiry of 1000 becomes 940, so each level-up shortens the time left
			// by a minute.
			m_ExpiresAt -= 60; // Treat quest as if started 60 sec ago.
		}
	}
	public virtual void Init(QuestData data, int createdAtLevel)
	{
		m_Data = data; 
		m_CreatedAtLevel = createdAtLevel;
		
		if(m_Data.m_TimerInSecs > 0)
		{
			// Start the expire countdown
			m_ExpiresAt = PlayerProfile.Instance().GetGameTime() + m_Data.m_TimerInSecs;
		}
		
		// Refresh messages in HUD if a new quest with a character comes along
		if(!string.IsNullOrEmpty(m_Data.m_Chatter) && string.IsNullOrEmpty(QuestManager.Instance().GetQuestChatterTag()))
		{
			MenuLayerHUDProgressIndicators.ForceCharacterMessageRefresh();
		}
	}
	
	public virtual void Release()
	{
	}
	
	public virtual void Process()
	{
		// The positive-expiry test means an untimed quest, left at -1, never becomes Expired.
		if(m_State == QuestState.Active && m_ExpiresAt > 0 && PlayerProfile.Instance().GetGameTime() >= m_ExpiresAt)
			m_State = QuestState.Expired;
		
		if(m_PrevState != m_State)
		{
			m_PrevState = m_State;
			
			if(m_State == QuestState.Complete)
			{
				EventManager.Instance().TriggerEvent("qstComp", null);
			}
		}
	}

	public virtual void Cancel()
	{
		// Every state except Claimed becomes Canceled, including Expired and Complete.
		if(m_State < QuestState.Claimed)
		{
			m_State = QuestState.Canceled;
		}
	}
	
	public virtual bool Claim()
	{
		if(m_State == QuestState.Complete)
		{
			// Rewards are granted before the state changes and before the "qstClaim" event is
			// raised.
			Jet.Singleton<Economy>.Instance().GiveQuestRewards(this);
			m_State = QuestState.Claimed;
			
			EventManager.Instance().TriggerEvent("qstClaim", null);
			
			return true;
		}
		
		return false;
	}
	public virtual QuestState GetState()
	{
		return m_State;
	}
	public virtual bool IsComplete()
	{
		return m_State >= QuestState.Complete;
	}
	
	public virtual bool WasCanceled()
	{
		return m_State == QuestState.Canceled;
	}
	public virtual bool HasExpired()
	{
		return m_State == QuestState.Expired;
	}
	public virtual string GetIcon()
	{
		return Jet.Singleton<Economy>.Instance().GetResourceIconPath(m_Data.m_ItemNeeded);
	}
	
	public virtual Texture2D GetIconTexure()
	{
		return Jet.Singleton<Economy>.Instance().GetResourceIcon(m_Data.m_ItemNeeded);
	}
	
	public virtual string GetIconPath()
	{
		return string.Empty;
	}
	
	// Process() needs to be called, to really know if a quest has expired or not by state.
	public int 				GetTimeRemaining()
	{
		return m_ExpiresAt - PlayerProfile.Instance().GetGameTime();
	}
	
	public virtual void Serialize(ref JObject data)
	{
		data[SaveGameFormat.GetOptimisedID("State")] = StateToString(m_State);
		data[SaveGameFormat.GetOptimisedID("Expire")] = m_ExpiresAt;
		data[SaveGameFormat.GetOptimisedID("cLvl")] = m_CreatedAtLevel;
	}
	public virtual void DeSerialize(JToken data)
	{	
		JToken state;
		// Any key missing from the data leaves the matching field at its current value.
		if ((state = SaveGameFormat.GetProperty(data, "State")) != null)
			m_State = StringToState(state.ToString());
		
		JToken expire;
		if ((expire = SaveGameFormat.GetProperty(data, "Expire")) != null)
			m_ExpiresAt = (int)expire;
		
		JToken createdAtLevel;
		if ((createdAtLevel = SaveGameFormat.GetProperty(data, "cLvl")) != null)
			m_CreatedAtLevel = (int)createdAtLevel;
	}
		
	
	public static string StateToString(QuestState state)
	{
		switch(state)
		{
			case QuestType.QuestState.Active:
				return "A";
			case QuestType.QuestState.Expired:
				return "X";
			case QuestType.QuestState.Canceled:
				return "Ca";
			
			case QuestType.QuestState.Complete:
				return "Co";
			case QuestType.QuestState.Claimed:
				return "Cl";
		}
		
		// Reached only for values outside the five named states, such as an int cast to
		// QuestState.
		Jet.Debug.LogError("QuestState not serialized correctly " + state);
		
		return "I"; // Invalid
	}

	public static QuestState StringToState(string str)
	{
		switch(str)
		{
			case "A":
				return QuestType.QuestState.Active;
			case "X":
				return QuestType.QuestState.Expired;
			case "Ca":
				return QuestType.QuestState.Canceled;
			case "Co":
				return QuestType.QuestState.Complete;
			case "Cl":
				return QuestType.QuestState.Claimed;
			case "I":
				Jet.Debug.LogWarning("QuestState not deserialized correctly. Assuming Active");
				return QuestType.QuestState.Active;
		}
		// Any other code falls back to Active without logging.
		return QuestType.QuestState.Active;
	}
}
