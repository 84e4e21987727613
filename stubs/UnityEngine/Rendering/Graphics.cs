// Stand-in for the engine's immediate drawing calls (Graphics, GL, Gizmos): they draw nothing; the
// Gizmos state the game sets is kept.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
  public static class Graphics {
    public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }

    public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }

    public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }

    public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, MaterialPropertyBlock properties) { }

    public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties) { }

    /// <summary>
    /// Blit, SetRenderTarget and CopyTexture leave every texture and the active render target as
    /// they were, and ExecuteCommandBuffer runs none of the buffer's commands, where the engine
    /// copies pixels, switches targets and executes the buffer.
    /// </summary>
    public static void Blit(Texture source, RenderTexture dest) { }

    public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }

    public static void SetRenderTarget(RenderTexture rt) { }

    public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }

    public static void CopyTexture(Texture src, Texture dst) { }

    public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
  }

  public static class GL {
    public const int LINES = 1;
    public const int TRIANGLES = 4;

    public static void Begin(int mode) { }

    public static void End() { }

    public static void Vertex(Vector3 v) { }

    public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }

    public static void LoadProjectionMatrix(Matrix4x4 mat) { }

    /// <summary>The projection as the engine's own matrices give it.</summary>
    public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
  }

  public static class Gizmos {
    public static Color color { get; set; } = Color.white;

    public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

    public static void DrawLine(Vector3 from, Vector3 to) { }

    public static void DrawRay(Vector3 from, Vector3 direction) { }

    public static void DrawCube(Vector3 center, Vector3 size) { }

    public static void DrawWireCube(Vector3 center, Vector3 size) { }

    public static void DrawSphere(Vector3 center, float radius) { }

    public static void DrawWireSphere(Vector3 center, float radius) { }
  }
}
