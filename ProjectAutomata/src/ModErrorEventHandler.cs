/*
 * Delegate that reports a mod error with the mod, its path and the exception.
 */
using System;

namespace ProjectAutomata
{
    public delegate void ModErrorEventHandler(ModInstance mod, string modPath, Exception e);
}
