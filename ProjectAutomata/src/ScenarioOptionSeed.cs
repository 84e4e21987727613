/*
 * Seed option whose default is a string of 20 random decimal digits.
 */
using System;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Seed")]
    public class ScenarioOptionSeed : NewGameOptionGeneric<string>
    {
        public int maxSeedLength;
        
        public override string GetDefaultValue()
        {
            // A new generator is made on each call, seeded by the clock.
            var random = new System.Random();
            var sb = new StringBuilder();
            for(int i = 0; i < 20; ++i)
            {
                // Next(10) yields 0 to 9, one character per pass, so the result is always 20
                // characters long.
                sb.Append(random.Next(10));
            }
            return sb.ToString();
        }
    }
}
