/*
 * Bundles the Dali line and configuration wrappers behind IDali. Each instance creates its own
 * pair once and returns the same two objects on every access, and Dispose does nothing.
 */
using Torverex.Contracts.Dali;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Providers
{
    [LicensedApi(LicenseOptions.NetFramework)]
    internal sealed class DaliProvider : IDali, System.IDisposable
    {
        private readonly IDaliLines lines = new DaliLines();
        private readonly IDaliConfigurations configurations = new DaliConfigurations();

        public void Dispose()
        {
        }

        public IDaliLines Lines => lines;
        public IDaliConfigurations Configurations => configurations;
    }
}
