/*
 * Draws one star of the secret-star constellation. ChapterPlanetSecretStars calls Setup from its
 * Awake, so filled and justFound are set before this Start reads them. Start decides whether the
 * line to the linked stars is shown and, once every secret is found, starts one pulse. Update
 * redraws the line every frame with one segment per linked star, using a slowly drifting alpha, or
 * the pulse alpha while pulsing is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChapterPlanetSecretStar : LittleMissBehaviour {

    private const float PULSE_TIME = 5.0f;

    public SpriteRenderer outlineSprite;
    public SpriteRenderer barSprite;

    public float minSize;
    public float maxSize;

    public List<ChapterPlanetSecretStar> linkedStars;
    public LineRenderer constellationLine;

    private float defaultSize;

    private Color defaultColor;
    private Color defaultBarColor;

    [HideInInspector]
    public bool filled;
    [HideInInspector]
    public bool justFound;

    private bool pulsing;
    private float pulseVal;

    public void Setup(bool _filled, bool _justFound) {
        filled = _filled;
        justFound = _justFound;

        float randomSize = Random.Range(minSize, maxSize);

        transform.localScale = Vector3.one*randomSize;

        defaultSize = randomSize;

        defaultColor = spriteRenderer.color;

        outlineSprite.color = defaultColor;
        spriteRenderer.color = defaultColor;

        defaultBarColor = barSprite.color;

        transform.localEulerAngles = Vector3.zero;

        // An unfilled star is hidden entirely; it reappears, as an outline only, if a filled
        // neighbour's Start calls ShowOutline on it.
        spriteRenderer.enabled = filled;
        barSprite.enabled = filled;
        if (!filled) {
            gameObject.SetActive(false);
        }

        // A newly found star starts six times larger and half-way to white, then shrinks back over
        // 5 s and returns to its colour over 4 s.
        if (filled && justFound) {
            transform.localScale = Vector3.one*6*randomSize;
            LeanTween.scale(gameObject, Vector3.one*randomSize, 5f).setEase(LeanTweenType.easeInOutSine);

            spriteRenderer.color = Color.Lerp(defaultColor, Color.white, 0.5f);
            LeanTween.color(gameObject, defaultColor, 4f).setEase(LeanTweenType.easeInOutSine);
        }
    }

    public void ShowOutline() {
        gameObject.SetActive(true);
        spriteRenderer.enabled = false;
    }

    private void Start() {
        // Two vertices per linked star: even ones sit at this star and odd ones at the linked
        // star.
        constellationLine.SetVertexCount(linkedStars.Count*2);

        bool showLine = true;

        // The line shows only if this star and every linked star are filled; the first unfilled
        // neighbour found gets its outline shown, and the search stops there.
        if (filled) {
            for (int i=0; i<linkedStars.Count; i++) {
                if (!linkedStars[i].filled) {
                    linkedStars[i].ShowOutline();
                    showLine = false;
                    break;
                }
            }
        }
        else {
            showLine = false;
        }

        constellationLine.gameObject.SetActive(showLine);

        if (GameState.Instance.HasFoundAllSecrets()) {
            StartCoroutine(Pulse());
        }
    }

    private IEnumerator Pulse() {
        // After a random 2 to 3 s wait, the star swells to 1.5 times its size and moves toward
        // white while line alpha goes from 0.1 to 0.33 over 1 s, holds for 1 to 1.5 s, then
        // returns over 3 s.
        yield return new WaitForSeconds(Random.Range(2f, 3f));
        pulsing = true;
        LeanTween.scale(gameObject, Vector3.one*1.5f*defaultSize, 1f).setEase(LeanTweenType.easeInOutSine);

        Color pulseColor = Color.Lerp(defaultColor, Color.white, Random.Range(0.33f, 0.66f));
        GameState.Instance.ColorTo(gameObject, pulseColor, 1f);

        LeanTween.value(gameObject, UpdatePulseVal, 0.1f, 0.33f, 1f);

        yield return new WaitForSeconds(Random.Range(1f, 1.5f));

        LeanTween.scale(gameObject, Vector3.one*defaultSize, 3f).setEase(LeanTweenType.easeInOutSine);
        GameState.Instance.ColorTo(gameObject, defaultColor, 3f);

        LeanTween.value(gameObject, UpdatePulseVal, 0.33f, 0.1f, 3f);

        yield return new WaitForSeconds(3f);
        pulsing = false;
    }

    private void UpdatePulseVal(float val) {
        pulseVal = val;
    }

    public bool IsFilled() {
        return filled;
    }

    private void Update() {

        for (int i=0; i<linkedStars.Count; i++) {
            // Alpha drifts between 0.05 and 0.1 with a period of about 63 s.
            float alpha = (0.075f + Mathf.Sin(0.1f*Time.time)*0.025f);

            if (pulsing) {
                alpha = pulseVal;
            }

            Color curColor = new Color(1f, 1f, 1f, alpha);
            constellationLine.SetColors(curColor, curColor);
        }

        for (int i=0; i<linkedStars.Count; i++) {
            constellationLine.SetPosition(2*i, transform.position);
            constellationLine.SetPosition(2*i + 1, linkedStars[i].transform.position);
        }
    }

}
