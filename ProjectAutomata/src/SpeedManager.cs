/*
 * Controls game speed through a list of speed levels, with -1 meaning paused, and maps the current
 * level onto Unity's Time.timeScale. Levels change through SetLevel, which clamps the level,
 * dispatches a SpeedChangeEvent, plays a clip and loads a sound snapshot, then applies the time
 * scale and raises onLevelChangeEvent. Each frame, registered overrides may force a level before
 * keyboard input is read. Overrides are registered only when the world becomes ready, and the
 * level and the level saved before pausing are stored in savegames.
 */
namespace ProjectAutomata {
  using System.Collections.Generic;
  using UnityEngine;

  public struct SpeedChangeEvent {
    public readonly int oldSpeed;
    public readonly int newSpeed;
    /// <summary>
    /// SetLevel fills this from its playAudio argument.
    /// </summary>
    public bool userChanged;

    public SpeedChangeEvent(int oldSpeed, int newSpeed, bool userChanged) {
      this.userChanged = userChanged;
      this.oldSpeed = oldSpeed;
      this.newSpeed = newSpeed;
    }
  }

  [SavegameManagerObject]
  public class SpeedControls : ManagerBehaviour<SpeedControls>, IGameSpeedOverride, IWorldReadyListener, IInputButtonBlockHandler {
    public const int PAUSE_SPEED_LEVEL = -1;

    /// <summary>
    /// Indexed by level: level 0 uses the first multiplier. levelCount and the upper clamp in
    /// SetLevel come from its length.
    /// </summary>
    public float[] speedLevels = { 1f };

    [GameDataObjectProperty(typeof(InputButton))]
    public InputButton pauseButton;
    [GameDataObjectProperty(typeof(InputButton))]
    public InputButton[] speedButtons;
    [GameDataObjectProperty(typeof(InputButton))]
    public InputButton turboSpeed;
    
    public float editorOnlySuperSpeed = 20f;

    [GameDataObjectProperty(typeof(AudioEvent))]
    public AudioEvent playOnPause;
    [GameDataObjectProperty(typeof(AudioEvent))]
    public List<AudioEvent> playOnLevelChange;
    
    public int levelCount { get { return this.speedLevels.Length; } }
    public bool isPaused { get { return level == PAUSE_SPEED_LEVEL; } }

    private List<IGameSpeedOverride> _speedOverrides = new List<IGameSpeedOverride>();
    
    [Header("DEBUG")]
    [SavegameSerialized]
    public int level;
    [SavegameSerialized]
    public int levelBeforePause;

    public delegate void OnLevelChange(int level);
    public event OnLevelChange onLevelChangeEvent;
    
    public void SetLevel(int level, bool playAudio) {
      // The equality check happens before clamping. An out-of-range request that clamps to the
      // current level still passes it and dispatches the event again.
      if(level == this.level) return;
      var levelClamped = Mathf.Clamp(level, PAUSE_SPEED_LEVEL, this.levelCount - 1);
      var oldLevel = this.level;
      this.level = levelClamped;
      EventDispatcher.instance.DispatchEvent(new SpeedChangeEvent(oldLevel, levelClamped, playAudio));
      if(playAudio) {
        this.PlaySpeedChangeClip();
      }
      // The snapshot index is offset by one, so pause uses entry 0 and level 0 uses entry 1.
      SoundManager.instance.LoadSnapshot(SoundManager.instance.speedSnapshots[levelClamped + 1]);
      
      this.UpdateTimeScale();
      this.onLevelChangeEvent?.Invoke(levelClamped);
    }
    public void SetLevel(int level) {
      SetLevel(level, true);
    }

