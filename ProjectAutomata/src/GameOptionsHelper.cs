/*
 * Links the two volume sliders to the stored game options. Start copies the sound effect and music
 * values into the sliders, and UpdateSettingsFromUI writes the slider percentages back through
 * properties that only forward to GameOptions.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class GameOptionsHelper : MonoBehaviour
  {
    public ProgressbarUI soundsSlider, musicSlider;

    public float soundsValue
    {
      get => GameOptions.soundEffectsValue;
      set => GameOptions.soundEffectsValue = value;
    }

    public float musicValue
    {
      get => GameOptions.soundMusicVolume;
      set => GameOptions.soundMusicVolume = value;
    }

    public void Start()
    {
      soundsSlider.percentage = soundsValue;
      musicSlider.percentage = musicValue;
    }

    public void UpdateSettingsFromUI()
    {
      soundsValue = soundsSlider.percentage;
      musicValue = musicSlider.percentage;
    }
  }
}
