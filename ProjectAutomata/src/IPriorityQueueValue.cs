/*
 * Priority queue item that stores its queue index, enqueue order and read-only priority.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public interface IPriorityQueueValue<TPriority>
    {
        int index { get; set; }
        int enqueueIndex { get; set; }
        TPriority priority { get; }
    }
}
