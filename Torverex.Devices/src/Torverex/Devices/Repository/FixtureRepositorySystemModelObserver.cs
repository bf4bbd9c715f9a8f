using System;
using System.Collections.Generic;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Interfaces.Dmx.Topology;

namespace Torverex.Devices.Repository
{
    /// <summary>
    /// Mirrors every system-model device that has a DMX slave interface as a repository fixture,
    /// and keeps the fixture's address and universe in step with the device's start address and bus
    /// connection.
    /// </summary>
    public class FixtureRepositorySystemModelObserver : ShowTopologyObserver
    {
        private readonly RepositoryUniverseMapping _universeMapping;
        private FixtureRepository _fixtureRepository;

        /// <summary>
        /// Throws ArgumentNullException when IoC cannot supply either the fixture repository or the
        /// universe mapping, so neither field is ever null after construction.
        /// </summary>
        public FixtureRepositorySystemModelObserver(ISystemModel model) : base(model)
        {
            // get the necessary instances from IoC
            _fixtureRepository = IoC.Get<FixtureRepository>();
            if (_fixtureRepository == null)
            {
                throw new ArgumentNullException(nameof(FixtureRepository));
            }

            _universeMapping = IoC.Get<RepositoryUniverseMapping>();
            if (_universeMapping == null)
            {
                throw new ArgumentNullException(nameof(RepositoryUniverseMapping));
            }
        }

        /// <inheritdoc/>
        protected override void LoadFromModel(UpdateCallerType callerType)
        {
            // first fetch all fixtures that exist in the repository currently (transient and persisted ones)
            List<Fixture> fixtures = new List<Fixture>(_fixtureRepository.GetAll());

            //Iterate through all model devices and check if either they have a local counterpart already or they have to be created
            foreach (ISystemDevice systemModelDevice in Model.Devices)
            {
                // True only when a new fixture was created, and a new fixture is not in the
                // snapshot taken above, so there is nothing to remove from the list.
                if (CreateFixtureFromSystemDevice(systemModelDevice, out Fixture fixture))
                {
                    continue;
                }

                // if the fixture is null, this means that the device is a system device that doesn't represent an actual fixture so there is no fixture to remove
                // if there was an existing fixture, it has been updated already
                if (fixture != null)
                {
                    // this device has a matching representative in the repository already, so it should be kept
                    fixtures.Remove(fixture);
                }
            }

            // all remaining fixtures in the collection have no representation in the model, so they can be removed
            foreach (Fixture fixture in fixtures)
            {
                // Only fixtures whose device has gone or no longer has a DMX slave interface are
                // left here, because every matched fixture was removed from the list.
                _fixtureRepository.Delete(fixture.ObjectIdentifier);
            }

            // commit to store the changes
            _fixtureRepository.CommitPendingChanges();
        }

        /// <inheritdoc/>
        protected override void Clear()
        {
            // Universe indices are handed out in order of first request, so resetting together
            // with clearing lets the next load number buses from 0 again.
            _universeMapping.Reset();
            _fixtureRepository.Clear();
            _fixtureRepository.CommitPendingChanges();
        }

        /// <inheritdoc/>
        protected override void OnDevicesCreated(ISystemDevice[] devices)
        {
            bool committed = false;
            foreach (ISystemDevice device in devices)
            {
                // Uses |= instead of || so every device is still processed after one has created a
                // fixture; a commit happens only if at least one fixture is new.
                committed |= CreateFixtureFromSystemDevice(device, out Fixture _);
            }

            if (committed)
            {
                _fixtureRepository.CommitPendingChanges();
            }
        }

        /// <inheritdoc/>
        protected override void OnDevicesDeleted(ISystemDevice[] devices)
        {
            bool committed = false;

            foreach (ISystemDevice device in devices)
            {
                // Uses |= so every device is deleted even after an earlier delete succeeded;
                // nothing is committed when none of the devices had a fixture.
                committed |= _fixtureRepository.Delete(RepositoryIdHelper.GetIdentifierStringFromGuid(device.ID));
            }

            if (committed)
            {
                _fixtureRepository.CommitPendingChanges();
            }
        }

        /// <inheritdoc/>
        protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
        {
            // fixture attributes in the repository are kept in sync, so the address needs to be updated here
            if (attribute.Descriptor == DmxSlaveBusInterface.AttributeStartAddress)
            {
                // The fixture id is derived from the owning device's ID, in the same way as when
                // the fixture was created.
                string id = RepositoryIdHelper.GetIdentifierStringFromGuid(((IBusInterface)attribute.Owner).Device.ID);
                if (_fixtureRepository.TryGet(id, out Fixture fixture))
                {
                    // the DMX address is mapped from base 1 in the config to base 0 in the repository
                    fixture.Address = (int)attribute.GetValue() - 1;
                    // Commits only when the device has a fixture; the start address of a
                    // non-fixture device is ignored.
                    _fixtureRepository.CommitPendingChanges();
                }
            }
        }

        /// <inheritdoc />
        protected override void OnDeviceConnected(IBusRole role, IBusInterface busInterface)
        {
            // the fixture that was just connected can be loaded from the repository
            string id = RepositoryIdHelper.GetIdentifierStringFromGuid(busInterface.Device.ID);

            // A device without a fixture gets no universe, but pending changes are committed
            // either way.
            if (_fixtureRepository.TryGet(id, out Fixture fixture))
            {
                // update the universe of that fixture
                fixture.Universe = _universeMapping.GetBusIndex(role.Bus);
            }

            _fixtureRepository.CommitPendingChanges();
        }

        /// <inheritdoc />
        protected override void OnDeviceDisconnected(IBusRole role, IBusInterface busInterface)
        {
            // the fixture that was just disconnected can be loaded from the repository
            string id = RepositoryIdHelper.GetIdentifierStringFromGuid(busInterface.Device.ID);

            if (_fixtureRepository.TryGet(id, out Fixture fixture))
            {
                // reset the universe of that fixture
                fixture.Universe = -1;
                // Universe -1 is also what an unconnected bus yields from the universe mapping, so
                // both cases look the same in the repository.
                _fixtureRepository.CommitPendingChanges();
            }
        }

        /// <summary>
        /// Handles devices with exactly one DMX slave interface. Returns true only for a newly
        /// created fixture. The fixture is updated with universe and address whether it is new or
        /// existing, and it stays null for other devices.
        /// </summary>
        private bool CreateFixtureFromSystemDevice(ISystemDevice device, out Fixture fixture)
        {
            fixture = null;

            // devices without an interface of that type can not be of that type
            var slaveInterface = device.FindSoleInterface(DmxSlaveBusInterface.Type);
            if (slaveInterface != null)
            {
                var id = RepositoryIdHelper.GetIdentifierStringFromGuid(device.ID);
                // The fixture type joins manufacturer and name with a dash, e.g. manufacturer "M"
                // and name "N" give "M-N".
                var type = device.Type.Manufacturer + '-' + device.Type.Name;
                fixture = _fixtureRepository.Create(type, id, out var created);
                // With no bus connection the bus is null, which maps to universe -1.
                fixture.Universe = _universeMapping.GetBusIndex(slaveInterface.BusConnection?.Bus);
                // The config start address is base 1 and the repository address is base 0, e.g.
                // start address 10 is stored as 9.
                fixture.Address = slaveInterface.GetAttributeValue(DmxSlaveBusInterface.AttributeStartAddress) - 1;

                return created;
            }

            return false;
        }
    }
}
