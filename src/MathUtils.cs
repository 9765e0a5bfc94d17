using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small maths helpers: easing curves, colours from 0-255 values, bearings and a polygon overlap
/// test.
/// </summary>
public static class MathUtils
{
	public enum EasingType
	{
		Linear,
		Quadratic,
		Cubic
	}

	/// <summary>
	/// Easing curves over t from 0 to 1, giving 0 to 1.
	/// </summary>
	public static class Easing
	{
		public static float EaseIn(float t, EasingType type)
		{
			return Power(t, type);
		}

		private static float EaseOut(float t, EasingType type)
		{
			return 1.0f - Power(1.0f - t, type);
		}

		/// <summary>
		/// Eases in over the first half and out over the second; 0.5 gives 0.5.
		/// </summary>
		public static float EaseInOut(float t, EasingType type)
		{
			if (t < 0.5f)
			{
				return EaseIn(t * 2.0f, type) * 0.5f;
			}
			return 0.5f + EaseOut(t * 2.0f - 1.0f, type) * 0.5f;
		}

		private static float Power(float t, EasingType type)
		{
			switch (type)
			{
			case EasingType.Quadratic: return t * t;
			case EasingType.Cubic: return t * t * t;
			}
			return t;
		}
	}

	public static Color ColorFromRGB(int r, int g, int b)
	{
		return ColorFromRGBA(r, g, b, 255);
	}

	public static Color ColorFromRGBA(int r, int g, int b, int a)
	{
		return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
	}

	/// <summary>
	/// Unclamped per-channel lerp.
	/// </summary>
	public static Color QuickLerpColor(Color from, Color to, float t)
	{
		return new Color(from.r + (to.r - from.r) * t,
		                 from.g + (to.g - from.g) * t,
		                 from.b + (to.b - from.b) * t,
		                 from.a + (to.a - from.a) * t);
	}

	/// <summary>
	/// Bearing of the direction in radians, from the +y axis toward +x, in 0 to 2 pi. In the menus'
	/// space (y down) a drag to the right is 90 degrees and one to the left 270, so the vertical
	/// lists take a sideways drag as picking an item up.
	/// </summary>
	public static float GetBearing(Vector2 dir)
	{
		float angle = Mathf.Atan2(dir.x, dir.y);
		if (angle < 0.0f)
		{
			angle += Mathf.PI * 2.0f;
		}
		return angle;
	}

	/// <summary>
	/// Separating axis test of two convex outlines (points in order): they overlap unless some
	/// edge normal of either separates their projections. Touching counts as overlapping.
	/// </summary>
	public static bool SeperatingAxisHitTest(List<Vector2> a, List<Vector2> b)
	{
		return !HasSeparatingAxis(a, a, b) && !HasSeparatingAxis(b, a, b);
	}

	private static bool HasSeparatingAxis(List<Vector2> edges, List<Vector2> a, List<Vector2> b)
	{
		for (int i = 0; i < edges.Count; i++)
		{
			Vector2 edge = edges[(i + 1) % edges.Count] - edges[i];
			Vector2 axis = new Vector2(-edge.y, edge.x);

			float minA, maxA, minB, maxB;
			Project(a, axis, out minA, out maxA);
			Project(b, axis, out minB, out maxB);

			if (maxA < minB || maxB < minA)
			{
				return true;
			}
		}
		return false;
	}

	private static void Project(List<Vector2> points, Vector2 axis, out float min, out float max)
	{
		min = float.MaxValue;
		max = float.MinValue;
		for (int i = 0; i < points.Count; i++)
		{
			float d = Vector2.Dot(points[i], axis);
			min = Mathf.Min(min, d);
			max = Mathf.Max(max, d);
		}
	}
}
