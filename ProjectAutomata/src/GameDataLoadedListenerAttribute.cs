/*
 * Class attribute that carries an integer execution order; the parameterless constructor leaves it
 * at zero.
 */
using System;

namespace ProjectAutomata {
    [AttributeUsage(AttributeTargets.Class)]
    public class GameDataLoadedListenerAttribute : Attribute {
        public int executionOrder { get; set; }

        public GameDataLoadedListenerAttribute() { }

        public GameDataLoadedListenerAttribute(int executionOrder) {
            this.executionOrder = executionOrder;
        }
    }
}
