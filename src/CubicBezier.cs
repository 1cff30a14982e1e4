/*
 * Evaluates a cubic Bezier curve at parameter t, for a single float or axis by axis for a Vector3.
 */
using UnityEngine;

public static class CubicBezier
{
	public static float Curve(float from, float cp1, float cp2, float to, float t)
	{
		// t is not clamped: t=0 returns from, t=1 returns to.
		return(
			from * (1f - t) * (1f - t) * (1f - t) +
			3f * cp1 * (1f - t) * (1f - t) * t +
			3f * cp2 * (1f - t) * t * t +
			to * t * t * t
		);
	}

	public static Vector3 Curve(Vector3 from, Vector3 cp1, Vector3 cp2, Vector3 to, float t)
	{
		// Vector3 is a struct passed by value, so overwriting from leaves the caller's vector
		// unchanged.
		from.x = Curve(from.x, cp1.x, cp2.x, to.x, t); 
		from.y = Curve(from.y, cp1.y, cp2.y, to.y, t); 
		from.z = Curve(from.z, cp1.z, cp2.z, to.z, t);
		return from;
	}
}
