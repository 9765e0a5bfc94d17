/*
 * Tracks a gather quest against the shared economy stockpile. Process sets the state to Complete
 * while the stockpile holds the target quantity of the resource, and back to Active while it does
 * not. Claim records analytics and removes the resources only when the base claim succeeds, and
 * Cancel records a dismissal.
 */
using UnityEngine;

public class QuestTypeGather : QuestType
{
	protected string m_TargetResource = string.Empty;
	protected int m_TargetQuantity;
	
	public QuestTypeGather()
	{
	}
	
	public override void Process()
	{
		base.Process();
		
		// Complete is checked as well, so a quest falls back to Active if the stockpile drops
		// below the target before it is claimed.
		if( (m_State == QuestState.Active) ||
            (m_State == QuestState.Complete) )
		{
			int amountInStockpile = Jet.Singleton<Economy>.Instance().GetResourceAmount(m_TargetResource);
			
			if( amountInStockpile >= m_TargetQuantity )
                m_State = QuestState.Complete;
            else
                m_State = QuestState.Active;
		}
	}
	
	public override void Init(QuestData data, int createdAtLevel )
	{
		base.Init(data, createdAtLevel);
		m_TargetResource = data.m_ItemNeeded;
		m_TargetQuantity = data.CalculateQuantityNeeded(m_CreatedAtLevel);
	}

	/// <summary>
	/// Returns the base result; the analytics event and the resource deduction happen only on a
	/// successful base claim.
	/// </summary>
	public override bool Claim ()
	{
		if( base.Claim() )
		{
			AnalyticsEvent anal = new AnalyticsEvent("missionCompleted");
			anal.SetParameter("questItemName", m_TargetResource);
			anal.SetParameter("questItemAmount", m_TargetQuantity);
			anal.SetParameter("xpReward", Data.CalculateRewardXp( CreatedAtLevel ));
			anal.SetParameter("grindReward", Data.CalculateRewardCoins( CreatedAtLevel ));
			anal.SetParameter("premiumReward", Data.CalculateRewardPremium( CreatedAtLevel ));			
			Jet.Singleton<Analytics>.Instance().RecordEvent(anal);
		
			Economy economy = Jet.Singleton<Economy>.Instance();
			// The quantity is passed negated so it is subtracted; the last argument is true only
			// when a camp fire instance exists.
			economy.ModifyResourceAmount(m_TargetResource, -m_TargetQuantity, ((CampFire.GetInstance() != null) ? true : false));
			
			return true;
		}
		
		return false;
	}
	
	public override void Cancel()
	{
		base.Cancel();
		
		AnalyticsEvent anal = new AnalyticsEvent("missionDismissed");
		anal.SetParameter("questItemName", m_TargetResource);
		anal.SetParameter("questItemAmount", m_TargetQuantity);
		anal.SetParameter("xpReward", Data.CalculateRewardXp( CreatedAtLevel ));
		anal.SetParameter("grindReward", Data.CalculateRewardCoins( CreatedAtLevel ));
		anal.SetParameter("premiumReward", Data.CalculateRewardPremium( CreatedAtLevel ));			
		Jet.Singleton<Analytics>.Instance().RecordEvent(anal);
	}
	
	public int GetQuantityRemaining()
	{
		int amountInStockpile = Jet.Singleton<Economy>.Instance().GetResourceAmount(m_TargetResource);
		// Example: a target of 50 with 20 in stock leaves 30; with 70 in stock the result of -20
		// is clamped to 0.
		int quantityLeft = m_TargetQuantity - amountInStockpile;
		if (quantityLeft < 0)
			quantityLeft = 0;
		return quantityLeft;
	}
}
