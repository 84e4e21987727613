using ProjectAutomata;
using UnityEngine;

/// <summary>
/// destroys the gameobject after the 'afterTime' seconds have passed
/// </summary>
public class DestroyAfterTime : MonoBehaviour
{
    public float afterTime = 0.0f;

    private float _elapsedTime = 0.0f;

    void Update()
    {
        // Unscaled time is used, so the object is destroyed on schedule even while time is paused
        // or scaled.
        _elapsedTime += Time.unscaledDeltaTime;

        // An afterTime of zero or less destroys the object on its first Update.
        if (_elapsedTime >= afterTime)
        {
            Destroy(gameObject);
        }
    }
}
