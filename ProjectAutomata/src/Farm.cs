/*
 * A gatherer hub that adds nothing to GathererHub's behaviour.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class Farm : GathererHub
    {
    }
}
