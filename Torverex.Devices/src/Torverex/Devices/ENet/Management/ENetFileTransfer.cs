/*
 * Holds what every ENet device file transfer shares: a caller token, names, the required runlevel,
 * an initial wait time, the payload bytes, byte counters, total transfer time and three events.
 * Subclasses in the same assembly supply the state, the start and block-by-block sending, the
 * error text and the setup against a target device. They report progress by setting the protected
 * counters and calling the protected On methods. Event subscriptions change without locks, through
 * compare-and-swap loops, so handlers added or removed from several threads at once are not lost.
 */
using System;
using System.Threading;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Represents a file transfer to an ENet device.
    /// </summary>
    public abstract class ENetFileTransfer
    {
        /// <summary>
        /// Stored as given and only handed back through Token; it may be null, since the
        /// constructor does not check it.
        /// </summary>
        private readonly object _token;
        private readonly string _displayName;
        private readonly string _fileName;
        private readonly ENetRunlevel _requiredRunlevel;
        private readonly int _initialWaitTime;

        /// <summary>
        /// Not readonly because CancelOperation clears it after construction through the private
        /// RetryOnError setter.
        /// </summary>
        private bool _retryOnError;
        /// <summary>
        /// The constructor keeps the caller's array itself rather than a copy, so later changes by
        /// the caller are seen here; subclasses read it directly, while outside callers get copies
        /// from GetData.
        /// </summary>
        protected readonly byte[] _data;

        /// <summary>
        /// Both counters start at 0 and change only through the protected setters; nothing here
        /// keeps BytesTransferred at or below BytesTotal.
        /// </summary>
        private int _bytesTransferred;
        private int _bytesTotal;

        private TimeSpan _totalTransferTime;

        /// <summary>
        /// Backing delegates for the custom events below; they are replaced only by the
        /// CompareExchange loops and stay null while nobody is subscribed.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<ENetFileTransferState>> _stateChanged;
        private EventHandler _readyToTransfer;
        private EventHandler _statisticsChanged;


        public abstract ENetFileTransferState GetState();

        public abstract void StartTransfer();
        public abstract void TransferNextBlock();

        public abstract string GetLastErrorMessage();

        /// <summary>
        /// Being internal abstract, it can only be overridden, and so the class only subclassed, by
        /// code in this assembly.
        /// </summary>
        internal abstract void Initialize(IRemoteENetDevice targetDevice);


        /// <summary>
        /// A null, empty or whitespace-only fileName throws ArgumentException, and null data throws
        /// ArgumentNullException; token, displayName and initialWaitTime are accepted without any
        /// check.
        /// </summary>
        protected ENetFileTransfer(object token, string displayName, string fileName, ENetRunlevel requiredRunlevel, bool retryOnError, byte[] data, int initialWaitTime)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("\"fileName\" must not be null or empty.", "fileName");
            if (data == null)
                throw new ArgumentNullException("data");

            _data = data;
            _token = token;
            _displayName = displayName;
            _fileName = fileName;
            _requiredRunlevel = requiredRunlevel;
            _retryOnError = retryOnError;
            _initialWaitTime = initialWaitTime;
        }


        public object Token
        {
            get { return _token; }
        }
        public string DisplayName
        {
            get { return _displayName; }
        }
        public string FileName
        {
            get { return _fileName; }
        }
        public ENetRunlevel RequiredRunlevel
        {
            get { return _requiredRunlevel; }
        }
        public int InitialWaitTime
        {
            get { return _initialWaitTime; }
        }

        public bool RetryOnError
        {
            get { return _retryOnError; }
            // Private, so after construction only CancelOperation in this class can change the
            // value, and only to false.
            private set { _retryOnError = value; }
        }
        public int BytesTransferred
        {
            get { return _bytesTransferred; }
            protected set { _bytesTransferred = value; }
        }
        public int BytesTotal
        {
            get { return _bytesTotal; }
            protected set { _bytesTotal = value; }
        }

        public TimeSpan TotalTransferTime
        {
            get { return _totalTransferTime; }
            protected set { _totalTransferTime = value; }
        }


        public event EventHandler<ValueChangedEventArgs<ENetFileTransferState>> StateChanged
        {
            add
            {
                EventHandler<ValueChangedEventArgs<ENetFileTransferState>> newEventHandler;
                EventHandler<ValueChangedEventArgs<ENetFileTransferState>> comparand;
                // Lock-free add: build a new combined delegate from the value just read, then
                // store it only if the field still holds that value; CompareExchange returns what
                // the field actually held.
                EventHandler<ValueChangedEventArgs<ENetFileTransferState>> oldEventHandler = _stateChanged;
                do
                {
                    comparand = oldEventHandler;
                    newEventHandler = (EventHandler<ValueChangedEventArgs<ENetFileTransferState>>)Delegate.Combine(comparand, value);
                    oldEventHandler = Interlocked.CompareExchange(ref _stateChanged, newEventHandler, comparand);
                } while (ReferenceEquals(oldEventHandler, comparand) == false);
            }
            remove
            {
                EventHandler<ValueChangedEventArgs<ENetFileTransferState>> newEventHandler;
                EventHandler<ValueChangedEventArgs<ENetFileTransferState>> comparand;
                EventHandler<ValueChangedEventArgs<ENetFileTransferState>> oldEventHandler = _stateChanged;
                do
                {
                    comparand = oldEventHandler;
                    // Delegate.Remove returns the comparand unchanged when the value is not in it,
                    // and null once the last handler is removed, so unsubscribing the only handler
                    // resets the field to null.
                    newEventHandler = (EventHandler<ValueChangedEventArgs<ENetFileTransferState>>)Delegate.Remove(comparand, value);
                    oldEventHandler = Interlocked.CompareExchange(ref _stateChanged, newEventHandler, comparand);
                } while (ReferenceEquals(oldEventHandler, comparand) == false);
            }
        }
        public event EventHandler ReadyToTransfer
        {
            add
            {
                EventHandler newEventHandler;
                EventHandler comparand;
                EventHandler oldEventHandler = _readyToTransfer;
                do
                {
                    comparand = oldEventHandler;
                    newEventHandler = (EventHandler)Delegate.Combine(comparand, value);
                    oldEventHandler = Interlocked.CompareExchange(ref _readyToTransfer, newEventHandler, comparand);
                } while (ReferenceEquals(oldEventHandler, comparand) == false);
            }
            remove
            {
                EventHandler newEventHandler;
                EventHandler comparand;
                EventHandler oldEventHandler = _readyToTransfer;
                do
                {
                    comparand = oldEventHandler;
                    newEventHandler = (EventHandler)Delegate.Remove(comparand, value);
                    oldEventHandler = Interlocked.CompareExchange(ref _readyToTransfer, newEventHandler, comparand);
                } while (ReferenceEquals(oldEventHandler, comparand) == false);
            }
        }
        public event EventHandler StatisticsChanged
        {
            add
            {
                EventHandler newEventHandler;
                EventHandler comparand;
                EventHandler oldEventHandler = _statisticsChanged;
                do
                {
                    comparand = oldEventHandler;
                    newEventHandler = (EventHandler)Delegate.Combine(comparand, value);
                    oldEventHandler = Interlocked.CompareExchange(ref _statisticsChanged, newEventHandler, comparand);
                } while (ReferenceEquals(oldEventHandler, comparand) == false);
            }
            remove
            {
                EventHandler newEventHandler;
                EventHandler comparand;
                EventHandler oldEventHandler = _statisticsChanged;
                do
                {
                    comparand = oldEventHandler;
                    newEventHandler = (EventHandler)Delegate.Remove(comparand, value);
                    oldEventHandler = Interlocked.CompareExchange(ref _statisticsChanged, newEventHandler, comparand);
                } while (ReferenceEquals(oldEventHandler, comparand) == false);
            }
        }


        /// <summary>
        /// Cancels the current operation.
        /// </summary>
        public virtual void CancelOperation()
        {
            RetryOnError = false;
        }


        public byte[] GetData()
        {
            // Returns a fresh array of the same length, so callers may change it without touching
            // _data; for example a 1000-byte payload gives a separate 1000-byte array, and an
            // empty payload gives an empty array.
            byte[] dataCopy = new byte[_data.Length];
            Buffer.BlockCopy(_data, 0, dataCopy, 0, _data.Length);

            return dataCopy;
        }


        protected void OnStateChanged(ValueChangedEventArgs<ENetFileTransferState> e)
        {
            // The null-conditional call reads the field once, so a handler removed on another
            // thread right after the check still cannot cause a NullReferenceException; handlers
            // run on the calling thread, and their exceptions reach the subclass that raised the
            // event.
            _stateChanged?.Invoke(this, e);
        }
        protected void OnReadyToTransfer()
        {
            _readyToTransfer?.Invoke(this, EventArgs.Empty);
        }
        protected void OnStatisticsChanged()
        {
            _statisticsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
