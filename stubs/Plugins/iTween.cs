// Stand-in for the iTween plugin (with the project's added per-tween `rate`), iTweenEvent and
// iTweenPath. Each tween is an iTween component on its target that advances every Update by
// Time.deltaTime * rate: moves (to a position, by an amount or along a path), scales, rotations,
// colour-froms, audio volume and pitch, value tweens reported to an onupdate method by
// SendMessage, rotation shakes and the camera fade. Written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// Each static call goes through Launch. Launch halts any running tween of the same type and method
/// on the target, adds a new component and reads the shared arguments. Start and end values are
/// captured at once, or on the first Update past the delay. Update then eases the progress into
/// Apply. On the last frame the tween either halts and sends oncomplete, or restarts, flipping
/// direction for pingPong.
/// </summary>
public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only some of iTween's ease types are listed here. A name given as a string in easetype is
    /// passed on as it stands.
    /// </summary>
    public enum EaseType { easeInQuad, easeOutQuad, easeInOutQuad, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInOutExpo, linear }
    /// <summary>
    /// iTween's loop value is missing, so a looptype of "loop" makes Enum.Parse in Launch throw
    /// instead of repeating the tween.
    /// </summary>
    public enum LoopType { none, pingPong }

    /// <summary>Speed factor of this tween (1 = normal).</summary>
    public float rate = 1f;
    public string type = "", method = "", tweenName = "";
    public bool running = true;

    Hashtable args;
    float duration, delay, elapsed;
    string ease = "easeOutExpo";
    LoopType loop;
    bool isLocal, captured, reverse;
    Vector3 from3, to3, last3;
    Vector3[] path;
    Color fromC, toC;
    float fromVol, toVol, fromPitch, toPitch;
    bool hasVol, hasPitch;
    AudioSource audioSource;
    object fromV, toV;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable h = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    static Hashtable Clean(Hashtable args)
    {
        Hashtable h = new Hashtable(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry e in args) h[e.Key] = e.Value;
        return h;
    }

    static float F(Hashtable a, string key, float def)
    {
        return a.Contains(key) ? Convert.ToSingle(a[key]) : def;
    }

    static iTween Launch(GameObject target, Hashtable args, string type, string method)
    {
        if (target == null) return null;
        args = Clean(args);
        foreach (iTween old in target.GetComponents<iTween>())
            if (old.running && old.type == type && old.method == method) old.Halt();
        iTween tw = target.AddComponent<iTween>();
        tw.type = type;
        tw.method = method;
        tw.args = args;
        tw.tweenName = args.Contains("name") ? (string)args["name"] : "";
        tw.duration = F(args, "time", 1f);
        tw.delay = F(args, "delay", 0f);
        tw.isLocal = args.Contains("islocal") && (bool)args["islocal"];
        if (args.Contains("easetype")) tw.ease = args["easetype"].ToString();
        if (args.Contains("looptype")) tw.loop = (LoopType)Enum.Parse(typeof(LoopType), args["looptype"].ToString(), true);
        if (tw.delay <= 0f) tw.Capture();
        return tw;
    }

    void Halt()
    {
        running = false;
        Destroy(this);
    }

    Vector3 Pick(Vector3 current, string vectorKey)
    {
        Vector3 v = current;
        if (args.Contains(vectorKey))
        {
            object o = args[vectorKey];
            v = o is Transform ? (vectorKey == "rotation" ? ((Transform)o).eulerAngles : ((Transform)o).position) : (Vector3)o;
        }
        if (args.Contains("x")) v.x = F(args, "x", 0);
        if (args.Contains("y")) v.y = F(args, "y", 0);
        if (args.Contains("z")) v.z = F(args, "z", 0);
        return v;
    }

    Vector3 CurrentPosition { get { return isLocal ? transform.localPosition : transform.position; } }

    void Capture()
    {
        captured = true;
        switch (type)
        {
            case "move":
                from3 = last3 = CurrentPosition;
                if (args.Contains("path"))
                {
                    object p = args["path"];
                    Vector3[] pts = p is Transform[] ? Array.ConvertAll((Transform[])p, t => t.position) : (Vector3[])p;
                    bool toPath = !args.Contains("movetopath") || (bool)args["movetopath"];
                    List<Vector3> list = new List<Vector3>(pts);
                    if (toPath) list.Insert(0, from3);
                    path = list.ToArray();
                    to3 = path[path.Length - 1];
                }
                else if (method == "by")
                {
                    Vector3 amount = args.Contains("amount") ? (Vector3)args["amount"] : Pick(Vector3.zero, "__none");
                    to3 = from3 + (isLocal ? amount : transform.rotation * amount);
                }
                else to3 = Pick(from3, "position");
                break;
            case "scale":
                from3 = transform.localScale;
                to3 = Pick(from3, "scale");
                break;
            case "rotate":
                from3 = isLocal ? transform.localEulerAngles : transform.eulerAngles;
                to3 = Pick(from3, "rotation");
                break;
            case "color":
                toC = CurrentColor();
                fromC = args.Contains("color") ? (Color)args["color"] : toC;
                if (args.Contains("a")) fromC.a = F(args, "a", 1f);
                break;
            case "audio":
                audioSource = args.Contains("audiosource") ? (AudioSource)args["audiosource"] : GetComponent<AudioSource>();
                if (audioSource == null) { Halt(); return; }
                fromVol = audioSource.volume; fromPitch = audioSource.pitch;
                hasVol = args.Contains("volume"); hasPitch = args.Contains("pitch");
                toVol = F(args, "volume", fromVol); toPitch = F(args, "pitch", fromPitch);
                break;
            case "value":
                fromV = args["from"]; toV = args["to"];
                break;
            case "shake":
                from3 = transform.localEulerAngles;
                to3 = args.Contains("amount") ? (Vector3)args["amount"] : Pick(Vector3.zero, "__none");
                break;
            case "camerafade":
                fromC = CurrentColor();
                toC = fromC;
                toC.a = F(args, "amount", 1f);
                break;
        }
        if (method == "from" && type != "color")
        {
            Vector3 s = from3; from3 = to3; to3 = s;
        }
        Apply(0f);
    }

    /// <summary>
    /// Only SpriteRenderer colours are read and set in this stub, with white when there is none.
    /// iTween also tweens renderer materials, lights and GUI elements, which are left untouched
    /// here.
    /// </summary>
    Color CurrentColor()
    {
        SpriteRenderer r = GetComponent<SpriteRenderer>();
        return r != null ? r.color : Color.white;
    }

    void SetColor(Color c)
    {
        bool children = !args.Contains("includechildren") || (bool)args["includechildren"];
        foreach (SpriteRenderer r in children ? GetComponentsInChildren<SpriteRenderer>(true) : GetComponents<SpriteRenderer>()) r.color = c;
    }

    static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

    Vector3 PathPoint(float t)
    {
        // Catmull-Rom through the path's points, ends extended by mirroring
        int n = path.Length;
        if (n == 1) return path[0];
        int segs = n - 1;
        float u = Mathf.Clamp01(t) * segs;
        int i = Math.Min((int)u, segs - 1);
        u -= i;
        Vector3 p1 = path[i], p2 = path[i + 1];
        Vector3 p0 = i > 0 ? path[i - 1] : p1 - (p2 - p1);
        Vector3 p3 = i + 2 < n ? path[i + 2] : p2 + (p2 - p1);
        float u2 = u * u, u3 = u2 * u;
        return 0.5f * ((2f * p1) + (-p0 + p2) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (-p0 + 3f * p1 - 3f * p2 + p3) * u3);
    }

    void Apply(float t)
    {
        float e = type == "shake" ? t : Easing.Apply(ease, t);
        switch (type)
        {
            case "move":
                Vector3 p = path != null ? PathPoint(e) : LerpUnclamped(from3, to3, e);
                // a move-by adds each frame's change, so other movement (a drag) adds to it
                if (method == "by") { Vector3 step = p - last3; last3 = p; p = CurrentPosition + step; }
                if (isLocal) transform.localPosition = p; else transform.position = p;
                break;
            case "scale":
                transform.localScale = LerpUnclamped(from3, to3, e);
                break;
            case "rotate":
                Vector3 r = new Vector3(from3.x + Mathf.DeltaAngle(from3.x, to3.x) * e, from3.y + Mathf.DeltaAngle(from3.y, to3.y) * e, from3.z + Mathf.DeltaAngle(from3.z, to3.z) * e);
                if (isLocal) transform.localEulerAngles = r; else transform.eulerAngles = r;
                break;
            case "color":
            case "camerafade":
                SetColor(Color.Lerp(fromC, toC, e));
                break;
            case "audio":
                if (hasVol) audioSource.volume = fromVol + (toVol - fromVol) * e;
                if (hasPitch) audioSource.pitch = fromPitch + (toPitch - fromPitch) * e;
                break;
            case "value":
                object v;
                if (fromV is Vector3) v = LerpUnclamped((Vector3)fromV, (Vector3)toV, e);
                else if (fromV is Color) v = Color.Lerp((Color)fromV, (Color)toV, e);
                else { float a = Convert.ToSingle(fromV), b = Convert.ToSingle(toV); v = a + (b - a) * e; }
                if (args.Contains("onupdate"))
                {
                    GameObject receiver = args.Contains("onupdatetarget") ? (GameObject)args["onupdatetarget"] : gameObject;
                    if (receiver != null) receiver.SendMessage((string)args["onupdate"], v, SendMessageOptions.DontRequireReceiver);
                }
                break;
            case "shake":
                if (t >= 1f) { transform.localEulerAngles = from3; break; }
                float k = 1f - t;
                transform.localEulerAngles = from3 + new Vector3(UnityEngine.Random.Range(-to3.x, to3.x), UnityEngine.Random.Range(-to3.y, to3.y), UnityEngine.Random.Range(-to3.z, to3.z)) * k;
                break;
        }
    }

    void Update()
    {
        if (!running) return;
        bool unscaled = args.Contains("ignoretimescale") && (bool)args["ignoretimescale"];
        elapsed += (unscaled ? Time.unscaledDeltaTime : Time.deltaTime) * rate;
        if (elapsed < delay) return;
        if (!captured) Capture();
        if (!running) return;
        float t = duration > 0f ? Mathf.Clamp01((elapsed - delay) / duration) : 1f;
        Apply(reverse ? 1f - t : t);
        if (t < 1f) return;
        if (loop == LoopType.none)
        {
            Halt();
            if (args.Contains("oncomplete"))
            {
                GameObject receiver = args.Contains("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
                receiver.SendMessage((string)args["oncomplete"], args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
            }
            return;
        }
        elapsed = delay;
        if (loop == LoopType.pingPong) reverse = !reverse;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
    public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, "move", "from"); }
    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "move", "by"); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
    public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, "scale", "from"); }
    public static void ScaleFrom(GameObject target, Vector3 scale, float time) { ScaleFrom(target, Hash("scale", scale, "time", time)); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
    public static void RotateFrom(GameObject target, Hashtable args) { Launch(target, args, "rotate", "from"); }
    public static void ColorFrom(GameObject target, Hashtable args) { Launch(target, args, "color", "from"); }
    public static void ColorFrom(GameObject target, Color color, float time) { ColorFrom(target, Hash("color", color, "time", time)); }
    public static void AudioTo(GameObject target, Hashtable args) { Launch(target, args, "audio", "to"); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "to"); }
    public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, args, "shake", "rotation"); }

    /// <summary>Stops and removes every tween on the target.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (iTween tw in target.GetComponents<iTween>()) tw.Halt();
    }

    public static void StopByName(GameObject target, string name)
    {
        if (target == null) return;
        foreach (iTween tw in target.GetComponents<iTween>()) if (tw.tweenName == name) tw.Halt();
    }

    // ---- camera fade: a full-screen black sprite over the view ----

    static GameObject cameraFade;

    public static GameObject CameraFadeAdd()
    {
        if (cameraFade == null)
        {
            cameraFade = new GameObject("iTween Camera Fade");
            // The renderer gets no sprite, so unlike iTween's fade, which covers the screen,
            // nothing is drawn. Only the colour's alpha changes, as CameraFadeAlpha reads it.
            cameraFade.AddComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        }
        return cameraFade;
    }

    /// <summary>The fade's opacity now (0 when there is none).</summary>
    public static float CameraFadeAlpha { get { return cameraFade == null ? 0f : cameraFade.GetComponent<SpriteRenderer>().color.a; } }

    public static void CameraFadeTo(Hashtable args) { Launch(CameraFadeAdd(), args, "camerafade", "to"); }

    public static void CameraFadeFrom(Hashtable args)
    {
        GameObject fade = CameraFadeAdd();
        SpriteRenderer r = fade.GetComponent<SpriteRenderer>();
        r.color = new Color(0, 0, 0, F(Clean(args), "amount", 1f));
        Hashtable to = Clean(args);
        to["amount"] = 0f;
        Launch(fade, to, "camerafade", "to");
    }
}

/// <summary>One tween set up like inspector data (its iTween method name and arguments); plays on
/// start unless told not to.</summary>
public class iTweenEvent : MonoBehaviour
{
    public string tweenName = "";
    public bool playAutomatically = true;
    public float delay;
    public string type = "MoveTo";
    public Hashtable values = new Hashtable();

    void Start()
    {
        if (playAutomatically) Play();
    }

    public void Play() { StartCoroutine(Play_Internal()); }

    IEnumerator Play_Internal()
    {
        if (delay > 0f) yield return new WaitForSeconds(delay);
        Hashtable args = new Hashtable(values);
        if (tweenName != "") args["name"] = tweenName;
        typeof(iTween).GetMethod(type, new[] { typeof(GameObject), typeof(Hashtable) }).Invoke(null, new object[] { gameObject, args });
    }

    public void Stop()
    {
        if (tweenName != "") iTween.StopByName(gameObject, tweenName);
        else iTween.Stop(gameObject);
    }
}

/// <summary>A named list of path nodes.</summary>
public class iTweenPath : MonoBehaviour
{
    public string pathName = "";
    public List<Vector3> nodes = new List<Vector3>();
    public int nodeCount { get { return nodes.Count; } }
}
