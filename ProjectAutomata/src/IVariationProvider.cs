/*
 * Provides a T variation chosen by an optional seed and category. Because T is declared out, a
 * provider of a derived type also serves as a provider of its base type.
 */
namespace ProjectAutomata
{
    public interface IVariationProvider<out T>
    {
        T GetVariation(int seed = 0, VariationCategory category = null);
    }
}
