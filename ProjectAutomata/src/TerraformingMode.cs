/*
 * Terraforming modes: flatten or offset.
 */
namespace ProjectAutomata
{
    public enum TerraformingMode
    {
        FLATTEN, OFFSET
    }
}