    public void SetPause(bool playAudio) {
      this.SetLevel(PAUSE_SPEED_LEVEL, playAudio);
    }
    public void SetPause() {
      this.SetPause(true);
    }
    public void TogglePause(bool playAudio) {
      // Resuming returns to levelBeforePause, which only this method records. After a pause from
      // SetPause, the resumed level is whatever was last stored here.
      if (this.level == PAUSE_SPEED_LEVEL) this.SetLevel(this.levelBeforePause, playAudio);
      else {
        this.levelBeforePause = this.level;
        this.SetLevel(PAUSE_SPEED_LEVEL, playAudio);
      }
    }
    public void TogglePause() {
      this.TogglePause(true);
    }
    public void UpdateTimeScale() {
      // Pause maps to a time scale of 0, which halts scaled-time updates such as TimeManager's
      // repeating day tick.
      Time.timeScale = (this.level == PAUSE_SPEED_LEVEL ? 0f : speedLevels[this.level]);
    }
    public void ForceTimeScale(float scale) {
      if (scale < 0) return;
      if (Mathf.Approximately(scale, 0)) {
        this.SetPause();
        return;
      }
      int i = 0;
      // Picks the first level whose speed is at least the requested scale, or the last level if
      // none is. With speeds {1, 2, 4}, a scale of 1.5 picks level 1, and a scale of 5 picks level
      // 2.
      for (; i < speedLevels.Length - 1; ++i) {
        float speed = speedLevels[i];
        if (speed > scale || Mathf.Approximately(speed, scale)) {
          break;
        }
      }
      SetLevel(i);
      // Set after SetLevel because SetLevel resets the time scale to the level's stored speed. The
      // exact requested scale then replaces it.
      Time.timeScale = scale;
    }

    private void PlaySpeedChangeClip() {
      AudioEvent audioEvent = null;

      if (this.level == PAUSE_SPEED_LEVEL) {
        audioEvent = this.playOnPause;
      }
      else if (this.level >= 0 && this.level < this.playOnLevelChange.Count) {
        audioEvent = this.playOnLevelChange[this.level];
      }

      // Uses Unity's object truth test, so an unassigned clip or a level with no list entry plays
      // nothing.
      if(!audioEvent) {
        return;
      }

      SoundManager.instance.PlayOneShot(audioEvent, null, GameOptions.soundUiVolume, 0);
    }
    
    private void RegisterOverrides() {
      this._speedOverrides.Add(TutorialManager.instance);
      this._speedOverrides.Add(ScenarioManager.instance);
      this._speedOverrides.Add(State.instance);
      this._speedOverrides.Add(FullscreenPanelManager.instance);
      // This component comes last, so the other managers' overrides take priority over its check
      // for menus and text input.
      this._speedOverrides.Add(this);
    }

    void Update() {
      foreach (var r in this._speedOverrides) {
        // The first override that claims control sets the level without audio and ends the frame's
        // processing, so key presses are ignored while any override is active.
        if (r.OverrideSpeedLevel(this.level, out var overrideSpeedLevel)) {
          this.SetLevel(overrideSpeedLevel, false);
          return;
        }
      }

      // Speed keys take effect only after the human player has built an HQ.
      if(Player.humanPlayer == null || !Player.humanPlayer.hqBuilt) {
        return;
      }
      if (InputManager.GetButtonDown(this.pauseButton)) {
        this.TogglePause();
      }
      for (int i = 0; i < speedButtons.Length; i++) {
        if (InputManager.GetButtonDown(speedButtons[i])) {
          // Speed button i selects level i, and only the first pressed button in a frame is used.
          this.SetLevel(i);
          return;
        }
      }
    }

    protected override void InitializeSingletonInstance() {
      InputManager.instance.SetBlockHandler(this, this.speedButtons);
      InputManager.instance.SetBlockHandler(this, this.pauseButton); // single button doesn't require params
    }

    protected override void OnDestroy() {
      base.OnDestroy();
      InputManager.instance.RemoveBlockHandler(this, this.speedButtons);
      InputManager.instance.RemoveBlockHandler(this, this.pauseButton);
    }

    #region IGameSpeedOverride

    public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel) {
      speedLevel = currentSpeedLevel;
      // Claims control while the main menu is shown or text is being typed, returning the current
      // level unchanged. SetLevel then returns at once because the level is the same.
      return (CachedManagerBehaviour<MainMenu>.instance) && CachedManagerBehaviour<MainMenu>.instance.isShown || Utils.IsInputtingTextToUI();
    }

    public bool ShouldBlock(InputButton button) {
      // Reports blocking for the registered speed and pause buttons once the human player has
      // built an HQ.
      return Player.humanPlayer.hqBuilt;
    }

    public void OnWorldBecameReady(bool isLoadedFromSavegame) {
      // Registers the overrides each time this runs. Until then the override list is empty.
      this.RegisterOverrides();
      if (!isLoadedFromSavegame) {
        // A new game starts paused without a sound. A loaded game reapplies the time scale for its
        // saved level.
        SetPause(false);
      } else {
        this.UpdateTimeScale();
      }
    }
    #endregion IGameSpeedOverride
  }
}
