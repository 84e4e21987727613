/*
 * Marks a class that the reflection-based updater scan skips entirely.
 */
using System;

namespace ProjectAutomata
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IgnoreSavegameUpdaterAttribute : Attribute
    {
    }
}
