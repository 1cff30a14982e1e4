/*
 * Spins its transform about an axis at one revolution per revolutionTime seconds. The pivot is an
 * offset from its own position when local, or a world point otherwise. It can be paused, and its
 * speed can be scaled relative to the starting period.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public Vector3 axis;
    public Vector3 pivot;
    public bool local = true;
    public float revolutionTime = 5f;

    bool paused;
    float defaultRevolutionTime;

    // Use this for initialization
    void Start()
    {
        defaultRevolutionTime = revolutionTime;
    }

    // Update is called once per frame
    void Update()
    {
        if (paused) return;

        Vector3 newPivot = local ? transform.position + pivot : pivot;
        transform.RotateAround(newPivot, axis, 360 * Time.deltaTime / revolutionTime);
    }

    public void Pause()
    {
        paused = true;
    }

    public void Unpause()
    {
        paused = false;
    }

    public void SetRate(float rate)
    {
        // Rate 2 turns a 5s period into 2.5s; rates always scale the period captured in Start.
        revolutionTime = defaultRevolutionTime / rate;
    }
}
