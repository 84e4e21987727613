/*
 * Generic localizer accepting any UnityEngine.Object, with keys prefixed by type name and object
 * name; for example, a Material named Wood gets Material.Wood.
 */
using System;

namespace ProjectAutomata
{
public class UnityObjectLocalizer : GenericLocalizer
{
    public override bool CanLocalize(System.Object obj)
    {
        return obj is UnityEngine.Object;
    }

    protected override string GetKeyPrefix(System.Object target)
    {
        UnityEngine.Object obj = (UnityEngine.Object) target;
        return obj.GetType().Name + "." + obj.name;
    }
}
}
