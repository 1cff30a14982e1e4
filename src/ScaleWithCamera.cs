/*
 * Each frame, scales the object from its starting scale by the camera's vertical size ratio,
 * shrinking uniformly so x stays within a positive maxScaleX.
 */
using UnityEngine;

public class ScaleWithCamera : LittleMissBehaviour
{
    Vector3 defaultScale;
    public float maxScaleX = -1f;
    
    // Use this for initialization
    void Start()
    {
        defaultScale = transform.localScale;
    }
    
    // Update is called once per frame
    void Update()
    {
        Vector3 scale = defaultScale*CameraController.GetSizeRatio().y;
        if (maxScaleX > 0f && scale.x > maxScaleX)
        {
            // scale.x 3 with a max of 2 multiplies every axis by 2/3.
            float ratio = maxScaleX/scale.x;
            scale *= ratio;
        }
        transform.localScale = scale;

    }
}
