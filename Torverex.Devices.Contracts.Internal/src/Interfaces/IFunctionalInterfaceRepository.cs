/*
 * Defines how functional interfaces are built and held. A factory builds an interface from a
 * system device and its live device. A repository holds the built interfaces of one type for a
 * system model and announces each addition and removal through events. Factories can be registered
 * one at a time or in a batch, and Activate and Deactivate mark the start and end of the
 * repository's active period.
 */
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Configuration;
using System;
using System.Collections.Generic;

namespace Torverex.Devices.Contracts.Internal.Interfaces
{
    /// <summary>
    /// The out modifier makes the factory covariant, so a factory for a derived interface type can
    /// be used where a factory for a base type is expected.
    /// </summary>
    public interface IFunctionalInterfaceFactory<out TInterfaceType> where TInterfaceType : IFunctionalInterface
    {
        TInterfaceType CreateFunctionalInterface(ISystemDevice systemDevice, DeviceManagement.ILiveDevice liveDevice);
    }

    public interface IFunctionalInterfaceRepository<TInterfaceType>
        where TInterfaceType : IFunctionalInterface
    {
        void Dispose();
        IEnumerable<TInterfaceType> Interfaces { get; }

        ISystemModel Model { get; }

        event EventHandler<ValueEventArgs<TInterfaceType>> InterfaceAdded;
        event EventHandler<ValueEventArgs<TInterfaceType>> InterfaceRemoved;

        /// <summary>
        /// The single and batch registration methods take the same factory type, so the batch form
        /// accepts any enumerable of factories for this interface type.
        /// </summary>
        void RegisterInterfaceFactory(IFunctionalInterfaceFactory<TInterfaceType> factory);
        void RegisterInterfaceFactories(IEnumerable<IFunctionalInterfaceFactory<TInterfaceType>> factories);
        
        /// <summary>
        /// Prepares functional interface repository to become active.
        /// </summary>
        void Activate();

        /// <summary>
        /// Stops activity of functional interface repository.
        /// </summary>
        void Deactivate();
    }

}
