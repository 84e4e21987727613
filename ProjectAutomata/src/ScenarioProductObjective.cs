/*
 * Scenario objective that is completed by producing a target amount of a product. At each day end,
 * PollCompletedOnDayEnd adds the player's production of that product for the day to
 * productCounter, capped at the target, and reports completion once the cap is reached. Score,
 * progress and status all come from that counter measured against targetProductAmount. Each run
 * starts from a shallow copy of defaultData, and in JSON the product is carried by its asset name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Scenarios/Objectives/Product Production")]
    public class ScenarioProductObjective : ScenarioObjective<ScenarioProductObjective.Data>
    {
        public Data defaultData;
        public int maxScoreReward;
        
        public override bool pollingEnabled => true;
        public override bool PollCompletedOnDayEnd(GameDate today)
        {
            var dataCopy = data;
            // Adds the production of the day that ends and caps it at the target. For example, a
            // target of 100, a counter of 90 and 25 produced gives 100.
            dataCopy.productCounter = Mathf.Min(data.targetProductAmount,
                data.productCounter + ManagerBehaviour<ScenarioManager>.instance.recipeUserTracker
                    .GetProductionInRange(data.targetProduct, Player.activeActor, today, today));

            data = dataCopy;
            
            // Because the counter is capped, this holds exactly when the counter has reached the
            // target.
            return dataCopy.productCounter >= data.targetProductAmount;
        }

        /// <summary>
        /// For example, a counter of 50, a target of 200 and a maxScoreReward of 40 give 0.25 × 40
        /// = 10. The ratio is clamped, so a full counter scores maxScoreReward.
        /// </summary>
        public override int CalculateScore()
        {
            return Mathf.RoundToInt(Mathf.Clamp01((float) data.productCounter / data.targetProductAmount) * maxScoreReward);
        }

        public override float GetProgress()
        {
            return Mathf.Clamp01((float) data.productCounter / data.targetProductAmount);
        }

        public override string GetStatus()
        {
            // The status format gets {0} as the product name, {1} as the counter and {2} as the
            // target.
            return string.Format(base.GetStatus(), data.targetProduct.productName, data.productCounter, data.targetProductAmount);
        }

        public override string GetDescription(Data data)
        {
            return string.Format(base.GetDescription(data), data.targetProduct.productName, data.targetProductAmount);
        }

        public override bool Validate(Data data, ScenarioLocalizations localizations, IList<string> messages)
        {
            // Null data counts as valid; only a missing product, by Unity's object bool check,
            // adds the warning.
            if(data == null)
                return true;
            
            if(!data.targetProduct)
            {
                messages.Add(localizations.warnings.missingProduct);
                return false;
            }

            return true;
        }
        public override SVGImporter.SVGAsset GetIcon(Data data)
        {
            return data?.targetProduct?.svgIcon ?? category?.svgIcon;
        }

        public override IScenarioObjectiveData CreateData()
        {
            // A MemberwiseClone copy, so each objective's counter changes without altering the
            // asset's defaultData.
            return defaultData.Copy();
        }

        [Serializable, SavegameSpecialSerialized]
        public class Data : EmptyData
        {
            [SavegameSerialized(isGameDataEntity = true)]
            [GameDataObjectProperty(typeof(ProductDefinition))]
            [JsonIgnore] public ProductDefinition targetProduct;
            [SavegameSerialized] public int targetProductAmount;
            
            [SavegameSerialized, HideInInspector] public int productCounter;
            
            /// <summary>
            /// The only JSON form of the target product: it is set before writing and cleared after
            /// reading.
            /// </summary>
            [JsonProperty] private string _productName;

            public Data() {}
            public Data(ProductDefinition targetProduct, int targetProductAmount)
            {
                this.targetProduct = targetProduct;
                this.targetProductAmount = targetProductAmount;
            }

            /// <summary>
            /// Newtonsoft.Json calls these callbacks around serialization. The product reference is
            /// replaced by its name for writing and resolved back through ContentCreationUtil after
            /// reading.
            /// </summary>
            [System.Runtime.Serialization.OnSerializing]
            private void OnSerializing(System.Runtime.Serialization.StreamingContext context)
            {
                _productName = targetProduct.name;
            }
            [System.Runtime.Serialization.OnDeserialized]
            private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
            {
                targetProduct = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(_productName);
                _productName = null;
            }

            public Data Copy()
            {
                return (Data)MemberwiseClone();
            }
        }
    }
}
