/*
 * Decides whether a panel module applies to a given building and shows the module's help.
 * IsModuleForBuilding first asks the building's IBuildingPanelModuleValidator components. The
 * first validator that claims this module decides alone. Otherwise any matching type rule or
 * prefab rule is enough. Every rule first applies its ownership check before its own test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [LocalizedType]
    public class BuildingPanelModule : MonoBehaviour
    {
        public List<ModuleTypeRule> typeRules;
        public List<ModulePrefabRule> prefabRules;
        [GameDataObjectProperty(typeof(HelpInfo))]
        public HelpInfo help;
        [FormerlySerializedAs("name")]
        public string moduleName = "My Module";
        public SVGImporter.SVGAsset icon;
        public int uiOrder;

        public virtual bool IsModuleForBuilding(Building building)
        {
            var validators = ListPool<IBuildingPanelModuleValidator>.Get();
            try
            {
                // Fills a pooled list; the finally block returns it to the pool on every exit,
                // including the early return below.
                building.GetComponents(validators);
                foreach (var validator in validators)
                {
                    if (validator.IsValidatorForModule(this))
                    {
                        // Later validators and all rules are skipped, even when this validator
                        // rejects the module.
                        return validator.ValidateModule(this);
                    }
                }
            }
            finally
            {
                ListPool<IBuildingPanelModuleValidator>.Return(validators);
            }

            // Type rules are tried before prefab rules; two empty lists give false.
            return ValidateRules(building, typeRules) || ValidateRules(building, prefabRules);
        }

        private bool ValidateRules<T>(Building building, List<T> rules) where T : ModuleRule
        {
            foreach (ModuleRule rule in rules)
            {
                if (rule.IsModuleForBuilding(building))
                {
                    return true;
                }
            }

            return false;
        }

        public void ShowHelp()
        {
            if (!help)
            {
                return;
            }

            ManagerBehaviour<HelpManager>.instance.Show(help);
        }

        public class ModuleRule
        {
            /// <summary>
            /// With the default true, a rule matches only buildings owned by the active player.
            /// </summary>
            public bool onlyPlayerOwned = true;
            
            public virtual bool IsModuleForBuilding(Building building)
            {
                return !onlyPlayerOwned || building.buildingOwner == Player.activeActor;
            }
        }

        [Serializable]
        public class ModuleTypeRule : ModuleRule
        {
            public string typeName;
            public bool typeInheritance = true;

            public override bool IsModuleForBuilding(Building building)
            {
                if (!base.IsModuleForBuilding(building))
                {
                    return false;
                }
                // Throws when the name cannot be resolved and matches the name ignoring case;
                // names outside the calling assembly and core library need assembly qualification.
                Type type = Type.GetType(typeName, true, true);
                if (typeInheritance)
                {
                    // Any MonoBehaviour assignable to the type matches, so subclasses and
                    // implemented interfaces count.
                    foreach (var monoBehaviour in building.GetComponents<MonoBehaviour>())
                    {
                        if (type.IsInstanceOfType(monoBehaviour))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    Component component = building.GetComponent(type);
                    // Without inheritance the found component must be exactly the named type; a
                    // derived component is rejected.
                    return component && component.GetType() == type;
                }
                return false;
            }
        }

        [Serializable]
        public class ModulePrefabRule : ModuleRule
        {
            [GameDataObjectProperty(typeof(Building))]
            public Building prefab;

            public override bool IsModuleForBuilding(Building building)
            {
                if (!base.IsModuleForBuilding(building))
                {
                    return false;
                }
                // Compares the building's prefab reference with the configured one, so only
                // instances of that exact prefab match.
                return building.prefab == this.prefab;
            }
        }
    }
}
