/*
 * Holds the query window's state: the inspected object, its QueryInfo and a flat parameter list.
 * ShowInfo fills the list only while the window is open. It takes the supplied parameters, then
 * every IQueryInfoProvider on the context's GameObject, then any extra providers. HideInfo for the
 * current context swaps the live parameters for static name/value snapshots and clears the
 * context, so the last values stay listed. Toggle releases the context in the same way when it
 * closes the window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UI.DataBindings;
using SVGImporter;

namespace ProjectAutomata
{
    public class QueryToolUI : ManagerBehaviour<QueryToolUI>
    {
        public GameObject window;
        public DataBindingListLeaf listLeaf;
        public readonly List<IQueryParameter> parameters = new List<IQueryParameter>();

        public bool active
        {
            get { return window.activeSelf; }
            set { window.SetActive(value); }
        }

        public Object currentContext
        {
            get;
            private set;
        }

        public bool hasInfo
        {
            // Uses UnityEngine.Object's bool conversion, so a destroyed context also reads as
            // false.
            get { return currentContext; }
        }

        public QueryInfo currentInfo;

        public string currentInfoTile
        {
            get { return currentInfo.title; }
        }

        public void ShowInfo(QueryInfo info, IEnumerable<QueryParameter> parameters, Object context, params IQueryInfoProvider[] additionalProviders)
        {
            // Nothing is stored when the context is null or destroyed, or when the window is
            // closed.
            if (!context || !active)
                return;

            this.currentContext = context;
            this.currentInfo = info;
            // Clearing first keeps the previous context's entries out of the list.
            this.parameters.Clear();
            if (parameters != null)
            {
                this.parameters.AddRange(parameters);
            }
            this.CollectProviders(context);
            additionalProviders.ForEach(p => p.CollectParameters(this.parameters));
            this.listLeaf.Clear();
            this.listLeaf.ForceUpdate(true);
        }

        public void Toggle()
        {
            active = !active;
            // Closing with a context still held freezes its values through HideInfo.
            if (!active && this.currentContext)
            {
                HideInfo(this.currentContext);
            }
        }

        void CollectProviders(Object context)
        {
            var go = context as GameObject;
            var component = context as Component;
            // Only one branch can run, because an Object is either a GameObject or a Component.
            if (go != null)
            {
                go.GetComponents<IQueryInfoProvider>().ForEach(p => p.CollectParameters(parameters));
            }
            if (component != null)
            {
                // GetComponents on a component searches its whole GameObject, so this picks up
                // sibling providers too.
                component.GetComponents<IQueryInfoProvider>().ForEach(p => p.CollectParameters(parameters));
            }
        }

        public void HideInfo(Object context)
        {
            // A call for a different context leaves the current one untouched.
            if (this.currentContext != context)
                return;

            // Works from a copy because the live list is cleared and then refilled from it.
            var copy = ListPool<IQueryParameter>.Get(this.parameters);
            this.parameters.Clear();
            this.parameters.AddRange(copy.Select(p => new StaticQueryParameter
            {
                name = p.name,
                value = p.value
            }));
            ListPool<IQueryParameter>.Return(copy);
            this.currentContext = null;
        }

        public string GetParameterValue(QueryParameter parameter)
        {
            // After HideInfo, currentContext is null, and the getter receives that.
            return parameter.valueGetter(currentContext);
        }
    }
}
