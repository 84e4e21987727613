/*
 * Shows pollution through the PollutionHeatmap setting of a post-processing volume profile. The
 * setting is switched on when fading in starts, and its opacity follows the fade value. It is
 * switched off only after fading out finishes, so the fade-out stays visible.
 */
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
	public class PollutionOverlay : MapOverlayBase
	{
		public PostProcessVolume overlaysVolume;

		protected override void OnFadeStarted(FadeType fadeType)
		{
			if (fadeType == FadeType.FadingIn)
			{
				var heatmap = overlaysVolume.profile.GetSetting<PollutionHeatmap>();
				heatmap.visible.Override(true);
			}
		}
		
		protected override void OnFadeFinished(FadeType fadeType)
		{
			if (fadeType == FadeType.FadingOut)
			{
				var heatmap = overlaysVolume.profile.GetSetting<PollutionHeatmap>();
				heatmap.visible.Override(false);
			}
		}

		protected override void FadeUpdate(FadeType fadeType, float fade)
		{
			var heatmap = overlaysVolume.profile.GetSetting<PollutionHeatmap>();
			heatmap.effectOpacity.Override(fade);
		}
	}
}
