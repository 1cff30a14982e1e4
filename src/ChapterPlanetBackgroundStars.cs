/*
 * In Awake, pools numStars copies of the star prefab and spawns each one in a ring around this
 * object, parented to it, with a random size passed to BackgroundStar.Setup.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChapterPlanetBackgroundStars : LittleMissBehaviour {

    public BackgroundStar bgStarPrefab;

    public float innerRadius;
    public float outerRadius;

    public float minSize;
    public float maxSize;

    public int numStars;

    [HideInInspector]
    public List<BackgroundStar> stars;

    private void Awake() {
        stars = new List<BackgroundStar>(numStars);

        bgStarPrefab.CreatePool(numStars);

        for (int i = 0; i < numStars; i++) {
            // A random angle and a distance between innerRadius and outerRadius; with 5 and 8,
            // each star lands 5 to 8 units from the centre.
            Vector3 pos = transform.position + Util.AngleToUnitVector(Random.Range(0f, 360f), true) * Random.Range(innerRadius, outerRadius);

            BackgroundStar star = bgStarPrefab.Spawn(pos);
            star.transform.parent = transform;

            star.Setup(Random.Range(minSize, maxSize));
            stars.Add(star);
        }
    }
}
