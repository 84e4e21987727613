// Stand-in for the engine's job system (Unity.Jobs of the engine's core module): Schedule runs the
// job's Execute over the whole range at once on the calling thread and returns a completed handle.
namespace Unity.Jobs {
  public struct JobHandle {
    /// <summary>Jobs run when scheduled, so there is nothing to wait for.</summary>
    public void Complete() { }

    public static void ScheduleBatchedJobs() { }
  }

  public interface IJobParallelFor {
    void Execute(int index);
  }

  public static class IJobParallelForExtensions {
    public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default(JobHandle)) where T : struct, IJobParallelFor {
      for (int i = 0; i < arrayLength; i++) {
        jobData.Execute(i);
      }
      return default(JobHandle);
    }
  }
}
