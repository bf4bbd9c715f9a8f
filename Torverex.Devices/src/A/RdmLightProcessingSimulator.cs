/*
 * A YKA discovery processor for one RDM port that remembers the root devices it has found and
 * walks the sub-devices of the device held in eq. Discovered uids persist in discoveredDevices
 * across cycles: I() pushes them back onto the base's search stack, and F() raises a lost event
 * for a known, earlier-discovered uid. A rapid search fills pendingSubDevices and
 * expectedSubDevices from the runtime model. Each DeviceInfo response for an expected sub-device
 * then makes PerformProactiveDiscoveryAsync take the next queued index, and an empty queue ends
 * with a completion notification and K(). When the root device's DiscoveryCompleted event arrives,
 * sub-devices that were expected but never completed are reported lost.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;

namespace A
{
    internal sealed class RdmLightProcessingSimulator : YKA
    {
        #region Fields
        /// <summary>
        /// Survives across discovery cycles: D and PerformRapidSearch add to it, and only
        /// RdmDeviceLost removes entries.
        /// </summary>
        private readonly HashSet<RdmUniqueId> discoveredDevices = new HashSet<RdmUniqueId>();
        private readonly Queue<ushort> pendingSubDevices = new Queue<ushort>();
        /// <summary>
        /// Holds the sub-device indices queued by the last rapid search; after the root completion
        /// handler runs, it holds only those never reported complete.
        /// </summary>
        private readonly HashSet<ushort> expectedSubDevices = new HashSet<ushort>();
        private readonly HashSet<ushort> completedSubDevices = new HashSet<ushort>();
        private bool isDiscovering;
        private bool isRediscovered;
        private bool reserved;
        private bool disposed;
        #endregion

        #region Constructors

        public RdmLightProcessingSimulator(OYA simulator) : base(simulator)
        {
            V += OnProxyDiscoveryCompleted;
        }
        #endregion

        #region Implementation of IDisposable

        public override void Dispose()
        {
            DisposeCore(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The disposed flag makes repeated calls no-ops; when shouldDispose is false, disposal is
        /// marked without unsubscribing the handler.
        /// </summary>
        private void DisposeCore(bool shouldDispose)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            if (!shouldDispose)
            {
                return;
            }
            V -= OnProxyDiscoveryCompleted;
        }
        #endregion

        #region Overrides of YKA
        /// <summary>
        /// While a discovery is already running, further calls return without starting another. The
        /// flag is set only after base.V() returns, so if that call throws, a later call can try
        /// again.
        /// </summary>
        public override void E()
        {
            if (isDiscovering)
            {
                return;
            }
            base.V();
            isDiscovering = true;
        }
        /// <summary>
        /// After base.I(), every remembered uid is pushed onto en as a range whose lower and upper
        /// bounds are that uid. Peek requires en to hold at least one entry at this point. Each
        /// pushed entry uses the same range on both sides, so when any device was pushed the top
        /// entry is popped and its Right stored in fg. Which uid that is depends on HashSet
        /// enumeration order, which is unspecified.
        /// </summary>
        public override void I()
        {
            isDiscovering = false;
            base.I();
            foreach (RdmUniqueId r in discoveredDevices)
            {
                TXA range = new TXA(r, r);
                en.Push(new UXA(range, range));
            }
            UXA uxa = en.Peek();
            if (uxa.Left.Equals(uxa.Right))
            {
                fg = en.Pop().Right;
            }
        }

        protected override void U(VXA unique, WXA rdmMessage, OXA sourceRequestMessage)
        {
            // Only DeviceInfo responses matter here, and only while a sub-device walk has expected
            // indices; base.U still runs for every message afterwards.
            if (rdmMessage.dg == RdmParameterId.DeviceInfo && expectedSubDevices.Count > 0)
            {
                // de is byte-swapped on little-endian hosts before the lookup; for example, a host
                // value of 0x0100 becomes sub-device 0x0001.
                ushort num = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(rdmMessage.de) : rdmMessage.de;
                if (expectedSubDevices.Contains(num))
                {
                    PerformProactiveDiscoveryAsync();
                }
            }
            base.U(unique, rdmMessage, sourceRequestMessage);
        }

        protected override void D(RdmUniqueId uid)
        {
            // A device found by ordinary discovery clears the rediscovery flag that
            // PerformRapidSearch may have set.
            isRediscovered = false;
            discoveredDevices.Add(uid);
            RdmModelManager.RunTimeModel.GetTopologyElement(RdmModelExtensions.H(uid, PortDevice))?.I();
            base.D(uid);
        }

        protected override void F(TXA range)
        {
            // All three conditions must hold: get_H() is true on the range, the lower uid was seen
            // in an earlier cycle, and the model has a root topology element for it.
            if (range.get_H() && discoveredDevices.Contains(range.Lower) && IsKnownRootDevice(range.Lower))
            {
                O(new RdmDeviceLostEventArgs(new RdmIdentifier(range.Lower, null), PortDevice));
            }
        }
        protected override void J()
        {
            I();
            base.J();
        }
        #endregion

        #region Addressable Behavior

        /// <summary>
        /// Only root ids are handled; sub-device ids return at once. The root is dropped from
        /// discoveredDevices even when it has no topology element, and lost events are raised only
        /// for its sub-device children, not for the root itself.
        /// </summary>
        internal void RdmDeviceLost(RdmIdentifier id)
        {
            if (!id.IsRootDevice)
            {
                return;
            }
            discoveredDevices.Remove(id.RdmUniqueId);
            RdmModelElementId itemId = id.ToRootDeviceModelElementId(PortDevice.RdmControllerDevice.Guid,
                (uint)PortDevice.PortId);
            var topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(itemId);
            if (topologyElement == null)
            {
                return;
            }
            // The ids are collected first, so the events are raised after enumeration of
            // ReadOnlyChildrenCollection has finished and handlers that change the children cannot
            // disturb the loop.
            List<RdmIdentifier> list = new List<RdmIdentifier>();
            foreach (RdmModelElementId id2 in topologyElement.ReadOnlyChildrenCollection.Keys)
            {
                if (id2.TargetModelElement != RdmModelElementTarget.SubDevice)
                {
                    continue;
                }
                RdmIdentifier id3 = new RdmIdentifier(id.RdmUniqueId, id2.SubDeviceIndex);
                list.Add(id3);
            }
            foreach (RdmIdentifier id4 in list)
            {
                O(new RdmDeviceLostEventArgs(id4, PortDevice));
            }
        }
        #endregion

        #region Discovery Behavior

        private void PerformProactiveDiscoveryAsync()
        {
            // num comes from the AYA attribute on the eq device's element; a missing element or
            // attribute counts as 0 and ends the walk. Each call handles at most one index. With
            // pendingSubDevices [1, 2] and num 2, the first call processes 1 and the next
            // qualifying DeviceInfo response processes 2. The third call then finds the queue
            // empty, notifies completion and calls K().
            var topologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(RdmModelExtensions.H(eq,
            PortDevice));
            var element = topologyElement?.GetElement(KAE.H(7315));
            var b = element?.GetAttribute(KAE.H(7336)) as AYA;
            int num = b?.Value ?? 0;
            if (pendingSubDevices.Count > 0 && num > 0)
            {
                ushort num2 = pendingSubDevices.Dequeue();
                UpdateSubDeviceElements(num2);
                VYA.E(eq, PortDevice, num2);
                return;
            }
            NotifyDiscoveryComplete();
            K();
        }

        private void PerformRapidSearch(RdmUniqueId uniqueId)
        {
            // Must be computed before the Add below, because afterwards Contains would always be
            // true and the flag always false. It is true only when the model already has the
            // device but this cycle had not yet found it.
            isRediscovered = IsKnownRootDevice(uniqueId) && !discoveredDevices.Contains(uniqueId);
            discoveredDevices.Add(uniqueId);
            UpdateRootDeviceElements();

            P(new RdmRootDeviceRediscoveredEventArgs(PortDevice.RdmControllerDevice.Guid,
                PortDevice.PortId,
                new RdmIdentifier(uniqueId, null)));
            RdmModelElementId itemId =
                RdmModelExtensions.H(uniqueId, PortDevice);
            var elment = RdmModelManager.RunTimeModel.GetTopologyElement(itemId);
            // The queue is rebuilt from the model's sub-device children that carry an index;
            // children without one are skipped.
            pendingSubDevices.Clear();
            if (elment != null)
            {
                foreach (RdmTopologyElement item in elment.ReadOnlyChildrenCollection.Values)
                {
                    RdmModelElementId rdmModelElementId = item.RdmModelElementId;
                    if (rdmModelElementId.TargetModelElement != RdmModelElementTarget.SubDevice ||
                        !rdmModelElementId.SubDeviceIndex.HasValue)
                    {
                        continue;
                    }
                    pendingSubDevices.Enqueue(rdmModelElementId.SubDeviceIndex.Value);
                }
            }
            // Both sets are reset before the new queue is copied in, so indices from an earlier
            // search cannot linger into this walk's completion check.
            completedSubDevices.Clear();
            expectedSubDevices.Clear();
            expectedSubDevices.UnionWith(pendingSubDevices);
            VYA.E(eq, PortDevice, 0);
        }

        private static void PerformRapidSearch(RdmUniqueId uniqueId, ushort subDeviceIndex)
        {
        }

        private bool IsKnownRootDevice(RdmUniqueId uniqueId)
        {
            RdmModelElementId itemId = RdmModelExtensions.H(uniqueId, PortDevice);
            return RdmModelManager.RunTimeModel.GetTopologyElement(itemId) != null;
        }

        private bool IsKnownDevice(RdmUniqueId uniqueId, ushort subDeviceIndex)
        {
            // Index 0 denotes the root; any other index retargets the root element id at that
            // sub-device.
            if (subDeviceIndex == 0)
            {
                return IsKnownRootDevice(uniqueId);
            }
            RdmModelElementId itemId = RdmModelExtensions.H(uniqueId, PortDevice);
            itemId.TargetModelElement = RdmModelElementTarget.SubDevice;
            itemId.SubDeviceIndex = subDeviceIndex;
            return RdmModelManager.RunTimeModel.GetTopologyElement(itemId) != null;
        }

        /// <summary>
        /// The element's identifier must match first. Each listed attribute is then compared only
        /// when it exists with the expected type, so an absent or differently typed attribute never
        /// causes a mismatch.
        /// </summary>
        private static bool MatchesDeviceInfo(RdmElement element, GXA deviceInfo)
        {
            if (element.Identifier != KAE.H(7315))
            {
                return false;
            }
            if (element.GetAttribute(KAE.H(8996)) is AYA attribute &&
                attribute.Value != deviceInfo.get_H())
            {
                return false;
            }
            if (element.GetAttribute(KAE.H(9023)) is EYA attribute2 &&
                attribute2.Value != deviceInfo.get_H())
            {
                return false;
            }
            if (element.GetAttribute(KAE.H(7515)) is AYA attribute3 &&
                attribute3.Value != deviceInfo.get_E())
            {
                return false;
            }
            if (element.GetAttribute(KAE.H(9058)) is RdmByteAttribute attribute4 &&
                attribute4.Value != deviceInfo.cp)
            {
                return false;
            }
            if (element.GetAttribute(KAE.H(9107)) is RdmByteAttribute attribute5 &&
                attribute5.Value != deviceInfo.cq)
            {
                return false;
            }
            if (element.GetAttribute(KAE.H(7336)) is AYA attribute6 &&
                attribute6.Value != deviceInfo.get_K())
            {
                return false;
            }
            if (element.GetAttribute(KAE.H(7582)) is RdmByteAttribute attribute7 &&
                attribute7.Value != deviceInfo.cr)
            {
                return false;
            }
            return true;
        }

        private void NotifyDiscoveryComplete()
        {
            // The element id is built from eq rather than from an argument, and if the lookup
            // finds nothing, the null result is passed on to S unchanged.
            RdmModelElementId elemId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
                RdmModelElementTarget.RootDevice)
            {
                PortId = (uint)PortDevice.PortId,
                ManufacturerId = eq.ManufacturerId,
                DeviceId = eq.DeviceId
            };

            S(RdmModelManager.RunTimeModel.GetTopologyElement(elemId), PortDevice,
                DiscoveryType.UpdateDiscovery,
                isRediscovered);
        }

        private void UpdateRootDeviceElements()
        {
            RdmModelElementId elemId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
                RdmModelElementTarget.RootDevice)
            {
                PortId = (uint)PortDevice.PortId,
                ManufacturerId = eq.ManufacturerId,
                DeviceId = eq.DeviceId
            };

            V(RdmModelManager.RunTimeModel.GetTopologyElement(elemId), PortDevice,
                DiscoveryType.UpdateDiscovery, isRediscovered);
        }

        private void UpdateSubDeviceElements(ushort subDeviceIndex)
        {
            RdmModelElementId elemId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
                RdmModelElementTarget.SubDevice)
            {
                PortId = (uint)PortDevice.PortId,
                ManufacturerId = eq.ManufacturerId,
                DeviceId = eq.DeviceId,
                SubDeviceIndex = subDeviceIndex
            };

            // Sub-device updates always pass false as the rediscovered flag, unlike the root
            // update, which passes isRediscovered.
            V(RdmModelManager.RunTimeModel.GetTopologyElement(elemId), PortDevice,
                DiscoveryType.UpdateDiscovery, false);
        }

        private void PopulateSubDeviceElements(ushort subDeviceIndex)
        {
            RdmModelElementId elemId = new RdmModelElementId(PortDevice.RdmControllerDevice.Guid,
                RdmModelElementTarget.SubDevice)
            {
                PortId = (uint)PortDevice.PortId,
                ManufacturerId = eq.ManufacturerId,
                DeviceId = eq.DeviceId,
                SubDeviceIndex = subDeviceIndex
            };

            S(RdmModelManager.RunTimeModel.GetTopologyElement(elemId), PortDevice,
                DiscoveryType.UpdateDiscovery, false);
        }

        private void RemoveSubDevice(ushort subDeviceIndex)
        {
            O(new RdmDeviceLostEventArgs(
                new RdmIdentifier(eq, subDeviceIndex), PortDevice));
        }
        /// <summary>
        /// Ignores every event type except DiscoveryCompleted. A sub-device completion only records
        /// its index. The root's completion removes completedSubDevices from expectedSubDevices and
        /// reports each remaining index above 0 as lost. Example: expected {1, 2, 3} with completed
        /// {1, 3} leaves {2}, so sub-device 2 of eq gets a lost event.
        /// </summary>
        private void OnProxyDiscoveryCompleted(object _, RdmDeviceDiscoveryEventArgs args)
        {
            if (args.EventType != RdmDeviceDiscoveryEventType.DiscoveryCompleted)
            {
                return;
            }
            RdmModelElementId rdmModelElementId = args.Element.RdmModelElementId;
            if (rdmModelElementId.IsSubDevice() && rdmModelElementId.SubDeviceIndex.HasValue)
            {
                completedSubDevices.Add(rdmModelElementId.SubDeviceIndex.Value);
                return;
            }

            if (rdmModelElementId.IsRootDevice() == false)
            {
                return;
            }

            expectedSubDevices.ExceptWith(completedSubDevices);
            foreach (ushort num in expectedSubDevices)
            {
                if (num > 0)
                {
                    RemoveSubDevice(num);
                }
            }
        }
        #endregion
    }
}
