namespace Torverex.Dali
{
    using Torverex.Devices.Contracts.Internal.Dali.Engine;

    using System;
    using System.Collections.Generic;

/// <summary>
/// Holds at most one instance per index, keyed by index, for a single device.
/// </summary>
internal sealed class InstancesContainer : System.IDisposable
    {
        private bool isDisposed;
        private readonly Dictionary<byte, DaliInstance> daliInstances;

        public readonly DaliDevice ParentDevice;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstancesContainer" /> class.
        /// </summary>
        /// <param name="parentDevice">Parent device.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="parentDevice"/> is null.</exception>
        public InstancesContainer(DaliDevice parentDevice)
        {
            this.ParentDevice = parentDevice ?? throw new System.ArgumentNullException(nameof(parentDevice));
            this.daliInstances = new Dictionary<byte, DaliInstance>();
        }

        public void Dispose()
        {
            // Guards against disposing the instances twice; the dictionary itself is not cleared.
            if (this.isDisposed)
            {
                return;
            }

            this.isDisposed = true;

            foreach (KeyValuePair<byte, DaliInstance> daliInstance in this.daliInstances)
            {
                daliInstance.Value?.Dispose();
            }
        }

        public void SetAndStartDaliInstances(Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> newInstances)
        {
            // A null map is treated as nothing to do.
            if (newInstances == default)
            {
                return;
            }

            foreach (KeyValuePair<byte, Tuple<DaliInputInstanceType, Guid>> kvp in newInstances)
            {
                // The result is ignored, so an invalid or unchanged entry is skipped without any
                // report.
                this.CreateAndAddOrUpdateDaliInstance(kvp.Key, (byte)kvp.Value.Item1, kvp.Value.Item2);
            }
        }

        public bool CreateAndAddOrUpdateDaliInstance(byte instanceIndex, byte instanceType, Guid id)
        {
            // Both index and type must fit in 0..31; the index limit matches the 32-bit mask built
            // by GetFreeInstanceIndices.
            if (instanceIndex > 31 ||
                instanceType > 31)
            {
                return false;
            }

            // Instance exists already?
            if (this.daliInstances.TryGetValue(instanceIndex, out DaliInstance oldInstance))
            {
                // An existing instance of the same type is left untouched and reported as
                // unchanged with false; the id argument is not applied.
                if (instanceType == oldInstance.InstanceType)
                {
                    // Same type, no new change needed
                    return false;
                }
                else
                {
                    // Another engine object type (different commissioned type), must delete old instance and create a new one
                    oldInstance.Dispose();
                    // The old instance is disposed and removed before the new one is built, so if
                    // construction then fails the index is left empty.
                    this.daliInstances.Remove(instanceIndex);
                }
            }

            // Create the instance and start it
            try
            {
                DaliInstance daliInstance;

                // Assign special types
                if (Enum.IsDefined(typeof(DaliInputInstanceType), instanceType) == true)
                {
                    switch ((DaliInputInstanceType)instanceType)
                    {
                        case DaliInputInstanceType.AbsoluteInput:

                            daliInstance = new AbsoluteInputInstance(instanceIndex, this.ParentDevice);
                            break;

                        case DaliInputInstanceType.PushButton:

                            daliInstance = new PushButtonInstance(instanceIndex, this.ParentDevice);
                            break;

                        case DaliInputInstanceType.OccupancySensor:

                            daliInstance = new OccupancySensorInstance(instanceIndex, this.ParentDevice);
                            break;

                        case DaliInputInstanceType.Generic:

                            daliInstance = new GeneralSensorInstance(instanceIndex, this.ParentDevice);
                            break;

                        case DaliInputInstanceType.LightSensor:

                            daliInstance = new LightSensorInstance(instanceIndex, this.ParentDevice);
                            break;

                        default:

                            daliInstance = new StandardInstance(instanceIndex, instanceType, this.ParentDevice);
                            break;
                    }
                }
                else
                {
                    daliInstance = new StandardInstance(instanceIndex, instanceType, this.ParentDevice);
                }

                // Add new one
                this.daliInstances[instanceIndex] = daliInstance;
            }
            catch (Exception)
            {
                // Any failure while constructing is reported only as false; the exception is not
                // rethrown.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the instance 
        /// </summary>
        /// <param name="instanceIndex">Local index of the instance</param>
        /// <returns>The id of the deleted instance, else Guid.Empty</returns>
        public Guid DeleteDaliInstance(byte instanceIndex)
        {
            // If there is an existing instance with same index -> delete it
            Guid daliInstanceId = Guid.Empty;

            if (this.daliInstances.TryGetValue(instanceIndex, out DaliInstance oldInstance) == true)
            {
                // The id is read before Dispose, while the property object is still intact.
                daliInstanceId = oldInstance.PropObjInstanceId.Value;

                oldInstance.Dispose();

                this.daliInstances.Remove(instanceIndex);
            }

            // Guid.Empty is returned both for an unused index and for an instance whose id was
            // never set.
            return daliInstanceId;
        }

        /// <summary>
        /// Returns the list of DALI instance types.
        /// </summary>
        /// <returns>The types of all of the DALI instances.</returns>
        public byte[] GetAllInstanceTypes()
        {
            List<byte> retVal = new List<byte>();

            foreach (KeyValuePair<byte, DaliInstance> daliInst in this.daliInstances)
            {
                // Types are listed in dictionary enumeration order, which does not have to follow
                // the instance index.
                retVal.Add(daliInst.Value.InstanceType);
            }

            return retVal.ToArray();
        }
        public bool GetDaliInstanceType(byte instanceIndex, out byte instanceType)
        {
            if (this.daliInstances.TryGetValue(instanceIndex, out DaliInstance daliInst) == true)
            {
                instanceType = daliInst.InstanceType;
                return true;
            }
            else
            {
                // 254 is only a filler for the out parameter when no instance exists; callers must
                // check the return value.
                instanceType = 254;
                return false;
            }
        }

        /// <summary>
        /// The count of DALI instances in the container.
        /// </summary>
        public int GetCount()
        {
            return this.daliInstances.Count;
        }

        /// <summary>
        /// Returns a bitmask of available free Dali instance index's.
        /// </summary>
        /// <returns>A bitmask of available free Dali instance index's.</returns>
        public uint GetFreeInstanceIndices()
        {
            uint daliInstIdsInUse = 0;

            // Check all of the instance new-id's for the device
            foreach (KeyValuePair<byte, DaliInstance> kvp in this.daliInstances)
            {
                // Redundant with the 0..31 limit enforced on creation, but it keeps the shift
                // within the 32 bits of a uint.
                if (kvp.Key < 32)
                {
                    // Calculate which Dali instance index numbers are already in use
                    daliInstIdsInUse |= (uint)1 << kvp.Key;
                }
            }

            // Negate the in-use bitmask to return the bitmask of available ones
            return ~daliInstIdsInUse;
        }
    }
}
