using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Interfaces;

namespace Torverex.Devices.Interfaces
{
	/// <summary>
	/// The repository as the contract IFunctionalInterfaceRepository&lt;T&gt; names it: Model, Activate
	/// and Deactivate come from ShowTopologyObserver, several factories register at once.
	/// </summary>
	public abstract partial class FunctionalInterfaceRepository<TInterfaceType> : IFunctionalInterfaceRepository<TInterfaceType>
	{
        #region public methods

        /// <summary>
        /// Registers the factories in the order given, as RegisterInterfaceFactory does one by one.
        /// </summary>
        public void RegisterInterfaceFactories(IEnumerable<IFunctionalInterfaceFactory<TInterfaceType>> factories)
        {
            foreach (var factory in factories)
            {
                RegisterInterfaceFactory(factory);
            }
        }

        #endregion
	}
}
