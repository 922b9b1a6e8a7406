using UnityEngine;

/// <summary>
/// Turns the image in fixed steps instead of smoothly, giving a ticking spinner.
/// </summary>
public class LoadingRotation : MonoBehaviour
{
    public RectTransform loadingImage;
    
    public float timeStep;
    
    public float oneStepAngle;
    
    private float _startTime;
    
    void Start()
    {
        _startTime = Time.time; // Initialize the timer
    }
    
    void Update()
    {
        // Check the elapsed time using Time.time instead of Time.deltaTime
        if (Time.time - _startTime >= timeStep)
        {
            // Rotate the object by the given angle
            var currentAngles = loadingImage.localEulerAngles;
            currentAngles.z += oneStepAngle; // Rotate on the Z-axis
            loadingImage.localEulerAngles = currentAngles;

            // Reset the time after rotating the object
            _startTime = Time.time; // Update the start time
        }
    }
}
