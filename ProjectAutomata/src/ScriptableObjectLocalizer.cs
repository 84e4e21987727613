/*
 * Generic localizer for ScriptableObject assets with keys built from type and asset name; for
 * example, a GeneralLocalizations asset named General gets the prefix
 * GeneralLocalizations.General.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
public class ScriptableObjectLocalizer : GenericLocalizer
{
    public override bool CanLocalize(System.Object obj)
    {
        return obj is ScriptableObject;
    }

    protected override string GetKeyPrefix(System.Object target)
    {
        UnityEngine.Object obj = (UnityEngine.Object) target;
        return obj.GetType().Name + "." + obj.name;
    }
}
}
