using UnityEngine;
using System.Collections;

public class S_FireRandomizer : MonoBehaviour
{
    [SerializeField] private Light _light;

    [Header("Intensity controls")]
    [SerializeField] private float _minIntensity;
    [SerializeField] private float _maxIntensity;
    [SerializeField] private float _minIntensityChangeSpeed;
    [SerializeField] private float _maxIntensityChangeSpeed;

    [Tooltip("Needs to be on the parent object of the light source, and the light source should be offset from the parent object.")]
    [Header("Rotation controls")]
    [SerializeField] private float _minRotationChangeSpeed;
    [SerializeField] private float _maxRotationChangeSpeed;

    private bool isRandomizingIntensity = false;
    private bool isRandomizingRotation = false;

    /// <summary>
    /// Each coroutine sets its flag on its first line, before StartCoroutine returns, so Update
    /// never starts a second copy while one runs.
    /// </summary>
    private void Update()
    {
        if (!isRandomizingIntensity)
        {
            StartCoroutine(RandomizeIntensity());
        }
        if (!isRandomizingRotation)
        {
            StartCoroutine(RandomizeRotation());
        }
    }

    private IEnumerator RandomizeIntensity()
    {
        isRandomizingIntensity = true;

        // Generate random values for the light intensity and change speed
        float targetIntensity = Random.Range(_minIntensity, _maxIntensity);
        float intensityChangeSpeed = Random.Range(_minIntensityChangeSpeed, _maxIntensityChangeSpeed);

        // The "speed" values are durations in seconds: a value of 2 means the change takes 2 s.
        float timeToChange = intensityChangeSpeed;
        float originalIntensity = _light.intensity;

        // The lerp fraction is t / timeToChange, so 0.5 s into a 1 s change gives the midpoint. A
        // duration of 0 skips the loop and sets the target at once.
        for (float t = 0; t < timeToChange; t += Time.deltaTime)
        {
            // Lerp between the original intensity and the target intensity
            // Based on the time elapsed
            _light.intensity = Mathf.Lerp(originalIntensity, targetIntensity, t / timeToChange);
            yield return null; // Wait for the next frame
        }
        _light.intensity = targetIntensity; // Ensure the final intensity is set
        isRandomizingIntensity = false; // Reset the flag
    }

    private IEnumerator RandomizeRotation()
    {
        isRandomizingRotation = true;

        // Generate random values for the light rotation and change speed
        Vector3 targetRotation = new Vector3(
            Random.Range(0, 360),
            Random.Range(0, 360),
            Random.Range(0, 360)
        );
        // Int Range excludes its maximum, so target angles are whole degrees from 0 to 359.
        float rotationChangeSpeed = Random.Range(_minRotationChangeSpeed, _maxRotationChangeSpeed);
        float timeToChange = rotationChangeSpeed;
        // Angles are lerped per axis rather than as a quaternion, so going from 350 to 10 sweeps
        // back through 340 degrees instead of 20. This rotates this object's own transform; the
        // light should be offset from it.
        Vector3 originalRotation = transform.rotation.eulerAngles;

        for (float t = 0; t < timeToChange; t += Time.deltaTime)
        {
            // Lerp between the original rotation and the target rotation
            // Based on the time elapsed
            transform.rotation = Quaternion.Euler(Vector3.Lerp(originalRotation, targetRotation, t / timeToChange));
            yield return null; // Wait for the next frame
        }
        transform.rotation = Quaternion.Euler(targetRotation); // Ensure the final rotation is set
        isRandomizingRotation = false; // Reset the flag
    }
}
