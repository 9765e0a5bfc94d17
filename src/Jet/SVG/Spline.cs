using System.Collections.Generic;
using UnityEngine;

namespace Jet.SVG
{
	/// <summary>
	/// Catmull-Rom spline through a list of control points. The curve passes through every point;
	/// the end segments use the end points doubled as their outer neighbours.
	/// </summary>
	public class Spline
	{
		private List<Vector3> m_Points = new List<Vector3>();

		public void SetPoints(List<Vector3> points)
		{
			m_Points = new List<Vector3>(points);
		}

		/// <summary>
		/// Fills output with numPoints points spread evenly over the curve's parameter, from the
		/// first control point to the last. With fewer than two control points, or fewer than two
		/// samples asked for, the control points are copied as they are.
		/// </summary>
		public void Approximate(int numPoints, ref List<Vector3> output)
		{
			if (output == null)
			{
				output = new List<Vector3>();
			}
			output.Clear();

			int count = m_Points.Count;
			if (count < 2 || numPoints < 2)
			{
				output.AddRange(m_Points);
				return;
			}

			int segments = count - 1;
			for (int i = 0; i < numPoints; i++)
			{
				float u = (float)i / (numPoints - 1) * segments;
				int seg = Mathf.Min((int)u, segments - 1);
				float t = u - seg;

				Vector3 p0 = m_Points[Mathf.Max(seg - 1, 0)];
				Vector3 p1 = m_Points[seg];
				Vector3 p2 = m_Points[seg + 1];
				Vector3 p3 = m_Points[Mathf.Min(seg + 2, count - 1)];

				output.Add(CatmullRom(p0, p1, p2, p3, t));
			}
		}

		private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			float t2 = t * t;
			float t3 = t2 * t;
			return 0.5f * ((2.0f * p1)
				+ (p2 - p0) * t
				+ (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * t2
				+ (3.0f * p1 - p0 - 3.0f * p2 + p3) * t3);
		}
	}
}
