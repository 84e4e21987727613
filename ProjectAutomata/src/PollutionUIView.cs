/*
 * Supplies the read-only display values for a pollution-cleaning building's panel module. These
 * cover the target terrain icon and name, the consumed product and its stored count, cleaning pace
 * and progress, a cleaning-level label, and efficiency text with a color. Each getter reads
 * moduleTarget or building when it is called, and most fall back to an empty string, zero or a
 * default when either is absent. The first product entry is the one treated as the consumed
 * resource, and efficiency comes from a BuildingEfficiency component looked up lazily on the
 * building.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata;

[LocalizedType]
public class PollutionUIView : BuildingPanelModuleViewModel<PollutionManagementBuilding>
{
	public GeneralLocalizations generalLocalizations;

	public SVGAsset groundTargetIcon;

	public SVGAsset waterTargetIcon;

	[Header("Cleaning levels text")]
	public string cleaningLevelNone;

	public string cleaningLevelLow;

	public string cleaningLevelMedium;

	public string cleaningLevelHigh;

	public string cleaningLevelVeryHigh;

	private LazyComponentRef<BuildingEfficiency> _efficiency;

	/// <summary>
	/// resourceIcon, resourceUsage and resourceAmount all read products.entries[0], so they expect
	/// at least one entry; hasProduct reports whether there is one.
	/// </summary>
	public SVGAsset resourceIcon => moduleTarget?.products.entries[0].definition.svgIcon;

	public int resourceUsage => moduleTarget?.products.entries[0].amount ?? 0;

	/// <summary>
	/// Counts the first product in the building's own storage rather than in the module target; a
	/// null building gives 0.
	/// </summary>
	public int resourceAmount => building?.storage.Count(moduleTarget.products.entries[0].definition) ?? 0;

	/// <summary>
	/// The normal and positive colors are written as 0–255 channel values divided by 255 into
	/// Unity's 0–1 range.
	/// </summary>
	private readonly Color _efficiencyNormalColor = new Color(200f / 255f, 124f / 255f, 13f / 255f);

	private readonly Color _efficiencyNegativeColor = new Color(0.8014706f, 0.04714533f, 0.04714533f);

	private readonly Color _efficiencyPositiveColor = new Color(38f / 255f, 191f / 255f, 73f / 255f);

	public SVGAsset cleanTypeIcon
	{
		get
		{
			// A null target makes the lifted comparison false, so the ground icon is shown both
			// for no target and for every terrain other than WATER.
			if (!(moduleTarget?.terrain == PollutionManager.Terrain.WATER))
			{
				return groundTargetIcon;
			}
			return waterTargetIcon;
		}
	}

	public string cleanTypeName
	{
		get
		{
			if (!moduleTarget)
			{
				return string.Empty;
			}
			if (moduleTarget!.terrain == PollutionManager.Terrain.ALL)
			{
				return generalLocalizations.terrain.all;
			}
			if (moduleTarget!.terrain == PollutionManager.Terrain.GROUND)
			{
				return generalLocalizations.terrain.ground;
			}
			if (moduleTarget!.terrain == PollutionManager.Terrain.WATER)
			{
				return generalLocalizations.terrain.water;
			}
			// This literal is returned for any terrain outside ALL, GROUND and WATER, and it does
			// not go through generalLocalizations.
			return "None";
		}
	}

	public bool hasProduct => moduleTarget?.products.entries.Count > 0;

	public int daysToCleanup => moduleTarget?.daysToCleanup ?? 0;

	public string cleanAmount
	{
		get
		{
			if (!moduleTarget)
			{
				return string.Empty;
			}
			// Spreads the clean amount over the cleanup days and formats it as a percentage; 0.3
			// over 10 days gives 0.03, which shows as about "3.00%" depending on culture.
			return (moduleTarget!.GetCleanAmount() / (float)moduleTarget!.daysToCleanup).ToString("P2");
		}
	}

	public float cleanProgress => moduleTarget?.cleanProgress ?? 0f;

	public int cleanDaysRemaining
	{
		get
		{
			if (!moduleTarget)
			{
				return 0;
			}
			// Scales the progress fraction by the total days and rounds up, so 0.42 × 10 = 4.2
			// becomes 5.
			return Mathf.CeilToInt(moduleTarget!.cleanProgress * (float)moduleTarget!.daysToCleanup);
		}
	}

	public string cleaningGeneratedLevel
	{
		get
		{
			float cleanAmount = 0f;
			if (moduleTarget)
			{
				cleanAmount = moduleTarget!.GetCleanAmount();
			}
			// The thresholds are strict, so exactly 0.5 reads High, 0.25 Medium and 0.15 Low; a
			// zero amount or no target reads None.
			if (cleanAmount > 0.5f)
			{
				return cleaningLevelVeryHigh;
			}
			if (cleanAmount > 0.25f)
			{
				return cleaningLevelHigh;
			}
			if (cleanAmount > 0.15f)
			{
				return cleaningLevelMedium;
			}
			if (cleanAmount > 0f)
			{
				return cleaningLevelLow;
			}
			return cleaningLevelNone;
		}
	}

	public string efficiencyPercentage
	{
		get
		{
			if (building)
			{
				// Floors after scaling, so an efficiency of 0.876 becomes 87.6, then 87, then
				// "87%".
				return Mathf.FloorToInt(_efficiency.Get(building).efficiency * 100f) + "%";
			}
			return "0%";
		}
	}

	public Color efficiencyTextColor
	{
		get
		{
			if (!building)
			{
				return _efficiencyNormalColor;
			}
			// The color follows the multiplier, not the efficiency shown: above 1 uses the
			// positive color, below 1 the negative color, and exactly 1 or no building the normal
			// color.
			float efficiencyMultiplier = _efficiency.Get(building).efficiencyMultiplier;
			if (efficiencyMultiplier > 1f)
			{
				return _efficiencyPositiveColor;
			}
			if (efficiencyMultiplier < 1f)
			{
				return _efficiencyNegativeColor;
			}
			return _efficiencyNormalColor;
		}
	}
}
