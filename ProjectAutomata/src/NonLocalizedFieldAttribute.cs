/*
 * Excludes a field from GenericLocalizer's walk, even when its type would otherwise be localized.
 */
using System;

namespace ProjectAutomata
{
    [AttributeUsage(AttributeTargets.Field)]
    public class NonLocalizedFieldAttribute : Attribute
    {
    }
}
