/*
 * Base types for scenario objectives. Each live objective keeps its data object in abj, and
 * completion, progress and polling hooks default to never completing. The generic subclass stores
 * the data as type T, and its sealed overrides cast the untyped data and forward it to typed
 * virtual methods, so concrete objectives override only the typed versions. CreateData supplies
 * the default data that ScenarioManager stores for new objectives.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameGameDataObject(gameDataType = "scenarioObjectives")]
    public abstract class ScenarioObjective : ScenarioElement
    {
        protected IScenarioObjectiveData abj;

        [Serializable]
        [SavegameSpecialSerialized]
        public class EmptyData : IScenarioObjectiveData
        {
            [SerializeField, SavegameSerialized]
            private ScenarioObjectiveBoolLogicType _boolLogicType;

            public ScenarioObjectiveBoolLogicType boolLogicType { get => _boolLogicType; set => _boolLogicType = value; }

            /// <summary>
            /// MemberwiseClone is a shallow copy. It suffices here because the only field is a
            /// value.
            /// </summary>
            public virtual IScenarioObjectiveData Clone() => (IScenarioObjectiveData)MemberwiseClone();
        }

        /// <summary>
        /// Hides ScenarioElement's property of the same name. ScenarioManager reads it through
        /// ScenarioObjective references, so subclasses must override this one to enable polling.
        /// </summary>
        public virtual bool pollingEnabled => false;

        public virtual bool CheckCompleted(object action) => false;

        public virtual float GetProgress() => 0.0f;

        public virtual bool PollCompletedOnDayEnd(GameDate today) => false;

        public virtual void SetData(IScenarioObjectiveData data) => abj = data;

        public virtual bool Validate(IScenarioObjectiveData data, ScenarioLocalizations localizations, IList<string> messages) => true;

        public virtual IScenarioObjectiveData CreateData() => new EmptyData();

        public override string GetDescription() => GetDescription(abj);

        public override SVGAsset GetIcon() => GetIcon(abj);

        public bool IsOptional => GetBoolLogic(abj) == ScenarioObjectiveBoolLogicType.Optional;

        public bool IsNormal => GetBoolLogic(abj) == ScenarioObjectiveBoolLogicType.Normal;

        /// <summary>
        /// Missing data counts as Normal, so an objective without data still counts toward scenario
        /// completion.
        /// </summary>
        public ScenarioObjectiveBoolLogicType GetBoolLogic(IScenarioObjectiveData data)
        {
            if (data == null)
            {
                return ScenarioObjectiveBoolLogicType.Normal;
            }

            return data.boolLogicType;
        }

        public virtual string GetDescription(IScenarioObjectiveData data) => category.uiDescriptionFormat;

        public virtual SVGAsset GetIcon(IScenarioObjectiveData data) => (SVGAsset)(ThemedAsset<SVGAsset>)category?.svgIcon;

    }

    public abstract class ScenarioObjective<T> : ScenarioObjective where T : IScenarioObjectiveData, new()
    {
        private T dataCached;

        /// <summary>
        /// The setter updates both the typed field and the base abj field, so both always hold the
        /// same data.
        /// </summary>
        public T data { get => dataCached; set { dataCached = value; abj = value; } }

        public override void SetData(IScenarioObjectiveData data)
        {
            base.SetData(data);
            dataCached = (T)data;
        }

        public override string GetDescription() => GetDescription(data);

        /// <summary>
        /// Sealed, so subclasses supply text through the typed overload and the cast to T cannot be
        /// skipped.
        /// </summary>
        public sealed override string GetDescription(IScenarioObjectiveData data) => GetDescription((T)data);

        public sealed override SVGAsset GetIcon(IScenarioObjectiveData data) => GetIcon((T)data);

        public virtual string GetDescription(T data) => category.uiDescriptionFormat;

        public virtual SVGAsset GetIcon(T data) => (SVGAsset)(ThemedAsset<SVGAsset>)category?.svgIcon;

        public sealed override bool Validate(IScenarioObjectiveData data, ScenarioLocalizations localizations, IList<string> messages) => Validate((T)data, localizations, messages);

        public virtual bool Validate(T data, ScenarioLocalizations localizations, IList<string> messages) => true;

        /// <summary>
        /// Relies on the new() constraint to create default data of the concrete type.
        /// </summary>
        public override IScenarioObjectiveData CreateData() => new T();
    }
}
