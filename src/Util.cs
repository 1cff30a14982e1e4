using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shared helpers. Angles are in degrees, measured like a z rotation: angle 0 points up and
/// positive angles turn counter-clockwise. In the geometry helpers a "line" is the segment
/// between its two points, a "ray" the whole line through them; a Vector4 holds one as
/// (x1, y1, x2, y2).
/// </summary>
public static class Util
{
	/// <summary>
	/// Debug lines waiting to be drawn; SimpleLineRenderer draws and expires them.
	/// </summary>
	public static List<Line> lines = new List<Line>();

	//--------------------
	// Math
	//--------------------
	public static bool Approximately(float a, float b, float tolerance)
	{
		return Mathf.Abs(a - b) <= tolerance;
	}

	public static float RoundToNum(float value, float step)
	{
		return Mathf.Round(value / step) * step;
	}

	public static bool Cointoss()
	{
		return Random.value < 0.5f;
	}

	public static float RandomSign()
	{
		return Cointoss() ? 1f : -1f;
	}

	/// <summary>
	/// The direction a z rotation of this angle gives Vector3.up. The flag some callers pass does
	/// not change the direction.
	/// </summary>
	public static Vector3 AngleToUnitVector(float angle, bool flat = false)
	{
		float rad = angle * Mathf.Deg2Rad;
		return new Vector3(-Mathf.Sin(rad), Mathf.Cos(rad), 0f);
	}

	/// <summary>
	/// The z rotation that points Vector3.up along v; the inverse of AngleToUnitVector.
	/// </summary>
	public static float VectorToAngle(Vector2 v)
	{
		return Mathf.Atan2(-v.x, v.y) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// v turned a quarter: counter-clockwise (to its left) when left is set, else clockwise.
	/// </summary>
	public static Vector2 PerpindicularUnitVector(Vector2 v, bool left = false)
	{
		Vector2 p = left ? new Vector2(-v.y, v.x) : new Vector2(v.y, -v.x);
		return p.normalized;
	}

	/// <summary>
	/// Keeps an angle between min and max (each in -180..180, going counter-clockwise from min to
	/// max, which may wrap through 180); outside, the nearer limit is returned.
	/// </summary>
	public static float ClampAngle(float angle, float min, float max)
	{
		angle = Mathf.DeltaAngle(0f, angle);
		bool inside = min <= max ? (angle >= min && angle <= max) : (angle >= min || angle <= max);
		if (inside) return angle;
		return Mathf.Abs(Mathf.DeltaAngle(angle, min)) <= Mathf.Abs(Mathf.DeltaAngle(angle, max)) ? min : max;
	}

	//--------------------
	// Geometry
	//--------------------
	static float ParamOnLine(Vector2 start, Vector2 end, Vector2 pos)
	{
		Vector2 d = end - start;
		return d.sqrMagnitude > 0f ? Vector2.Dot(pos - start, d) / d.sqrMagnitude : 0f;
	}

	public static float DistToLine(Vector2 start, Vector2 end, Vector2 pos)
	{
		float t = Mathf.Clamp01(ParamOnLine(start, end, pos));
		return Vector2.Distance(start + (end - start) * t, pos);
	}

	public static float DistToRay(Vector2 start, Vector2 end, Vector2 pos)
	{
		float t = ParamOnLine(start, end, pos);
		return Vector2.Distance(start + (end - start) * t, pos);
	}

	/// <summary>
	/// pos moved onto the ray; z is kept.
	/// </summary>
	public static Vector3 ClampToRay(Vector3 pos, Vector4 ray)
	{
		Vector2 start = new Vector2(ray.x, ray.y), end = new Vector2(ray.z, ray.w);
		Vector2 p = start + (end - start) * ParamOnLine(start, end, pos);
		return new Vector3(p.x, p.y, pos.z);
	}

	/// <summary>
	/// Whether pos lies across the segment, between the perpendiculars at its two ends.
	/// </summary>
	public static bool IsWithinLineSegment(Vector2 pos, Vector4 lineSegment)
	{
		float t = ParamOnLine(new Vector2(lineSegment.x, lineSegment.y), new Vector2(lineSegment.z, lineSegment.w), pos);
		return t >= 0f && t <= 1f;
	}

	/// <summary>
	/// Whether segments p1-p2 and p3-p4 cross; if so, where.
	/// </summary>
	public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 intersection)
	{
		Vector2 a = p2 - p1, b = p4 - p3;
		float denominator = a.x * b.y - a.y * b.x;
		if (denominator == 0f) return false;
		Vector2 c = p3 - p1;
		float t = (c.x * b.y - c.y * b.x) / denominator;
		float u = (c.x * a.y - c.y * a.x) / denominator;
		if (t < 0f || t > 1f || u < 0f || u > 1f) return false;
		intersection = p1 + a * t;
		return true;
	}

	public static bool LineIntersectsCircle(Vector2 start, Vector2 end, Vector2 center, float radius)
	{
		return DistToLine(start, end, center) <= radius;
	}

