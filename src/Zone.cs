/*
 * A planting zone that can stay dormant until a tree reaches its seed marker. While dormant, each
 * Update scans the branches of every live, non-red tree except the one grown from its own seed. A
 * branch end within 0.85 units wakes the zone, and one within 1.75 units spawns pollen. Waking
 * waits for the tree's pollen release, restores the colours, fires onWakeUp, sets camera defaults
 * at checkpoints, may plant a seed by itself, then fades the seed marker out. Plant uses up a seed
 * and resizes the collider margin, and Toggle shows or hides the fade sprites.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Zone : LittleMissBehaviour {

    public TreeParms treeParmsOverride;

    public bool isDormant;
    public bool autoGrow;
    public bool isCheckpoint;

    public int randomSeedOverride = -1;

    public float marginOverride = -1.0f;

    /// <summary>
    /// Starts at 1, and the starting value is also the cap for IncrementSeeds.
    /// </summary>
    private int seeds = 1;

    public SpriteRenderer topFade;
    public SpriteRenderer bottomFade;

    public SpriteRenderer seed;

    public Color dormantColor;
    public Color dormantBottomColor;

    public BoxCollider2D col;
    public bool isGround = true;

    public Seed seedPrefab;

    public Obstacle[] obstaclesForTrunkToIgnore;

    public ParticleSystem dormantEffect;

    public Signal[] onWakeUp;
    public Signal[] onPlant;

    public Transform cameraCheckpoint;

    [HideInInspector]
    public float direction;
    [HideInInspector]
    public float bottomEdge;

    private Color seedDefaultColor;
    private Color topFadeDefaultColor;
    private Color bottomFadeDefaultColor;
    
    [HideInInspector]
    public int id;
    public static int numZones = 0;
    private int roundRobinID;
    private const int MAX_ROUND_ROBIN_SIZE = 5;
    private static int roundRobinSize;
    private int branchesRoundRobinIndex = 0;

    private Vector3 seedAdjustedPos;

    private const float INITIAL_MARGIN = 1.25f;
    private const float MARGIN = .75f;
    /// <summary>
    /// 0.85 squared.
    /// </summary>
    private const float WAKE_DIST_SQ = .7225f;
    private const float POLLEN_DIST = 1.75f;
    /// <summary>
    /// 1.75 squared, matching POLLEN_DIST.
    /// </summary>
    private const float POLLEN_DIST_SQ = 3.0625f;
    
    private int seeds_startSeeds;
    private bool seeds_firstTimePlant = true;

    [HideInInspector]
    public Vector4 surfaceLine;
    private Vector3 topLeft, topRight;

    [HideInInspector]
    public Seed mySeed;

    private bool startedDormant;

    private float dormantTimer;

    [HideInInspector]
    public Tree myTree;

    private Bounds dormantBounds;

    private const float BACK_TO_DORMANT_TIME = .75f;

    private Vector2 defaultColSize;
    private float actualXSize;

	private void Awake () {
        seedDefaultColor = seed.color;
        topFadeDefaultColor = topFade.color;
        bottomFadeDefaultColor = bottomFade.color;

        startedDormant = isDormant;
        seeds_startSeeds = seeds;

        numZones++;
        // Ground zones and awake zones all get id 0. A dormant non-ground zone gets its creation
        // index, so the third zone created gets id 2.
        if (isGround || !isDormant)
            id = 0;
        else
            id = numZones - 1;
        roundRobinID = id % MAX_ROUND_ROBIN_SIZE;

        roundRobinSize = Mathf.Min(numZones, MAX_ROUND_ROBIN_SIZE);

        //top zone has its own rotation, but since the zone regeions are set via
        //world positions we'll need to collect those values without rotating first
        direction = transform.eulerAngles.z;
        // With rotation zeroed, the collider bounds give the unrotated top corners. These are
        // stored in local space, then the rotation is restored and they are turned back into world
        // space, so they follow the zone's tilt.
        Quaternion oldRot = col.transform.rotation;
        transform.rotation = Quaternion.identity;

        topLeft = new Vector3(-col.bounds.extents.x, col.bounds.extents.y, 0) + col.bounds.center;
        topLeft = transform.InverseTransformPoint(topLeft);

        topRight = new Vector3(col.bounds.extents.x, col.bounds.extents.y, 0) + col.bounds.center;
        topRight = transform.InverseTransformPoint(topRight);

        transform.rotation = oldRot;

        topLeft = transform.TransformPoint(topLeft);
        topRight = transform.TransformPoint(topRight);

        // Packs the two world top corners as (left x, left y, right x, right y).
        surfaceLine = new Vector4(topLeft.x, topLeft.y, topRight.x, topRight.y);

        bottomEdge = topFade.transform.position.y - topFade.bounds.extents.y;

        defaultColSize = col.size;

        // World width of the collider's bounds at Awake; SetMargin divides by it.
        actualXSize = col.bounds.size.x;

        SetMargin();

        dormantBounds = new Bounds(transform.position, Vector3.one * POLLEN_DIST);

        if(isDormant)
        {
            MakeDormant();
        }

        if(autoGrow)
            topFade.gameObject.SetActive(false);
	}

    private void SetMargin()
    {
        // Order of choice: a non-negative override wins, then 1.25 before the first plant, else
        // 0.75. After the first plant in the first level the margin is 0, even with an override.
        // For example, 0.75 on a 3-unit-wide zone adds 0.25 per side, so col.size.x grows by 0.5.
        float margin = MARGIN;
        if(marginOverride >= 0)
            margin = marginOverride;
        else if(seeds_firstTimePlant)
            margin = INITIAL_MARGIN;

        if(!seeds_firstTimePlant && GameState.Instance.IsFirstLevel())
        {
            margin = 0f;
        }

        margin = margin / actualXSize;
        // Starts from defaultColSize, so repeated calls don't add up.
        Vector2 size = defaultColSize;
        size.x += margin * 2;
        col.size = size;
    }
    private void OnDestroy()
    {
        numZones--;
        if(numZones < 0)
            numZones = 0;
    }

    public void MakeDormant(float delayOnFlag = 0)
    {
        seed.color = seedDefaultColor;
        topFade.color = dormantColor;
        bottomFade.color = dormantBottomColor;
        seed.gameObject.SetActive(true);
        // Wake and pollen distances are measured from this position, taken when the zone goes
        // dormant.
        seedAdjustedPos = seed.transform.position;

        dormantEffect.gameObject.SetActive(true);

        // Decays the tree grown from this zone's seed and forgets the seed.
        if(mySeed != null && mySeed.myTree != null)
            mySeed.myTree.Decay(1.5f);
        mySeed = null;

        // With a delay, the visuals change at once but isDormant is set only later, so planting
        // stays possible and branch scanning waits until then.
        if (delayOnFlag > 0)
        {
            StartCoroutine(MakeDormant_Internal(delayOnFlag));
        }
        else
        {
            isDormant = true;
        }
    }

    private IEnumerator MakeDormant_Internal(float delay)
    {
        yield return new WaitForSeconds(delay);
        isDormant = true;
    }

    public void WakeUp(Tree tree)
    {
        if(!isDormant) return;

        StartCoroutine(WakeUp_Internal(tree));
    }

    private bool isWakingUp = false;

    private IEnumerator WakeUp_Internal(Tree tree)
    {
        // Cleared before the first yield, so another WakeUp during the pollen release returns
        // early.
        isDormant = false;

        // isWakingUp makes CanPlant refuse while the pollen release and wake-up events run.
        isWakingUp = true;
        if(tree != null)
            yield return StartCoroutine(tree.ReleasePollen(this));


        topFade.color = topFadeDefaultColor;
        bottomFade.color = bottomFadeDefaultColor;
        seed.color = autoGrow ? Color.black : Color.white;

        audio.Play();
        dormantEffect.Stop();

        for (int i = 0; i < onWakeUp.Length; i++)
        {
            onWakeUp[i].Invoke();
        }

        if(isCheckpoint)
        {
            // Passes the checkpoint's Y scale and position to the camera controller as its new
            // defaults.
            LevelState.Instance.camController.SetDefaults(cameraCheckpoint.localScale.y, cameraCheckpoint.position);
        }

        isWakingUp = false;

        float fadeTime = 2f;

        yield return new WaitForEndOfFrame();

        if(autoGrow)
        {
            // autoGrow zones plant a seed themselves and shorten the marker fade from 2 s to 0.5
            // s.
            mySeed = seedPrefab.Spawn(seed.transform.position, seed.transform.rotation);        
            mySeed.Setup(seed.transform.position, this, null, true);
            fadeTime = .5f;
        }

        // The marker fades to zero alpha and is deactivated once the fade time has passed.
        GameState.Instance.ColorTo(seed.gameObject, seed.color.SetAlpha(0f), fadeTime);

        yield return new WaitForSeconds(fadeTime);

        seed.gameObject.SetActive(false);
    }
	
    public bool IsRoundRobinTurn()
    {
        return Time.frameCount % roundRobinSize == roundRobinID;
    }
	void Update () {
        if (isDormant)
        {
            UpdateDormancy();
        }
	}

    void UpdateDormancy()
    {
        for (int t = 0; t < GameState.Instance.trees.Count; t++)
        {
            Tree tree = GameState.Instance.trees[t];

            // Skips the tree grown from this zone's own seed.
            if(mySeed != null && mySeed.myTree != null && mySeed.myTree == tree)
                continue;

            if (tree.isDecaying || tree.parms.isRed)
                continue;

            for (int b = 0; b < tree.GetTreeBranches().Length; b++)
            {
                TreeBranch branch = tree.GetTreeBranches()[b];
                if (branch == null) break;

                if (!branch.IsRoundRobinTurn(branchesRoundRobinIndex, 20)) continue;

                // An end 0.8 away gives 0.64 and wakes the zone; 1.5 away gives 2.25 and spawns
                // pollen; 2 away gives 4 and does nothing.
                float distSqr = (branch.GetEndPos(false) - seedAdjustedPos).sqrMagnitude;
                
                if (distSqr < WAKE_DIST_SQ)
                {
                    WakeUp(tree);
                    // Returning skips the index advance for this frame.
                    return;
                }
                else if(distSqr < POLLEN_DIST_SQ)
                {
                    branch.SpawnPollen(this);
                }
            }
        }

        branchesRoundRobinIndex++;
    }

    public bool CanPlant(Vector2 pos)
    {
        // A count of 0 still passes this check; AvailableSeeds is the one that needs a positive
        // count.
        if(seeds < 0 || isDormant || isWakingUp)
            return false;

        return PruneUtil.IsInside(col, pos, -1f);
    }

    //Zone fading
    public void Toggle(bool value, bool fade = false, float fadeTime = -1.0f)
    {
        if(fade)
        {
            StartCoroutine(ToggleZones_Internal(value, fadeTime));
        }
        else
            topFade.enabled = bottomFade.enabled = value;
    }

    private IEnumerator ToggleZones_Internal(bool value, float fadeTime = -1.0f)
    {
        // Fades take 0.5 s for a dormant zone and 3 s otherwise, unless a non-negative fadeTime is
        // given.
        float time = isDormant ? .5f : 3f;
        if(fadeTime >= 0)
            time = fadeTime;

        // The current alphas are the targets to restore.
        float zoneStartAlpha = topFade.color.a;
        float bottomFadeStartAlpha = bottomFade.color.a;

        if(value)
        {
            // Fade-in enables the sprites at zero alpha, waits one second, then tweens back to the
            // captured alphas.
            bottomFade.enabled = topFade.enabled = value;
            topFade.color = topFade.color.SetAlpha(0f);
            bottomFade.color = bottomFade.color.SetAlpha(0f);

            yield return new WaitForSeconds(1f);

            GameState.Instance.ColorTo(topFade.gameObject, topFade.color.SetAlpha(zoneStartAlpha), time);
            GameState.Instance.ColorTo(bottomFade.gameObject, bottomFade.color.SetAlpha(bottomFadeStartAlpha), time);
        }
        else
        {
            GameState.Instance.ColorTo(topFade.gameObject, topFade.color.SetAlpha(0), time);
            GameState.Instance.ColorTo(bottomFade.gameObject, bottomFade.color.SetAlpha(0), time);

            // Waits out the whole fade before disabling the sprites.
            yield return new WaitForSeconds(time);

            bottomFade.enabled = topFade.enabled = value;
            // The hidden sprites get their alphas back, so a later fade-in has a target to reach.
            topFade.color = topFade.color.SetAlpha(zoneStartAlpha);
            bottomFade.color = bottomFade.color.SetAlpha(bottomFadeStartAlpha);
        }
    }

    public bool AvailableSeeds()
    {
        return !isDormant && seeds > 0;
    }

    public void IncrementSeeds()
    {
        // Capped at the starting count, so with the default of 1 the count never goes above 1.
        seeds = Mathf.Min(seeds+1, seeds_startSeeds);
    }

    public void Plant(Tree tree)
    {
        // The first plant switches the margin away from the initial value.
        if (seeds_firstTimePlant)
        {
            seeds_firstTimePlant = false;
            SetMargin();
        }

        myTree = tree;

        if(isCheckpoint)
        {
            LevelState.Instance.activeZoneCheckpoint = this;
        }

        for (int i = 0; i < onPlant.Length; i++)
        {
            onPlant[i].Invoke();
        }

        DecrementSeeds();
    }

    private void DecrementSeeds()
    {
        seeds--;
    }

    public bool CheckBrokeThroughSurface(Vector2 pos)
    {
        // Positive when pos lies on the zone's rotated up side of the surface line. Unrotated,
        // with topLeft at y 2, pos at y 2.1 gives 0.1, so it returns true.
        return Vector2.Dot(transform.rotation * Vector2.up, pos - (Vector2)topLeft) > 0;
    }

    public bool IsVisible()
    {
        return bottomFade.isVisible;
    }
}
