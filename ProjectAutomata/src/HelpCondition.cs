/*
 * Base for help triggers, each pairing a HelpInfo with an event type T. SubscribeToEvents
 * registers HandleInternal with the dispatcher. For each event it borrows a pooled dictionary and
 * lets Handle filter the event and add placeholder arguments. If Handle returns true, it asks
 * HelpManager to try showing the info, then returns the dictionary to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class HelpCondition : ScriptableObject, IGameDataObject
    {
        /// <summary>
        /// HelpManager.CanShow skips the condition when a module repository exists and its current
        /// module is not in this array.
        /// </summary>
        public GameModule[] modules;

        [GameDataObjectProperty(typeof(HelpInfo))]
        public HelpInfo info;

        public string groupName => info.groupName;

        public DataCategory category => this.info.category;

        public abstract void SubscribeToEvents(EventDispatcher dispatcher);

        public abstract void UnsubscribeFromEvents(EventDispatcher dispatcher);
    }

    public abstract class HelpCondition<T> : HelpCondition
    {
        protected abstract bool Handle(T e, IDictionary<string, object> arguments);

        public override void SubscribeToEvents(EventDispatcher dispatcher)
        {
            // The condition itself is the receiver key, which RemoveReceiver uses to unregister
            // it.
            dispatcher.AddReceiver<T>(this, this.HandleInternal);
        }

        public override void UnsubscribeFromEvents(EventDispatcher dispatcher)
        {
            dispatcher.RemoveReceiver<T>(this);
        }

        private void HandleInternal(T e)
        {
            var arguments = DictionaryPool<string, object>.Get();
            if (Handle(e, arguments))
            {
                ManagerBehaviour<HelpManager>.instance.TryShow(this.info, arguments);
            }
            // The dictionary goes back to the pool after TryShow, so onInfoShownEvent handlers get
            // a dictionary that is reused afterwards. HelpManager.arguments holds the lasting
            // copy.
            DictionaryPool<string, object>.Return(arguments);
        }
    }
}
