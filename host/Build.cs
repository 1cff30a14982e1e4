/*
 * Creates the game objects, components and assets that the scene builders wire together, each set
 * up just far enough for the game's scripts to find what they expect. Obj is the base of every
 * world object and Rect the base of every UI object. Sprite, Image, Label and Button build on
 * those two, and all of their art uses the one Blank sprite. Curve, Const and Gradient turn plain
 * numbers into settings assets, while Clip and Clips make audio clips of a chosen length with no
 * sample data set.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Helpers for making the objects a scene file would hold. Art and sound are blank placeholders.
/// </summary>
public static class Build
{
	/// <summary>
	/// One 100 by 100 texture at 100 pixels per unit, so a sprite using it is one world unit square
	/// at scale 1, and the sx and sy arguments of Sprite become its size in world units. Every
	/// renderer and Image these helpers make shares it.
	/// </summary>
	public static readonly UnityEngine.Sprite Blank = UnityEngine.Sprite.Create(new Texture2D(100, 100) { name = "blank" }, new UnityEngine.Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100f);

	public static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
	{
		GameObject go = new GameObject(name);
		// worldPositionStays is false, so the position set next is local to the parent, or to the
		// world when parent is null.
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	public static SpriteRenderer Sprite(string name, Transform parent, float x = 0f, float y = 0f, float sx = 1f, float sy = 1f, Color? color = null)
	{
		GameObject go = Obj(name, parent, x, y);
		// The z scale stays 1; with Blank's one-unit size, Sprite(..., 0.3f, 0.3f) draws a square
		// 0.3 units on each side.
		go.transform.localScale = new Vector3(sx, sy, 1f);
		SpriteRenderer r = go.AddComponent<SpriteRenderer>();
		r.sprite = Blank;
		r.color = color ?? Color.white;
		return r;
	}

	public static AudioClip Clip(string name, float seconds = 1f)
	{
		// Mono at 44100 samples per second, so the sample count is seconds times 44100, truncated:
		// 2 seconds gives 88200 samples, and zero or a negative time gives a count of zero or
		// less.
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}

	public static AudioClip[] Clips(string name, int count)
	{
		AudioClip[] clips = new AudioClip[count];
		// Each clip is named by appending its index, e.g. Clips("win", 2) makes "win0" and "win1",
		// each one second long; a count of 0 returns an empty array.
		for (int i = 0; i < count; i++) clips[i] = Clip(name + i);
		return clips;
	}

	public static ParticleSystem Particles(string name, Transform parent = null, float x = 0f, float y = 0f)
	{
		ParticleSystem ps = Obj(name, parent, x, y).AddComponent<ParticleSystem>();
		// A one-shot burst lasting one second; callers that want a continuous effect set loop back
		// to true afterwards.
		ps.loop = false;
		ps.duration = 1f;
		ps.startLifetime = 1f;
		return ps;
	}

	/// <summary>
	/// A curve through (time, value) pairs, straight between them.
	/// </summary>
	public static AnimationCurve Curve(params float[] pairs)
	{
		// Pairs are read as time, value; integer division drops a trailing odd number, and fewer
		// than two numbers give a curve with no keys.
		int n = pairs.Length / 2;
		Keyframe[] keys = new Keyframe[n];
		for (int i = 0; i < n; i++) keys[i] = new Keyframe(pairs[2 * i], pairs[2 * i + 1]);
		for (int i = 0; i + 1 < n; i++)
		{
			// Setting each segment's out tangent and the next key's in tangent to the segment's
			// slope makes the curve evaluate linearly between keys. Example: Curve(0, 1.2, 5,
			// 0.35) gets slope (0.35 - 1.2) / 5 = -0.17, so it reads 0.775 at time 2.5. Times are
			// expected to rise; two equal times divide by zero here.
			float slope = (keys[i + 1].value - keys[i].value) / (keys[i + 1].time - keys[i].time);
			keys[i].outTangent = slope;
			keys[i + 1].inTangent = slope;
		}
		return new AnimationCurve(keys);
	}

	public static AnimationCurve Const(float value)
	{
		return Curve(0f, value, 1f, value);
	}

	public static UnityEngine.Gradient Gradient(Color from, Color to)
	{
		UnityEngine.Gradient g = new UnityEngine.Gradient();
		g.SetKeys(new[] { new GradientColorKey(from, 0f), new GradientColorKey(to, 1f) },
			new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
		return g;
	}

	//--------------------
	// UI (screen pixels, as an overlay canvas lays them out)
	//--------------------
	public static RectTransform Rect(string name, Transform parent, float x = 0f, float y = 0f, float w = 100f, float h = 100f)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent, false);
		RectTransform rt = (RectTransform)go.transform;
		rt.anchoredPosition = new Vector2(x, y);
		rt.sizeDelta = new Vector2(w, h);
		return rt;
	}

	public static RectTransform Canvas(string name)
	{
		// Placed at the screen centre with the screen's size, so on a 1920 by 1080 screen it sits
		// at (960, 540) and its children's anchored positions count from the middle of the screen.
		RectTransform rt = Rect(name, null, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height);
		rt.gameObject.AddComponent<UnityEngine.Canvas>();
		return rt;
	}

	/// <summary>
	/// A CanvasGroup; a hidden one is inactive at alpha 0, as the game's fades leave them.
	/// </summary>
	public static CanvasGroup Group(string name, Transform parent, bool visible, float y = 0f)
	{
		// The group covers the whole screen. Visibility sets alpha, interactable and active
		// together, so a hidden group starts inactive and runs nothing until something activates
		// it.
		CanvasGroup g = Rect(name, parent, 0f, y, Screen.width, Screen.height).gameObject.AddComponent<CanvasGroup>();
		g.alpha = visible ? 1f : 0f;
		g.interactable = visible;
		g.gameObject.SetActive(visible);
		return g;
	}

	public static Text Label(string name, Transform parent, string text = "", string key = null, float y = 0f, bool visible = true)
	{
		RectTransform rt = Rect(name, parent, 0f, y, 400f, 60f);
		Text t = rt.gameObject.AddComponent<Text>();
		t.text = text;
		// The label's own CanvasGroup carries its visibility, so a label made invisible stays
		// active at alpha 0. A UILocalizer is attached only when a key is given.
		CanvasGroup g = rt.gameObject.AddComponent<CanvasGroup>();
		g.alpha = visible ? 1f : 0f;
		if (key != null) rt.gameObject.AddComponent<UILocalizer>().key = key;
		return t;
	}

	public static UnityEngine.UI.Image Image(string name, Transform parent, float x = 0f, float y = 0f, float w = 100f, float h = 100f)
	{
		UnityEngine.UI.Image i = Rect(name, parent, x, y, w, h).gameObject.AddComponent<UnityEngine.UI.Image>();
		i.sprite = Blank;
		return i;
	}

	public static UnityEngine.UI.Button Button(string name, Transform parent, UnityAction onClick, float x = 0f, float y = 0f, string key = null)
	{
		UnityEngine.UI.Image image = Image(name, parent, x, y, 160f, 80f);
		UnityEngine.UI.Button b = image.gameObject.AddComponent<UnityEngine.UI.Button>();
		b.image = image;
		// This CanvasGroup lets callers fade or hide the button through GetComponent<CanvasGroup>,
		// as Scenes.Hide does for the camera button.
		image.gameObject.AddComponent<CanvasGroup>();
		if (onClick != null) b.onClick.AddListener(onClick);
		if (key != null)
		{
			// The label is a child of the button, named after it, and takes its text from the
			// localizer key.
			Label(name + "Label", b.transform, "", key);
		}
		return b;
	}
}
