/*
 * Creates or updates elements of an RDM run-time model under a given topology element. Each public
 * method looks up an element by identifier on the topology element, or builds a new one from the
 * passed timestamp, priority, model and parent. It then attaches a fixed set of attributes, each
 * stamped with DateTime.Now, and registers the element through AddElement. The numeric overloads
 * go through CreateNumericElement, which adds data type, accessibility, bounds, unit and prefix,
 * and then add a value attribute whose class matches the value's width (U8, U16 or U32). A null
 * topology element makes every method do nothing, and those that return an element return null.
 */
using System;
using System.Collections.Generic;

namespace A
{
	/// <summary>
	/// Holds no state of its own; all state lives on the topology element and the run-time model
	/// passed in.
	/// </summary>
	internal sealed class RdmElementBuilder
	{
		/// <summary>
		/// Adds or updates a U16 numeric element and attaches the ushort value as an AYA attribute
		/// with the optional flag and related attributes. Returns the element, or null when
		/// topologyElement is null.
		/// </summary>
		public static Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement AddNumericElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass accessibility, ushort value, DateTime timestamp, string identifier, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority, IComparable minimum, IComparable maximum, Torverex.Devices.Rdm.Enum.RdmSensorPrefix sensorPrefix, Torverex.Devices.Rdm.Enum.RdmSensorUnit sensorUnit, bool attributeFlag = false, IEnumerable<AYA> relatedAttributes = null)
		{
			// The data type is fixed to U16 here to match the ushort value. The U32 and U8
			// overloads differ only in this type and in the class of the value attribute.
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = RdmElementBuilder.CreateNumericElement(topologyElement, Torverex.Devices.Rdm.Enum.RdmDataType.U16, accessibility, timestamp, identifier, priority, minimum, maximum, sensorPrefix, sensorUnit);
			// The null-conditional call skips the whole AddAttribute call when
			// CreateNumericElement returned null, including the evaluation of
			// topologyElement.RdmRunTimeModel in its arguments. As a result, a null topology
			// element yields null instead of an exception.
			rdmElement?.AddAttribute(new AYA(identifier, topologyElement.RdmRunTimeModel, rdmElement, value, DateTime.Now, attributeFlag, relatedAttributes));
			return rdmElement;
		}

