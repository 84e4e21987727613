/*
 * Delegate that produces a query parameter's string value from a context object.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public delegate string QueryParameterValueGetter(Object context);
}
