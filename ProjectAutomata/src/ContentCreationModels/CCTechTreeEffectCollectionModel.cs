/*
 * Registers TechTreeEffectCollection as a game object entity model whose LoadData sets nothing.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(TechTreeEffectCollection))]
    public class CCTechTreeEffectCollectionModel : CCGameObjectEntityModel<TechTreeEffectCollection>
    {
        public override void LoadData()
        {

        }
    }
}
