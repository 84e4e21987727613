/*
 * Exposes an object's instantiated visualization GameObject.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public interface IVisuals
    {
        GameObject visualizationInstance { get; }
    }
}
