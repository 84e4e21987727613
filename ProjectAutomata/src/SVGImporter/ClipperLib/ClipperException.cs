/*
 * Exception that carries a description message for the polygon clipping code.
 */
namespace SVGImporter.ClipperLib
{
    using System;

    internal class ClipperException : Exception
    {
        public ClipperException(string description) : base(description)
        {
        }
    }
}
