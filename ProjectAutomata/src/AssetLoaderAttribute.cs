/*
 * Tags an asset loader with the file extension it handles and a numeric load order, which defaults
 * to 0.
 */
using System;

namespace ProjectAutomata
{
    public class AssetLoaderAttribute : Attribute
    {
        public string fileEnding;
        public int order = 0;
    }
}
