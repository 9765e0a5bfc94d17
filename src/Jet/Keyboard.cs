/*
 * Wraps Unity's TouchScreenKeyboard. Open shows a default-type keyboard, without autocorrection or
 * multiline input, seeded with the given text and optionally secure, and the other methods read
 * its state.
 */
using UnityEngine;


namespace Jet
{
	public class Keyboard
	{
		private bool m_Active = false;
		private bool m_AllChars = false;
		private string m_Text = string.Empty;
		
		TouchScreenKeyboard m_TouchScreenKeyboard = null;
		
		public Keyboard()
		{
			m_Active = false;
		}
		
		public void Open(string initializeWithText, bool allChars = false, bool secure = false )
		{
			m_TouchScreenKeyboard = TouchScreenKeyboard.Open( initializeWithText, TouchScreenKeyboardType.Default, false, false, secure );
			m_Active = true;
			m_AllChars = allChars;
			m_Text = initializeWithText;
		}
		
		public string GetInputString()
		{
			// Requires Open to have been called first, because the keyboard reference is read
			// without a null check.
			m_Text = m_TouchScreenKeyboard.text;
			return m_Text;
		}
		
		public bool IsActive()
		{
			// Refreshed from the keyboard on every call rather than kept from Open.
			m_Active = ( m_TouchScreenKeyboard != null && m_TouchScreenKeyboard.active );
			return m_Active;
		}
		
		public void Close()
		{
			if( m_TouchScreenKeyboard != null )
				m_TouchScreenKeyboard.active = false;
		}
		
		public bool IsDone()
		{
			return ( m_TouchScreenKeyboard != null && m_TouchScreenKeyboard.done );
		}
		
		public void Poll()
		{
		}
	}
}
