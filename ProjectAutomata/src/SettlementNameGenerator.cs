/*
 * Builds a character-level Markov chain from the training names and walks it to produce new
 * settlement names. Init maps every context of up to `order` preceding characters to a weighted
 * table of the characters that followed it, with '\0' recorded after each name's last context as
 * an ending. Generate calls Init on first use, starts from the empty context and appends drawn
 * characters until an ending is drawn, the context is unknown, or a length limit hits. Names
 * containing forbidden text are thrown away and regenerated, and the result is title-cased for the
 * configured culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Settlemen Name Generator", menuName = "Rise of Industry/Settlements/Settlemen Name Generator")]
    public class SettlementNameGenerator : UnityEngine.ScriptableObject
    {
        public string[] trainingNames;
        public int order;
        public int minLength;
        public int hardMaxLength;
        public int softMaxLength;
        public string[] forbiddenPhrases;
        public string[] forbiddenLastWords;
        public string language = "en-US";

        Dictionary<string, MarkovNode> markov;
        TextInfo textInfo;

        public SettlementNameGenerator()
        {
        }

        public void Init()
        {
            // Culture used only for the final title-casing in Generate.
            textInfo = new CultureInfo(language, false).TextInfo;

            markov = new Dictionary<string, MarkovNode>();
            foreach (string name in trainingNames)
            {
                string gram = "";
                for (int c = 0; c < name.Length; c++)
                {
                    // Takes the up-to-`order` characters before position c. With order 2 and
                    // "Ash": c=0 gives "" then 'A', c=1 gives "A" then 's', c=2 gives "As" then
                    // 'h'.
                    gram = name.Substring(Mathf.Max(c - order, 0), Math.Min(c, order));
                    if(!markov.ContainsKey(gram))
                    {
                        markov[gram] = new MarkovNode();
                    }
                    markov[gram].Add(name[c]);
                }
                // insert null char to mark termination
                gram = name.Substring(Mathf.Max(name.Length - order, 0), Math.Min(name.Length, order));
                if (!markov.ContainsKey(gram))
                {
                    markov[gram] = new MarkovNode();
                }
                markov[gram].Add('\0');
            }
        }

        public string Generate()
        {
            if(markov == null)
            {
                Init();
            }

            string currentGram = "";
            StringBuilder output = new StringBuilder();

            // Starts from the empty context, which holds the first letter of every training name.
            while (markov.ContainsKey(currentGram))
            {
                // end if name is too long or if softly too long end at random moments
                if((output.Length >= hardMaxLength) || ((output.Length >= softMaxLength) && markov[currentGram].IsEnd()))
                {
                    break;
                }

                // Below minLength the ending cannot be drawn, so names shorter than minLength
                // continue.
                char c = markov[currentGram].Next(output.Length >= minLength);
                if (c == '\0')
                {
                    break;
                } // end state reached
                
                output.Append(c);
                // The next context is the last `order` characters of the output.
                currentGram = output.ToString().Substring(Mathf.Max(output.Length - order, 0), Math.Min(output.Length, order));
            }

            // remove the last seperator if the name would overflow
            if ((output.Length >= hardMaxLength) && (output[output.Length-2] == ' '))
            {
                output.Remove(output.Length - 2, 2);
            }

            string output_str = output.ToString();
            string lowerString = output_str.ToLower();
            string lastWord = lowerString.Split(' ').Last();
            // Checks run on the lowercased text. A match discards this name and returns a fresh
            // one, which is checked the same way.
            if (forbiddenPhrases.Any(p => lowerString.Contains(p)) || forbiddenLastWords.Contains(lastWord))
            {
                output_str = Generate();
            }

            return textInfo.ToTitleCase(output_str);
        }

        /// <summary>
        /// Weighted table of the characters seen after one context, with weightSum kept equal to
        /// the total of the weights.
        /// </summary>
        private class MarkovNode
        {
            Dictionary<char, int> weights;
            int weightSum;

            public MarkovNode() {
                weights = new Dictionary<char, int>();
                // add end node
                weights['\0'] = 0;
                weightSum = 0;
            }

            public void Add(int w, char c)
            {
                if(!weights.ContainsKey(c))
                {
                    weights[c] = 0;
                }
                weights[c] += w;
                weightSum += w;
            }

            public void Add(char c)
            {
                if (!weights.ContainsKey(c))
                {
                    weights[c] = 0;
                }
                weights[c]++;
                weightSum++;
            }

            public char Next(bool canEnd=true)
            {
                var random = ManagerBehaviour<World>.instance.deterministicRandom;
                // With canEnd false the draw leaves out the ending's weight, and the loop below
                // skips '\0' to match.
                int index = canEnd ? random.Next(weightSum) : random.Next(weightSum - weights['\0']);
                int sum = 0;
                // Walks the entries adding up their weights and returns the first whose running
                // total passes the drawn index. With entries '\0':1, 'a':2, 'b':1 and index 2, the
                // totals are 1 then 3, so 'a' is returned.
                foreach (var pair in weights)
                {
                    if (canEnd || (pair.Key != '\0'))
                    {
                        sum += pair.Value;
                        if (index < sum)
                        {
                            return pair.Key;
                        }
                    }
                }
                Debug.LogError("Markov chain broke");
                // Returning '\0' makes Generate end the name.
                return '\0';
            }

            public bool IsEnd()
            {
                // True once some training name ended after this context.
                return weights['\0'] > 0;
            }
        }
    }
}