		/// <summary>
		/// Same flow as the ushort overload, with data type U32 and the value stored in an EYA
		/// attribute.
		/// </summary>
		public static Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement AddNumericElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass accessibility, uint value, DateTime timestamp, string identifier, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority, IComparable minimum, IComparable maximum, Torverex.Devices.Rdm.Enum.RdmSensorPrefix sensorPrefix, Torverex.Devices.Rdm.Enum.RdmSensorUnit sensorUnit, bool attributeFlag = false, IEnumerable<EYA> relatedAttributes = null)
		{
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = RdmElementBuilder.CreateNumericElement(topologyElement, Torverex.Devices.Rdm.Enum.RdmDataType.U32, accessibility, timestamp, identifier, priority, minimum, maximum, sensorPrefix, sensorUnit);
			rdmElement?.AddAttribute(new EYA(identifier, topologyElement.RdmRunTimeModel, rdmElement, value, DateTime.Now, attributeFlag, relatedAttributes));
			return rdmElement;
		}

		/// <summary>
		/// Same flow as the ushort overload, with data type U8 and the byte value stored in a TFA
		/// attribute.
		/// </summary>
		public static Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement AddNumericElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass accessibility, byte value, DateTime timestamp, string identifier, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority, IComparable minimum, IComparable maximum, Torverex.Devices.Rdm.Enum.RdmSensorPrefix sensorPrefix, Torverex.Devices.Rdm.Enum.RdmSensorUnit sensorUnit, bool attributeFlag = false, IEnumerable<TFA> relatedAttributes = null)
		{
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = RdmElementBuilder.CreateNumericElement(topologyElement, Torverex.Devices.Rdm.Enum.RdmDataType.U8, accessibility, timestamp, identifier, priority, minimum, maximum, sensorPrefix, sensorUnit);
			rdmElement?.AddAttribute(new TFA(identifier, topologyElement.RdmRunTimeModel, rdmElement, value, DateTime.Now, attributeFlag, relatedAttributes));
			return rdmElement;
		}

		public static Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement AddRangeElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass accessibility, DateTime timestamp, string identifier, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority, IComparable minimum, IComparable maximum)
		{
			// Forwards null as the extra attribute list, so the element gets only accessibility,
			// minimum and maximum.
			return RdmElementBuilder.AddRangeElement(topologyElement, accessibility, null, timestamp, identifier, priority, minimum, maximum);
		}

		/// <summary>
		/// A range element gets no data type, unit, prefix or value attribute: only accessibility,
		/// the minimum and maximum bounds, and the caller's attributes. Returns null when
		/// topologyElement is null.
		/// </summary>
		public static Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement AddRangeElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass accessibility, List<Torverex.Devices.Rdm.Model.RunTimeModel.RdmAttributeBase> attributes, DateTime timestamp, string identifier, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority, IComparable minimum, IComparable maximum)
		{
			if (topologyElement == null)
			{
				return null;
			}
			// Reusing an element found by identifier means repeated calls update one element
			// instead of building a second. The timestamp and priority arguments take effect only
			// when a new element is built.
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = topologyElement.GetElement(identifier) ?? new Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement(timestamp, identifier, priority, topologyElement.RdmRunTimeModel, topologyElement);
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmAccessibilityClassAttribute(KAE.H(12282), topologyElement.RdmRunTimeModel, rdmElement, accessibility, DateTime.Now, null));
			// Minimum and maximum are added here with false for the argument that
			// CreateNumericElement passes as true, so range bounds and numeric bounds differ in
			// that flag.
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmComparableAttribute(KAE.H(12307), topologyElement.RdmRunTimeModel, rdmElement, minimum, DateTime.Now, false, null));
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmComparableAttribute(KAE.H(12314), topologyElement.RdmRunTimeModel, rdmElement, maximum, DateTime.Now, false, null));
			// The caller's list is passed as a whole; the shorter overload passes null here.
			rdmElement.AddAttribute(attributes);
			// The element is registered only after all its attributes are attached.
			topologyElement.AddElement(rdmElement);
			return rdmElement;
		}

		/// <summary>
		/// Builds an Ascii-typed element with an accessibility attribute and a string attribute,
		/// named by the identifier, that holds the value. Returns nothing and does nothing for a
		/// null topology element.
		/// </summary>
		public static void AddStringElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass accessibility, string value, DateTime timestamp, string identifier, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority)
		{
			if (topologyElement == null)
			{
				return;
			}
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = topologyElement.GetElement(identifier) ?? new Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement(timestamp, identifier, priority, topologyElement.RdmRunTimeModel, topologyElement);
			// Uses the same data type attribute key as CreateNumericElement, fixed here to Ascii.
			rdmElement.AddAttribute(new QFA(KAE.H(12321), topologyElement.RdmRunTimeModel, rdmElement, Torverex.Devices.Rdm.Enum.RdmDataType.Ascii, DateTime.Now, null));
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmAccessibilityClassAttribute(KAE.H(12282), topologyElement.RdmRunTimeModel, rdmElement, accessibility, DateTime.Now, null));
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmStringAttribute(identifier, topologyElement.RdmRunTimeModel, rdmElement, value, DateTime.Now, false, null));
			topologyElement.AddElement(rdmElement);
		}

		/// <summary>
		/// Unlike the string variant, adds no data type attribute: only accessibility and a UFA
		/// attribute that holds the value under the identifier.
		/// </summary>
		public static void AddBooleanElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass accessibility, bool value, DateTime timestamp, string identifier, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority)
		{
			if (topologyElement == null)
			{
				return;
			}
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = topologyElement.GetElement(identifier) ?? new Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement(timestamp, identifier, priority, topologyElement.RdmRunTimeModel, topologyElement);
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmAccessibilityClassAttribute(KAE.H(12282), topologyElement.RdmRunTimeModel, rdmElement, accessibility, DateTime.Now, null));
			rdmElement.AddAttribute(new UFA(identifier, topologyElement.RdmRunTimeModel, rdmElement, value, DateTime.Now, false, null));
			topologyElement.AddElement(rdmElement);
		}

		/// <summary>
		/// Accessibility is forced to Set whatever the caller wants, and a set-event attribute
		/// named by the identifier is attached. There is no value or bounds attribute.
		/// </summary>
		public static void AddSetEventElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, DateTime timestamp, string identifier, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority)
		{
			if (topologyElement == null)
			{
				return;
			}
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = topologyElement.GetElement(identifier) ?? new Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement(timestamp, identifier, priority, topologyElement.RdmRunTimeModel, topologyElement);
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmAccessibilityClassAttribute(KAE.H(12282), topologyElement.RdmRunTimeModel, rdmElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass.Set, DateTime.Now, null));
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmSetEventAttribute(identifier, topologyElement.RdmRunTimeModel, rdmElement, DateTime.Now));
			topologyElement.AddElement(rdmElement);
		}

		/// <summary>
		/// Works like AddSetEventElement, but the identifier comes from the RecordSensors parameter
		/// id rather than from the caller, so each call on the same topology element looks up the
		/// same identifier.
		/// </summary>
		public static void AddRecordSensorsElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, DateTime timestamp, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority)
		{
			if (topologyElement == null)
			{
				return;
			}
			// Deriving the name from the parameter id keys this element the way the static
			// definitions name that parameter.
			string identifierByPid = Torverex.Devices.Rdm.Model.RdmStaticDefs.GetIdentifierByPid(Torverex.Devices.Rdm.Enum.RdmParameterId.RecordSensors);
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = topologyElement.GetElement(identifierByPid) ?? new Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement(timestamp, identifierByPid, priority, topologyElement.RdmRunTimeModel, topologyElement);
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmAccessibilityClassAttribute(KAE.H(12282), topologyElement.RdmRunTimeModel, rdmElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass.Set, DateTime.Now, null));
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmRecordSensorEventAttribute(identifierByPid, topologyElement.RdmRunTimeModel, rdmElement, DateTime.Now));
			topologyElement.AddElement(rdmElement);
		}

		/// <summary>
		/// Same pattern for CapturePreset: fixed Set accessibility and a capture-preset event
		/// attribute under the identifier derived from that parameter id.
		/// </summary>
		public static void AddCapturePresetElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, DateTime timestamp, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority)
		{
			if (topologyElement == null)
			{
				return;
			}
			string identifierByPid = Torverex.Devices.Rdm.Model.RdmStaticDefs.GetIdentifierByPid(Torverex.Devices.Rdm.Enum.RdmParameterId.CapturePreset);
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = topologyElement.GetElement(identifierByPid) ?? new Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement(timestamp, identifierByPid, priority, topologyElement.RdmRunTimeModel, topologyElement);
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmAccessibilityClassAttribute(KAE.H(12282), topologyElement.RdmRunTimeModel, rdmElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass.Set, DateTime.Now, null));
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmCapturePresetEventAttribute(identifierByPid, topologyElement.RdmRunTimeModel, rdmElement, DateTime.Now));
			topologyElement.AddElement(rdmElement);
		}

		/// <summary>
		/// Same pattern for ResetDevice: fixed Set accessibility and a reset-device event attribute
		/// under the identifier derived from that parameter id.
		/// </summary>
		public static void AddResetDeviceElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, DateTime timestamp, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority)
		{
			if (topologyElement == null)
			{
				return;
			}
			string identifierByPid = Torverex.Devices.Rdm.Model.RdmStaticDefs.GetIdentifierByPid(Torverex.Devices.Rdm.Enum.RdmParameterId.ResetDevice);
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = topologyElement.GetElement(identifierByPid) ?? new Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement(timestamp, identifierByPid, priority, topologyElement.RdmRunTimeModel, topologyElement);
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmAccessibilityClassAttribute(KAE.H(12282), topologyElement.RdmRunTimeModel, rdmElement, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass.Set, DateTime.Now, null));
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmResetDeviceEventAttribute(identifierByPid, topologyElement.RdmRunTimeModel, rdmElement, DateTime.Now));
			topologyElement.AddElement(rdmElement);
		}

		/// <summary>
		/// Shared core of the numeric overloads. It finds or creates the element, attaches data
		/// type, accessibility, minimum, maximum, unit and prefix attributes, registers the element
		/// and returns it, leaving the value attribute to the caller.
		/// </summary>
		private static Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement CreateNumericElement(Torverex.Devices.Rdm.Model.RunTimeModel.RdmTopologyElement topologyElement, Torverex.Devices.Rdm.Enum.RdmDataType dataType, Torverex.Devices.Rdm.Enum.RdmAccessibilityClass accessibility, DateTime timestamp, string identifier, Torverex.Devices.Rdm.Enum.RdmParameterPriority priority, IComparable minimum, IComparable maximum, Torverex.Devices.Rdm.Enum.RdmSensorPrefix sensorPrefix, Torverex.Devices.Rdm.Enum.RdmSensorUnit sensorUnit)
		{
			if (topologyElement == null)
			{
				return null;
			}
			// Past the null check above, the element is never null: it is either found or newly
			// built.
			Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement rdmElement = topologyElement.GetElement(identifier) ?? new Torverex.Devices.Rdm.Model.RunTimeModel.RdmElement(timestamp, identifier, priority, topologyElement.RdmRunTimeModel, topologyElement);
			// The data type attribute comes first, followed by accessibility, in the same order
			// AddStringElement uses.
			rdmElement.AddAttribute(new QFA(KAE.H(12321), topologyElement.RdmRunTimeModel, rdmElement, dataType, DateTime.Now, null));
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmAccessibilityClassAttribute(KAE.H(12282), topologyElement.RdmRunTimeModel, rdmElement, accessibility, DateTime.Now, null));
			// Minimum and maximum stay as IComparable, so their concrete type is whatever the
			// caller passes and is not checked against dataType here.
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmComparableAttribute(KAE.H(12307), topologyElement.RdmRunTimeModel, rdmElement, minimum, DateTime.Now, true, null));
			rdmElement.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmComparableAttribute(KAE.H(12314), topologyElement.RdmRunTimeModel, rdmElement, maximum, DateTime.Now, true, null));
			// Unit and prefix take the same true flag as the numeric bounds.
			rdmElement.AddAttribute(new OFA(KAE.H(12338), topologyElement.RdmRunTimeModel, rdmElement, sensorUnit, DateTime.Now, true, null));
			rdmElement.AddAttribute(new LFA(KAE.H(12347), topologyElement.RdmRunTimeModel, rdmElement, sensorPrefix, DateTime.Now, true, null));
			// The element is registered before the calling overload attaches the value attribute,
			// so the value lands on an element already added to the topology element.
			topologyElement.AddElement(rdmElement);
			return rdmElement;
		}
	}
}
