// Stand-in for the Unity engine's on-screen keyboard. There is no keyboard here: the host types for the user with
// the stand-in-only TouchScreenKeyboard.SetHostText (its `text STRING` command), which fills the open keyboard and
// finishes it. The keyboard stays active through the next frame, so the game sees the text, and closes after it.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, NintendoNetworkAccount = 8, Social = 9, Search = 10 }

    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard s_Open;   // the keyboard on screen, if any
        bool m_Active;
        int m_CloseAfterFrame = -1;          // set when the host finished it: still active during that frame

        TouchScreenKeyboard(string text) { this.text = text ?? ""; m_Active = true; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            if (s_Open != null) s_Open.m_Active = false;
            s_Open = new TouchScreenKeyboard(text);
            return s_Open;
        }

        public string text { get; set; }
        public bool done { get; private set; }
        public bool active
        {
            get => m_Active && (m_CloseAfterFrame < 0 || Time.frameCount <= m_CloseAfterFrame);
            set { m_Active = value; if (!value && s_Open == this) s_Open = null; }
        }

        /// <summary>Stand-in only (the host's `text STRING`): the open keyboard gets this text and is done; it stays active
        /// through the next frame and closes after it. With no keyboard open it only logs a warning.</summary>
        public static void SetHostText(string value)
        {
            var k = s_Open;
            if (k == null || !k.active) { Debug.LogWarning("TouchScreenKeyboard: no keyboard is open for the text \"" + value + "\""); return; }
            k.text = value ?? "";
            k.done = true;
            k.m_CloseAfterFrame = Time.frameCount + 1;
            s_Open = null;
        }

        internal static void ResetHost() { s_Open = null; }
    }
}
