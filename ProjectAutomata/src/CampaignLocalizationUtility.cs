/*
 * Derives a short localization key from free text by removing every character that is not an ASCII
 * letter or digit, lowercasing the rest and keeping at most the first 20 characters.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace ProjectAutomata
{
    public static class CampaignLocalizationUtility
    {
        private const int LOCALIZATION_KEY_LENGTH = 20;

        public static string GetLocalizationKey(string description)
        {
            if (string.IsNullOrEmpty(description))
                return string.Empty;

            string localizedName = Regex.Replace(description, "[^A-Za-z0-9]", "");
            localizedName = localizedName.ToLower();

            // Example: "Build 3 Farms!" becomes "build3farms", which is 11 characters, so it is
            // kept whole.
            return localizedName.Substring(0, Mathf.Min(LOCALIZATION_KEY_LENGTH, localizedName.Length));
        }
    }
}
