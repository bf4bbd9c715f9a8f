/*
 * Holds the identity of one configured DALI device (protocol, short address, channel, id and type)
 * together with the DaliBaseProperties collection created for it and a memory-banks string
 * property. Parameter lists are applied through UpdateConfigPropertiesByPropList, which passes
 * each key/value pair to the virtual UpdateSingleProperty, so derived devices can intercept keys
 * before the generic lookup and set. The observer assigned to PropertyObserver is handed on to the
 * property collection, and Dispose disposes that collection once.
 */
namespace Torverex.Dali.Engine
{
    using System;
    using System.Collections.Generic;


    using Torverex.Devices.Contracts.Internal.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

    internal class DaliConfigDevice : IDaliRequiredDeviceProperties, IDisposable
    {
        private IDaliPropertyObserver _propertyObserver;
        private bool _isDisposed;

        public DaliBallastDimmingCurveType CurrentDimmingCurve;
        public DaliStringProperty PropObjMemoryBanks;

        internal DaliConfigDevice(DaliProtocolType protocolType, byte shortAddress, byte channelNo, Guid deviceId, DaliDeviceType deviceType)
        {
            this.ProtocolType = protocolType;
            this.DeviceId = deviceId;
            this.DeviceType = deviceType;

            // Properties must exist before the memory-banks property below and before derived
            // constructor bodies run, since they create their properties against it.
            this.Properties = new DaliBaseProperties(this);

            this.ShortAddress = shortAddress;
            this.ChannelNo = channelNo;

            this.PropObjMemoryBanks = new DaliStringProperty(this.Properties, DaliDevicePropertyIds.PropIdMemoryBanks, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, "", DaliBaseProperty.UpdatePriority.None, 0, true);
        }

        public static readonly string PropPercentPrefixId = "%";

        public byte ChannelNo { get; }

        public DaliBaseProperties Properties { get; }

        public DaliProtocolType ProtocolType { get; }

        public Guid DeviceId { get; set; }

        public DaliDeviceType DeviceType { get; protected set; }

        public byte ShortAddress { get; }

        /// <summary>
        /// Assigning the same observer again returns early; any other value, null included, is also
        /// passed to Properties.
        /// </summary>
        public IDaliPropertyObserver PropertyObserver
        {
            get => this._propertyObserver;

            set
            {
                if (this._propertyObserver == value)
                {
                    return;
                }

                this._propertyObserver = value;
                this.Properties.PropertyObserver = this._propertyObserver;
            }
        }

        /// <summary>
        /// The _isDisposed flag makes it run once; DaliConfigBallast calls it last, after disposing
        /// its own properties.
        /// </summary>
        public virtual void Dispose()
        {
            if (this._isDisposed)
            {
                return;
            }

            this._isDisposed = true;
            this.Properties.Dispose();
        }

        /// <summary>
        /// Empty hook; DaliConfigBallast overrides it to handle the DT6 curve and forward events to
        /// its extensions.
        /// </summary>
        public virtual void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
        }

        public void OnPropertyIsWrittenToDevice(DaliBaseProperty property)
        {
        }

        public void OnPropertyIsReadFromDevice(DaliBaseProperty property)
        {
        }

        /// <summary>
        /// Looks up the property by key and writes only values of the eight listed types; unknown
        /// keys and other value types, such as bool or float, are skipped silently. For example,
        /// key PropIdMinLevel with 50.0 goes to PercentValue of the curve property, while a byte
        /// 0x80 is written through SetCastedValue.
        /// </summary>
        protected virtual void UpdateSingleProperty(DaliBallastDimmingCurveType dimmingCurve, DaliBaseProperties destProps, DaliKeyValuePair sourceParam)
        {
            if (destProps.Properties.TryGetValue(sourceParam.Key, out DaliBaseProperty destProp))
            {
                if (sourceParam.Value is byte || sourceParam.Value is int || sourceParam.Value is uint || sourceParam.Value is long || sourceParam.Value is ulong || sourceParam.Value is double || sourceParam.Value is string || sourceParam.Value is Guid)
                {
                    if (sourceParam.Value is double)
                    {
                        // A double sent to a percent-curve property is taken as a percentage, not
                        // a raw level; doubles for other properties are cast by the property
                        // itself.
                        if (destProp is DaliPercentCurveProperty percentCurveProp)
                        {
                            percentCurveProp.PercentValue = (double)sourceParam.Value;
                        }
                        else
                        {
                            destProp.SetCastedValue((double)sourceParam.Value);
                        }
                    }
                    else
                    {
                        destProp.SetCastedValue(sourceParam.Value);
                    }

                    // WorkAround: Update in device: Tell device manager with write dlc command that property was changed and should be written to the device with highest priority.
                    // In that job, the write command blocks the read access. So there should be always immediately a read command immediately after the write command.
                    // Else there is a race condition with property values modified event (because PropIdIgnoreUpdateWithValue is written down there and the value will not be modified)
                    if (sourceParam.Key == DaliDevicePropertyIds.PropIdMemberOfGroups)
                    {
                        // The job is queued with the value just stored in destProp by the set
                        // above.
                        destProp.AddInstantUpdateJob(DaliBaseProperty.InstantUpdateType.UpdateByReadingThenWriting, destProp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// A null list does nothing. Entries are applied in list order through the virtual
        /// UpdateSingleProperty, so for a ballast, an entry that enables an extension takes effect
        /// before the entries that follow it.
        /// </summary>
        internal void UpdateConfigPropertiesByPropList(DaliBallastDimmingCurveType dimmingCurve, List<DaliKeyValuePair> sourceParams)
        {
            if (sourceParams == null)
            {
                return;
            }

            foreach (DaliKeyValuePair sourceParam in sourceParams)
            {
                this.UpdateSingleProperty(dimmingCurve, this.Properties, sourceParam);
            }
        }
    }
}
