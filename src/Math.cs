using UnityEngine;

public static class Math {
	/// <summary>
	/// The point at t (0..1) on the cubic Bezier curve p0..p3.
	/// </summary>
	public static Vector2 AnimationCurve(float t, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3) {
		float u = 1 - t;
		return p0 * (u * u * u) + p1 * (3 * u * u * t) + p2 * (3 * u * t * t) + p3 * (t * t * t);
	}
}
