/*
 * Airfield component that, once its building is created, copies the world position and rotation of
 * its assigned originPosition transform into non-serialized runtime fields.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
[SavegameEntityComponent]
public class Airfield : BuildingBehaviour, IBuildingCreatedCallbackReceiver
{
    public Transform originPosition;
    
    [NonSerialized]
    public Vector3 originPos;
    
    [NonSerialized]
    public Quaternion originOrientation;

    public void OnCreated(Building building)
    {
        originPos = originPosition.position;
        originOrientation = originPosition.rotation;
    }
}
}
