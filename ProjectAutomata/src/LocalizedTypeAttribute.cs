/*
 * Marks classes and structs whose fields GenericLocalizer walks, and MonoBehaviour types that
 * MonoBehaviourGenericLocalizer accepts.
 */
using System;

namespace ProjectAutomata
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class LocalizedTypeAttribute : Attribute
    {
    }
}
