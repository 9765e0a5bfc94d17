/*
 * Builds a tree-shaped developer menu from flat entries keyed by slash-separated paths, and drives
 * it from raw mouse-button taps. While the menu is closed, Update counts quick taps in the
 * top-left corner. Once it is open, each tap is mapped to a row index using the same row height
 * that RenderOnGUI draws with, so the two must stay in step. GetRows is rebuilt on every tap and
 * every GUI pass from m_Entries and m_CurrentPath, which is the only navigation state.
 * m_BlockInput holds only for the frame of a handled tap, because Update clears it first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jet
{
	/// <summary>
	/// The developers' menu: items grouped in folders by path ("WEATHER/SEASON"). Three quick taps
	/// in the top-left corner open it once secret taps are allowed; a tap on a row then enters a
	/// folder or runs an item, and the last rows go back up and close the menu.
	/// </summary>
	public class DebugMenu : Singleton<DebugMenu>
	{
		public class DebugMenuEntry
		{
			public string Path = string.Empty;
			public string Title = string.Empty;
			public bool IsHidden = false;
			public Action<object> Callback;
			public object Parameter;
		}

		private const int c_SecretTapsNeeded = 3;
		private const float c_SecretTapWindow = 1.5f;
		private const float c_SecretTapCorner = 100f;

		private List<DebugMenuEntry> m_Entries = new List<DebugMenuEntry>();
		private string m_CurrentPath = string.Empty;
		private bool m_Open = false;
		private bool m_AllowSecretTaps = false;
		private bool m_BlockInput = false;
		private int m_SecretTaps = 0;
		private float m_LastSecretTapTime = 0f;

		private DebugMenu()
		{
		}

		public DebugMenuEntry AddDebugMenuItem(string path, string title, Action callback)
		{
			// Wraps the parameterless callback so every entry is run the same way; the parameter
			// is ignored.
			return AddDebugMenuItem(path, title, delegate { callback(); }, null);
		}

		public DebugMenuEntry AddDebugMenuItem(string path, string title, Action<object> callback, object parameter)
		{
			DebugMenuEntry entry = new DebugMenuEntry();
			entry.Path = path;
			entry.Title = title;
			entry.Callback = callback;
			entry.Parameter = parameter;
			m_Entries.Add(entry);
			return entry;
		}

		public void AllowSecretTaps(bool allow)
		{
			m_AllowSecretTaps = allow;
		}

		public bool IsOpen()
		{
			return m_Open;
		}

		public void Close()
		{
			m_Open = false;
			m_CurrentPath = string.Empty;
		}

		public bool ShouldBlockInput()
		{
			return m_BlockInput;
		}

		public float GetOverlayFontSize()
		{
			// Scales with screen height, never below 12: on an 800-pixel screen the font is 20 and
			// a row is 40 pixels.
			return Mathf.Max(12f, Screen.height / 40f);
		}

		private float GetRowHeight()
		{
			return GetOverlayFontSize() * 2f;
		}

		/// <summary>
		/// The rows shown at the current path: its sub-folders, then its visible items, then
		/// "BACK" and "CLOSE".
		/// </summary>
		private List<string> GetRows(out List<DebugMenuEntry> items)
		{
			List<string> rows = new List<string>();
			items = new List<DebugMenuEntry>();
			// The trailing slash keeps a sibling such as "WEATHERX" from being taken as inside
			// "WEATHER".
			string prefix = m_CurrentPath.Length > 0 ? m_CurrentPath + "/" : string.Empty;
			foreach (DebugMenuEntry entry in m_Entries)
			{
				if (entry.IsHidden)
				{
					continue;
				}
				if (entry.Path == m_CurrentPath)
				{
					items.Add(entry);
				}
				else if (entry.Path.StartsWith(prefix) && (prefix.Length > 0 || entry.Path.Length > 0))
				{
					// Only the next path segment becomes a row: at "WEATHER", an entry at
					// "WEATHER/SEASON/A" shows the folder "SEASON", listed once however many
					// entries share it.
					string folder = entry.Path.Substring(prefix.Length).Split('/')[0];
					if (!rows.Contains(folder))
					{
						rows.Add(folder);
					}
				}
			}
			foreach (DebugMenuEntry item in items)
			{
				rows.Add(item.Title);
			}
			rows.Add("BACK");
			rows.Add("CLOSE");
			return rows;
		}

		public void Update()
		{
			m_BlockInput = false;
			if (!Input.GetMouseButtonDown(0))
			{
				return;
			}
			// Rows run down from the top of the screen; input has its origin at the bottom left.
			Vector3 tap = Input.mousePosition;
			float fromTop = Screen.height - tap.y;
			if (!m_Open)
			{
				// A tap outside the 100-pixel corner, or any tap while secret taps are off,
				// restarts the count.
				if (!m_AllowSecretTaps || tap.x > c_SecretTapCorner || fromTop > c_SecretTapCorner)
				{
					m_SecretTaps = 0;
					return;
				}
				// Each tap must follow the previous one within 1.5 s of real time, unaffected by
				// time scale, or counting starts again at 1.
				m_SecretTaps = (Time.realtimeSinceStartup - m_LastSecretTapTime <= c_SecretTapWindow) ? m_SecretTaps + 1 : 1;
				m_LastSecretTapTime = Time.realtimeSinceStartup;
				if (m_SecretTaps >= c_SecretTapsNeeded)
				{
					m_SecretTaps = 0;
					m_Open = true;
					m_BlockInput = true;
				}
				return;
			}
			m_BlockInput = true;
			List<DebugMenuEntry> items;
			List<string> rows = GetRows(out items);
			// With 40-pixel rows, a tap 130 pixels from the top hits row 3; a tap below the last
			// row does nothing but still blocks input.
			int row = (int)(fromTop / GetRowHeight());
			if (row < 0 || row >= rows.Count)
			{
				return;
			}
			// Rows are folders, then items, then BACK and CLOSE, so the folder count falls out of
			// the totals.
			int folders = rows.Count - items.Count - 2;
			if (row < folders)
			{
				m_CurrentPath = (m_CurrentPath.Length > 0 ? m_CurrentPath + "/" : string.Empty) + rows[row];
			}
			else if (row < folders + items.Count)
			{
				DebugMenuEntry entry = items[row - folders];
				Debug.Log("DebugMenu: " + entry.Path + "/" + entry.Title);
				entry.Callback(entry.Parameter);
			}
			else if (rows[row] == "BACK")
			{
				int slash = m_CurrentPath.LastIndexOf('/');
				// "WEATHER/SEASON" goes back to "WEATHER"; a path with no slash goes back to the
				// root.
				m_CurrentPath = slash > 0 ? m_CurrentPath.Substring(0, slash) : string.Empty;
			}
			else
			{
				Close();
			}
		}

		public void RenderOnGUI()
		{
			if (!m_Open)
			{
				return;
			}
			List<DebugMenuEntry> items;
			List<string> rows = GetRows(out items);
			GUI.skin.label.fontSize = (int)GetOverlayFontSize();
			for (int i = 0; i < rows.Count; i++)
			{
				GUI.Label(new Rect(0f, i * GetRowHeight(), Screen.width, GetRowHeight()), rows[i]);
			}
		}
	}
}
