/*
 * A ScriptableObject asset holding one tree type's settings: growth and colour flags, random seed,
 * fruit and branch parameters, effect and branch prefabs, audio clips and trunk offset.
 */
using UnityEngine;

[System.Serializable]
public class TreeParms : ScriptableObject {

    public BranchParms branchParms;

    public FruitParms fruitParms;

    public bool autoGrow = false;

    public bool instant = false;
    public bool instantDecay = false;
    public bool regrow = false;
    public bool isRoots = false;
    public bool hideTrunk = false;
    public bool isRed = false;
    public bool isBush = false;
    public bool isWhite = false;

    public int randomSeed = -1;

    public bool hasFruit = true;

    public Transform branchPrefab;

    /// <summary>
    /// Can point to a second TreeParms asset, so one asset can reference another's settings.
    /// </summary>
    public TreeParms rootsParms;

    public ParticleSystem pruneEffectPrefab;
    public ParticleSystem infectionEffectPrefab;
    public FruitRedistEffect fruitRedistEffectPrefab;
    public PollenEffect pollenEffectPrefab;

    public AudioClip[] plantClips;
    public AudioClip growLoopClip;
    public AudioClip[] growOneShotClips;
    public AudioClip[] treeCrackClips;

    /// <summary>
    /// Defaults to one unit up along Y.
    /// </summary>
    public Vector3 trunkTopOffset = new Vector3(0, 1, 0);

    public int maxExtendedDepth = 20;
}
