using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Applies a batch demolition: settles money once for the whole batch, plays sounds, then
    /// demolishes each target.
    /// </summary>
    public static class Demolish
    {
        public static void All(List<IDemolishable> demolishables, IActor demolisher)
        {
            float demolishFunds = 0;

            foreach (IDemolishable demolishable in demolishables)
            {
                Building building = demolishable as Building;

                // A building still on the build-mode undo stack is treated as an undo, so it
                // returns what was paid to build it instead of the normal refund amount.
                if (building && BuildModeUndo.instance.IsInStack(building))
                {
                    BuildModeUndo.instance.RemoveFromStack(building);
                    demolishFunds += (float) building.paidToBuildAmount;
                }
                else
                {
                    demolishFunds += (float) demolishable.refundAmount;
                }
            }

            // Add or subtract funds. No need to do anything if the transaction was zero.
            if (!Mathf.Approximately(demolishFunds, 0f))
            {
                Vector3 position = Vector3.zero;

                foreach (var demolishable in demolishables)
                {
                    position += demolishable.transform.position;
                }

                // The money popup goes at the average position of all targets. The count is never
                // zero here, because a nonzero total needs at least one item.
                position /= demolishables.Count;

                if (demolishFunds > 0f)
                {
                    // We're making money from this demolition operation
                    ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(State.instance.money, demolisher.money,
                        demolishFunds, ManagerBehaviour<MoneyManager>.instance.buildingRefundCategory, position);
                }
                else
                {
                    // Building was reverted in build mode so that it reverts initial cost
                    ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(demolisher.money, State.instance.money,
                        -1f * demolishFunds, ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory,
                        position);
                }
            }

            // Sounds play only for the active player, so other actors demolish silently.
            if (demolisher == Player.activeActor)
            {
                PlayDemolishSounds(demolishables);
            }

            foreach (var demolishable in demolishables)
            {
                // UnityEngine.Object overrides "==" operator to check if underlying C++ object was destroyed.
                // In this case if demolishable was e.g. building which was destroyed by OnDemolish call for another
                // building, we SHOULD NOT call the OnDemolish again.
                //
                // Therefore we need: null check because UnityEngine.Object may be boxed AND
                // UnityEngine.Object destroy test if we have UnityEngine.Object (let the Unity do it's magic) or
                // true and call OnDemolish if we don't
                if (!(demolishable is UnityEngine.Object u) || u)
                {
                    demolishable.OnDemolish(demolisher);
                }
            }
        }

        private static void PlayDemolishSounds(List<IDemolishable> demolishables)
        {
            // Each distinct sound plays once. Demolishing ten road tiles gives one "DemolishRoad",
            // not ten.
            IEnumerable<string> uniqueNames = demolishables.Select(d => d.demolishSound).Distinct();
            foreach (string uniqueName in uniqueNames)
            {
                SoundManager.instance.PlayOneShot(uniqueName, SoundManager.SoundClipSets.BuildMode);
            }
        }
    }
}
