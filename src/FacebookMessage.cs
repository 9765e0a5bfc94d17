/*
 * Holds one Facebook request message. Parse fills the fields from a JSON object, and DeSerialize
 * fills them from what Serialize saved. Either path ends in InterpretData, which turns the
 * attached FacebookData into flags. ClaimGift and SendGift then act on those flags: one opens a
 * reward popup, the other gifts back to the sender. The flags themselves are not saved; they are
 * rebuilt from the data on each load.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class FacebookMessage
{
	private bool 		m_HasMessageData; 
	private bool 		m_ContainsRandomGift;
	private bool 		m_ContainsGiftRequest;
	
	public string 			m_MsgID		= string.Empty;
	public string 			m_To		= string.Empty;
	public string 			m_From		= string.Empty;
	public string 			m_FromID	= string.Empty;
	public string 			m_Message	= string.Empty;
	public FacebookData 	m_Data;

	public FacebookMessage() {
	}
	
	public FacebookMessage(JObject data) {
		Parse(data);
	}
	
	/// <summary>
	/// Every key is optional. A missing id, message, from, to or data leaves that field at its
	/// empty default or at its earlier value.
	/// </summary>
	public void Parse(JObject data) {

		JToken msgID = data["id"];
		if(msgID != null) {
			m_MsgID = msgID.ToString();
		}
		
		JToken message = data["message"];
		if(message != null) {
			m_Message = message.ToString();
		}
		
		JToken from = data["from"];
		if(from != null) {
			JToken fromName = from["name"];
			if(fromName != null) {
				m_From = fromName.ToString();
			}
			JToken fromID = from["id"];
			if(fromID != null) {
				m_FromID = fromID.ToString();
			}
		}
		
		JToken to = data["to"];
		if(to != null) {
			JToken toName = to["name"];
			if(toName != null) {
				m_To = toName.ToString();
			}
		}
		
		JToken messageData = data["data"];
		if(messageData != null) {
			// The data token is passed to FacebookData as JSON text rather than as a token.
			m_Data = new FacebookData(messageData.ToString());
			InterpretData();
		}
	}
	
	public bool HasMessageData() {
		return m_HasMessageData;
	}
	
	public bool ContainsRandomGift() {
		return m_ContainsRandomGift;
	}
	
	public bool ContainsGiftRequest() {
		return m_ContainsGiftRequest; 
	}
	
	/// <summary>
	/// The store check comes first, so a full store blocks even a random gift: a popup is queued
	/// and the method returns false. A message without a random gift also returns false.
	/// </summary>
	public bool ClaimGift() {
		if(Economy.Instance().GetStoreUsed() >= Economy.Instance().GetStoreCapacity()) {
			MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();
			data.m_Message = "StoreFull";
			data.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
			MenuLayerGenericPopup.QueuePopup(data);
			return false;
		}

		if(ContainsRandomGift()) { //a random reward gift
			ScavengeRewardData data = ScavengeDatabase.Instance().GetRandomRewardForLevel(Economy.Instance().XpLevelTruncated);
			MenuLayerScavengePopup.SetData(data, null);
			MenuRoot.Instance().QueuePopup("MenuLayerScavengePopup");
			return true;
		}
		
		return false;
	}
	
	public bool SendGift() {
		if(ContainsGiftRequest()) {
			// The gift goes to the sender's ID, not the name, so m_FromID must already be filled.
			FacebookManager.Instance().Gift(m_FromID);
			return true;
		} 
		return false; 
	}
	
	/// <summary>
	/// Keys pass through SaveGameFormat.GetOptimisedID under msgDetails. DeSerialize reads the same
	/// mapped keys, so the two methods must change together.
	/// </summary>
	public void Serialize(ref JObject data) {
		JObject msgData = new JObject();
		msgData[SaveGameFormat.GetOptimisedID("msgId")] = m_MsgID;
		msgData[SaveGameFormat.GetOptimisedID("from")] = m_From;
		msgData[SaveGameFormat.GetOptimisedID("fromID")] = m_FromID;
		msgData[SaveGameFormat.GetOptimisedID("msg")] = m_Message;
		msgData[SaveGameFormat.GetOptimisedID("to")] = m_To;
		if(m_Data != null) {
			JObject fbData = new JObject();
			m_Data.Serialize(ref fbData);
			msgData[SaveGameFormat.GetOptimisedID("msgData")] = fbData;
		}
		data[SaveGameFormat.GetOptimisedID("msgDetails")] = msgData;
	}
	public void DeSerialize(JToken data) {
		JToken msgData = data[SaveGameFormat.GetOptimisedID("msgDetails")];
		if(msgData != null) {
			JToken t = msgData[SaveGameFormat.GetOptimisedID("msgId")]; 
			if(t != null)
				m_MsgID = t.ToString();
			t = msgData[SaveGameFormat.GetOptimisedID("from")];
			if(t != null)
				m_From = t.ToString();
			t = msgData[SaveGameFormat.GetOptimisedID("fromID")];
			if(t != null)
				m_FromID = t.ToString();
			t = msgData[SaveGameFormat.GetOptimisedID("to")];
			if(t != null)
				m_To = t.ToString();
			t = msgData[SaveGameFormat.GetOptimisedID("msg")];
			if(t != null)
				m_Message = t.ToString();
			t = msgData[SaveGameFormat.GetOptimisedID("msgData")];
			if(t != null) {
				m_Data = new FacebookData();
				m_Data.DeSerialize(t);
				InterpretData();
			}
		}
	}

	private void InterpretData() {
		if(m_Data == null)
			return;
		m_HasMessageData = true;
		// bool.Parse accepts only true or false text, in any case, and throws FormatException
		// otherwise. The request flag needs only the key to exist, whatever its value.
		if(m_Data.ContainsKey("randomGift")) {
			m_ContainsRandomGift = bool.Parse(m_Data["randomGift"]);
		}
		if(m_Data.ContainsKey("request")) {
			m_ContainsGiftRequest = true;
		}
	}
}
