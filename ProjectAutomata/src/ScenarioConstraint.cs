/*
 * Base for scenario constraints, whose hooks by default never fail and report zero progress; the
 * untyped data set through SetData feeds the description. The generic subclass keeps a typed copy
 * of that data. It also seals the untyped GetDescription and GetIcon overloads, so they cast and
 * forward to typed virtuals and a subclass overrides only the typed forms.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    // Saved fields name this base type (a completed objective's constraint), so it carries the game data mark that
    // its kinds (ScenarioTimeConstraint) carry, as ScenarioObjective does for objectives.
    [SavegameGameDataObject(gameDataType = "scenarioConstraints")]
    public abstract class ScenarioConstraint : ScenarioElement
    {
        protected IScenarioConstraintData _data;
        public virtual bool PollFailed()
        {
            return false;
        }
        public virtual bool CheckFailed(object action)
        {
            return false;
        }

        public virtual void SetData(IScenarioConstraintData data)
        {
            _data = data;
        }
        /// <summary>
        /// Constraints without settings get a boxed EmptyData.
        /// </summary>
        public virtual IScenarioConstraintData CreateData()
        {
            return default(EmptyData);
        }
        public override string GetDescription()
        {
            return GetDescription(_data);
        }
        /// <summary>
        /// Returns the category's description format as it is, with no arguments filled in.
        /// </summary>
        public virtual string GetDescription(IScenarioConstraintData data)
        {
            return category.uiDescriptionFormat;
        }
        public virtual SVGImporter.SVGAsset GetIcon(IScenarioConstraintData data)
        {
            return category?.svgIcon;
        }
        public virtual float GetProgress()
        {
            return 0;
        }

        private struct EmptyData : IScenarioConstraintData
        {
            public IScenarioConstraintData Clone()
            {
                return (IScenarioConstraintData)MemberwiseClone();
            }
        }
    }
    public abstract class ScenarioConstraint<T> : ScenarioConstraint where T : IScenarioConstraintData, new()
    {
        /// <summary>
        /// Setting data directly changes only this typed copy; the base _data keeps whatever
        /// SetData last received.
        /// </summary>
        private T _dataCached;
        public T data
        {
            get => _dataCached;
            set => _dataCached = value;
        }
        
        public override void SetData(IScenarioConstraintData data)
        {
            base.SetData(data);
            // The cast throws InvalidCastException when data of another type is passed.
            _dataCached = (T)data;
        }
        
        public override string GetDescription()
        {
            return GetDescription(data);
        }
        public sealed override string GetDescription(IScenarioConstraintData data)
        {
            return GetDescription((T)data);
        }
        public sealed override SVGImporter.SVGAsset GetIcon(IScenarioConstraintData data)
        {
            return GetIcon((T)data);
        }
        
        public virtual string GetDescription(T data)
        {
            return category.uiDescriptionFormat;
        }
        public virtual SVGImporter.SVGAsset GetIcon(T data)
        {
            return category?.svgIcon;
        }

        /// <summary>
        /// A fresh T from its parameterless constructor, which the new() constraint guarantees.
        /// </summary>
        public override IScenarioConstraintData CreateData()
        {
            return new T();
        }
    }

	
}
