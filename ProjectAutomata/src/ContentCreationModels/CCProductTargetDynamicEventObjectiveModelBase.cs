/*
 * Loads a description and a list of product targets into a ProductTargetDynamicEventObjective.
 * Subclasses pick the concrete entity type through their attribute.
 */
using System.Linq;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	public abstract class CCProductTargetDynamicEventObjectiveModelBase : CCSingleSOModel<ProductTargetDynamicEventObjective>
	{
		#region Models

		[System.Serializable]
		public class ObjectiveProductTargetModel
		{
			public string targetName;
			public int amount;
			public CCWorldEventDataModel.WorldEventProductFilter productFilter;

			/// <summary>
			/// The product filter converts itself with its own Get, so each call produces a new
			/// target object.
			/// </summary>
			public ObjectiveProductTarget Get()
			{
				return new ObjectiveProductTarget()
				{
					targetName = targetName,
					amount = amount,
					productFilter = productFilter.Get()
				};
			}
		}

		#endregion

		#region Fields

		public string descriptionText;
		public ObjectiveProductTargetModel[] productTargets;

		#endregion


		public override void LoadData()
		{
			obj.descriptionText = descriptionText;

			// Targets keep their data order in the resulting array.
			obj.productTargets = productTargets.Select(t => t.Get()).ToArray();
		}
	}
}