	//--------------------
	// Device
	//--------------------
	/// <summary>
	/// Phone screens are long and narrow; tablets are near 3:4.
	/// </summary>
	public static bool IsPhone()
	{
		float ratio = (float)Mathf.Min(Screen.width, Screen.height) / Mathf.Max(Screen.width, Screen.height);
		return ratio < 0.7f;
	}

	/// <summary>
	/// Half the width and height the camera shows.
	/// </summary>
	public static Vector2 Extents(Camera cam)
	{
		return new Vector2(cam.orthographicSize * cam.aspect, cam.orthographicSize);
	}

	public static IEnumerator WaitForRealTime(float time)
	{
		float end = Time.realtimeSinceStartup + time;
		while (Time.realtimeSinceStartup < end)
		{
			yield return null;
		}
	}

	//--------------------
	// Collections and names
	//--------------------
	/// <summary>
	/// Removes item by moving the last element into its place, so the order is not kept.
	/// </summary>
	public static void RemoveSwapLast<T>(this List<T> list, T item)
	{
		int index = list.IndexOf(item);
		if (index >= 0) list.RemoveSwapLastAt(index);
	}

	public static void RemoveSwapLastAt<T>(this List<T> list, int index)
	{
		int last = list.Count - 1;
		list[index] = list[last];
		list.RemoveAt(last);
	}

	public static string RemoveCloneSuffix(string name)
	{
		return name.Replace("(Clone)", "");
	}

	public static void Print(object o)
	{
		Debug.Log(o);
	}

	//--------------------
	// Colors
	//--------------------
	public static Color SetAlpha(this Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	public static void SetAllVertexColors(MeshFilter meshFilter, Color color, ref Color32[] colors)
	{
		Mesh mesh = meshFilter.mesh;
		if (colors == null || colors.Length != mesh.vertexCount) colors = new Color32[mesh.vertexCount];
		Color32 c = color;
		for (int i = 0; i < colors.Length; i++) colors[i] = c;
		mesh.colors32 = colors;
	}

	public static void SetHighlightColor(Button button, Color color)
	{
		ColorBlock colors = button.colors;
		colors.highlightedColor = color;
		button.colors = colors;
	}

	//--------------------
	// Transforms
	//--------------------
	public static void SetX(Transform t, float x) { Vector3 p = t.position; p.x = x; t.position = p; }
	public static void SetY(Transform t, float y) { Vector3 p = t.position; p.y = y; t.position = p; }
	public static void SetZ(Transform t, float z) { Vector3 p = t.position; p.z = z; t.position = p; }
	public static void SetLocalPosX(Transform t, float x) { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; }
	public static void SetLocalPosY(Transform t, float y) { Vector3 p = t.localPosition; p.y = y; t.localPosition = p; }
	public static void SetScaleX(Transform t, float x) { Vector3 s = t.localScale; s.x = x; t.localScale = s; }
	public static void SetScaleY(Transform t, float y) { Vector3 s = t.localScale; s.y = y; t.localScale = s; }
	public static void SetRotZ(Transform t, float angle) { Vector3 e = t.eulerAngles; e.z = angle; t.eulerAngles = e; }
	public static void SetPosX(RectTransform t, float x) { Vector2 p = t.anchoredPosition; p.x = x; t.anchoredPosition = p; }

	//--------------------
	// Debug drawing
	//--------------------
	public static void DrawLine(Vector3 start, Vector3 end, Color color)
	{
		lines.Add(new Line(start, end, color, 0f));
	}

	public static void DrawCircle(Vector3 center, float radius, Color color)
	{
		const int segments = 24;
		for (int i = 0; i < segments; i++)
		{
			DrawLine(center + AngleToUnitVector(360f * i / segments) * radius, center + AngleToUnitVector(360f * (i + 1) / segments) * radius, color);
		}
	}

	public static void DrawRect(Bounds bounds, Color color, float duration = 0f)
	{
		Vector3 min = bounds.min, max = bounds.max;
		Vector3 topLeft = new Vector3(min.x, max.y, min.z), bottomRight = new Vector3(max.x, min.y, min.z);
		lines.Add(new Line(min, topLeft, color, duration));
		lines.Add(new Line(topLeft, new Vector3(max.x, max.y, min.z), color, duration));
		lines.Add(new Line(new Vector3(max.x, max.y, min.z), bottomRight, color, duration));
		lines.Add(new Line(bottomRight, min, color, duration));
	}

	public static void DrawDiamond(Vector3 center, float size, Color color, float duration)
	{
		Vector3 up = Vector3.up * size, right = Vector3.right * size;
		lines.Add(new Line(center + up, center + right, color, duration));
		lines.Add(new Line(center + right, center - up, color, duration));
		lines.Add(new Line(center - up, center - right, color, duration));
		lines.Add(new Line(center - right, center + up, color, duration));
	}
}
