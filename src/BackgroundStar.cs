/*
 * Animates one background star sprite: Awake picks a random tint between color1 and color2 and a
 * phase offset, Setup fixes its base size, and Update, on one frame in four, sets alpha from
 * alphaCurve at the ChapterPlanet lerp ratio and pulses the scale.
 */
using UnityEngine;

public class BackgroundStar : LittleMissBehaviour {

    private const int ROUND_ROBIN_SIZE = 4;

    public static int numStars = 0;

    public AnimationCurve alphaCurve;

    public Color color1;
    public Color color2;

    private Color defaultColor;

    private float defaultSize;

    private float timeOffset;

    private int roundRobinID;

    private void Awake() {
        // Stars are dealt into four groups in Awake order, so star 5 gets ID 1 and does its Update
        // work on frames 1, 5, 9 and so on.
        roundRobinID = numStars % ROUND_ROBIN_SIZE;
        numStars++;

        spriteRenderer.color = defaultColor = Color.Lerp(color1, color2, Random.value);
        timeOffset = Random.Range(0f, 3f);
    }

    public void Setup(float size) {
        defaultSize = size;
        transform.localScale = Vector3.one*defaultSize;
    }

    public bool IsRoundRobinTurn() {
        return (Time.frameCount % ROUND_ROBIN_SIZE == roundRobinID);
    }

    private void Update() {
        if (!IsRoundRobinTurn()) {
            return;
        }

        Util.SetRotZ(transform, 0f);

        spriteRenderer.color = Util.SetAlpha(defaultColor, alphaCurve.Evaluate(ChapterPlanet.Instance.GetLerpRatio()));

        float p = Mathf.Sin(2.5f*(Time.time + timeOffset))*0.125f;
        // Scale swings between 0.875 and 1.125 times defaultSize, which stays 0 until Setup runs.
        transform.localScale = (1f+p)*defaultSize*Vector3.one;
    }
}
