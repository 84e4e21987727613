/*
 * Selects the mesh generation backend, and CPU is its only value.
 */
namespace ProjectAutomata
{
    public enum MeshGenerationCore
    {
        CPU
    }
}
