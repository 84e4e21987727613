/*
 * Objective that completes once every listed tech unlock is either queued for research or already
 * unlocked by the active actor. Once completed it stays completed, because later checks return at
 * once; an empty list completes on the first check made while an active actor exists.
 */
using System;
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace Campaign.Objectives
{
    [CampaignObjectiveName("Begin research technologies")]
    public class CampaignObjectiveBeginResearchTechnologies : CampaignObjective
    {
        public List<TechTreeUnlock> unlocks = new List<TechTreeUnlock>();
        
        public override void CheckCompleted(CampaignStatistics statistics)
        {
            if (_isCompleted || Player.activeActor == null)
                return;
            
            var techTree = Player.activeActor.techTree;
            foreach (var unlock in unlocks)
            {
                if (!techTree.research.queue.Contains(unlock) && !techTree.IsUnlocked(unlock))
                    return;
            }
            _isCompleted = true;
        }
    }
}
