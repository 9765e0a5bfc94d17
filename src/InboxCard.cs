/*
 * Binds one inbox message to a card's SVG parts. SetMenuData looks up the icon, title, body and
 * claim elements by name under the given root, and it must run before SetMessageData, which fills
 * those elements from the message.
 */
using UnityEngine;
using Jet.SVG;

class InboxCard
{
    SVGEntity m_Root;
    SVGImage m_Icon;
    SVGText m_Title;
    SVGText m_Body;
    SVGEntity m_ClaimButton;
    SVGText m_ClaimText;

    FacebookMessage m_FBMessage;

    public InboxCard()
    {

    }

    public void SetMenuData(SVGEntity root)
    {
        m_Root = root;
        m_Icon = root.Find<SVGImage>("Message_Icon");
        m_Title = root.Find<SVGText>("Message_Title");
        m_Body = root.Find<SVGText>("Message_Body");
        m_ClaimButton = root.Find<SVGEntity>("Claim_Null");
        m_ClaimText = root.Find<SVGText>("Claim");
    }

    public void SetMessageData(FacebookMessage message)
    {
        m_FBMessage = message;

        m_Body.SetTextTag(m_FBMessage.m_Message);

        m_ClaimButton.SetVisible(true);
        // A message with a random gift shows "Claim" and a "Gift" title, and any other message
        // shows "Send" and "Request".
        m_ClaimText.SetTextTag(!m_FBMessage.ContainsRandomGift() ? "Send" : "Claim");

        string titleTag = !m_FBMessage.ContainsRandomGift() ? "Request" : "Gift";
        titleTag = DictionaryManager.Instance().GetDictionary().GetPhrase(titleTag);
        // The localized phrase is used as a format string, so the sender fills its {0}
        // placeholder.
        m_Title.SetText(string.Format(titleTag, m_FBMessage.m_From));

        m_Icon.SetTexture("HUD_Icon_Message.png");
    }
}
