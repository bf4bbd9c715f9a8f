using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using SympholightCore.ShowManagement.Persistence.RdmModel;

namespace SympholightCore.Rdm.Model.DesignTimeModel
{
    /// <summary>
    /// Stores the RDM devices of the show with their parameter priorities.
    /// </summary>
    internal sealed class PersistentRdmModelWriter : IPersistentModelWriter
    {
        public const int PersistentModelVersion = 1;

        private readonly RdmDesignTimeModel _rdmModel;

        public PersistentRdmModelWriter(RdmDesignTimeModel rdmModel)
        {
            _rdmModel = rdmModel ?? throw new ArgumentNullException(nameof(rdmModel));
        }

        public Type GetEditableModelType()
        {
            return typeof(RdmDesignTimeModel);
        }

        public Type GetPersistentModelType()
        {
            return typeof(PersistentRdmModel);
        }

        public int GetPersistentModelVersion()
        {
            return PersistentModelVersion;
        }

        public IPersistentModel SaveToPersistentModel()
        {
            var persistentModel = new PersistentRdmModel { Version = PersistentModelVersion, Devices = new List<PersistentRdmDevice>() };
            foreach (RdmDesignTimeDevice device in _rdmModel.Devices)
            {
                var persistentDevice = new PersistentRdmDevice
                                       {
                                           ManufacturerId = device.ManufacturerId,
                                           DeviceId = device.DeviceId,
                                           SubDeviceIndex = device.SubDeviceIndex,
                                           PrioritySettings = new List<PersistentRdmPrioritySetting>()
                                       };
                foreach (RdmDesignTimePrioritySetting setting in device.ReadOnlyPrioritySettings.Values)
                {
                    persistentDevice.PrioritySettings.Add(new PersistentRdmPrioritySetting { RdmElementIdentifier = setting.RdmElementIdentifier, Priority = (byte)setting.Priority });
                }
                persistentModel.Devices.Add(persistentDevice);
            }
            return persistentModel;
        }
    }
}
