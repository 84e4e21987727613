// The parts of the rail content that no content model expresses, completed by the host once the content folder is
// read, as the base game's prefabs would hold them: the rail's signals, and where trains and wagons couple. (A train
// station is a warehouse's depot, which host/HostTransport.cs completes.)
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  public static class HostRail {
    public static void Complete(List<Object> loaded) {
      // Where wagons couple, which the models look up among the children of the look they add (missing art: the blank
      // one, which has none): the train's rear, a wagon's front and back.
      foreach (TrainVehicle train in loaded.OfType<TrainVehicle>().Where(t => !t.anchor)) train.anchor = Anchor(train, "Anchor", -0.5f);
      foreach (TrainWagon wagon in loaded.OfType<TrainWagon>().Where(w => !w.anchorFront)) {
        wagon.anchorFront = Anchor(wagon, "Front", 0.4f);
        wagon.anchorBack = Anchor(wagon, "Back", -0.4f);
      }
      // The rail's junctions split its track into signal blocks, with a signal at each end of a block (a module of its
      // reality layer that no content model adds; missing art: blank signals).
      var rail = GameData.instance.GetAsset<ConnectivityNetwork>("Rail");
      if (rail && !rail.realityLayer.GetComponent<SignalingModule>())
        rail.realityLayer.gameObject.AddComponent<SignalingModule>().signalPrefabs = Signals(rail.realityLayer.gameObject);
    }

    /// <summary>
    /// The signals of each state (a blank piece, as the track's), placed on the block's end tile whichever way it faces;
    /// the set is kept on the layer it serves.
    /// </summary>
    private static SignalPrefabSet Signals(GameObject layer) {
      var set = layer.AddComponent<SignalPrefabSet>();
      set.allPassSignalPrefab = set.oneWayPassSignalPrefab = set.oneWayPassInvertedSignalPrefab = set.noPassSignalPrefab =
        Resources.Load<GameObject>("HostPrefabs/RoadPiece");
      // One position and rotation for each of the eight directions.
      set.deltaPositions = new Vector3[8];
      set.rotations = Enumerable.Range(0, 8).Select(d => Tile.GetRotation((Direction)d).eulerAngles).ToArray();
      return set;
    }

    private static Transform Anchor(Component owner, string name, float z) {
      var anchor = new GameObject(name).transform;
      anchor.SetParent(owner.transform, false);
      anchor.localPosition = new Vector3(0, 0, z);
      return anchor;
    }
  }
}
