/*
 * Gives a GUIText a drop shadow by cloning it, offsetting the copy down and right by distance
 * pixels, and parenting it under the original. Each LateUpdate copies the text with anything
 * between angle brackets removed and repositions the shadow. It also mirrors the enabled state and
 * clears the shadow when the original's color is clear.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class TextShadow : LittleMissBehaviour {


    public int distance = 3;
    public Color color = Color.black;

    GUIText thisGuiText;
    GUIText shadow;
    Transform thisTransform;
    Transform shadowTransform;

    void Start() {
        thisGuiText = GetComponent<GUIText>();
        shadow = Instantiate(thisGuiText) as GUIText;
        shadow.color = color;
        shadow.pixelOffset = new Vector2(distance, -distance);

        Vector3 pos = shadow.transform.position;
        pos.z -= 0.1f;
        shadow.transform.position = pos;

        thisTransform = transform;
        shadowTransform = shadow.transform;
        shadowTransform.parent = thisTransform;

        // The clone carries a copy of this script, removed so it doesn't create a shadow of its
        // own.
        Destroy(shadow.GetComponent<TextShadow>());
    }

    void LateUpdate() {
        // The non-greedy match strips each tag separately, so "<b>Hi</b>" becomes "Hi".
        shadow.text = Regex.Replace(thisGuiText.text, @"<.*?>", string.Empty);
        Vector3 pos = thisTransform.position;
        // Each frame the shadow is placed 50 lower in z than the original, replacing the 0.1
        // offset set in Start.
        pos.z -= 50f;
        shadowTransform.position = pos;
        shadow.enabled = thisGuiText.enabled;

        if (thisGuiText.color == Color.clear)
        {
            shadow.color = Color.clear;
        }
        else
        {
            shadow.color = color;
        }
    }
}
