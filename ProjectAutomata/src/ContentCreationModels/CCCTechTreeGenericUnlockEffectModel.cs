/*
 * Converts a tech tree generic unlock effect definition into a TechTreeGenericUnlockEffect. Each
 * TechTreeGenericUnlockEffectAction entry mirrors a runtime action. Its Get copies every field
 * across and resolves only formula by name, as a Formula asset. _LoadData maps all actions through
 * Get, in order, then looks up the generic unlock asset by name.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(TechTreeGenericUnlockEffect))]
	public class CCCTechTreeGenericUnlockEffectModel : ContentCreationComponentModel<TechTreeGenericUnlockEffect>
	{
		public class TechTreeGenericUnlockEffectAction
		{
			/// <summary>
			/// actionType is read from its enum name in JSON, not from a number.
			/// </summary>
			[JsonConverter(typeof(StringEnumConverter))]
			public UnlockEffectActionType actionType;

			public bool takeAllComponents;
			public string componentType;
			public int componentIndex;
			public string fieldPropertyName;
			public double operatorValue;
			public string formula;
			public string methodName;
			public string revertMethodName;
			public bool ignoreIfComponentIsNotFound;

			public ProjectAutomata.TechTreeGenericUnlockEffectAction Get()
			{
				return new ProjectAutomata.TechTreeGenericUnlockEffectAction()
				{
					actionType = this.actionType,
					takeAllComponents = this.takeAllComponents,
					componentType = this.componentType,
					componentIndex = this.componentIndex,
					fieldPropertyName = this.fieldPropertyName,
					formula = ContentCreationUtil.ResolveGameDataAsset<Formula>(this.formula),
					ignoreIfComponentIsNotFound = this.ignoreIfComponentIsNotFound,
					methodName = methodName,
					revertMethodName = revertMethodName,
					operatorValue = operatorValue
				};
			}
		}

		/* fields */
		public string genericUnlock;
		public TechTreeGenericUnlockEffectAction[] actions;
		
		
		protected override void _LoadData(TechTreeGenericUnlockEffect component)
		{
			component.actions = actions.Select(a => a.Get()).ToArray();
			// The unlock is fetched directly through GameData.instance.GetAsset, unlike the
			// ContentCreationUtil lookups used for the action formulas.
			component.genericUnlock = GameData.instance.GetAsset<TechTreeGenericUnlock>(genericUnlock);
		}
	}
}
