/*
 * Supplies a plane for network visualization and, when the object sits on a bridge segment, lifts
 * it to the bridge height. GetPlane rotates planeDirection into a normal and anchors the plane at
 * planeOrigin offset by the given origin. At visualization init the bridge is looked up first in
 * the layer's own tunnel-bridge module, then in each concatenated visualization layer. The first
 * match wins.
 */
using UnityEngine;

namespace ProjectAutomata
{

public class ConnectivityVisualizationSpecialHeightPlane : MonoBehaviour
{
    public Vector3 planeDirection = Vector3.up;
    public Vector3 planeOrigin;
    public bool rotateToSlope;
    public bool forceIgnoreTerrain;

    public Vector3 debugPoint;
    public Vector3 debugDir;
    public float visualCustomWaterDisplacement = -0.11f;
    public float actualCustomWaterDisplacement = -0.14f;

    public Plane GetPlane(Vector3 origin, Quaternion quaternion)
    {
        var pos = planeOrigin + origin;
        return new Plane(quaternion * planeDirection, pos);
    }

    public void OnNetworkVisualizationInit(ConnectivityNetworkLayer layer)
    {
        if (TryGetBridgeEndpoints(layer, out var bridgeEndpoints))
        {
            // Height comes from the endpoint stored in x; when that endpoint is not water,
            // visualCustomWaterDisplacement is added.
            float height = World.Pos(bridgeEndpoints.x).y;
            if (!World.Water.IsWater(bridgeEndpoints.x)) height += visualCustomWaterDisplacement;
            // The local position becomes a pure vertical offset of height minus the current world
            // y, so its x and z are set to zero.
            transform.localPosition = Vector3.up * (height - transform.position.y);
        }
    }

    private bool TryGetBridgeEndpoints(ConnectivityNetworkLayer layer, out Int2 bridgeEndpoints)
    {
        var tunnelBridgeModule = layer.GetComponent<TunnelBridgeModule>();
        var epIndex = Tile.GetIndex(transform.position);
        bridgeEndpoints = default(Int2);

        if (tunnelBridgeModule?.TryGetBridgeBySegment(epIndex, out bridgeEndpoints) ?? false)
            return true;
        
        foreach (var additionalLayer in layer.viz.visualizationConnectivityConcatLayers)
        {
            tunnelBridgeModule = additionalLayer.GetComponent<TunnelBridgeModule>();
            if (tunnelBridgeModule?.TryGetBridgeBySegment(epIndex, out bridgeEndpoints) ?? false)
                return true;
        }

        return false;
    }

    public void OnDrawGizmosSelected()
    {
        Vector3 pos;
        Quaternion rot;
        // In play mode, position and rotation come from the world placement at this tile, tilted
        // when rotateToSlope is set; in the editor the transform is used.
        if (Application.isPlaying)
        {
            pos = World.PlacePosition(Tile.GetIndex(transform.position), out rot, rotateToSlope) + planeOrigin;
        }
        else
        {
            pos = transform.position + planeOrigin;
            rot = transform.rotation;
        }
        debugPoint = pos;
        debugDir = rot * planeDirection;
        
        // Draws the plane as a thin unit square facing along the rotated normal, then resets the
        // gizmo matrix.
        Gizmos.matrix = Matrix4x4.TRS(pos,Quaternion.LookRotation(rot * planeDirection),Vector3.one);
        Gizmos.DrawCube(Vector3.zero,new Vector3(1,1,0.01f));
        Gizmos.matrix = Matrix4x4.identity;
        
        GizmosEx.Arrow(pos, rot * planeDirection, 0.25f, 20f);
    }

}

}
