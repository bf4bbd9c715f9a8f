namespace A
{
    using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using System;

    /// <summary>
    /// Defines the <b>RdmMessageBuilder</b> base class.
    /// </summary>
    internal abstract class ECY
    {
        /// <summary>
        /// The RDM port device.
        /// </summary>
        protected readonly NTY m_portDevice;

        /// <summary>
        /// The source id.
        /// </summary>
        private readonly RdmRawUniqueId m_sourceId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ECY" /> class.
        /// </summary>
        /// <param name="portDevice">The RDM port device.</param>
        protected ECY(NTY portDevice)
        {
            // The source id is converted to bytes once here and reused for every message built by
            // this instance.
            this.m_portDevice = portDevice;

            // pre allocate the source id raw unique id
            byte[] deviceId = new byte[4];
            byte[] manufacturerId = new byte[2];

            // The device id fills 4 bytes and the manufacturer id fills 2, making up the 6-byte
            // raw unique id.
            ByteConversion.GetBytes(this.m_portDevice.UniqueId.DeviceId, deviceId, 4);
            ByteConversion.GetBytes(this.m_portDevice.UniqueId.ManufacturerId, manufacturerId, 2);

            this.m_sourceId = new RdmRawUniqueId
            {
                DeviceID = deviceId,
                ManufacturerID = manufacturerId
            };
        }
        /// <summary>
        /// Gets the source id.
        /// </summary>
        protected RdmRawUniqueId SourceId
        {
            get
            {
                return this.m_sourceId;
            }
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>The <see cref="XEY"/>.</returns>
        public abstract XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0);
    }

    /// <summary>
    /// Defines the <b>CCY</b> class.
    /// </summary>
    internal sealed class CCY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CCY" /> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public CCY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            // Both the destination and the sub-device index are required; an empty parameter block
            // with length 0 is sent.
            if (destinationUniqueId != null)
            {
                if (subDeviceIndex != null)
                {
                    return new XEY(
                   1,
                   new RdmRawUniqueId(destinationUniqueId.Value),
                   this.SourceId,
                   this.m_portDevice.TransactionNumber,
                   0,
                   transactionNumber,
                   KXY.Get,
                   (RdmParameterId)subDeviceIndex.Value,
                   0,
                   new byte[] { },
                   this.m_portDevice.PortId,
                   this.m_portDevice.PortId,
                   new[] { KXY.Timeout, KXY.GetResponse },
                   this.m_portDevice.RdmControllerDevice.BroadcastEnabled);
                }

                throw new ArgumentNullException("subDeviceIndex", "subDeviceIndex cannot be null.");
            }

            throw new ArgumentNullException("destinationUniqueId", "destinationUniqueId cannot be null.");
        }
    }

    /// <summary>
    /// Defines the <b>UCY</b> class.
    /// </summary>
    internal sealed class UCY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UCY" /> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public UCY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// destinationUniqueId cannot be null.
        /// or
        /// subDeviceIndex cannot be null.
        /// or
        /// parameter cannot not be null and cannot be greater than 231.
        /// </exception>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            if (destinationUniqueId != null)
            {
                if (subDeviceIndex != null)
                {
                    // The parameter must be 1 to 231 bytes; a null, empty or longer array throws,
                    // and the length fits in the byte cast.
                    if ((parameter != null) && (parameter.Length >= 1) && (parameter.Length <= 231))
                    {
                        return new XEY(
                        1,
                        new RdmRawUniqueId(destinationUniqueId.Value),
                        this.SourceId,
                        this.m_portDevice.TransactionNumber,
                        0,
                        transactionNumber,
                        KXY.Get,
                        (RdmParameterId)subDeviceIndex.Value,
                        (byte)parameter.Length,
                        parameter,
                        this.m_portDevice.PortId,
                        this.m_portDevice.PortId,
                        new[] { KXY.Timeout, KXY.GetResponse },
                        this.m_portDevice.RdmControllerDevice.BroadcastEnabled);
                    }

                    throw new ArgumentNullException("parameter", "parameter cannot not be null and cannot be greater than 231.");
                }

                throw new ArgumentNullException("subDeviceIndex", "subDeviceIndex cannot be null.");
            }

            throw new ArgumentNullException("destinationUniqueId", "destinationUniqueId cannot be null.");
        }
    }

    /// <summary>
    /// Defines the <b>TCY</b> class.
    /// </summary>
    internal sealed class TCY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TCY" /> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public TCY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// destinationUniqueId cannot be null.
        /// or
        /// subDeviceIndex cannot be null.
        /// or
        /// parameter cannot not be null and cannot be greater than 231.
        /// </exception>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            if (destinationUniqueId == null)
            {
                throw new ArgumentNullException("destinationUniqueId", "destinationUniqueId cannot be null.");
            }

            if (subDeviceIndex == null)
            {
                throw new ArgumentNullException("subDeviceIndex", "subDeviceIndex cannot be null.");
            }

            // Unlike the get builder, an empty parameter array is accepted here; only null or more
            // than 231 bytes throws.
            if ((parameter == null) || (parameter.Length > 231))
            {
                throw new ArgumentNullException("parameter", "parameter cannot not be null and cannot be greater than 231.");
            }

            return new XEY(
            1,
            new RdmRawUniqueId(destinationUniqueId.Value),
            this.SourceId,
            this.m_portDevice.TransactionNumber,
            0,
            transactionNumber,
            KXY.Set,
            (RdmParameterId)subDeviceIndex.Value,
            (byte)parameter.Length,
            parameter,
            this.m_portDevice.PortId,
            this.m_portDevice.PortId,
            new[] { KXY.Timeout, KXY.SetResponse },
            this.m_portDevice.RdmControllerDevice.BroadcastEnabled);
        }
    }

    /// <summary>
    /// Defines the <b>HCY</b> class.
    /// </summary>
    internal sealed class HCY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HCY" /> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public HCY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// destinationUniqueId cannot be null.
        /// or
        /// subDeviceIndex cannot be null.
        /// </exception>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            if (destinationUniqueId == null)
            {
                throw new ArgumentNullException("destinationUniqueId", "destinationUniqueId cannot be null.");
            }

            if (subDeviceIndex == null)
            {
                throw new ArgumentNullException("subDeviceIndex", "subDeviceIndex cannot be null.");
            }

            // This is a set with no parameter data; the expected replies are a timeout or a set
            // response.
            return new XEY(
            1,
            new RdmRawUniqueId(destinationUniqueId.Value),
            this.SourceId,
            this.m_portDevice.TransactionNumber,
            0,
            transactionNumber,
            KXY.Set,
            (RdmParameterId)subDeviceIndex.Value,
            0,
            new byte[] { },
            this.m_portDevice.PortId,
            this.m_portDevice.PortId,
            new[] { KXY.Timeout, KXY.SetResponse },
            this.m_portDevice.RdmControllerDevice.BroadcastEnabled);
        }
    }

    /// <summary>
    /// Defines the <b>XCY</b> class.
    /// </summary>
    internal sealed class XCY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XCY" /> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public XCY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">destinationUniqueId cannot be null.</exception>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            if (destinationUniqueId != null)
            {
                // Always a device-info get; the parameter and sub-device index arguments are
                // ignored.
                return new XEY(
                1,
                new RdmRawUniqueId(destinationUniqueId.Value),
                this.SourceId,
                this.m_portDevice.TransactionNumber,
                0,
                transactionNumber,
                KXY.Get,
                RdmParameterId.DeviceInfo,
                0,
                new byte[] { },
                this.m_portDevice.PortId,
                this.m_portDevice.PortId,
                new[] { KXY.Timeout, KXY.GetResponse },
                this.m_portDevice.RdmControllerDevice.BroadcastEnabled);
            }

            throw new ArgumentNullException("destinationUniqueId", "destinationUniqueId cannot be null.");
        }
    }

    /// <summary>
    /// Defines the <b>QCY</b> class.
    /// </summary>
    internal sealed class QCY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QCY" /> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public QCY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">destinationUniqueId cannot be null
        ///   <para>or</para>
        /// parameter cannot be null and must be a length of 2.</exception>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            // The parameter must be exactly 2 bytes; any failing condition throws with the
            // destination as the named argument.
            if (destinationUniqueId != null && (parameter != null) && (parameter.Length == 2))
            {
                return new XEY(
                1,
                new RdmRawUniqueId(destinationUniqueId.Value),
                this.SourceId,
                this.m_portDevice.TransactionNumber,
                0,
                transactionNumber,
                KXY.Get,
                RdmParameterId.ParameterDescription,
                0x02,
                parameter,
                this.m_portDevice.PortId,
                this.m_portDevice.PortId,
                new[] { KXY.Timeout, KXY.GetResponse },
                this.m_portDevice.RdmControllerDevice.BroadcastEnabled);
            }
            else
            {
                throw new ArgumentNullException("destinationUniqueId", "destinationUniqueId cannot be null");
            }
        }
    }

    /// <summary>
    /// Defines the <b>PCY</b> class.
    /// </summary>
    internal sealed class PCY : LCY
    {
        /// <summary>
        /// The parameter id
        /// </summary>
        private readonly RdmParameterId m_paramId;

        /// <summary>
        /// The model element
        /// </summary>
        private readonly RdmModelElementId m_element;

        /// <summary>
        /// Initializes a new instance of the <see cref="PCY"/> class.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="elementId">The element id.</param>
        public PCY(RdmParameterId parameter, RdmModelElementId elementId)
        {
            // This class only holds the parameter id and element id passed in; both are read-only
            // after construction.
            this.m_paramId = parameter;
            this.m_element = elementId;
        }

        /// <summary>
        /// Gets the RDM parameter identifier.
        /// </summary>
        public RdmParameterId RdmParameterId
        {
            get
            {
                return this.m_paramId;
            }
        }

        /// <summary>
        /// Gets the RDM model element id.
        /// </summary>
        public RdmModelElementId RdmModelElementId
        {
            get
            {
                return this.m_element;
            }
        }
    }

    /// <summary>
    /// Defines the <b>ACY</b> class.
    /// </summary>
    internal sealed class ACY : LCY
    {
        /// <summary>
        /// The parameter identifier
        /// </summary>
        private readonly RdmParameterId m_paramId;

        /// <summary>
        /// The model element identifier
        /// </summary>
        private readonly RdmModelElementId m_element;

        /// <summary>
        /// The index of a sensor
        /// </summary>
        private readonly byte m_sensorIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="ACY"/> class.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="elementId">The element id.</param>
        /// <param name="sensorIndex">Index of the sensor.</param>
        public ACY(RdmParameterId parameter, RdmModelElementId elementId, byte sensorIndex)
        {
            // This class holds the parameter id, element id and sensor index passed in; all are
            // read-only after construction.
            this.m_paramId = parameter;
            this.m_element = elementId;
            this.m_sensorIndex = sensorIndex;
        }

        /// <summary>
        /// Gets the RDM parameter identifier.
        /// </summary>
        public RdmParameterId RdmParameterId
        {
            get
            {
                return this.m_paramId;
            }
        }

        /// <summary>
        /// Gets the RDM model element id.
        /// </summary>
        public RdmModelElementId RdmModelElementId
        {
            get
            {
                return this.m_element;
            }
        }

        /// <summary>
        /// Gets the index of the sensor.
        /// </summary>
        public byte SensorIndex
        {
            get
            {
                return this.m_sensorIndex;
            }
        }
    }
    /// <summary>
    /// Defines the <b>ICY</b> class.
    /// </summary>
    internal sealed class ICY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ICY"/> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public ICY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">destinationUniqueId cannot be null.</exception>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            if (destinationUniqueId != null)
            {
                // Mute is a discovery-class message: the transaction argument is ignored and 0 is
                // sent, and the response kinds array holds one default KXY.
                return new XEY
                (
                1,
                new RdmRawUniqueId(destinationUniqueId.Value),
                this.SourceId,
                this.m_portDevice.TransactionNumber,
                0,
                0,
                KXY.Discovery,
                RdmParameterId.DiscoveryMute,
                0,
                new byte[] { },
                this.m_portDevice.PortId,
                this.m_portDevice.PortId,
                new KXY[1],
                this.m_portDevice.RdmControllerDevice.BroadcastEnabled
                );
            }

            throw new ArgumentNullException("destinationUniqueId", "destinationUniqueId cannot be null.");
        }
    }
    /// <summary>
    /// Defines the <b>WCY</b> class.
    /// </summary>
    internal sealed class WCY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WCY"/> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public WCY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">destinationUniqueId cannot be null.</exception>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            if (destinationUniqueId != null)
            {
                return new XEY(
                1,
                new RdmRawUniqueId(destinationUniqueId.Value),
                this.SourceId,
                this.m_portDevice.TransactionNumber,
                0,
                transactionNumber,
                KXY.Get,
                RdmParameterId.SupportedParameters,
                0,
                new byte[] { },
                this.m_portDevice.PortId,
                this.m_portDevice.PortId,
                new[] { KXY.Timeout, KXY.GetResponse },
                this.m_portDevice.RdmControllerDevice.BroadcastEnabled);
            }

            throw new ArgumentNullException("destinationUniqueId", "destinationUniqueId cannot be null.");
        }
    }
    /// <summary>
    /// Defines the <b>GCY</b> class.
    /// </summary>
    internal sealed class GCY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GCY" /> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public GCY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">parameter cannot be null and should be 6 bytes in length</exception>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            // The branch parameter must be exactly 12 bytes; the destination argument is ignored
            // and the all-0xFF broadcast id is used instead.
            if ((parameter != null) && (parameter.Length == 12))
            {
                byte[] discoveryUniqueBranch = parameter;

                RdmRawUniqueId rawUniqueId = new RdmRawUniqueId
                {
                    DeviceID = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF },
                    ManufacturerID = new byte[] { 0xFF, 0xFF }
                };

                return new XEY(
                1,
                rawUniqueId,
                this.SourceId,
                this.m_portDevice.TransactionNumber,
                0,
                0,
                KXY.Discovery,
                RdmParameterId.DiscoveryUniqueBranch,
                12,
                discoveryUniqueBranch,
                this.m_portDevice.PortId,
                this.m_portDevice.PortId,
                new KXY[1],
                this.m_portDevice.RdmControllerDevice.BroadcastEnabled);
            }

            throw new ArgumentNullException("parameter", "parameter cannot be null and should be 6 bytes in length");
        }
    }
    /// <summary>
    /// Defines the <b>KUY</b> class.
    /// </summary>
    internal sealed class KUY : ECY
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KUY" /> class.
        /// </summary>
        /// <param name="portDevice">The port device.</param>
        public KUY(NTY portDevice)
            : base(portDevice)
        {
        }

        /// <summary>
        /// Creates the specified destination unique id.
        /// </summary>
        /// <param name="destinationUniqueId">The destination unique id.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="subDeviceIndex">Index of the sub device.</param>
        /// <param name="transactionNumber">The transaction number.</param>
        /// <returns>
        /// The <see cref="XEY" />.
        /// </returns>
        public override XEY Create(RdmUniqueId? destinationUniqueId = null, byte[] parameter = null, ushort? subDeviceIndex = null, ushort transactionNumber = 0)
        {
            // Unmute always goes to the all-0xFF broadcast id, and every argument is ignored.
            RdmRawUniqueId rawUniqueId = new RdmRawUniqueId
            {
                DeviceID = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF },
                ManufacturerID = new byte[] { 0xFF, 0xFF }
            };

            return new XEY(
                1,
                rawUniqueId,
                this.SourceId,
                this.m_portDevice.TransactionNumber,
                0,
                0,
                KXY.Discovery,
                RdmParameterId.DiscoveryUnmute,
                0,
                new byte[] { },
                this.m_portDevice.PortId,
                this.m_portDevice.PortId,
                new KXY[1],
                this.m_portDevice.RdmControllerDevice.BroadcastEnabled);
        }
    }
}
