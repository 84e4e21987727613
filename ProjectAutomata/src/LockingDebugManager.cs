/*
 * Draws lock states of one locking layer into a texture, for viewing while debugging. Each tile
 * covers a 2x2 block of pixels, one per quadrant of its lock state. Once enabled, lock-change
 * notifications for the watched layer are queued under a lock. Update then drains the queue,
 * repaints those tiles and uploads the texture once.
 */
namespace ProjectAutomata {
  using System.Collections.Generic;
  using System.Linq;
  using Unity.Collections;
  using Unity.Jobs;
  using UnityEngine;

  [System.Serializable]
  public class LockingDebugManager {
    private const int MAX_COLORS = 64;

    public LockingDebugManager(LockingManager lockingManager, int debugLayer) {
      this.activeLayer = debugLayer;
      this._lockingManager = lockingManager;
      // The texture is twice the map size on each side, so each tile gets its own 2x2 block of
      // pixels. Point filtering keeps the blocks sharp.
      this.debugTexture = new Texture2D(lockingManager.size * 2, lockingManager.size * 2, TextureFormat.ARGB32, false) {
        filterMode = FilterMode.Point,
      };
      // Starts with every pixel transparent, so tiles that were never updated show nothing.
      this.debugTexture.SetPixels(
        Enumerable.Repeat(new Color(0, 0, 0, 0), this.debugTexture.width * this.debugTexture.height).ToArray()
      );
      this.debugTexture.Apply();
      
      for (var i = 0; i < MAX_COLORS; i++) {
        // Colours are random on each construction, so a given lock value has no fixed colour
        // across runs.
        this._colorTable[i] = Random.ColorHSV();
      }
    }

    private struct PixelUpdate {
      public int tile;
      public int layer;
    }

    private int activeLayer;
    private LockingManager _lockingManager;
    public bool isEnabled { get; private set; }
    public Texture2D debugTexture { get; }
    private Color[] _colorTable = new Color[MAX_COLORS];
    private List<PixelUpdate> _updateQueue = new List<PixelUpdate>();
    private bool _debugDirty;

    public void Update() {
      // The queue is drained under the same lock that OnLockStateChanged takes, so queued entries
      // are neither lost nor read while being added.
      lock (this._updateQueue) {
        this._debugDirty = this._updateQueue.Count > 0;
        foreach (var f in this._updateQueue) {
          this.UpdatePixel(f.tile, f.layer);
        }

        this._updateQueue.Clear();
      }

      // Apply uploads the texture in one pass, and only when at least one pixel changed this call.
      if (this._debugDirty) {
        this.debugTexture.Apply();
        this._debugDirty = false;
      }
    }

    private void UpdatePixel(int tile, int layer) {
      // The tile's coordinates are doubled to find the bottom-left pixel of its 2x2 block.
      // Quadrants x, y, z and w fill bottom-left, bottom-right, top-left and top-right.
      Int2 coords = Tile.GetCoordinates(tile) * 2;
      var lockState = this._lockingManager.GetLockState(tile, layer);
      
      debugTexture.SetPixel(coords.x, coords.y, UpdateQuadrantPixel(0, lockState.x));
      debugTexture.SetPixel(coords.x + 1, coords.y, UpdateQuadrantPixel(1, lockState.y));
      debugTexture.SetPixel(coords.x, coords.y + 1, UpdateQuadrantPixel(2, lockState.z));
      debugTexture.SetPixel(coords.x + 1, coords.y + 1, UpdateQuadrantPixel(3, lockState.w));
    }

    private Color UpdateQuadrantPixel(int index, int value) {
      // Zero is drawn transparent. Any other value wraps through the 64-colour table, so values 1
      // and 65 share a colour.
      if (value == 0) {
        return new Color(0, 0, 0, 0);
      }
      return _colorTable[value % MAX_COLORS];
    }

    public void SetEnabled(bool enabled) {
      // Subscribes or unsubscribes only on an actual change of state, so repeated calls never
      // register the handler twice.
      if (enabled && !this.isEnabled) {
        this._lockingManager.onLockChangeEvent += this.OnLockStateChanged;
      } else if (!enabled && this.isEnabled) {
        this._lockingManager.onLockChangeEvent -= this.OnLockStateChanged;
      }

      this.isEnabled = enabled;
    }

    private void OnLockStateChanged(int tile, int layer) {
      // Changes on other layers are ignored, so only activeLayer is ever drawn.
      if (this.activeLayer != layer) {
        return;
      }
      lock (this._updateQueue) {
        this._updateQueue.Add(new PixelUpdate {
          tile = tile,
          layer = layer,
        });
      }
    }
  }
}
