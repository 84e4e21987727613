/*
 * Sets a localizer's priority. LocalizationTable tries higher values first, and unmarked
 * localizers count as 0.
 */
using System;

namespace ProjectAutomata
{
    public class LocalizerAttribute : Attribute
    {
        public int priotity { get; set; }

        public LocalizerAttribute()
        {
        }

        public LocalizerAttribute(int priority)
        {
            this.priotity = priority;
        }
    }
}
