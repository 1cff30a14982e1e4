// Stand-in for the LeanTween plugin: tweens kept in one list and advanced after every Update by
// Time.deltaTime: moves (to a point or along a cubic Bezier LTBezierPath), local moves, rotations,
// scales, alpha and colour of a sprite or UI graphic, and value tweens with an update callback;
// eased by a named curve or an AnimationCurve; cancelled per object. Written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>
/// This stub has only nine ease types, unlike LeanTween, whose enum also has back, elastic, bounce
/// and other curves.
/// </summary>
public enum LeanTweenType
{
    linear, easeOutQuad, easeInQuad, easeInOutQuad, easeOutCubic, easeInOutCubic, easeInSine, easeOutSine, easeInOutSine
}

public class LTBezierPath
{
    public Vector3[] pts;

    public LTBezierPath(Vector3[] pts_) { pts = pts_; }

    /// <summary>Point at ratio t along consecutive cubic segments (start, control, control, end).</summary>
    public Vector3 point(float t)
    {
        int segs = Math.Max(1, (pts.Length - 1) / 3);
        float u = Mathf.Clamp01(t) * segs;
        int i = Math.Min((int)u, segs - 1);
        u -= i;
        Vector3 a = pts[3 * i], b = pts[Math.Min(3 * i + 1, pts.Length - 1)], c = pts[Math.Min(3 * i + 2, pts.Length - 1)], d = pts[Math.Min(3 * i + 3, pts.Length - 1)];
        float v = 1f - u;
        return v * v * v * a + 3f * v * v * u * b + 3f * v * u * u * c + u * u * u * d;
    }
}

public class LTDescr
{
    internal GameObject target;
    internal Action<float> apply;
    internal Action<float> onUpdate;
    internal float time, passed;
    internal LeanTweenType easeType = LeanTweenType.linear;
    internal AnimationCurve easeCurve;
    internal bool done;
    internal float valueFrom, valueTo = 1f;

    public LTDescr setEase(LeanTweenType ease) { easeType = ease; easeCurve = null; return this; }
    public LTDescr setEase(AnimationCurve curve) { easeCurve = curve; return this; }
    public LTDescr setOnUpdate(Action<float> update) { onUpdate = update; return this; }

    internal float Eased(float t)
    {
        return easeCurve != null ? easeCurve.Evaluate(t) : Easing.Apply(easeType.ToString(), t);
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    static LeanTween()
    {
        UnityEngine.StandIn.Runtime.AfterUpdate += Tick;
        UnityEngine.StandIn.Runtime.Resetting += tweens.Clear;
    }

    static void Tick()
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.done) continue;
            if (d.target == null) { d.done = true; continue; }
            if (!d.target.activeInHierarchy) continue;
            d.passed += Time.deltaTime;
            float t = d.time > 0f ? Mathf.Clamp01(d.passed / d.time) : 1f;
            float e = d.Eased(t);
            try
            {
                d.apply(e);
                if (d.onUpdate != null) d.onUpdate(LastValue(d, e));
            }
            catch (Exception ex) { UnityEngine.StandIn.Runtime.Report(ex); d.done = true; }
            if (t >= 1f) d.done = true;
        }
        tweens.RemoveAll(d => d.done);
    }

    static LTDescr Add(GameObject target, float time, Action<float> apply)
    {
        LTDescr d = new LTDescr { target = target, time = time, apply = apply };
        tweens.Add(d);
        return d;
    }

    static float LastValue(LTDescr d, float e) { return d.valueFrom + (d.valueTo - d.valueFrom) * e; }

    static Vector3 L(Vector3 a, Vector3 b, float e) { return a + (b - a) * e; }

    public static LTDescr move(GameObject go, Vector3 to, float time)
    {
        Vector3 from = go.transform.position;
        return Add(go, time, e => go.transform.position = L(from, to, e));
    }
    public static LTDescr move(GameObject go, Vector3[] path, float time)
    {
        LTBezierPath p = new LTBezierPath(path);
        return Add(go, time, e => go.transform.position = p.point(e));
    }
    public static LTDescr moveX(GameObject go, float to, float time)
    {
        float from = go.transform.position.x;
        return Add(go, time, e => { Vector3 p = go.transform.position; p.x = from + (to - from) * e; go.transform.position = p; });
    }
    public static LTDescr moveLocal(GameObject go, Vector3 to, float time)
    {
        Vector3 from = go.transform.localPosition;
        return Add(go, time, e => go.transform.localPosition = L(from, to, e));
    }
    public static LTDescr moveLocalX(GameObject go, float to, float time)
    {
        float from = go.transform.localPosition.x;
        return Add(go, time, e => { Vector3 p = go.transform.localPosition; p.x = from + (to - from) * e; go.transform.localPosition = p; });
    }
    public static LTDescr moveLocalY(GameObject go, float to, float time)
    {
        float from = go.transform.localPosition.y;
        return Add(go, time, e => { Vector3 p = go.transform.localPosition; p.y = from + (to - from) * e; go.transform.localPosition = p; });
    }
    public static LTDescr rotate(GameObject go, Vector3 to, float time)
    {
        Vector3 from = go.transform.eulerAngles;
        return Add(go, time, e => go.transform.eulerAngles = L(from, to, e));
    }
    public static LTDescr rotateLocal(GameObject go, Vector3 to, float time)
    {
        Vector3 from = go.transform.localEulerAngles;
        return Add(go, time, e => go.transform.localEulerAngles = L(from, to, e));
    }
    public static LTDescr rotateZ(GameObject go, float to, float time)
    {
        Vector3 start = go.transform.localEulerAngles;
        return Add(go, time, e => go.transform.localEulerAngles = new Vector3(start.x, start.y, start.z + (to - start.z) * e));
    }
    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        Vector3 from = go.transform.localScale;
        return Add(go, time, e => go.transform.localScale = L(from, to, e));
    }
    public static LTDescr scale(RectTransform rect, Vector3 to, float time) { return scale(rect.gameObject, to, time); }

    public static LTDescr alpha(GameObject go, float to, float time)
    {
        SpriteRenderer r = go.GetComponent<SpriteRenderer>();
        float from = r != null ? r.color.a : 1f;
        return Add(go, time, e => { if (r != null) { Color c = r.color; c.a = from + (to - from) * e; r.color = c; } });
    }
    public static LTDescr alpha(RectTransform rect, float to, float time)
    {
        Graphic g = rect.GetComponent<Graphic>();
        float from = g != null ? g.color.a : 1f;
        return Add(rect.gameObject, time, e => { if (g != null) { Color c = g.color; c.a = from + (to - from) * e; g.color = c; } });
    }
    public static LTDescr color(GameObject go, Color to, float time)
    {
        SpriteRenderer r = go.GetComponent<SpriteRenderer>();
        Color from = r != null ? r.color : Color.white;
        return Add(go, time, e => { if (r != null) r.color = Color.Lerp(from, to, e); });
    }
    public static LTDescr value(GameObject go, float from, float to, float time)
    {
        LTDescr d = Add(go, time, e => { });
        d.valueFrom = from; d.valueTo = to;
        return d;
    }
    public static LTDescr value(GameObject go, Action<float> callOnUpdate, float from, float to, float time)
    {
        return value(go, from, to, time).setOnUpdate(callOnUpdate);
    }

    public static void cancel(GameObject go)
    {
        foreach (LTDescr d in tweens) if (d.target == (object)go) d.done = true;
    }
    public static bool isTweening(GameObject go)
    {
        foreach (LTDescr d in tweens) if (!d.done && d.target == (object)go) return true;
        return false;
    }
}
