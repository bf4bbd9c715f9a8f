using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using SympholightCore.ShowManagement.Persistence.RdmModel;

namespace SympholightCore.Rdm.Model.DesignTimeModel
{
    /// <summary>
    /// Fills the show's <see cref="RdmDesignTimeModel"/> from a <see cref="PersistentRdmModel"/>.
    /// </summary>
    internal sealed class PersistentRdmModelReader : IPersistentModelReader
    {
        public const int PersistentModelVersion = 1;

        private readonly RdmDesignTimeModel _rdmModel;

        public PersistentRdmModelReader(RdmDesignTimeModel rdmModel)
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

        public bool LoadFromPersistentModel(IPersistentModel persistentModel)
        {
            var rdmModel = persistentModel as PersistentRdmModel;
            if (rdmModel == null || rdmModel.Version != PersistentModelVersion)
                return false;

            var devices = new List<RdmDesignTimeDevice>();
            foreach (PersistentRdmDevice persistentDevice in rdmModel.Devices ?? new List<PersistentRdmDevice>())
            {
                var device = new RdmDesignTimeDevice(persistentDevice.ManufacturerId, persistentDevice.DeviceId, persistentDevice.SubDeviceIndex, _rdmModel);
                foreach (PersistentRdmPrioritySetting setting in persistentDevice.PrioritySettings ?? new List<PersistentRdmPrioritySetting>())
                {
                    device.AddDesignTimePrioritySetting(new RdmDesignTimePrioritySetting(setting.RdmElementIdentifier, (RdmParameterPriority)setting.Priority, _rdmModel));
                }
                devices.Add(device);
            }
            _rdmModel.SetDesignTimeDevices(devices);
            return true;
        }

        /// <summary>
        /// Incremental update is not supported, so false is always returned.
        /// </summary>
        public bool UpdateFromPersistentModel(IPersistentModel persistentModel)
        {
            return false;
        }
    }
}
