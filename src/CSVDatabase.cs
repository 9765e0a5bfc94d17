/*
 * Loads comma-separated text into rows keyed by the first column's text, where each row maps
 * header names to cells that keep the raw string and, when it parses, a float. LoadFromPath reads
 * a text resource and hands it to LoadFromData. LoadFromData clears old rows, builds each row,
 * stores it through InsertRow with a running index, then walks every stored row through the
 * ParseRow hook for subclasses. GetFirst/GetNext and that walk share one enumerator field, so the
 * two walks must not be interleaved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CSVDatabase
{
	public class CSVRow
	{
		/// <summary>
		/// Keyed by header name; AddValue removes before adding, so a later value for the same name
		/// replaces the earlier one.
		/// </summary>
		private Dictionary<string, CSVValue> m_Columns = new Dictionary<string, CSVValue>();

		public void AddValue(string id, CSVValue value)
		{
			if (m_Columns.ContainsKey(id))
			{
				m_Columns.Remove(id);
			}
			m_Columns.Add(id, value);
		}

		public CSVValue GetValue(string id)
		{
			if (m_Columns.ContainsKey(id))
			{
				return m_Columns[id];
			}
			return null;
		}

		public float GetNumber(string id, float defaultValue = 0f)
		{
			CSVValue value = GetValue(id);
			if (value != null && value.m_NumberValueValid)
			{
				return value.m_NumberValue;
			}
			return defaultValue;
		}

		/// <summary>
		/// Truncates toward zero through the int cast, so a cell of 2.9 gives 2 and -2.9 gives -2;
		/// a missing or non-numeric cell gives the default.
		/// </summary>
		public int GetInteger(string id, int defaultValue = 0)
		{
			return (int)GetNumber(id, (float)defaultValue);
		}

		public string GetString(string id)
		{
			CSVValue value = GetValue(id);
			if (value != null && value.m_StringValueValid)
			{
				return value.m_StringValue;
			}
			return string.Empty;
		}

		/// <summary>
		/// Reads only the first character, ignoring case: "True", "yes" and "1" give true, while
		/// "false", "2" and an empty or missing cell give false.
		/// </summary>
		public bool GetBool(string id)
		{
			string text = GetString(id).ToLower();
			if (text.Length <= 0)
			{
				return false;
			}
			if (text[0] == 't' || text[0] == '1' || text[0] == 'y')
			{
				return true;
			}
			return false;
		}

		public string GetDebugString()
		{
			string text = "[" + (int)GetNumber("index") + "]";
			foreach (KeyValuePair<string, CSVValue> column in m_Columns)
			{
				text = text + column.Key + ":" + column.Value.m_StringValue + "  ";
			}
			return text;
		}
	}

	public class CSVValue
	{
		public string m_StringValue = string.Empty;

		public float m_NumberValue;

		public bool m_StringValueValid;

		/// <summary>
		/// Set only when float.TryParse accepted the text; otherwise m_NumberValue stays 0 and the
		/// row getters return their default instead.
		/// </summary>
		public bool m_NumberValueValid;
	}

	/// <summary>
	/// Keyed by the first column's text, or by that text plus a numeric suffix when duplicates are
	/// kept.
	/// </summary>
	protected Dictionary<string, CSVRow> m_Rows = new Dictionary<string, CSVRow>();

	private CSVRow m_CurrentRow;

	/// <summary>
	/// Counts only the rows actually stored and is reset to 0 by each LoadFromData, so the index
	/// column gives storing order.
	/// </summary>
	private int m_parseIndex;

	private Dictionary<string, CSVRow>.Enumerator m_Enumerator;

	public CSVRow GetRow(string ObjectID)
	{
		if (m_Rows.ContainsKey(ObjectID))
		{
			return m_Rows[ObjectID];
		}
		return null;
	}

	public void Clear()
	{
		m_Rows.Clear();
	}

	public void LoadFromPath(string path, bool handleDuplicateKeys = false, bool decodeBase64 = false)
	{
		TextAsset textAsset = (TextAsset)Resources.Load(path, typeof(TextAsset));
		if (textAsset == null)
		{
			global::Jet.Debug.LogError("Could not load data: " + path);
		}
		else
		{
			LoadFromData(textAsset.text, handleDuplicateKeys, decodeBase64);
		}
	}

	public void LoadFromData(string data, bool handleDuplicateKeys = false, bool decodeBase64 = false)
	{
		Clear();
		// Splits only on '\n'; carriage returns left over from CRLF text are stripped from headers
		// and cells afterwards.
		string[] lines = data.Split('\n');
		m_parseIndex = 0;
		// Needs at least three pieces: "id,v\n1,2" gives two and is logged as invalid, while the
		// same text with a trailing newline loads one row.
		if (lines.Length > 2)
		{
			string[] headers = lines[0].Split(',');
			for (int i = 0; i < headers.Length; i++)
			{
				headers[i] = headers[i].Replace("\r", string.Empty);
				headers[i] = headers[i].Trim();
			}
			if (decodeBase64)
			{
				for (int j = 0; j < headers.Length; j++)
				{
					headers[j] = global::Jet.CompressedString.base64_decode_to_string(headers[j]);
				}
			}
			for (int k = 1; k < lines.Length; k++)
			{
				if (lines[k].StartsWith("//"))
				{
					continue;
				}
				if (lines[k].Length == 0)
				{
					continue;
				}
				// Splits on every comma with no quote handling; a short row is padded with empty
				// cells below, and cells past the last header are ignored.
				string[] cells = lines[k].Split(',');
				if (decodeBase64)
				{
					for (int l = 0; l < cells.Length; l++)
					{
						cells[l] = global::Jet.CompressedString.base64_decode_to_string(cells[l]);
					}
					// After decoding, a first cell starting with // also marks the row as a
					// comment.
					if (cells[0].StartsWith("//"))
					{
						continue;
					}
				}
				for (int m = 0; m < cells.Length; m++)
				{
					cells[m] = cells[m].Replace("\r", string.Empty);
				}
				bool allCellsEmpty = true;
				// A line of only commas, such as ",,", yields all-empty cells and is skipped.
				for (int n = 0; n < cells.Length; n++)
				{
					if (cells[n].Length > 0)
					{
						allCellsEmpty = false;
					}
				}
				if (allCellsEmpty)
				{
					continue;
				}
				if (cells.Length == 0)
				{
					continue;
				}
				CSVRow row = new CSVRow();
				for (int column = 0; column < headers.Length; column++)
				{
					string cellText = string.Empty;
					if (column < cells.Length)
					{
						cellText = cells[column];
					}
					cellText = cellText.Replace("\r", string.Empty);
					CSVValue cell = new CSVValue();
					cell.m_StringValue = cellText;
					cell.m_StringValueValid = true;
					// Invariant culture makes '.' the decimal point everywhere; "3.5" stores 3.5,
					// and "abc" leaves the number invalid while the string stays valid.
					if (float.TryParse(cellText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result))
					{
						cell.m_NumberValue = result;
						cell.m_NumberValueValid = true;
					}
					row.AddValue(headers[column], cell);
				}
				if (row.GetValue(headers[0]) != null)
				{
					InsertRow(ref row, headers[0], handleDuplicateKeys);
				}
			}
		}
		else
		{
			global::Jet.Debug.LogError("Invalid CSV data");
		}
		Parse();
	}

	/// <summary>
	/// Adds the "index" column to a row about to be stored.
	/// </summary>
	private void AddIndex(CSVRow row)
	{
		CSVValue index = new CSVValue();
		index.m_NumberValue = m_parseIndex++;
		index.m_NumberValueValid = true;
		index.m_StringValue = index.m_NumberValue.ToString();
		index.m_StringValueValid = true;
		row.AddValue("index", index);
	}

	protected virtual void InsertRow(ref CSVRow newRow, string primaryKey, bool handleDuplicateKeys)
	{
		// Without handleDuplicateKeys, a second row with an existing key is dropped and takes no
		// index.
		string stringValue = newRow.GetValue(primaryKey).m_StringValue;
		if (!m_Rows.ContainsKey(stringValue))
		{
			AddIndex(newRow);
			m_Rows.Add(stringValue, newRow);
		}
		else if (handleDuplicateKeys)
		{
			InsertRow(ref newRow, primaryKey, 1);
		}
	}

	protected virtual void InsertRow(ref CSVRow newRow, string primaryKey, int postfix)
	{
		// Appends the counter to the key: if "a" and "a1" are taken, a third "a" row tries "a1",
		// then "a2", and is stored there, while its own key cell still reads "a".
		string key = newRow.GetValue(primaryKey).m_StringValue + postfix;
		if (!m_Rows.ContainsKey(key))
		{
			AddIndex(newRow);
			m_Rows.Add(key, newRow);
		}
		else
		{
			postfix++;
			InsertRow(ref newRow, primaryKey, postfix);
		}
	}

	public CSVRow GetFirst()
	{
		CSVRow result = null;
		m_Enumerator = m_Rows.GetEnumerator();
		if (m_Enumerator.MoveNext())
		{
			result = m_Enumerator.Current.Value;
		}
		return result;
	}

	public CSVRow GetNext()
	{
		CSVRow result = null;
		if (m_Enumerator.MoveNext())
		{
			result = m_Enumerator.Current.Value;
		}
		return result;
	}

	private void Parse()
	{
		// Runs after every load, including invalid data, where the table is empty and ParseRow is
		// never called.
		m_CurrentRow = GetFirstRow();
		while (m_CurrentRow != null)
		{
			ParseRow(m_CurrentRow);
			m_CurrentRow = GetNextRow();
		}
	}

	/// <summary>
	/// Called once per stored row after loading; subclasses override it to read rows into their own
	/// structures.
	/// </summary>
	protected virtual void ParseRow(CSVRow entry)
	{
	}

	private CSVRow GetFirstRow()
	{
		CSVRow result = null;
		m_Enumerator = m_Rows.GetEnumerator();
		if (m_Enumerator.MoveNext())
		{
			result = m_Enumerator.Current.Value;
		}
		return result;
	}

	private CSVRow GetNextRow()
	{
		CSVRow result = null;
		if (m_Enumerator.MoveNext())
		{
			result = m_Enumerator.Current.Value;
		}
		return result;
	}

	public void UnloadCSVData()
	{
		// Releases the row table and iteration state held by this instance.
		m_Rows = null;
		m_CurrentRow = null;
		m_Enumerator = default(Dictionary<string, CSVRow>.Enumerator);
	}
}
