/*
 * Keeps a registry of transmission ports and limits how many of them are active at once.
 * AddTransmissionPort registers a port and subscribes to its Activation event. A port reporting
 * activation is queued as sleeping, and ActivateMorePorts moves ports from the front of that queue
 * to the active list, setting IsActive, until the cap is reached. SetPortToSleep sends a port to
 * the back of the queue and refills the active set at once, so waiting ports take turns in
 * first-in, first-out order. Each list is guarded by locking the list object itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Embedded.Rdm.ServiceManagement
{
    internal sealed class EmbeddedPhysicalPort : IDisposable
    {
        #region private Fields

        /// <summary>
        /// Every registered port in registration order. Controller exposes it read-only, and
        /// Dispose disposes its entries.
        /// </summary>
        private readonly List<TransmissionPort> m_portList;
        private readonly RdmModelManager m_rdmModelManager;
        private readonly LinkedList<TransmissionPort> m_sleepingPorts = new LinkedList<TransmissionPort>();
        private readonly LinkedList<TransmissionPort> m_activePorts = new LinkedList<TransmissionPort>();
        private readonly ReadOnlyCollection<TransmissionPort> m_transmissionPorts;
        /// <summary>
        /// Half the processor count, capped at 5; for example, 16 cores give 5 and 4 cores give 2.
        /// A single-core machine still gets 1, so at least one port can be active.
        /// </summary>
        private static readonly int MassTransmissionPortMaximum = Math.Max(1, Math.Min(Environment.ProcessorCount / 2, 5));

        #endregion

        #region constructor / destructor

        public EmbeddedPhysicalPort(RdmModelManager rdmModelManager)
        {
            m_portList = new List<TransmissionPort>();
            m_transmissionPorts = m_portList.AsReadOnly();
            m_rdmModelManager = rdmModelManager;
        }

        /// <summary>
        /// Disposes every registered port under the list lock, then empties the port list and the
        /// sleeping queue.
        /// </summary>
        public void Dispose()
        {
            lock (m_portList)
            {
                for (int i = 0; i < m_portList.Count; i++)
                {
                    m_portList[i].Dispose();
                }

                m_portList.Clear();
            }

            lock (m_sleepingPorts)
            {
                m_sleepingPorts.Clear();
            }
        }
        #endregion


        #region public properties

        public RdmModelManager RdmModelManager => m_rdmModelManager;

        public ReadOnlyCollection<TransmissionPort> Controller => m_transmissionPorts;

        #endregion

        #region public methods
        /// <summary>
        /// Marks the port inactive, moves it from the active list to the back of the sleeping queue
        /// and refills the active set. If it was the only waiting port and the cap allows, it is
        /// reactivated straight away. The two locks are taken one after the other, not nested.
        /// </summary>
        public void SetPortToSleep(TransmissionPort transmissionPort)
        {
            transmissionPort.IsActive = false;

            lock (m_activePorts)
            {
                m_activePorts.Remove(transmissionPort);
            }
            lock (m_sleepingPorts)
            {
                m_sleepingPorts.AddLast(transmissionPort);
            }

            this.ActivateMorePorts();
        }

        /// <summary>
        /// Null is ignored, and the list holds each port only once.
        /// </summary>
        public void AddTransmissionPort(TransmissionPort transmissionPort)
        {
            if (transmissionPort != null)
            {
                transmissionPort.Activation += this.physicalPortActivationHasChanged;

                lock (m_portList)
                {
                    if (!m_portList.Contains(transmissionPort))
                    {
                        m_portList.Add(transmissionPort);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the handler, removes the port from all three lists and disposes it. No sleeping
        /// port is promoted here to fill the freed active slot.
        /// </summary>
        public void RemoveTransmissionPort(TransmissionPort transmissionPort)
        {
            if (transmissionPort != null)
            {
                transmissionPort.Activation -= this.physicalPortActivationHasChanged;

                lock (m_portList)
                {
                    m_portList.Remove(transmissionPort);
                }

                lock (m_activePorts)
                {
                    m_activePorts.Remove(transmissionPort);
                }

                lock (m_sleepingPorts)
                {
                    m_sleepingPorts.Remove(transmissionPort);
                }

                transmissionPort.Dispose();
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Takes the sleeping lock before the active lock, the same order the activation handler
        /// uses, so the two nested sites never lock in opposite orders. Example with a cap of 2,
        /// one active port and three sleeping: one pass moves the oldest sleeping port to active
        /// and stops with two active and two still sleeping.
        /// </summary>
        private void ActivateMorePorts()
        {
            lock (m_sleepingPorts)
            {
                lock (m_activePorts)
                {
                    while (m_sleepingPorts.Count > 0 && m_activePorts.Count < MassTransmissionPortMaximum)
                    {
                        TransmissionPort element = m_sleepingPorts.First.Value;
                        m_sleepingPorts.RemoveFirst();
                        m_activePorts.AddLast(element);
                        element.IsActive = true;
                    }
                }
            }
        }
        #endregion


        #region event handling
        private void physicalPortActivationHasChanged(object sender, bool value)
        {
            TransmissionPort port = sender as TransmissionPort;
            // Senders that are not TransmissionPort instances are ignored.
            if (port != null)
            {
                lock (m_sleepingPorts)
                {
                    // A port that reports itself active and is not yet listed is queued as sleeping
                    // and promoted only through ActivateMorePorts under the cap. A deactivated port
                    // leaves both lists.
                    if (value)
                    {
                        lock (m_activePorts)
                        {
                            if (!m_activePorts.Contains(port) && !m_sleepingPorts.Contains(port))
                            {
                                m_sleepingPorts.AddLast(port);
                            }
                        }
                    }
                    else
                    {
                        m_sleepingPorts.Remove(port);
                        lock (m_activePorts)
                        {
                            m_activePorts.Remove(port);
                        }
                    }
                }
                // Runs after the sleeping lock is released, because ActivateMorePorts takes both
                // locks itself. It also runs after a deactivation, so the freed slot is refilled.
                ActivateMorePorts();

            }
        }

        #endregion
    }
}
