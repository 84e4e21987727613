/*
 * Abstract group of analysis views sharing one top-level category that only subclasses set; name
 * defaults to empty and icon is always null.
 */
using System.Collections.Generic;

namespace ProjectAutomata {
    public abstract class AnalysisViewCollection<T> {
        public DataCategory topLevelCategory{ get; protected set; }

        public int count => views.Count;
        public virtual string name => "";
        public bool empty => count == 0;
        public SVGImporter.SVGAsset icon => null;

        public List<T> views = new List<T>();

        public abstract bool Belongs(T analysisView);
        public abstract void RemoveView(T view);
        public abstract void Update(GameDate gd);
    }
}
