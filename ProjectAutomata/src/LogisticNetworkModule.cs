/*
 * Module type that declares no members of its own.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class LogisticNetworkModule : Module
    {
    }
}
