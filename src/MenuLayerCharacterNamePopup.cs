/*
 * A popup for renaming a person and cycling their character look. ShowPopup stores the person in a
 * static field before asking the menu root to show the layer, so EnterPage can read the name and
 * character ID from it; ExitPage clears it. Each Process tick copies the on-screen keyboard's text
 * into the label, capped at twelve characters. Once the keyboard closes, the entry is checked and
 * falls back to the stored name if it is empty or only spaces. Menu events then confirm the name,
 * cancel and restore the character ID saved on entry, or open the keyboard.
 */
using UnityEngine;
using  Jet.Menus;
using  Jet.SVG;

public class MenuLayerCharacterNamePopup : MenuLayerMessageBox
{
    public MenuLayerCharacterNamePopup()
    {
    }

    SVGText m_Text;
    /// <summary>
    /// Static so ShowPopup can set it before the layer exists on screen; EnterPage, Process and
    /// ChangeCharacterVisuals read it, and ExitPage resets it to null.
    /// </summary>
    static PeopleManager.Person s_PersonToEdit;

    SVGEntity m_ConfirmButton;

    SVGImage m_Render;

    /// <summary>
    /// Label text, and the value written to the person on confirm; while typing it holds the
    /// keyboard's live input.
    /// </summary>
    string m_TextContent = "---";
    /// <summary>
    /// False from OpenKeyboard until Process has checked the entry after the keyboard closes.
    /// </summary>
    bool m_ValidatedName = true;
    readonly int MAX_NAME_LENGTH = 12;
    /// <summary>
    /// Character asset ID captured on entry, so a cancel can undo any looks chosen with Space.
    /// </summary>
    string m_CharacterIDOnEntry = string.Empty;

    /// <summary>
    /// The person must be set before the layer is shown, because EnterPage reads it.
    /// </summary>
    public static void ShowPopup(PeopleManager.Person toEdit)
    {
        s_PersonToEdit = toEdit;

        MenuRoot.Instance().ShowPopup("MenuLayerCharacterNamePopup");
    }

    public override bool Instance()
    {
        bool res = base.Instance();

        m_Text = GetSVGResource().FindText("Var:Text");
        m_ConfirmButton = GetSVGResource().Find("ConfirmButton");
        m_Render = GetSVGResource().FindImage("CharacterRender");
        return res;
    }

    public override void EnterPage()
    {
        if (s_PersonToEdit != null)
        {
            // Copied only when a person is set; otherwise the label keeps its previous text,
            // initially "---".
            m_TextContent = s_PersonToEdit.Name;
        }

        // Reset here so a check left pending from an earlier showing does not fire on the first
        // tick.
        m_ValidatedName = true;
        m_Text.SetText(m_TextContent);

        m_Render.SetTextureFromPath("SVG/PNG/CharacterRenders/" + s_PersonToEdit.CharacterAssetID);
        m_CharacterIDOnEntry = s_PersonToEdit.CharacterAssetID;

        base.EnterPage();
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        // If the base refuses to exit, the person and keyboard are left as they are.
        if (!base.ExitPage(action))
        {
            return false;
        }

        s_PersonToEdit = null;

        // Closes a keyboard still open so its input does not carry over past this popup.
        if (MenuRoot.Instance().GetKeyboard().IsActive())
        {
            MenuRoot.Instance().GetKeyboard().Close();
        }

        return true;
    }

