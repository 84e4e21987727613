using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>An options slider that applies each change at once, as the options screen sets it up.</summary>
  public class OptionSliderTests
  {
    [Fact]
    public void SliderSnapsToItsStepsAndAppliesTheSettingWhenThePointerIsReleased()
    {
      Engine.Reset();
      float setting = 1f;
      var row = new GameObject("UI scale", typeof(RectTransform));
      var option = row.AddComponent<DynamicPercentageOptionUI>();
      option.label = row.AddComponent<TextMeshProUGUI>();
      option.sliderUi = new GameObject("Slider", typeof(RectTransform)).AddComponent<FloatSlider>();
      // 200 pixels wide from x = 0 to 200 on the screen: min at the left edge, max at the right.
      var area = (RectTransform)option.sliderUi.transform;
      area.sizeDelta = new Vector2(200, 20);
      area.position = new Vector3(100, 10, 0);
      option.Initialize(() => setting, value => setting = (float)value, "UI scale");
      option.SetSliderProps(0.5f, 2f, 0.25f);
      option.UpdateModelFromLogic();
      option.UpdateUIFromModel();

      // 80% of the way is 1.7, which snaps to 1.75; while the button is held nothing is applied.
      var press = new PointerEventData(null) { position = new Vector2(160, 10) };
      option.sliderUi.OnPointerDown(press);
      option.sliderUi.OnDrag(press);
      Assert.Equal(1f, setting);

      option.sliderUi.OnPointerUp(press);
      Assert.Equal(1.75f, setting);

      option.sliderUi.value = 5;
      Assert.Equal(2f, setting);
    }
  }
}
