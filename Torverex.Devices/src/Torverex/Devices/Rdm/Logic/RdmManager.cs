/*
 * Owns the list of RDM controller devices and one RdmDispatcher that is started when the manager
 * is built. Ports are registered with and unregistered from that dispatcher one at a time, and
 * removing a controller unregisters its dispatchable ports before the controller is disposed.
 * Dispose stops the dispatcher first and then disposes and clears every remaining controller.
 */
using Torverex.Devices.Rdm.Logic.Dispatcher;
using Torverex.Devices.Rdm.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Basicsächliche Daten und Kontrollstrukturen.
    /// </summary>
    /// <remarks>
    /// Achtung - diese Klasse hat eine nicht-default Dispose-Methode.
    /// </remarks>
    internal sealed class RdmManager
        : IDisposable
    {
        /// <summary>
        /// Halbe Anzahl der Prozessoren.
        /// </summary>
        private static readonly int _maxRunningTasks = Environment.ProcessorCount / 2;

        /// <summary>
        /// Changed only under a lock on itself; Controller is a read-only view of this same list,
        /// so it reflects later adds and removes.
        /// </summary>
        private readonly List<RdmControllerDevice> _controllers;
        /// <summary>
        /// Workers are half the processor count, but at least 2: 8 processors give 4, while 1, 2 or
        /// 3 processors give 0 or 1, which is raised to 2.
        /// </summary>
        private readonly RdmDispatcher _dispatcher = new RdmDispatcher(Math.Max(2,_maxRunningTasks));
        
        public RdmManager(Model.RdmModelManager rdmModelManager)
        {
            _controllers = new List<RdmControllerDevice>();
            Controller = _controllers.AsReadOnly();
            
            RdmModelManager = rdmModelManager;
            
            _dispatcher.Start();
        }

        #region IDisposable
        /// <summary>
        /// The dispatcher is disposed before the controllers, so it is no longer running when their
        /// ports are disposed.
        /// </summary>
        public void Dispose()
        {
            _dispatcher.Dispose();
            
            lock (_controllers)
            {
                // ReSharper disable once ForCanBeConvertedToForeach - I know iterator-changed-exception.
                for (var c = 0; c < _controllers.Count; c++)
                {
                    _controllers[c].Dispose();
                }
                
                _controllers.Clear();
            }
        }
        #endregion

        #region Public Properties
        public RdmModelManager RdmModelManager { get; }

        public ReadOnlyCollection<RdmControllerDevice> Controller { get; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Null and already-present controllers are ignored, so each controller is listed at most
        /// once.
        /// </summary>
        public void AddController(RdmControllerDevice controllerDevice)
        {
            if (controllerDevice != null)
            {
                lock (_controllers)
                {
                    if (!_controllers.Contains(controllerDevice))
                    {
                        _controllers.Add(controllerDevice);
                    }
                }
            }
        }

        /// <summary>
        /// The dispatcher unregistration and Dispose run even when the controller was not in the
        /// list; only ports that implement IRdmDispatcherTask are unregistered.
        /// </summary>
        public void RemoveController(RdmControllerDevice controllerDevice)
        {
            if (controllerDevice != null)
            {
                lock (_controllers)
                {
                    _controllers.Remove(controllerDevice);
                }
                
                _dispatcher.UnregisterTask(controllerDevice.Ports.OfType<IRdmDispatcherTask>().ToArray());
                
                controllerDevice.Dispose();
            }
        }
        #endregion

        #region Dispatcher
        /// <summary>
        /// Throws on null; the port itself is the dispatcher task.
        /// </summary>
        internal void RegisterPort(RdmPortDevice port)
        {
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }
            
            _dispatcher.RegisterTask(port);
        }

        internal void UnregisterPort(RdmPortDevice port)
        {
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }
            
            _dispatcher.UnregisterTask(port);
        }
        #endregion
    }
}
