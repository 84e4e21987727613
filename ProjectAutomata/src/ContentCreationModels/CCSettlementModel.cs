/*
 * Provides two ways to build a Settlement entity. The blank model takes the base path, an empty
 * GameObject with a Settlement component, and loads no data. The full model clones a prototype
 * prefab from Resources and sets its contract manager's generator in LoadData. Construct must run
 * before LoadData, which uses the contract manager found on the clone.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Settlement), registerLookup = false)]
    public class CCSettlementBlankModel : CCGameObjectEntityModel<Settlement>
    {
        public override void LoadData()
        {
        }
    }
    
    [ContentCreationModel(entityType = typeof(Settlement))]
    public class CCSettlementModel : CCGameObjectEntityModel<Settlement>
    {

        // A weird arrow-shaped settlement prototype loaded from the ModLoader's resources.
        private const string prototypeResourcePath = "Prototypes/SettlementPrototype";
        
        
        public string contractGenerator;

        private SettlementContractManager contractManager;

        /// <summary>
        /// Replaces the base construction: no component is added, and the Settlement and
        /// SettlementContractManager already on the prototype are used. If nothing loads at the
        /// path, Instantiate throws.
        /// </summary>
        public override void Construct(ContentCreationContext context)
        {
            // Instantiate an arrow-shaped settlement from the ModLoader's prototype folder.
            var prototype = Object.Instantiate(Resources.Load<GameObject>(prototypeResourcePath));
            
            this.go = prototype;
            // Instantiate gives the clone a "(Clone)" suffix, so the model's name is applied over
            // it.
            this.go.name = this.name;
            prototype.transform.parent = CachedManagerBehaviour<ModLoader>.instance.prefabsFolder.transform;

            // Parenting keeps the world pose, so the local pose is reset afterwards.
            prototype.transform.localPosition = Vector3.zero;
            prototype.transform.localRotation = Quaternion.identity;
            prototype.transform.localScale = Vector3.one;

            context.loadedObjects.Add(prototype.GetComponent<Settlement>());

            this.contractManager = prototype.GetComponent<SettlementContractManager>();
        }

        public override void LoadData()
        {
            contractManager.contractGenerator =
                ContentCreationUtil.ResolveGameDataAsset<ContractGenerator>(this.contractGenerator);
        }
    }
}
