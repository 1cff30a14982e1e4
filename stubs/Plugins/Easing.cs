// Easing curves shared by the iTween and LeanTween stand-ins: t in [0, 1] to eased progress.
using System;

namespace UnityEngine.StandIn
{
    public static class Easing
    {
        public static float Apply(string name, float t)
        {
            switch (name)
            {
                case "easeInQuad": return t * t;
                case "easeOutQuad": return t * (2f - t);
                case "easeInOutQuad": return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case "easeOutCubic": { float u = 1f - t; return 1f - u * u * u; }
                case "easeInOutCubic": return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case "easeInOutQuint": return t < 0.5f ? 16f * t * t * t * t * t : 1f - 16f * (float)Math.Pow(1f - t, 5);
                case "easeInSine": return 1f - (float)Math.Cos(t * Math.PI / 2);
                case "easeOutSine": return (float)Math.Sin(t * Math.PI / 2);
                case "easeInOutSine": return 0.5f - 0.5f * (float)Math.Cos(t * Math.PI);
                case "easeOutExpo": return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case "easeInOutExpo":
                    if (t <= 0f || t >= 1f) return t;
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                // Any name not listed falls back to linear here, unlike iTween, which also eases
                // by back, bounce, elastic and spring curves.
                default: return t;
            }
        }
    }
}
