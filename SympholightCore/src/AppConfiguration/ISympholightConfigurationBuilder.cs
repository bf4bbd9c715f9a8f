/*
 * Declares a builder that produces the internal configuration object.
 */
using Torverex.Contracts.Internal;

namespace SympholightCore.AppConfiguration
{
    public interface ISympholightConfigurationBuilder
    {
        ISympholightConfigurationInternal Build();
    }
}