    public override bool Animate()
    {
        bool res = base.Animate();

        return res;
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
            return;

        if (Input.GetKeyDown(KeyCode.Space))
        {
            ChangeCharacterVisuals();
        }

        if (MenuRoot.Instance().GetKeyboard() != null)
        {
            if (MenuRoot.Instance().GetKeyboard().IsActive())
            {
                // Read again every frame while typing, so the label follows the keyboard live.
                m_TextContent = MenuRoot.Instance().GetKeyboard().GetInputString();

                // An empty entry shows a single space in the label, while m_TextContent stays
                // empty so the check below rejects it.
                if (m_TextContent.Length == 0)
                {
                    //empty
                    m_Text.SetText(" ");
                }
                else
                {
                    // The keyboard keeps the full text, so the cut is reapplied each frame; a
                    // 15-character entry shows its first 12.
                    if (m_TextContent.Length > MAX_NAME_LENGTH)
                    {
                        m_TextContent = m_TextContent.Substring(0, MAX_NAME_LENGTH);
                    }

                    m_Text.SetText(m_TextContent);
                }
            }

            // Runs once per keyboard session, on the first tick after the keyboard closes.
            if (!MenuRoot.Instance().GetKeyboard().IsActive() && !m_ValidatedName)
            {
                // validate entry
                bool isValid = (m_TextContent.Length != 0);

                if (isValid)
                {
                    // check whether we have entered whitespace
                    bool isWhiteSpace = true;
                    // Only the plain space character counts: "   " fails, " a" passes.
                    for (int i = 0; i < m_TextContent.Length; i++)
                    {
                        if (m_TextContent[i] != ' ')
                        {
                            isWhiteSpace = false;
                            break;
                        }
                    }

                    isValid &= !isWhiteSpace;
                }

                if (!isValid)
                {
                    // Rejected input reverts to the person's current name, which SetName has not
                    // yet changed.
                    m_TextContent = s_PersonToEdit.Name;
                    m_Text.SetText(m_TextContent);
                }

                m_ValidatedName = true;
            }

            // Dimmed while the keyboard is active, matching the SetName case, which ignores
            // confirms then.
            m_ConfirmButton.SetOpacity(MenuRoot.Instance().GetKeyboard().IsActive() ? 0.25f : 1.0f);
        }

        CameraController.GetInstance().SetMenusHasTouch();

        int menuAction = MenuRoot.Instance().GetMenuVars().MenuEvent;
        if (menuAction != (int)eMenuAction.eAction_None)
        {
            switch (menuAction)
            {
                // Cancel puts back the entry character ID on both the person data and any live AI
                // character.
                case 10000://Exit
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
                    Dismiss();

                    // if we are cancelling, revert the character to the one on entry
                    s_PersonToEdit.CharacterAssetID = m_CharacterIDOnEntry;

                    if (null != s_PersonToEdit.m_AICharacter)
                    {
                        s_PersonToEdit.m_AICharacter.SetCharacterAsset(m_CharacterIDOnEntry);
                    }
                    break;
                case 10001: //SetName
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
                    // While the keyboard is open the event is still cleared, so the press must be
                    // repeated after closing.
                    if (!MenuRoot.Instance().GetKeyboard().IsActive())
                    {
                        if (s_PersonToEdit != null)
                        {
                            // The rename analytics event fires only when the text differs from the
                            // current name.
                            if (s_PersonToEdit.Name != m_TextContent)
                            {
                                AnalyticsEvent ae = new AnalyticsEvent("renamePerson");
                                Analytics.Instance().RecordEvent(ae);
                            }

                            s_PersonToEdit.Name = m_TextContent;
                        }

                        EventManager.Instance().TriggerEvent("MenuOptionPeopleStatusRowRefresh", null);
                        Dismiss();
                    }
                    break;
                case 10002: //OpenKeyboard
                    if (!MenuRoot.Instance().GetKeyboard().IsActive())
                    {
                        OpenKeyboard();
                    }
                    MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
                    break;
            }
        }
    }

    public void ChangeCharacterVisuals()
    {
        if (s_PersonToEdit != null)
        {
            // The data and any spawned AI character get the same ID, and the render reloads from
            // the same path pattern EnterPage uses.
            string nextChar = CharacterDatabase.Instance().GetNextCharacterID();
            s_PersonToEdit.CharacterAssetID = nextChar;

            if (null != s_PersonToEdit.m_AICharacter)
            {
                s_PersonToEdit.m_AICharacter.SetCharacterAsset(nextChar);
            }

            m_Render.SetTextureFromPath("SVG/PNG/CharacterRenders/" + s_PersonToEdit.CharacterAssetID);
        }


    }

    public void OpenKeyboard()
    {
        // Seeds the keyboard with the current text; clearing m_ValidatedName arms the check
        // Process runs when it closes.
        MenuRoot.Instance().GetKeyboard().Open(m_TextContent, false);
        m_ValidatedName = false;
    }


    public void Dismiss()
    {
        // Clearing MenuEvent here keeps the event from being handled again after removal.
        MenuRoot.Instance().RemovePopup("MenuLayerCharacterNamePopup");
        MenuRoot.Instance().GetMenuVars().MenuEvent = (int)eMenuAction.eAction_None;
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }

}
