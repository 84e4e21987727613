/*
 * Providers append named string parameters into a caller-supplied collection, and IQueryParameter
 * holds one name and value pair.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface IQueryInfoProvider
    {
        void CollectParameters(ICollection<IQueryParameter> parametersOut);
    }

    public interface IQueryParameter
    {
        string name { get; }
        string value { get; }
    }
}
