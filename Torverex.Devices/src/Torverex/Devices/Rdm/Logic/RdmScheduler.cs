using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Holds the rdm controllers and executes the instructions of their ports in parallel
    /// </summary>
    internal sealed class RdmScheduler : IDisposable
    {
        /// <summary>
        /// Creates an instance of a scheduler for the rdm controllers
        /// </summary>
        /// <param name="manager">The model manager</param>
        public RdmScheduler(RdmModelManager manager)
        {
            _controllers = new List<RdmController>();
            _readOnlyControllers = _controllers.AsReadOnly();
            _rdmModelManager = manager;
            // The executor is a field initializer, so it exists and is started before any port is
            // registered.
            _parallelInstructionExecutor.Start();
        }

        /// <summary>
        /// Half the processor count, rounded down; with one or two cores this is 0 or 1, and the
        /// executor still gets at least 2 through Math.Max (8 cores give 4).
        /// </summary>
        private static readonly int MAX_THREAD_COUNT = Environment.ProcessorCount / 2;
        
        /// <summary>
        /// Dispose all underlying properties
        /// </summary>
        public void Dispose()
        {
            // The executor is stopped before the controllers are disposed so it no longer runs
            // instructions from ports that are being torn down.
            _parallelInstructionExecutor.Dispose();
            lock (_controllers)
            {
                for (int index = 0; index < _controllers.Count; index++)
                {
                    _controllers[index].Dispose();
                }

                _controllers.Clear();
            }
        }

        #region Properties

        /// <summary>
        /// The model manager the scheduler works with
        /// </summary>
        public RdmModelManager RdmModelManager => _rdmModelManager;

        /// <summary>
        /// Returns a readonly collection of the known controllers
        /// </summary>
        public ReadOnlyCollection<RdmController> Controller => _readOnlyControllers;

        #endregion

        #region Methods

        /// <summary>
        /// Adds a controller if it is not known yet
        /// </summary>
        /// <param name="controller">Controller to be added</param>
        public void AddController(RdmController controller)
        {
            // Null is ignored and duplicates are not added, so each controller is held at most
            // once.
            if (controller != null)
            {
                lock (_controllers)
                {
                    if (!_controllers.Contains(controller))
                    {
                        _controllers.Add(controller);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a controller, unregisters its ports and disposes it
        /// </summary>
        /// <param name="controller">Controller to be removed</param>
        public void RemoveController(RdmController controller)
        {
            if (controller != null)
            {
                lock (_controllers)
                {
                    // Only the list change is locked; unregistering and disposing run outside the
                    // lock so executor work is not held up by callers of AddController.
                    _controllers.Remove(controller);
                }

                // Only ports that are InstructionSource instances are unregistered; the controller
                // is disposed after its ports have left the executor.
                _parallelInstructionExecutor.Unregister(controller.Ports.OfType<InstructionSource>().ToArray());
                controller.Dispose();
            }
        }

        /// <summary>
        /// Registers a port at the parallel executor
        /// </summary>
        /// <param name="port">The port</param>
        internal void RegisterPort(RdmPort port)
        {
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            _parallelInstructionExecutor.Register(new InstructionSource[] { port });
        }

        /// <summary>
        /// Unregisters a port from the parallel executor
        /// </summary>
        /// <param name="port">The port</param>
        internal void UnregisterPort(RdmPort port)
        {
            if (port == null)
            {
                throw new ArgumentNullException(nameof(port));
            }

            _parallelInstructionExecutor.Unregister(new InstructionSource[] { port });
        }

        #endregion

        #region Members

        /// <summary>
        /// All controllers
        /// </summary>
        private readonly List<RdmController> _controllers;

        /// <summary>
        /// The model manager
        /// </summary>
        private readonly RdmModelManager _rdmModelManager;

        /// <summary>
        /// Readonly view of the controllers
        /// </summary>
        private readonly ReadOnlyCollection<RdmController> _readOnlyControllers;

        /// <summary>
        /// Initializes on instance of the parallel rdm instruction executor
        /// </summary>
        private readonly ParallelInstructionExecutor _parallelInstructionExecutor = new ParallelInstructionExecutor(Math.Max(2, MAX_THREAD_COUNT));
        #endregion
    }
}
