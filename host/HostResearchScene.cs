// The research part of the scene "game": the tech tree screen, a fullscreen panel ("Tech Tree", the id under which the
// notifications and the recipe book open it) whose view model lists the content's tech tree categories; its grid of
// unlocks, which shows the tree the player selected (a data binding hands the selected tree to the grid), with the
// lines between unlocks; the unlock's tooltip and the research queue beside the tree. The camera stops taking input
// while the screen is open. The sounds of unlocks by tier are missing art: silence.
using System.Linq;
using ProjectAutomata;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    private static FullscreenPanelManager.FullscreenPanelConfigEntry[] ResearchPanels(Transform hud) {
      var screen = new GameObject("TechTree", typeof(RectTransform));
      screen.transform.SetParent(hud);
      screen.SetActive(false);
      TechTreeMainUIViewModel techTree = Add<TechTreeMainUIViewModel>(screen);
      var root = Add<DataBindingGameObjectRoot>(screen);
      root.context = screen;
      var binding = Add<DataBindingGameObjectComponentRoot>(screen);
      binding.root = root;
      binding.componentType = SerializableType.Get(typeof(TechTreeMainUIViewModel));

      var gridObject = new GameObject("Grid", typeof(RectTransform));
      gridObject.transform.SetParent(screen.transform);
      var layout = Add<GridLayoutGroup>(gridObject);
      layout.cellSize = new Vector2(100, 100);
      TechTreeUnlockGrid grid = Add<TechTreeUnlockGrid>(gridObject);
      SerializedData.Set(grid, "_columnCount", 7);
      var lines = Add<TechTreeUnlockGridLineRenderer>(Child("Lines", gridObject.transform, true));
      SerializedData.Set(lines, "_grid", layout);
      SerializedData.Set(lines, "_lineRenderer", Add<UILineRenderer>(lines.gameObject));
      SerializedData.Set(grid, "_lineRenderer", lines);
      var selectedTree = Add<DataBindingGenericLeaf>(gridObject);
      selectedTree.dataBinding = binding;
      selectedTree.targetField = SerializableFieldPropertyInfo.Get(typeof(TechTreeMainUIViewModel).GetProperty("selectedTree"));
      selectedTree.genericTargetObject = grid;
      selectedTree.genericTargetField = SerializableFieldPropertyInfo.Get(typeof(TechTreeUnlockGrid).GetProperty("selectedTechTree"));
      SerializedData.Set(techTree, "_grid", grid);
      SerializedData.Set(techTree, "_unlockTooltip", Add<TechTreeUnlockTooltipViewModel>(Child("Tooltip", screen.transform, true)));
      Add<ResearchUIViewModel>(Child("ResearchQueue", screen.transform, true));

      var cameras = Object.FindObjectOfType<CameraManager>();
      Object.DestroyImmediate(cameras.transform.Find("TechTreeUI").gameObject);
      SerializedData.Set(cameras, "_techTreeUI", screen);
      var silence = ScriptableObject.CreateInstance<SimpleAudioEvent>();
      silence.clips = new AudioClip[0];
      Object.FindObjectOfType<AudioManager>()._techTreeTierUnlockEvents = Enumerable.Repeat(new ThemedAudioEvent(silence), 5).ToList();
      return new[] {
        new FullscreenPanelManager.FullscreenPanelConfigEntry {
          id = "Tech Tree", panel = (RectTransform)screen.transform, toggleInputButton = HostInput.Button("TechTree"),
          openAudioClip = new ThemedAudioEvent(null), closeAudioClip = new ThemedAudioEvent(null)
        }
      };
    }
  }
}
