using System;

namespace Jet.Generator
{
	/// <summary>
	/// Marks a field of a flags struct with the number of bits it needs once packed, as in
	/// SVGEntity.Flags. The fields stay plain ints here; the width is only recorded.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class BitfieldLengthAttribute : Attribute
	{
		private int m_Length;

		public BitfieldLengthAttribute(int length)
		{
			m_Length = length;
		}

		public int Length
		{
			get { return m_Length; }
		}
	}
}
