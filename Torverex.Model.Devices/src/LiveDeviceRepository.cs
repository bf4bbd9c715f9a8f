/*
 * Base repository for live devices that reports each created, deleted or reloaded object to a
 * ConfiguredDeviceRepository so its index and links stay current. On reload it compares the
 * devices registered from this repository with its current objects. It then removes only the ones
 * that are gone and adds only the new ones.
 */
using System.Collections.Generic;
using Torverex.DistributedData;

namespace Torverex.Model.Devices
{
    public abstract class LiveDeviceRepository<TDeviceType> : DistributedRepository<TDeviceType> where TDeviceType : LiveDevice
    {
        protected LiveDeviceRepository(InstanceRepositoryPool instanceRepositoryPool, string name, ConfiguredDeviceRepository configuredDeviceRepository, IEnumerable<FunctionRepository> functionRepositories, bool enforceLocalObjectLifetime, int version) : base(instanceRepositoryPool, name, functionRepositories, enforceLocalObjectLifetime, version)
        {
            ConfiguredDeviceRepository = configuredDeviceRepository;
        }


        internal ConfiguredDeviceRepository ConfiguredDeviceRepository { get; }


        protected override void OnObjectCreated(TDeviceType newObject)
        {
            base.OnObjectCreated(newObject);
            // The base handling runs first, then the device is indexed and linked.
            ConfiguredDeviceRepository.AddLiveDevice(newObject);
        }


        protected override void OnObjectDeleted(TDeviceType oldObject)
        {
            base.OnObjectDeleted(oldObject);
            ConfiguredDeviceRepository.RemoveLiveDevice(oldObject);
        }


        protected override void OnReload()
        {
            base.OnReload();

            // Copied to a list so matched entries can be crossed off as they are found.
            var removedDevices = new List<LiveDevice>(ConfiguredDeviceRepository.GetDevicesBySource(this));
            var newDevices = new List<LiveDevice>();

            // With {A, B} registered and {B, C} now present, A is removed, C is added and B is
            // left linked.
            foreach (var newDevice in Objects)
            {
                var devicePosition = removedDevices.IndexOf(newDevice);
                if (devicePosition == -1)
                    newDevices.Add(newDevice);
                else
                    removedDevices.RemoveAt(devicePosition);
            }

            // Removals run before additions, so a replaced key is vacated first.
            foreach (var device in removedDevices)
                ConfiguredDeviceRepository.RemoveLiveDevice(device);
            foreach (var device in newDevices)
                ConfiguredDeviceRepository.AddLiveDevice(device);
        }
    }
}
