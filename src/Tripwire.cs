/*
 * Makes a wire sprite shimmer while it is off, and switches it on or off through two
 * signal-receiving methods that set its colour and forward onOn or onOff.
 */
using UnityEngine;

public class Tripwire : LittleMissBehaviour {

	public SpriteRenderer wireSprite;

    public Signal onOn;
    public Signal onOff;

    public Color onColor;
    public Color offColor;

    public Color shimmerColor;

    private bool isOn = false;

    private float randOffset;

    void Awake()
    {
        wireSprite.color = offColor;
        // A random phase keeps several wires from shimmering in step.
        randOffset = UnityEngine.Random.Range(0, 15f);
    }

    void Update()
    {
        if(!isOn)
            UpdateShimmer();
    }

    void UpdateShimmer()
    {
        // scale runs from 0 to 1 and repeats about every 2.5 seconds (2π / 2.5).
        float scale = .5f + .5f * Mathf.Sin(Time.time * 2.5f + randOffset);
        wireSprite.color = Color.Lerp(isOn ? onColor : offColor, shimmerColor, scale);
    }

    [Signal]
    void On()
    {
        // Repeated On calls don't replay the sound or fire onOn again.
        if(isOn) return;

        isOn = true;
        wireSprite.color = onColor;
        audio.Play();
        onOn.Invoke();
    }

    [Signal]
    void Off()
    {
        if(!isOn) return;

        isOn = false;
        wireSprite.color = offColor;
        onOff.Invoke();
    }
}
