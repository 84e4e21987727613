/*
 * Builds a DynamicWorldEventData from authored fields. Catalyst technology names resolve to
 * TechTreeUnlock entries, and the objective name resolves to a DynamicEventObjective. The positive
 * and negative effect models each convert themselves with Get. That step resolves the effect's
 * static event and converts every additional effect.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(DynamicWorldEventData))]
	public class CCDynamicWorldEventDataModel : CCSingleSOModel<DynamicWorldEventData>
	{
		#region Models

		[System.Serializable]
		public class DynamicWorldEventEffectModel
		{
			public bool noEffect;
			public string eventData;
			public float effectModifier;
			public float durationModifier;
			public CCWorldEventDataModel.WorldEventEffectData[] additionalEffects;

			/// <summary>
			/// Makes a new effect on each call; additional effects are converted in order into a
			/// list, so an empty array gives an empty list.
			/// </summary>
			public DynamicWorldEventData.DynamicWorldEventEffect Get()
			{
				return new DynamicWorldEventData.DynamicWorldEventEffect()
				{
					noEffect = noEffect,
					eventData = ContentCreationUtil.ResolveGameDataAsset<StaticWorldEventData>(eventData),
					effectModifier = effectModifier,
					durationModifier = durationModifier,
					additionalEffects = additionalEffects.Select(e => e.Get()).ToList()
				};
			}
		}

		#endregion

		#region Fields

		public bool allCatalystTechnologiesRequired;
		public string[] catalystTechnologies;

		public int technologyTierCatalyst;

		public DynamicWorldEventEffectModel positiveEffect;
		public DynamicWorldEventEffectModel negativeEffect;
		public string objective;

		public int durationInDays;

		#endregion

		public override void LoadData()
		{
			obj.allCatalystTechnologiesRequired = allCatalystTechnologiesRequired;
			// Names are resolved in their original order, and the result is stored as a list
			// rather than an array.
			obj.catalystTechnologies = catalystTechnologies.Select(ContentCreationUtil.ResolveGameDataAsset<TechTreeUnlock>).ToList();

			obj.technologyTierCatalyst = technologyTierCatalyst;

			// Both effects are built by the same Get method, so a change there affects the
			// positive and the negative effect alike.
			obj.positiveEffect = positiveEffect.Get();
			obj.negativeEffect = negativeEffect.Get();
			obj.objective = ContentCreationUtil.ResolveGameDataAsset<DynamicEventObjective>(objective);

			obj.durationInDays = durationInDays;
		}
	}
}
