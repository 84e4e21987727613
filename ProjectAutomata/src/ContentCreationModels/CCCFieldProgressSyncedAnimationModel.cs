/*
 * Configures a ModuleProgressSyncedAnimation with the child object it moves and that object's
 * start and end positions. positionCurve is exempt from validation and is not set here.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(ModuleProgressSyncedAnimation))]
    [CCMValidationSupressMissingFields("positionCurve")]
    public class CCCFieldProgressSyncedAnimationModel : ContentCreationComponentModel<ModuleProgressSyncedAnimation>
    {
        [CCMValidationFieldAlias("animationTarget")]
        public string animationTargetTransform;
        public Vector3 positionFrom;
        public Vector3 positionTo;
        protected override void _LoadData(ModuleProgressSyncedAnimation component)
        {
            // The name is searched for under the component's own GameObject. The alias lets
            // validation match animationTargetTransform to animationTarget.
            component.animationTarget = Utils.FindChildWithName(component.gameObject, animationTargetTransform);
            component.positionFrom = positionFrom;
            component.positionTo = positionTo;
        }
    }
}
