using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums;
namespace A
{
    using Torverex.Contracts.Internal.Common;
    using Torverex.Devices.ENet.Management;
    using Torverex.Devices.Interfaces.Protocols.ENet.Management;
    using System;
    using System.Threading;

    /// <summary>
    ///     Abstract base for helpers for retaining access to a connection.
    /// </summary>
    abstract class LiveDeviceHelper : SNA
    {
        /// <summary>
        ///         Object that has access to the device level services.
        /// </summary>
        readonly EZA manager;

        /// <summary>
        ///     Lock for live device record.
        /// </summary>
        readonly object syncRoot;


        /// <summary>
        ///     Signal for processing availability.
        /// </summary>
        readonly System.Threading.ManualResetEvent availableEvent;

        /// <summary>
        ///     Flag indicating helper has been disposed.
        /// </summary>
        bool disposed;

        /// <summary>
        ///     Device actually being accessed.
        /// </summary>
        RemoteENetDevice liveDevice;

        /// <summary>
        ///     Flag indicating processing is in progress.
        /// </summary>
        volatile bool processing;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="helper">object that controls access to the device</param>
        protected LiveDeviceHelper(EZA helper)
        {

            // The lock guards liveDevice and processing. It is also held across a whole processing
            // span, from AcquireDevice to UpdateWaitConnected.
            this.syncRoot = new object();
            // The event starts signalled because nothing is being processed at construction.
            this.availableEvent = new System.Threading.ManualResetEvent(true);

            this.manager = helper;
            // Subscribing before Initialize means an Online event during construction can also
            // start initialization.
            this.manager.OnEvent += HandleHotplugNotifications;

            // Acquires and immediately releases a device, so one is already assigned and kept
            // connected before first use.
            Initialize();
        }

        /// <summary>
        ///     Disposes this helper.
        /// </summary>
        public void J()
        {
            // Repeated calls do nothing.
            if (!disposed)
            {
                disposed = true;

                this.manager.OnEvent -= HandleHotplugNotifications;

                // This waits for any processing in progress to end before the device is taken
                // away.
                var device = GetLiveDevice();
                if (device != null)
                {
                    // Clears the keep-connected request made in StayConnected before handing the
                    // device back to the manager.
                    device.KeepConnected = false;
                    this.manager.K(ref device);
                }

                // After this, the helper must not be used. GetLiveDevice<T> and AcquireDevice
                // return null once disposed is set.
                this.availableEvent.Dispose();
            }
        }

        /// <summary>
        /// Called by device refresh logic to release connection to device.
        /// </summary>
        /// <param name="device">device to release connection to</param>
        /// <returns>true if release is complete, false if not</returns>
        public bool H(RemoteENetDevice device)
        {

            // Waits for processing to end, then drops and hands back the held device. True is
            // always returned.
            GetLiveDevice(true);
       
            return true;
        }

        /// <summary>
        /// Called by device refresh logic when new device data has been acquired.
        /// </summary>
        /// <param name="device">device for which data has been refreshed</param>
        public void E(RemoteENetDevice device)
        {
            // The held device is dropped, so the next GetLiveDevice<T> asks the manager for the
            // refreshed one.
            GetLiveDevice(true);
        }

        /// <summary>
        /// Gets the device connected or connecting to this helper. No effect once this helper is disposed.
        /// </summary>
        /// <typeparam name="T">type of device to return</typeparam>
        /// <returns>device or null if no device connected</returns>
        protected T GetLiveDevice<T>()where T : RemoteENetDevice
        {
            // After dispose no device is handed out, and no lock is taken.
            if (disposed)
            {
                return null;
            }

            // On success this leaves processing set and the lock held by this thread.
            var device = AcquireDevice();

            // A device of another type still leaves processing set, so it is ended below before
            // returning null.
            if (device is T)
                return device as T;

            // At this point there is no device or it is not suitable. End the processing.
            UpdateWaitConnected();

            // Null is also returned when processing could not start because no device is assigned.
            return null;
        }

        /// <summary>
        /// Ends processing of the live device and signals waiters that the helper is available again
        /// </summary>
        protected void UpdateWaitConnected()
        {
            #region Synchronize availability

            // Monitor is reentrant. AcquireDevice entered it twice, so one extra Exit here drops
            // the lock held across processing. This must therefore run on the thread that acquired
            // the device.
            try
            {
                System.Threading.Monitor.Enter(syncRoot);

                // Without processing in progress only the Enter made above is undone, so spare
                // calls are harmless.
                if (processing)
                {
                    processing = false;
                    // Wakes threads waiting in GetLiveDevice(bool) for processing to end.
                    availableEvent.Set();

                    // Release the lock held since the device was acquired
                    System.Threading.Monitor.Exit(syncRoot);
                }
            }
            finally { System.Threading.Monitor.Exit(syncRoot); }

            #endregion
        }

