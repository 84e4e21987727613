/*
 * Localization table over an inspector-assigned list of Unity objects that adds
 * ScriptableObjectLocalizer after the base table's localizers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
public class UnityObjectLocalizationTable : HardcodedLocalizationTable
{
    public List<UnityEngine.Object> objects;

    protected override void AddLocalizers(List<ILocalizer> localizers)
    {
        // The base localizers are added first, so they come before the ScriptableObject one in the
        // list.
        base.AddLocalizers(localizers);
        localizers.Add(new ScriptableObjectLocalizer());
    }

    public override void Localize()
    {
        base.Localize();
    }

    protected override IEnumerable<UnityEngine.Object> GetLocalizationTargets()
    {
        return objects;
    }
}
}
