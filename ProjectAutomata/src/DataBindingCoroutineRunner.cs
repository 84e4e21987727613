/*
 * Exposes whichever instance was enabled last through a static field.
 */
using UnityEngine;

public class DataBindingCoroutineRunner : MonoBehaviour
{
    public static DataBindingCoroutineRunner instance;

    void OnEnable()
    {
        instance = this;
    }
}