        /// <summary>
        /// Causes the helper to stay connected indefinitely.
        /// </summary>
        void StayConnected()
        {
            // The field is copied to a local so a concurrent clear cannot turn it null between the
            // test and the use.
            var device = liveDevice;
            if (device != null)
            {
                device.KeepConnected = true;
            }
        }

        /// <summary>
        /// Gets the current device, or has the service assign one, and starts processing on it.
        /// </summary>
        /// <returns>device or null if no device</returns>
        /// <exception cref="InvalidOperationException">Thrown if processing is already in progress.</exception>
        RemoteENetDevice AcquireDevice()
        {
            // After dispose null is returned without taking the lock.
            if (disposed)
            {
                return null;
            }

            #region Getting the device

            try
            {
                System.Threading.Monitor.Enter(syncRoot);

                // Another thread in processing would still hold the lock, so reaching the else
                // means this same thread tried to start processing twice.
                if (!processing)
                {
                    if (liveDevice != null)
                    {
                        // processing is set before the event is reset, and both happen under the
                        // lock, so waiters never see a half-started state.
                        processing = true;
                        availableEvent.Reset();

                        // Keep the lock until processing ends
                        System.Threading.Monitor.Enter(syncRoot);
                        return liveDevice;
                    }

                    // Have the service assign any default device to the user and return it, connecting if necessary
                    // so processing can proceed
                    RemoteENetDevice device;
                    // The manager may connect a device on demand. False means none is available,
                    // and null is returned with nothing held.
                    if (manager.I(this, out device))
                    {
                        liveDevice = device;
                        // The newly assigned device is asked to stay connected between processing
                        // spans.
                        StayConnected();

                        processing = true;
                        availableEvent.Reset();

                        // Keep the lock until processing ends
                        System.Threading.Monitor.Enter(syncRoot);
                        return liveDevice;
                    } 
                }
                else
                {
                    throw new InvalidOperationException(KAE.H(55648));

                }
            }
            finally
            {
                System.Threading.Monitor.Exit(syncRoot);
            }

            // Reached only when no device could be assigned. The lock has been fully released by
            // then.
            return null;

            #endregion
        }

        /// <summary>
        /// Releases established connection to the device.
        /// </summary>
        /// <param name="closeConnection">Flag indicating whether the current connection that this helper holds should be closed</param>
        /// <returns>the device that is no longer held</returns>
        RemoteENetDevice GetLiveDevice(bool closeConnection = false)
        {
            RemoteENetDevice device;

            try
            {
                System.Threading.Monitor.Enter(syncRoot);

                // The lock is let go while waiting so the processing thread can enter it in
                // UpdateWaitConnected. The loop re-checks because another thread may start
                // processing again first.
                while (processing)
                {
                    System.Threading.Monitor.Exit(syncRoot);
                    availableEvent.WaitOne();
                    System.Threading.Monitor.Enter(syncRoot);
                }

                // The record is cleared under the lock, so the next AcquireDevice asks the manager
                // again.
                device = liveDevice;
                liveDevice = null;
            }
            finally
            {
                System.Threading.Monitor.Exit(syncRoot);
            }

            // If this helper cares about the connection to the device (i.e. it may have established it) let go of it
            if (closeConnection && device != null)
            {
                // The manager is called outside the lock, so its callbacks cannot deadlock against
                // syncRoot.
                manager.K(ref device);
            }

            return device;
        }

        /// <summary>
        /// Initializes state after session construction.
        /// </summary>
        void Initialize()
        {
            // A device is acquired only to have one assigned and connected, and processing is
            // ended at once.
            if (AcquireDevice() != null)
            {
                UpdateWaitConnected();
            }
        }

        /// <summary>
        ///     Handles events sent by the e-cube device manager.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        void HandleHotplugNotifications(object sender, ValueEventArgs<ManagedENetDeviceEvent> e)
        {
            switch (e.Value)
            {
                case ManagedENetDeviceEvent.Online:

                    // On Online, a device is assigned again and kept connected.
                    Initialize();
                    StayConnected();
                    break;

                case ManagedENetDeviceEvent.Offline:
                    // On Offline, the helper waits for processing to finish, then drops the device
                    // and hands it back to the manager.
                    GetLiveDevice(true);

                    break;
            }
        }
    }
}
