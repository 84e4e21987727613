/*
 * Declares an attribute, allowed only on classes, that attaches a settable name string to a
 * campaign objective class.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CampaignObjectiveNameAttribute : Attribute
    {
        public CampaignObjectiveNameAttribute(string name)
        {
            this.name = name;
        }

        public string name { get; set; }
    }
}
