 
/*
 * Enumerations for polygon clipping. They cover the boolean operation to perform, edge direction
 * and side, offset join and end styles, fill rules that decide which regions count as inside, and
 * whether a polygon is the subject or the clip.
 */
namespace SVGImporter.ClipperLib
{
    public enum ClipType
    {
        ctIntersection,
        ctUnion,
        ctDifference,
        ctXor
    };
    internal enum Direction
    {
        dRightToLeft,
        dLeftToRight
    };
    internal enum EdgeSide
    {
        esLeft,
        esRight
    };
    public enum JoinType
    {
        jtSquare,
        jtRound,
        jtMiter
    };
    public enum EndType
    {
        etClosedPolygon,
        etClosedLine,
        etOpenButt,
        etOpenSquare,
        etOpenRound
    };
    public enum PolyFillType
    {
        pftEvenOdd,
        pftNonZero,
        pftPositive,
        pftNegative
    };
    public enum PolyType
    {
        ptSubject,
        ptClip
    };
}
