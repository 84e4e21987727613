/*
 * Holds the GameObject that component roots look components up on.
 */
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Roots/GameObject Root")]
    public class DataBindingGameObjectRoot : MonoBehaviour
    {
        public GameObject context;
    }
}
