// The base game module's world generation: its composition (WGComposition) of the game's WG operations with their
// tuning, as the module's asset would hold it, made in code since operations have no content model. The operations
// that refer to content (resource nodes, settlement types, the state building) are filled in once the content
// folder has been read, when the menu comes up: before that the assets they name don't exist.
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace Host {
  public static class HostWorld {
    /// <summary>Seconds of game time (scaled) that a day lasts on TimeManager's calendar.</summary>
    public const float SecondsPerDay = 2f;

    /// <summary>Fills the module's composition with its operations, once.</summary>
    public static void Compose(WGComposition composition) {
      if (composition.operations.Count > 0) return;

      var baseLand = Op<BaseLandWGOperation>(composition);
      baseLand.lakesFeature = Feature(0.8f, 3f, 0.02f);
      baseLand.mountainsFeature = Feature(0.75f, 6f, 0.015f);
      baseLand.hillsFeature = Feature(0.6f, 3f, 0.03f);

      var smooth = Op<SmoothWGOperation>(composition);
      smooth.borderKeepSize = 1;
      smooth.passes = 2;

      Op<WorldFinishWGOperation>(composition);
    }

    private static BaseLandWGOperation.FeatureParameters Feature(float threshold, float amplitude, float frequency) =>
      new BaseLandWGOperation.FeatureParameters {
        threshold = threshold, amplitude = amplitude, frequency = frequency, octaves = 3, lacunarity = 2f, persistence = 0.5f, exponent = 1f
      };

    private static T Op<T>(WGComposition composition) where T : WGOperation {
      var op = SerializedData.Fill(ScriptableObject.CreateInstance<T>());
      op.name = typeof(T).Name;
      composition.operations.Add(new WGComposition.OperationEntry { enabled = true, operation = op });
      return op;
    }

    /// <summary>A blank placeholder for a mesh prefab (terrain, water): a MeshFilter and a MeshRenderer.</summary>
    public static GameObject MeshPrefab(string name) {
      var go = new GameObject(name);
      go.AddComponent<MeshFilter>();
      go.AddComponent<MeshRenderer>();
      Resources.Add("HostPrefabs/" + name, go);
      return go;
    }
  }
}
