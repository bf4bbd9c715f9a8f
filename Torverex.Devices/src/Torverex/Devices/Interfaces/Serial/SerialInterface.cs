using System;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Data;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;

namespace Torverex.Devices.Interfaces.Serial
{
    /// <summary>
    /// Base class for serial interface implementations.
    /// </summary>
    internal abstract class SerialInterface : ISerialInterface, IFunctionalInterface
    {
        /// <summary>
        /// Send data over the serial interface to the attached device.
        /// </summary>
        /// <param name="port">The port to send the data on
        /// (not used for single connection devices like the JAEB device).</param>
        /// <param name="buffer">The buffer to send.</param>
        /// <param name="receiveTimeoutMs">
        /// The timeout for receiving a response.<p/>
        /// Pass zero to send data without waiting for
        /// any response.
        /// </param>
        /// <param name="receiveWatermark">
        /// The minimum number of bytes to receive before handling the response.
        /// This parameter is ignored if <paramref name="receiveTimeoutMs" /> is zero.
        /// </param>
        /// <param name="maxQueueItems">
        /// The maximum number of items to queue in the buffer used for
        /// incoming data. Limiting this number helps to avoid
        /// problems caused by receiving an incorrect data stream from
        /// a device.
        /// </param>
        /// <returns>True if sending the data was successful.</returns>
        /// <exception cref="ArgumentNullException">
        /// When <paramref name="buffer" /> is null.
        /// </exception>
        public abstract bool SendData(
                int port, byte[] buffer, uint receiveTimeoutMs = 0,
                uint receiveWatermark = 0, uint maxQueueItems = 100 );

        /// <summary>
        /// An event raised when data is received by the interface.
        /// </summary>
        public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

        /// <summary>
        /// The device attached to this interface.
        /// <p/>
        /// This is a virtual property for functional interfaces.
        /// </summary>
        /// <remarks>
        /// This property is accessible from the <see cref="IBusInterface.LiveInterface" /> as well.
        /// </remarks>
        public ISystemDevice Device { get; }

        /// <summary>
        /// The live interface that provides device communication functionality for the AVDM device.
        /// </summary>
        public ILiveDevice LiveInterface { get; }

        /// <summary>
        /// Both values are stored as given, without any checks.
        /// </summary>
        protected SerialInterface( ISystemDevice systemDevice, ILiveDevice liveInterface )
        {
            Device = systemDevice;
            LiveInterface = liveInterface;
        }

        /// <summary>
        /// Send a string to the attached device encoded
        /// according to a specific encoding.
        /// </summary>
        /// <param name="port">
        ///     The port to send the string on
        ///     (not used for single connection devices
        ///     like the JAEB device).
        /// </param>
        /// <param name="stringToSend">The string to send.</param>
        /// <param name="encoding">The expected string encoding.</param>
        /// <returns>True if the string could be send successfully.</returns>
        /// <exception cref="FormatException">
        /// When the string cannot be converted into binary using the given encoding.
        /// </exception>
        public bool SendString( int port, string stringToSend, StringEncoding encoding )
        {
            // A null result means the string could not be converted. It is turned into the
            // FormatException below instead of being sent.
            var target = BinUtils.StringToBin( stringToSend, encoding );
            if( target != null )
            {
                // This uses the defaults: no wait for a response, the watermark ignored, and a
                // queue limit of 100. The result of SendData is returned directly.
                return SendData( port, target );
            }

            // The message includes the rejected string itself.
            throw new FormatException( "The Message '" + stringToSend +
                                       "' could not be converted into binary and will not be sent. " +
                                       "Please change the notation according to the manual." );
        }

        public abstract void UpdateFromBusInterface( IAttributeAccessorBase attribute );

        /// <summary>
        /// Derived classes call this to raise DataReceived. Handlers run synchronously on the
        /// calling thread, and having no subscribers is fine.
        /// </summary>
        protected virtual void OnDataReceived( SerialDataReceivedEventArgs e )
        {
            DataReceived?.Invoke( this, e );
        }
    }
}
