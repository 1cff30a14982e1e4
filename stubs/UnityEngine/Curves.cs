// Stand-in for Unity's AnimationCurve (Hermite keys, clamped outside the keys), Keyframe and
// Gradient (its colour and alpha keys).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keyframes are re-sorted by time whenever keys are set. Evaluate finds the pair around t and
    /// blends them with cubic Hermite terms scaled by the gap. It holds the first value of the pair
    /// when either tangent is infinite.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = (Keyframe[])(value ?? new Keyframe[0]).Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }
        public float Evaluate(float t)
        {
            if (m_Keys.Length == 0) return 0f;
            if (t <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (t >= last.time) return last.value;
            int i = 1;
            while (m_Keys[i].time < t) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float dt = k1.time - k0.time;
            float u = (t - k0.time) / dt, u2 = u * u, u3 = u2 * u;
            return (2f * u3 - 3f * u2 + 1f) * k0.value + (u3 - 2f * u2 + u) * k0.outTangent * dt
                + (-2f * u3 + 3f * u2) * k1.value + (u3 - u2) * k1.inTangent * dt;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>
    /// Unlike Unity's Gradient, this one has no Evaluate, so it only stores its colour and alpha
    /// keys.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_Colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])m_Colors.Clone(); } set { m_Colors = (GradientColorKey[])value.Clone(); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])m_Alphas.Clone(); } set { m_Alphas = (GradientAlphaKey[])value.Clone(); } }

        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas)
        {
            colorKeys = colors;
            alphaKeys = alphas;
        }
    }
}
