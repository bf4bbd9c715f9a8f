/*
 * Shares one UDP socket per local IP address and port among any number of listener callbacks, with
 * its callback list acting as the reference count. CreateUdpClient binds a new socket or reuses an
 * existing one and returns it as a send target, RemoveUdpClient drops one callback and closes the
 * socket when none remain, and Dispose closes every socket. Each socket has its own receive thread
 * that passes every datagram to all of that socket's callbacks. The manager list has one lock and
 * each callback list its own; whenever both are held, the manager lock is taken first.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Manages all from Sympholight Core created <see cref="UdpClient"/>s.
    /// </summary>
    /// <remarks>
    /// It supports owning more than one <see cref="IUdpListenerCallback"/> per UdpClient.
    /// </remarks>
    sealed class UdpClientManager : IDisposable
    {
        #region IDisposable

        private bool _isDisposed;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Closing under the manager lock keeps CreateUdpClient and RemoveUdpClient off the list
        /// meanwhile; a second call finds _isDisposed set and does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    lock (_lockObject)
                    {
                        for (int i = 0; i < _clientContainers.Count; ++i)
                        {
                            UdpClientContainer clientContainer = _clientContainers[i];
                            clientContainer.Close();
                        }
                        _clientContainers.Clear();
                    }
                }

                _isDisposed = true;
            }
        }
        #endregion

        #region Constructors
        #endregion

        #region Properties
        #endregion

        #region Public methods
        /// <summary>
        /// Creates and owns a new <see cref="UdpClientContainer"/>, or gets a exisiting one with the <param name="ipAddress"/> and <param name="port"/> specified.
        /// </summary>
        /// <returns>An existing <see cref="IUdpSendTarget"/>, or a new one, <see langword="null"/> when failed.</returns>
        public IUdpSendTarget CreateUdpClient(IUdpListenerCallback callback, IPAddress ipAddress, int port)
        {
            // Containers are matched with IPAddress.Equals plus the port number, so one address
            // and port never get two sockets.
            UdpClientContainer selectedContainer = null;

            lock (_lockObject)
            {
                for (int i = 0; i < _clientContainers.Count; ++i)
                {
                    UdpClientContainer clientContainer = _clientContainers[i];
                    if (clientContainer.IpAddress.Equals(ipAddress) && clientContainer.Port == port)
                    {
                        selectedContainer = clientContainer;
                        break;
                    }
                }

                if (selectedContainer == null)
                {
                    // Constructing a container binds the socket, so a bind failure such as an
                    // address already in use lands here, and the method returns null without
                    // adding anything to the list.
                    try
                    {
                        selectedContainer = new UdpClientContainer(ipAddress, port);
                        _clientContainers.Add(selectedContainer);
                    }
                    catch(Exception)
                    {
                        return null;
                    }
                }
            }

            // Registration uses the container's own lock, which the receive thread also holds
            // while dispatching. Adding the same callback twice registers it twice, and each
            // removal takes out one entry.
            lock (selectedContainer.Callbacks)
            {
                selectedContainer.Callbacks.Add(callback);
            }

            return selectedContainer;
        }

        /// <summary>
        /// Removes the <param name="callback"/> from the associated <see cref="UdpClientContainer"/>.
        /// </summary>
        /// <remarks>
        /// Closes the <see cref="UdpClientContainer"/> when the last callback has been removed.
        /// </remarks>
        public void RemoveUdpClient(IUdpListenerCallback callback)
        {
            // Removes only the first registration found and then stops. A container whose last
            // callback is gone is closed and dropped; RemoveAt(i) inside the loop is fine because
            // the loop breaks right after it.
            lock (_lockObject)
            {
                for (int i = 0; i < _clientContainers.Count; ++i)
                {
                    UdpClientContainer clientContainer = _clientContainers[i];
                    lock (clientContainer.Callbacks)
                    {
                    int callbackIndex = clientContainer.Callbacks.IndexOf(callback);
                    if (callbackIndex > -1)
                    {
                        clientContainer.Callbacks.RemoveAt(callbackIndex);
                        if (clientContainer.Callbacks.Count == 0)
                        {
                            clientContainer.Close();
                            _clientContainers.RemoveAt(i);
                        }

                        break;
                    }
                    }
                }
            }
        }
        #endregion

        #region Protected methods
        #endregion

        #region Private methods
        #endregion

        #region Events
        #endregion

        #region Member
        /// <summary>
        /// Guarded by _lockObject.
        /// </summary>
        private readonly List<UdpClientContainer> _clientContainers = new List<UdpClientContainer>();
        readonly object _lockObject = new object();
        #endregion

        #region Nested types
        /// <summary>
        /// Wraps a <see cref="UdpClient"/>.
        /// </summary>
        sealed class UdpClientContainer : IUdpSendTarget
        {
            #region Constructors
            /// <summary>
            /// Binds the client to the given local endpoint with a 32 MiB receive buffer and
            /// broadcast enabled, then starts the receive thread. A bind failure throws to
            /// CreateUdpClient, while a thread start failure is only logged and construction still
            /// succeeds.
            /// </summary>
            public UdpClientContainer(IPAddress ipAddress, int port)
            {
                IpAddress = ipAddress;
                Port = port;
                _udpClient = new UdpClient(new IPEndPoint(ipAddress, port)) { Client = { ReceiveBufferSize = 33554432 }, EnableBroadcast = true };
                Callbacks = new List<IUdpListenerCallback>();
                // _active is set before the thread starts, so the receive loop runs from its first
                // check.
                _active = true;

                Thread readThread = new Thread(ReadThreadProc) { Name = "UdpClientContainer" };
                try
                {
                    readThread.Start();
                }
                catch (ThreadStateException e)
                {
                    _log.Error("The UDP Client Container can not start the thread:\n" + e.Message + "\n" + e.StackTrace);
                }
            }
            #endregion

            #region Properties
            #endregion

            #region Public methods
            /// <summary>
            /// Clearing _active before closing makes the blocked Receive fail with an exception
            /// that the read thread treats as shutdown and does not log. Setting _udpClient to null
            /// ends the inner receive loop, and a repeated Close finds it null and does nothing.
            /// </summary>
            public void Close()
            {
               
                    // We need to catch System.Net.Sockets.SocketExceptions at least when the thread has been aborted.
                    if (_udpClient != null)
                    {
                        try
                        {
                            _active = false;
                            _udpClient.Close();
                        }
                        catch (SocketException) { }

                        _udpClient = null;
                    }
                
            }

            public int SendTo(byte[] dgram, int bytes, IPEndPoint endPoint)
            {
                // Once the container is closed, returns 0 without sending.
                return _active ? _udpClient.Send(dgram, bytes, endPoint) : 0;
            }
            #endregion

            #region Protected methods
            #endregion

            #region Private methods
            /// <summary>
            /// Gets called inside separated thread and blocks on _udpClient.Receive().
            /// </summary>
            /// <remarks>
            /// Gets exited in <see cref="Close"/> by closing the <see cref="UdpClient"/>.
            /// </remarks>
            private void ReadThreadProc()
            {
                // Copied to a local because Close sets _udpClient to null, and receiving continues
                // on the original object.
                UdpClient udpClient = _udpClient;
                // An exception while still active is logged and the outer loop starts receiving
                // again; after Close, _active is false and the thread exits.
                while (_active)
                {
                    try
                    {
                        IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
                        while (_udpClient != null)
                        {
                            var datagram = udpClient.Receive(ref endPoint);

                            // Callbacks run on this thread while the list lock is held, so adding
                            // or removing a callback waits until the current datagram has reached
                            // all of them.
                            lock (Callbacks)
                            {
                                for (int i = 0; i < Callbacks.Count; ++i)
                                {
                                    var cb = Callbacks[i];
                                    cb.NotifyUdpPacketReceived(datagram, endPoint);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (_active)
                        {
                            _log.ErrorFormat("Error receiving UDP packet: {0}", e.Message);
                            _log.Debug("Error receiving UDP packet", e);
                        }
                    }
                }
            }
            #endregion

            #region Events
            #endregion

            #region Members
            
            private readonly ILog _log = LogManager.GetLogger("Log", "Workflow Designer");
            private bool _active;
            #endregion

            #region NestedTypes
            #endregion

            #region Public fields
            public readonly IPAddress IpAddress;
            public readonly int Port;
            public readonly List<IUdpListenerCallback> Callbacks;
            #endregion

            #region Protected fields
            #endregion

            #region Readonly & Static Fields
            #endregion

            #region Constants
            #endregion

            #region Structures
            #endregion

            #region Internal fields
            #endregion

            #region Private fields
            private UdpClient _udpClient;
            #endregion
        }
        #endregion
    }
}
