/*
 * Each frame in LateUpdate, pushes the camera's camera-to-world matrix and the world water level
 * into global shader properties, using property IDs cached once.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class GlobalShaderPropertiesUpdate : MonoBehaviour
    {
        private static readonly int inverseViewMatrix = Shader.PropertyToID("_InverseViewMatrix");
        private static readonly int waterHeight = Shader.PropertyToID("_WaterHeight");

        private void LateUpdate()
        {
            Shader.SetGlobalMatrix(inverseViewMatrix, ManagerBehaviour<CameraManager>.instance.targetCamera.cameraToWorldMatrix);
            Shader.SetGlobalFloat(waterHeight, ManagerBehaviour<World>.instance.water.waterLevel);
        }
    }
}
