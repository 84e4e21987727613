/*
 * Caps the frame rate with Unity's target rate plus a per-frame sleep of 1000/fps milliseconds.
 */
using System.Threading;
using UnityEngine;

public class LimitTargetFramerate : MonoBehaviour
{
    public int fps;

    public void Awake()
    {
        Application.targetFrameRate = fps;
    }
    
    void Update()
    {
        Thread.Sleep( (int)(1.0f/fps*1000) );
    }
}
