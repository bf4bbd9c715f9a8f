/*
 * Holds two static registries of RDM callbacks, both keyed first by a two-byte manufacturer id,
 * and applies them to responses. Responder callbacks are found by parameter id and may carry a
 * filter that decides, per port, whether the main callback runs. Waypoint callbacks are found by a
 * short and long manufacturer id pair read from the device's DEV_STATUS element in the run-time
 * model. The static constructor registers the built-in entries, and
 * SetAdditionalControllerAttributes consults both registries for one request and its response.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic
{
	internal static class RdmCallbackDefs
	{
		/// <summary>
		/// Callbacks receive the response by ref so they can replace it with a rebuilt instance.
		/// </summary>
		public delegate void RdmCallback(RdmRequest request, ref RdmResponse response);

		public delegate bool RdmCallbackEx(RdmPort port, RdmRequest request, ref RdmResponse response);

		/// <summary>
		/// Key for waypoint callbacks; as a struct it compares by both field values, so a lookup
		/// matches only when the short and long ids are both equal.
		/// </summary>
		private struct ManufacturerIdEntry
		{
			public ushort ShortManufacturerId;

			public uint LongManufacturerId;
		}

		/// <summary>
		/// The outer key is the RDM manufacturer id; the inner map picks the callback by the
		/// device's byte-reversed short and long manufacturer ids.
		/// </summary>
		private static readonly Dictionary<ushort, Dictionary<ManufacturerIdEntry, RdmCallback>> WayPointRdmCallbacks = new Dictionary<ushort, Dictionary<ManufacturerIdEntry, RdmCallback>>();

		/// <summary>
		/// Each parameter id maps to the response callback (Item1) and an optional filter (Item2),
		/// where a null filter means the callback always runs.
		/// </summary>
		private static readonly Dictionary<ushort, Dictionary<RdmParameterId, Tuple<RdmCallback, RdmCallbackEx>>> ResponderRdmCallbacks = new Dictionary<ushort, Dictionary<RdmParameterId, Tuple<RdmCallback, RdmCallbackEx>>>();

		static RdmCallbackDefs()
		{
			SetWaypointCallback(0x174E, 0x6464, 513u, RdmCallbacks.DspCallback);
			// The three filters below let DspCallback run only when the response's DSP parameters
			// name this port's UniqueId as their destination.
			SetResponderCallback(0x174E, RdmParameterId.DiscMute, RdmCallbacks.DspCallback, delegate(RdmPort port, RdmRequest request, ref RdmResponse response)
			{
				if (response.MessageStruct is RdmDspParameters rdmDspParameters)
				{
					return port.UniqueId.Equals(rdmDspParameters.DestinationDeviceId);
				}
				return false;
			});
			SetResponderCallback(0x174E, RdmParameterId.DiscUnMute, RdmCallbacks.DspCallback, delegate(RdmPort port, RdmRequest request, ref RdmResponse response)
			{
				if (response.MessageStruct is RdmDspParameters rdmDspParameters2)
				{
					return port.UniqueId.Equals(rdmDspParameters2.DestinationDeviceId);
				}
				return false;
			});
			SetResponderCallback(0x174E, RdmParameterId.DeviceInfo, RdmCallbacks.DspCallback, delegate(RdmPort port, RdmRequest request, ref RdmResponse response)
			{
				if (response.MessageStruct is RdmDspParameters rdmDspParameters3)
				{
					return port.UniqueId.Equals(rdmDspParameters3.DestinationDeviceId);
				}
				return false;
			});
		}

		/// <summary>
		/// Creates the inner map on first use. Both ids are byte-reversed before storing, matching
		/// the reversal applied to the DEV_STATUS values at lookup time; registering the same id
		/// pair twice throws ArgumentException from Dictionary.Add.
		/// </summary>
		public static void SetWaypointCallback(ushort rdmManufacturerId, ushort shortManufacturerId, uint longManufacturerId, RdmCallback callback)
		{
			if (!WayPointRdmCallbacks.ContainsKey(rdmManufacturerId))
			{
				WayPointRdmCallbacks.Add(rdmManufacturerId, new Dictionary<ManufacturerIdEntry, RdmCallback>());
			}
			WayPointRdmCallbacks[rdmManufacturerId].Add(new ManufacturerIdEntry
			{
				ShortManufacturerId = shortManufacturerId.ReverseBytes(),
				LongManufacturerId = longManufacturerId.ReverseBytes()
			}, callback);
		}

		/// <summary>
		/// Registering the same parameter id twice for one manufacturer throws ArgumentException
		/// from Dictionary.Add.
		/// </summary>
		public static void SetResponderCallback(ushort rdmManufacturerId, RdmParameterId parameterId, RdmCallback reqRspCallback, RdmCallbackEx deviceSpecificCallback = null)
		{
			if (!ResponderRdmCallbacks.ContainsKey(rdmManufacturerId))
			{
				ResponderRdmCallbacks.Add(rdmManufacturerId, new Dictionary<RdmParameterId, Tuple<RdmCallback, RdmCallbackEx>>());
			}
			ResponderRdmCallbacks[rdmManufacturerId].Add(parameterId, new Tuple<RdmCallback, RdmCallbackEx>(reqRspCallback, deviceSpecificCallback));
		}

		/// <summary>
		/// Returns true when at least one callback ran; a responder callback and a waypoint
		/// callback can both run for the same request, the responder callback first.
		/// </summary>
		public static bool SetAdditionalControllerAttributes(RdmPort port, RdmRequest request, ref RdmResponse response)
		{
			// Combines the first two destination manufacturer bytes big-endian, e.g. 0x12 and 0x34
			// give 0x1234.
			ushort manufacturerId = (ushort)((request.RequestStruct.DestinationDeviceId.ManufacturerID[0] << 8) | request.RequestStruct.DestinationDeviceId.ManufacturerID[1]);
			// A value of 0xFFFF skips all callbacks and reports no change.
			if (manufacturerId == ushort.MaxValue)
			{
				return false;
			}
			bool valueChanged = false;
			// deviceId is used only to address the device in the run-time model below.
			uint deviceId = RdmMessageHelper.BitTrans(request.RequestStruct.DestinationDeviceId.DeviceID, 0);
			if (ResponderRdmCallbacks.TryGetValue(manufacturerId, out Dictionary<RdmParameterId, Tuple<RdmCallback, RdmCallbackEx>> deviceCallback) && deviceCallback.TryGetValue(request.RequestStruct.ParameterId, out Tuple<RdmCallback, RdmCallbackEx> callback))
			{
				// The filter runs before the main callback and can veto it.
				if (callback.Item2 == null || callback.Item2(port, request, ref response))
				{
					callback.Item1(request, ref response);
					valueChanged = true;
				}
			}
			if (WayPointRdmCallbacks.TryGetValue(manufacturerId, out Dictionary<ManufacturerIdEntry, RdmCallback> company))
			{
				// Identifies the root device behind this port so its DEV_STATUS element can be
				// read.
				RdmModelElementId modelElementId = new RdmModelElementId
				{
					ControllerGuid = port.RdmControllerDevice.Guid,
					PortId = (uint)port.PortId,
					DeviceId = deviceId,
					ManufacturerId = manufacturerId,
					TargetModelElement = RdmModelElementTarget.RootDevice
				};
				RdmElement deviceStatusElement = port.RdmControllerDevice.RdmManager.RdmModelManager.RunTimeModel.GetTopologyElement(modelElementId)?.GetElement("DEV_STATUS");
				RdmAttribute<ushort> deviceStatusShortManufacturerId = deviceStatusElement?.GetAttribute("SHORT_MANUFACTURER_ID") as RdmAttribute<ushort>;
				RdmAttribute<uint> deviceStatusLongmanufacturerId = deviceStatusElement?.GetAttribute("LONG_MANUFACTURER_ID") as RdmAttribute<uint>;
				// If the device is not in the model, or either attribute is missing or has another
				// type, no waypoint callback runs.
				if (deviceStatusShortManufacturerId != null && deviceStatusLongmanufacturerId != null)
				{
					ManufacturerIdEntry manufacturerIdEntry = new ManufacturerIdEntry
					{
						ShortManufacturerId = deviceStatusShortManufacturerId.Value.ReverseBytes(),
						LongManufacturerId = deviceStatusLongmanufacturerId.Value.ReverseBytes()
					};
					if (company.TryGetValue(manufacturerIdEntry, out RdmCallback callback2))
					{
						callback2(request, ref response);
						valueChanged = true;
					}
				}
			}
			return valueChanged;
		}
	}
}
