// Stand-in for Pigeon Coop Toolkit's trail renderers (the project's copy, whose data has
// SizeOverTime): plain holders of the trail data and the emit switch; nothing is drawn.
using System;
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    [Serializable]
    public class PCTrailRendererData
    {
        public float Lifetime = 1f;
        public AnimationCurve SizeOverLife = new AnimationCurve();
        public AnimationCurve SizeOverTime = new AnimationCurve();
        public Gradient ColorOverLife = new Gradient();
        public bool UsingSimpleSize;
        public float SimpleSizeOverLifeStart, SimpleSizeOverLifeEnd;
    }

    public class TrailRenderer_Base : MonoBehaviour
    {
        public PCTrailRendererData TrailData = new PCTrailRendererData();
        public bool Emit = true;

        public void ClearSystem(bool emitState)
        {
            Emit = emitState;
        }
    }

    public class SmoothTrail : TrailRenderer_Base { }
}
