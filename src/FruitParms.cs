/*
 * Serializable asset holding the fruit prefab and depth and length limits for spawning fruit.
 */
using UnityEngine;

[System.Serializable]
public class FruitParms : ScriptableObject{
    public Fruit fruitPrefab;

    public int minFruitDepth = 7;
    public int maxFruitDepth = 8;
    public float minLengthToSpawnFruit = 0.125f;
}
