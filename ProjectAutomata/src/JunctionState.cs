/*
 * Junction shapes with fixed numeric codes, and the inline comment on each code gives it in
 * binary.
 */
namespace ProjectAutomata
{
    public enum JunctionState : int
    {
        NO_CONNECTION =/*0010 1110*/46, DEAD_END =/*0110 1001*/105, STRAIGHT =/*0100 1001*/73, CORNER =/*0100 1100*/76, T_JUNCTION =/*0101 0100*/84,
        CROSS =/*0101 1000*/88,
        ILLEGAL =/*0011 1111*/ 63,
    }
}
