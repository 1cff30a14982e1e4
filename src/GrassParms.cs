/*
 * Tuning asset for grass: segment count, prefabs and scales. trunkTopOffset.y is the fraction of a
 * segment's height at which the next segment attaches.
 */
using UnityEngine;

[System.Serializable]
public class GrassParms : ScriptableObject
{
    public bool instant = false;
    public bool regrow = false;
    public int numSegments;
    public Transform segmentPrefab;
    public ParticleSystem pruneEffectPrefab;
    public ParticleSystem infectionEffectPrefab;

    public float startScale = 1f;
    public float scaleChange = 0.2f;
    public float scaleRandom = 0.1f;
    public Vector3 trunkTopOffset = new Vector3(0f, 0.97f, 0f);
}
