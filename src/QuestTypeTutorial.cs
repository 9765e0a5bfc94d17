/*
 * Base for tutorial quests, giving them a shared camera focal point, a random spread helper and
 * per-step analytics.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class QuestTypeTutorial : QuestType
{
	protected Vector3 m_FocalPoint = new Vector3(14.5f, 3.74f, 4.5f); 
	
	/// <summary>
	/// Picks a random value within the given fraction either side; 10 with 0.15 gives a value from
	/// 8.5 to 11.5.
	/// </summary>
	protected static float GetFuzzyFloat(float value, float percentage = 0.15f)
	{
		float tempVal = value * percentage;
		
		return Random.Range(value - tempVal, value + tempVal);
	}
	
	protected void SendStepCompleteAnalytic(string stepID)
	{
		// Send usage event
		AnalyticsEvent anal = new AnalyticsEvent("questComplete");
		// Appending the step ID to the quest ID reports each tutorial step under its own ID.
		anal.SetParameter("questID", Data.m_Id + "_" + stepID);
		Jet.Singleton<Analytics>.Instance().RecordEvent(anal);
	}
}
