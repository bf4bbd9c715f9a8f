/*
 * Runs repeat discovery on one RDM port on top of the base discovery handler. Every root ID seen
 * before is pushed as a single-ID branch, and an empty single-ID branch for a device known here
 * and in the runtime model raises a device-lost event. A rediscovered root has its DeviceInfo
 * requested, then that of each sub-device the model lists, one reply at a time. When the root's
 * discovery completes, expected sub-devices that never reported completion are raised as lost.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Model;
using System.Linq;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic.PamHandlers;

internal sealed class RediscoveryHandler : DiscoveryHandler
{
	/// <summary>
	/// Root IDs found on this port: added on find or rediscovery, removed only by RemoveDevice, and
	/// kept across discovery passes.
	/// </summary>
	private readonly HashSet<RdmUniqueId> knownDevices = new HashSet<RdmUniqueId>();

	/// <summary>
	/// Sub-device indices still to query for the current device, in the order the model lists them;
	/// filled by StartRediscovery and drained by ContinueWithNextSubDevice.
	/// </summary>
	private readonly Queue<ushort> pendingSubDevices = new Queue<ushort>();

	/// <summary>
	/// True when the device is in the runtime model but was not in knownDevices at rediscovery
	/// start; sent with the root started and completed events and reset when the device is found.
	/// </summary>
	private bool deviceReappeared;

	private bool rediscoveryRunning;

	/// <summary>
	/// Copy of the queued sub-devices at rediscovery start; after root completion it holds only
	/// those never reported complete.
	/// </summary>
	private readonly HashSet<ushort> expectedSubDevices = new HashSet<ushort>();

	private readonly HashSet<ushort> discoveredSubDevices = new HashSet<ushort>();

	private bool disposed;

	public RediscoveryHandler(RdmDeviceManager deviceManager)
		: base(deviceManager)
	{
		DeviceDiscovery += new EventHandler<RdmDeviceDiscoveryEventArgs>(OnDeviceDiscovery);
	}

	public override void Dispose()
	{
		// Ensures the base dispose and the unsubscribe run once, even if Dispose is called again.
		if (disposed)
		{
			return;
		}
		disposed = true;
		base.Dispose();
		DeviceDiscovery -= new EventHandler<RdmDeviceDiscoveryEventArgs>(OnDeviceDiscovery);
	}

	public override void InitializeDiscovery()
	{
		base.InitializeDiscovery();
		DiscoveryBranch item;
		// Each known device is pushed as a branch whose two halves are the same single-ID range.
		foreach (RdmUniqueId item2 in knownDevices)
		{
			UniqueIdRange item3 = new UniqueIdRange(item2, item2);
			branchStack.Push(new DiscoveryBranch(item3, item3));
		}
		item = branchStack.Peek();
		// If the top branch is such a single-ID pair, it is popped and its range becomes current,
		// so the last known device pushed is current first.
		if (item.Left.Equals(item.Right))
		{
			currentRange = branchStack.Pop().Right;
		}
	}

	protected override void OnResponse(RdmResponse response, RdmPacket packet, RdmRequest request)
	{
		if (packet.ParameterId == RdmParameterId.DeviceInfo && expectedSubDevices.Count > 0)
		{
			// RDM carries the sub-device field big-endian, so it is swapped on little-endian hosts
			// to get the index.
			ushort subDevice = (RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(packet.SubDevice) : packet.SubDevice);
			// Index 0 is the root's reply and starts the first queued sub-device; an expected
			// non-zero index is completed before the next is requested. Example with queue 1, 2
			// and a model count above 0: root reply requests 1, reply 1 requests 2, reply 2 finds
			// the queue empty and completes the root.
			if (subDevice == 0 || expectedSubDevices.Contains(subDevice))
			{
				if (subDevice != 0)
				{
					RaiseSubDeviceDiscoveryCompleted(subDevice);
				}
				ContinueWithNextSubDevice();
			}
		}
		// The base handling runs for every response, after the sub-device stepping.
		base.OnResponse(response, packet, request);
	}

	protected override void OnDeviceFound(RdmUniqueId uniqueId)
	{
		// A device found by normal search has not reappeared; it is remembered for later passes
		// and its model element, if any, marked alive.
		deviceReappeared = false;
		knownDevices.Add(uniqueId);
		RdmModelManager.RunTimeModel.GetTopologyElement(uniqueId.ToModelElementId(base.PortDevice))?.MarkAlive();
		base.OnDeviceFound(uniqueId);
	}

	protected override void OnBranchEmpty(UniqueIdRange range)
	{
		// Only an empty single-ID branch for a device known both here and in the model counts as
		// lost; wider empty ranges raise nothing.
		if (range.IsSingleId && knownDevices.Contains(range.Lower) && IsKnownInModel(range.Lower))
		{
			RaiseDeviceLost(new RdmDeviceLostEventArgs(new RdmIdentifier(range.Lower), base.PortDevice));
		}
	}

	protected override void StartDiscovery()
	{
		InitializeDiscovery();
		base.StartDiscovery();
	}

	internal void RemoveDevice(RdmIdentifier identifier)
	{
		// Sub-device identifiers are ignored; only a root is removed.
		if (!identifier.IsRootDevice)
		{
			return;
		}
		knownDevices.Remove(identifier.RdmUniqueId);
		RdmTopologyElement rdmTopologyElement = RdmModelManager.RunTimeModel.GetTopologyElement(identifier.ToRootDeviceModelElementId(base.PortDevice.RdmControllerDevice.Guid, base.PortDevice.PortId));
		if (rdmTopologyElement == null)
		{
			return;
		}
		// Identifiers are gathered first, so each lost event is raised after the children
		// enumeration ends; only sub-device children are reported, not the root itself.
		List<RdmIdentifier> list = new List<RdmIdentifier>();
		foreach (RdmModelElementId key in rdmTopologyElement.ReadOnlyChildrenCollection.Keys)
		{
			if (key.TargetModelElement == RdmModelElementTarget.SubDevice)
			{
				RdmIdentifier item = new RdmIdentifier(identifier.RdmUniqueId, key.SubDeviceIndex);
				list.Add(item);
			}
		}
		foreach (RdmIdentifier item2 in list)
		{
			RaiseDeviceLost(new RdmDeviceLostEventArgs(item2, base.PortDevice));
		}
	}

	private void ContinueWithNextSubDevice()
	{
		// A missing model element or count attribute leaves the sub-device count at 0.
		RdmElement element = RdmModelManager.RunTimeModel.GetTopologyElement(currentDeviceId.ToModelElementId(base.PortDevice))?.GetElement(ProtectedStrings.Get(4292));
		int subDeviceCount = 0;
		if (element?.GetAttribute(ProtectedStrings.Get(4313)) is RdmIntegerAttribute attribute)
		{
			subDeviceCount = attribute.Value;
		}
		// The next sub-device is requested only while both the queue and the model count are
		// non-zero; otherwise the root completes and the pass ends.
		if (pendingSubDevices.Count > 0 && subDeviceCount > 0)
		{
			ushort subDeviceId = pendingSubDevices.Dequeue();
			RaiseSubDeviceDiscoveryStarted(subDeviceId);
			DeviceInfoRequester.Request(currentDeviceId, base.PortDevice, subDeviceId);
		}
		else
		{
			RaiseRootDiscoveryCompleted();
			CompleteDiscovery();
		}
	}

	private void StartRediscovery(RdmUniqueId uniqueId)
	{
		// True only when the model still has the device but this handler no longer listed it, as
		// after RemoveDevice.
		deviceReappeared = IsKnownInModel(uniqueId) && !knownDevices.Contains(uniqueId);
		knownDevices.Add(uniqueId);
		RaiseRootDiscoveryStarted();
		RaiseRootDeviceRediscovered(new RdmRootDeviceRediscoveredEventArgs(base.PortDevice.RdmControllerDevice.Guid, base.PortDevice.PortId, new RdmIdentifier(uniqueId)));
		RdmTopologyElement rootElement = RdmModelManager.RunTimeModel.GetTopologyElement(uniqueId.ToModelElementId(base.PortDevice));
		// The queue is rebuilt from the model's sub-device children that carry an index.
		pendingSubDevices.Clear();
		if (rootElement != null)
		{
			foreach (RdmTopologyElement child in rootElement.ReadOnlyChildrenCollection.Values)
			{
				var childId = child.Id;
				if (childId.TargetModelElement == RdmModelElementTarget.SubDevice && childId.SubDeviceIndex.HasValue)
				{
					pendingSubDevices.Enqueue(childId.SubDeviceIndex.Value);
				}
			}
		}
		discoveredSubDevices.Clear();
		expectedSubDevices.Clear();
		expectedSubDevices.UnionWith(pendingSubDevices);
		// Sub-device 0 asks for the root's DeviceInfo; its reply drives the sequence in
		// OnResponse.
		DeviceInfoRequester.Request(currentDeviceId, base.PortDevice, 0);
	}

	private static void IgnoreSubDevice(RdmUniqueId uniqueId, ushort subDevice)
	{
	}

	private bool IsKnownInModel(RdmUniqueId uniqueId)
	{
		return RdmModelManager.RunTimeModel.GetTopologyElement(uniqueId.ToModelElementId(base.PortDevice)) != null;
	}

	/// <summary>
	/// Index 0 means the root; any other index retargets the root's model id to that sub-device.
	/// </summary>
	private bool IsKnownInModel(RdmUniqueId uniqueId, ushort subDevice)
	{
		if (subDevice == 0)
		{
			return IsKnownInModel(uniqueId);
		}
		RdmModelElementId rdmModelElementId = uniqueId.ToModelElementId(base.PortDevice);
		rdmModelElementId.TargetModelElement = RdmModelElementTarget.SubDevice;
		rdmModelElementId.SubDeviceIndex = subDevice;
		return RdmModelManager.RunTimeModel.GetTopologyElement(rdmModelElementId) != null;
	}

	/// <summary>
	/// Each attribute is compared only when present with the expected type; an absent one never
	/// counts as a mismatch, so an element with the right identifier and none of these attributes
	/// matches any DeviceInfo.
	/// </summary>
	private static bool MatchesDeviceInfo(RdmElement element, RdmDeviceInfo deviceInfo)
	{
		if (element.Identifier != ProtectedStrings.Get(4292))
		{
			return false;
		}
		if (element.GetAttribute(ProtectedStrings.Get(5973)) is RdmIntegerAttribute dFM && dFM.Value != deviceInfo.DeviceModelId)
		{
			return false;
		}
		if (element.GetAttribute(ProtectedStrings.Get(6000)) is RdmShortAttribute fFM && fFM.Value != deviceInfo.DeviceModelId)
		{
			return false;
		}
		if (element.GetAttribute(ProtectedStrings.Get(4492)) is RdmIntegerAttribute dFM2 && dFM2.Value != deviceInfo.ProductCategory)
		{
			return false;
		}
		if (element.GetAttribute(ProtectedStrings.Get(6035)) is RdmValueAttribute rDM && rDM.Value != deviceInfo.SoftwareVersionId)
		{
			return false;
		}
		if (element.GetAttribute(ProtectedStrings.Get(6084)) is RdmValueAttribute rDM2 && rDM2.Value != deviceInfo.DmxFootprint)
		{
			return false;
		}
		if (element.GetAttribute(ProtectedStrings.Get(4313)) is RdmIntegerAttribute dFM3 && dFM3.Value != deviceInfo.SubDeviceCount)
		{
			return false;
		}
		if (element.GetAttribute(ProtectedStrings.Get(4559)) is RdmValueAttribute rDM3 && rDM3.Value != deviceInfo.SensorCount)
		{
			return false;
		}
		return true;
	}

	private void RaiseRootDiscoveryCompleted()
	{
		RdmModelElementId rdmModelElementId = new RdmModelElementId(base.PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.RootDevice)
		{
			PortId = base.PortDevice.PortId,
			ManufacturerId = currentDeviceId.ManufacturerId,
			DeviceId = currentDeviceId.DeviceId
		};
		RaiseDiscoveryCompleted(RdmModelManager.RunTimeModel.GetTopologyElement(rdmModelElementId), base.PortDevice, DiscoveryType.UpdateDiscovery, deviceReappeared);
	}

	private void RaiseRootDiscoveryStarted()
	{
		RdmModelElementId rdmModelElementId = new RdmModelElementId(base.PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.RootDevice)
		{
			PortId = base.PortDevice.PortId,
			ManufacturerId = currentDeviceId.ManufacturerId,
			DeviceId = currentDeviceId.DeviceId
		};
		RaiseDiscoveryStarted(RdmModelManager.RunTimeModel.GetTopologyElement(rdmModelElementId), base.PortDevice, DiscoveryType.UpdateDiscovery, deviceReappeared);
	}

	private void RaiseSubDeviceDiscoveryStarted(ushort subDevice)
	{
		RdmModelElementId rdmModelElementId = new RdmModelElementId(base.PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
		{
			PortId = base.PortDevice.PortId,
			ManufacturerId = currentDeviceId.ManufacturerId,
			DeviceId = currentDeviceId.DeviceId,
			SubDeviceIndex = subDevice
		};
		// Sub-device events always pass false for the reappeared flag.
		RaiseDiscoveryStarted(RdmModelManager.RunTimeModel.GetTopologyElement(rdmModelElementId), base.PortDevice, DiscoveryType.UpdateDiscovery, false);
	}

	private void RaiseSubDeviceDiscoveryCompleted(ushort subDevice)
	{
		RdmModelElementId rdmModelElementId = new RdmModelElementId(base.PortDevice.RdmControllerDevice.Guid, RdmModelElementTarget.SubDevice)
		{
			PortId = base.PortDevice.PortId,
			ManufacturerId = currentDeviceId.ManufacturerId,
			DeviceId = currentDeviceId.DeviceId,
			SubDeviceIndex = subDevice
		};
		RaiseDiscoveryCompleted(RdmModelManager.RunTimeModel.GetTopologyElement(rdmModelElementId), base.PortDevice, DiscoveryType.UpdateDiscovery, false);
	}

	private void RaiseSubDeviceLost(ushort subDevice)
	{
		RaiseDeviceLost(new RdmDeviceLostEventArgs(new RdmIdentifier(currentDeviceId, subDevice), base.PortDevice));
	}

	private void OnDeviceDiscovery(object sender, RdmDeviceDiscoveryEventArgs e)
	{
		// Only completion events matter; started and other events are ignored.
		if (e.EventType != RdmDeviceDiscoveryEventType.DiscoveryCompleted)
		{
			return;
		}
		RdmModelElementId id = e.Element.Id;
		if (id.IsSubDevice() && id.SubDeviceIndex.HasValue)
		{
			discoveredSubDevices.Add(id.SubDeviceIndex.Value);
		}
		else
		{
			if (!id.IsRootDevice())
			{
				return;
			}
			// Removes completed indices in place, leaving only the missing. Example: expected 1,
			// 2, 3 and discovered 1, 3 leave 2, which is reported lost; index 0 is never reported.
			expectedSubDevices.ExceptWith(discoveredSubDevices);
			foreach (ushort item in expectedSubDevices)
			{
				if (item > 0)
				{
					RaiseSubDeviceLost(item);
				}
			}
		}
	}
}
