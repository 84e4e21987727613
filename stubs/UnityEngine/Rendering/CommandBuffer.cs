// Stand-in for the engine's render command buffers, compute shaders and GPU readback: command buffers
// keep their name and record nothing; compute shaders know their kernels by name and run nothing; a
// readback request completes at once with zeroed data of the texture's size.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine.Rendering {
  public enum BuiltinRenderTextureType {
    None = 0,
    CurrentActive = 1
  }

  public enum LightEvent {
    BeforeShadowMap,
    AfterShadowMap,
    BeforeScreenspaceMask,
    AfterScreenspaceMask
  }

  public enum OpaqueSortMode {
    Default,
    FrontToBack,
    NoDistanceSort
  }

  public enum ShadowCastingMode {
    Off,
    On,
    TwoSided,
    ShadowsOnly
  }

  /// <summary>Names a render target: a texture, a built-in target or a temporary one by id.</summary>
  public struct RenderTargetIdentifier {
    private readonly object _target;

    private RenderTargetIdentifier(object target) {
      _target = target;
    }

    public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
    public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
    public static implicit operator RenderTargetIdentifier(string name) => new RenderTargetIdentifier(Shader.PropertyToID(name));
    public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier(texture);
  }

  public class CommandBuffer : IDisposable {
    public string name { get; set; }

    public void Clear() { }
    public void BeginSample(string name) { }
    public void EndSample(string name) { }
    public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc, FilterMode filter = FilterMode.Point) { }
    public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { }
    public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing, bool enableRandomWrite) { }
    public void ReleaseTemporaryRT(int nameID) { }
    public void SetRenderTarget(RenderTargetIdentifier rt) { }
    public void SetRenderTarget(RenderTargetIdentifier rt, int mipLevel) { }
    public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
    public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }
    public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, string name, RenderTargetIdentifier rt) { }
    public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, int nameID, RenderTargetIdentifier rt) { }
    public void SetComputeVectorParam(ComputeShader computeShader, string name, Vector4 val) { }
    public void SetComputeVectorParam(ComputeShader computeShader, int nameID, Vector4 val) { }
    public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    public void EnableShaderKeyword(string keyword) { }
    public void DisableShaderKeyword(string keyword) { }
    public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
    public void CopyTexture(RenderTargetIdentifier src, RenderTargetIdentifier dst) { }
    public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) { }
    public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties) { }
    public void Dispose() { }
  }

  public struct AsyncGPUReadbackRequest {
    private readonly byte[] _data;

    internal AsyncGPUReadbackRequest(byte[] data) {
      _data = data;
    }

    public bool done => true;

    public bool hasError => _data == null;

    public void WaitForCompletion() { }

    public NativeArray<T> GetData<T>(int layer = 0) where T : struct {
      return new NativeArray<T>(_data.Length / Marshal.SizeOf(typeof(T)), Allocator.None);
    }
  }

  public static class AsyncGPUReadback {
    /// <summary>Done at once; the data is four zero bytes a pixel, as nothing was drawn.</summary>
    public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null) {
      // The callback runs before Request returns, on the caller's stack; Unity completes the
      // request on a later frame and calls back then.
      var request = new AsyncGPUReadbackRequest(new byte[src.width * src.height * 4]);
      callback?.Invoke(request);
      return request;
    }
  }
}

namespace UnityEngine {
  public sealed class ComputeShader : Object {
    private readonly List<string> _kernels = new List<string>();

    /// <summary>Kernels are numbered by name as they are first asked for.</summary>
    public int FindKernel(string name) {
      // An unknown name is added instead of failing; Unity throws when the shader has no kernel of
      // that name.
      int index = _kernels.IndexOf(name);
      if (index < 0) {
        _kernels.Add(name);
        index = _kernels.Count - 1;
      }
      return index;
    }

    public void SetTexture(int kernelIndex, string name, Texture texture) { }
    public void SetVector(string name, Vector4 val) { }
    public void SetFloat(string name, float val) { }
    public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
  }
}
