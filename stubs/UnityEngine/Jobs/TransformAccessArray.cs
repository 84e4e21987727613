// Stand-in for the engine's transform jobs (UnityEngine.Jobs): a TransformAccessArray holds a list of
// transforms shared by its copies; Schedule runs Execute for each live transform at once.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace UnityEngine.Jobs {
  public struct TransformAccess {
    private readonly Transform _transform;

    internal TransformAccess(Transform transform) {
      _transform = transform;
    }

    public Vector3 position => _transform.position;

    public Quaternion rotation => _transform.rotation;
  }

  public struct TransformAccessArray : IDisposable {
    private List<Transform> _transforms;

    public TransformAccessArray(int capacity, int desiredJobCount = -1) {
      _transforms = new List<Transform>(capacity);
    }

    public bool isCreated => _transforms != null;

    public int length => _transforms.Count;

    public Transform this[int index] {
      get => _transforms[index];
      set => _transforms[index] = value;
    }

    public void Add(Transform transform) {
      _transforms.Add(transform);
    }

    public void RemoveAtSwapBack(int index) {
      int last = _transforms.Count - 1;
      _transforms[index] = _transforms[last];
      _transforms.RemoveAt(last);
    }

    public void Dispose() {
      _transforms = null;
    }
  }

  public interface IJobParallelForTransform {
    void Execute(int index, TransformAccess transform);
  }

  public static class IJobParallelForTransformExtensions {
    /// <summary>Destroyed transforms are skipped.</summary>
    public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default(JobHandle)) where T : struct, IJobParallelForTransform {
      // Runs every Execute on the calling thread before returning and ignores dependsOn, whereas
      // Unity queues the job on worker threads, so its handle must be completed before the results
      // are read.
      for (int i = 0; i < transforms.length; i++) {
        if (transforms[i] != null) {
          jobData.Execute(i, new TransformAccess(transforms[i]));
        }
      }
      return default(JobHandle);
    }
  }
}
