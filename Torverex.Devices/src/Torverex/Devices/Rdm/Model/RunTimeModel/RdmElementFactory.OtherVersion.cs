/*
 * Builds or updates RdmElement entries on an RdmTopologyElement and hangs typed attributes on
 * them. Every method first asks the topology for an element with the given identifier and creates
 * a new RdmElement only if none is found, then adds its attributes and finally passes the element
 * to topology.AddElement. The public sensor overloads choose an RdmDataType from the C# type of
 * the value and delegate to the private CreateSensorElement before adding the value attribute. The
 * lastChange argument only reaches a newly created element; every attribute is stamped with
 * DateTime.Now. A null topology makes the methods return null or do nothing.
 */
using System;
using System.Collections.Generic;
using A;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
	internal sealed class RdmElementFactory
	{
		/// <summary>
		/// Carries no state; every member is static, so callers need no instance.
		/// </summary>
		public RdmElementFactory()
		{
		}

		/// <summary>
		/// ushort overload: the shared sensor setup is run with RdmDataType.UInt16, then an AUY
		/// named by identifier and holding value and relatedAttributes is added; the uint and byte
		/// overloads below follow the same two steps with UInt32 and UInt8.
		/// </summary>
		public static RdmElement CreateSensorElement(RdmTopologyElement topology, RdmAccessibilityClass accessibility, ushort value, DateTime lastChange, string identifier, RdmParameterPriority priority, IComparable minimum, IComparable maximum, RdmSensorPrefix prefix, RdmSensorUnit unit, bool hiddenElement = false, IEnumerable<AUY> relatedAttributes = null)
		{
			var res = CreateSensorElement(topology, RdmDataType.UInt16, accessibility, lastChange, identifier, priority, minimum, maximum, prefix, unit);
			// res is null only when topology is null, and the null-conditional call then skips
			// evaluating its argument, so topology.RdmRunTimeModel is never read on a null
			// topology.
			res?.AddAttribute(new AUY(identifier, topology.RdmRunTimeModel, res, value, DateTime.Now, hiddenElement, relatedAttributes));
			return res;
		}

		/// <summary>
		/// uint overload: data type UInt32, value attribute IUY.
		/// </summary>
		public static RdmElement CreateSensorElement(RdmTopologyElement topology, RdmAccessibilityClass accessibility, uint value, DateTime lastChange, string identifier, RdmParameterPriority priority, IComparable minimum, IComparable maximum, RdmSensorPrefix prefix, RdmSensorUnit unit, bool hiddenElement = false, IEnumerable<IUY> relatedAttributes = null)
		{
			var res = CreateSensorElement(topology, RdmDataType.UInt32, accessibility, lastChange, identifier, priority, minimum, maximum, prefix, unit);
			res?.AddAttribute(new IUY(identifier, topology.RdmRunTimeModel, res, value, DateTime.Now, hiddenElement, relatedAttributes));
			return res;
		}

		/// <summary>
		/// byte overload: data type UInt8, value attribute JUY.
		/// </summary>
		public static RdmElement CreateSensorElement(RdmTopologyElement topology, RdmAccessibilityClass accessibility, byte value, DateTime lastChange, string identifier, RdmParameterPriority priority, IComparable minimum, IComparable maximum, RdmSensorPrefix prefix, RdmSensorUnit unit, bool hiddenElement = false, IEnumerable<JUY> relatedAttributes = null)
		{
			var res = CreateSensorElement(topology, RdmDataType.UInt8, accessibility, lastChange, identifier, priority, minimum, maximum, prefix, unit);
			res?.AddAttribute(new JUY(identifier, topology.RdmRunTimeModel, res, value, DateTime.Now, hiddenElement, relatedAttributes));
			return res;
		}

		/// <summary>
		/// Delegates to the full overload with null for additionalAttributes.
		/// </summary>
		public static RdmElement CreateElement(RdmTopologyElement topology, RdmAccessibilityClass accessibility, DateTime lastChange, string identifier, RdmParameterPriority priority, IComparable minimum, IComparable maximum, int extraValue = -1)
		{
			return CreateElement(topology, accessibility, null, lastChange, identifier, priority, minimum, maximum, extraValue);
		}

		/// <summary>
		/// Unlike the sensor path, no data type, unit or prefix attributes are added here, and the
		/// minimum and maximum attributes get no trailing flag.
		/// </summary>
		public static RdmElement CreateElement(RdmTopologyElement topology, RdmAccessibilityClass accessibility, List<RdmAttributeBase> additionalAttributes, DateTime lastChange, string identifier, RdmParameterPriority priority, IComparable minimum, IComparable maximum, int extraValue = -1)
		{
			// Returns null rather than throwing, so callers must check the result.
			if (topology == null)
			{
				return null;
			}

			// An element already present under identifier is reused, so repeated calls add
			// attributes to the same element instead of creating a second one.
			var elmnt = topology.GetElement(identifier) ?? new RdmElement(lastChange, identifier, priority, topology.RdmRunTimeModel, topology);
			elmnt.AddAttribute(new RdmAccessibilityClassAttribute(LFD.K(9083), topology.RdmRunTimeModel, elmnt, accessibility, DateTime.Now));
			elmnt.AddAttribute(new RdmComparableAttribute(LFD.K(9108), topology.RdmRunTimeModel, elmnt, minimum, DateTime.Now));
			elmnt.AddAttribute(new RdmComparableAttribute(LFD.K(9115), topology.RdmRunTimeModel, elmnt, maximum, DateTime.Now));
			// The default -1 and any value outside 1..255 skip this attribute, which also keeps
			// Convert.ToByte in range; for example 12 adds a JUY holding 12, while 0 or 300 add
			// nothing.
			if (extraValue > 0 && extraValue <= 255)
			{
				elmnt.AddAttribute(new JUY(LFD.K(9122), topology.RdmRunTimeModel, elmnt, Convert.ToByte(extraValue), DateTime.Now));
			}

			// The caller's extra attributes go on after the standard accessibility and range
			// attributes.
			elmnt.AddAttribute(additionalAttributes);
			topology.AddElement(elmnt);
			return elmnt;
		}

		/// <summary>
		/// Adds a text element: its data type attribute is fixed to Ascii, and the value attribute
		/// takes the element's own identifier as its name.
		/// </summary>
		public static void AddStringElement(RdmTopologyElement topology, RdmAccessibilityClass accessibility, string value, DateTime lastChange, string identifier, RdmParameterPriority priority)
		{
			if (topology == null)
			{
				return;
			}

			var elmnt = topology.GetElement(identifier) ?? new RdmElement(lastChange, identifier, priority, topology.RdmRunTimeModel, topology);
			elmnt.AddAttribute(new RUY(LFD.K(9157), topology.RdmRunTimeModel, elmnt, RdmDataType.Ascii, DateTime.Now));
			elmnt.AddAttribute(new RdmAccessibilityClassAttribute(LFD.K(9083), topology.RdmRunTimeModel, elmnt, accessibility, DateTime.Now));
			elmnt.AddAttribute(new RdmStringAttribute(identifier, topology.RdmRunTimeModel, elmnt, value, DateTime.Now));
			topology.AddElement(elmnt);
		}

		/// <summary>
		/// Like AddStringElement, but with no data type attribute and a ZUY built from value as the
		/// value attribute.
		/// </summary>
		public static void AddBoolElement(RdmTopologyElement topology, RdmAccessibilityClass accessibility, bool value, DateTime lastChange, string identifier, RdmParameterPriority priority)
		{
			if (topology == null)
			{
				return;
			}

			var elmnt = topology.GetElement(identifier) ?? new RdmElement(lastChange, identifier, priority, topology.RdmRunTimeModel, topology);
			elmnt.AddAttribute(new RdmAccessibilityClassAttribute(LFD.K(9083), topology.RdmRunTimeModel, elmnt, accessibility, DateTime.Now));
			elmnt.AddAttribute(new ZUY(identifier, topology.RdmRunTimeModel, elmnt, value, DateTime.Now));
			topology.AddElement(elmnt);
		}

		/// <summary>
		/// The accessibility is always Set here, whatever the caller wants, and the element's only
		/// other attribute is an RdmSetEventAttribute.
		/// </summary>
		public static void AddSetEventElement(RdmTopologyElement topology, DateTime lastChange, string identifier, RdmParameterPriority priority)
		{
			if (topology == null)
			{
				return;
			}

			var e = topology.GetElement(identifier) ?? new RdmElement(lastChange, identifier, priority, topology.RdmRunTimeModel, topology);
			e.AddAttribute(new RdmAccessibilityClassAttribute(LFD.K(9083), topology.RdmRunTimeModel, e, RdmAccessibilityClass.Set, DateTime.Now));
			e.AddAttribute(new RdmSetEventAttribute(identifier, topology.RdmRunTimeModel, e, DateTime.Now));
			topology.AddElement(e);
		}

		/// <summary>
		/// The identifier is not passed in but looked up from the RecordSensors parameter id, so
		/// each topology ends up with one such element.
		/// </summary>
		public static void AddRecordSensorsElement(RdmTopologyElement topology, DateTime lastChange, RdmParameterPriority priority)
		{
			if (topology == null)
			{
				return;
			}

			var id = RdmStaticDefs.GetIdentifierByPid(RdmParameterId.RecordSensors);
			var elmnt = topology.GetElement(id) ?? new RdmElement(lastChange, id, priority, topology.RdmRunTimeModel, topology);
			elmnt.AddAttribute(new RdmAccessibilityClassAttribute(LFD.K(9083), topology.RdmRunTimeModel, elmnt, RdmAccessibilityClass.Set, DateTime.Now));
			elmnt.AddAttribute(new RdmRecordSensorEventAttribute(id, topology.RdmRunTimeModel, elmnt, DateTime.Now));
			topology.AddElement(elmnt);
		}

		/// <summary>
		/// Same pattern as AddRecordSensorsElement, keyed by the CapturePreset parameter id.
		/// </summary>
		public static void AddCapturePresetElement(RdmTopologyElement topology, DateTime lastChange, RdmParameterPriority priority)
		{
			if (topology == null)
			{
				return;
			}

			var id = RdmStaticDefs.GetIdentifierByPid(RdmParameterId.CapturePreset);
			var elmnt = topology.GetElement(id) ?? new RdmElement(lastChange, id, priority, topology.RdmRunTimeModel, topology);
			elmnt.AddAttribute(new RdmAccessibilityClassAttribute(LFD.K(9083), topology.RdmRunTimeModel, elmnt, RdmAccessibilityClass.Set, DateTime.Now));
			elmnt.AddAttribute(new RdmCapturePresetEventAttribute(id, topology.RdmRunTimeModel, elmnt, DateTime.Now));
			topology.AddElement(elmnt);
		}

		/// <summary>
		/// Same pattern again, keyed by the ResetDevice parameter id.
		/// </summary>
		public static void AddResetDeviceElement(RdmTopologyElement topology, DateTime lastChange, RdmParameterPriority priority)
		{
			if (topology == null)
			{
				return;
			}

			var id = RdmStaticDefs.GetIdentifierByPid(RdmParameterId.ResetDevice);
			var elmnt = topology.GetElement(id) ?? new RdmElement(lastChange, id, priority, topology.RdmRunTimeModel, topology);
			elmnt.AddAttribute(new RdmAccessibilityClassAttribute(LFD.K(9083), topology.RdmRunTimeModel, elmnt, RdmAccessibilityClass.Set, DateTime.Now));
			elmnt.AddAttribute(new RdmResetDeviceEventAttribute(id, topology.RdmRunTimeModel, elmnt, DateTime.Now));
			topology.AddElement(elmnt);
		}

		/// <summary>
		/// Shared sensor setup used by the three public overloads; it adds data type,
		/// accessibility, minimum, maximum, unit and prefix attributes but not the value attribute,
		/// which the caller adds after it returns.
		/// </summary>
		private static RdmElement CreateSensorElement(RdmTopologyElement topology, RdmDataType dataType, RdmAccessibilityClass accessibility, DateTime lastChange, string identifier, RdmParameterPriority priority, IComparable minimum, IComparable maximum, RdmSensorPrefix prefix, RdmSensorUnit unit)
		{
			if (topology == null)
			{
				return null;
			}

			var elmnt = topology.GetElement(identifier) ?? new RdmElement(lastChange, identifier, priority, topology.RdmRunTimeModel, topology);
			// Uses the same LFD.K(9157) key as AddStringElement, here with the caller's chosen
			// data type.
			elmnt.AddAttribute(new RUY(LFD.K(9157), topology.RdmRunTimeModel, elmnt, dataType, DateTime.Now));
			elmnt.AddAttribute(new RdmAccessibilityClassAttribute(LFD.K(9083), topology.RdmRunTimeModel, elmnt, accessibility, DateTime.Now));
			// Minimum, maximum, unit and prefix all pass a trailing true that CreateElement's
			// attributes do not.
			elmnt.AddAttribute(new RdmComparableAttribute(LFD.K(9108), topology.RdmRunTimeModel, elmnt, minimum, DateTime.Now, true));
			elmnt.AddAttribute(new RdmComparableAttribute(LFD.K(9115), topology.RdmRunTimeModel, elmnt, maximum, DateTime.Now, true));
			elmnt.AddAttribute(new HUY(LFD.K(9174), topology.RdmRunTimeModel, elmnt, unit, DateTime.Now, true));
			elmnt.AddAttribute(new EUY(LFD.K(9183), topology.RdmRunTimeModel, elmnt, prefix, DateTime.Now, true));
			topology.AddElement(elmnt);
			return elmnt;
		}
	}
}
