/*
 * Turns a model attribute into a command ready to send on a port, or returns null. H resolves the
 * attribute's parameter id and checks that the parameter is listed under a named element of the
 * attribute's grandparent. CreateCommand then derives the fixture identifier and separates
 * well-known ids from manufacturer-specific ones. Each of the two factory methods picks a command
 * class from the attribute's value type, and H turns any exception from these steps into null.
 */
using Torverex.Base.Utils;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
	internal static class SGA
	{
		public static WGA H(RdmAttributeBase attribute, OYA port)
		{
			// Null arguments throw before the try block, so unlike lookup failures they reach the
			// caller instead of becoming null.
			if (attribute == null)
			{
				throw new ArgumentNullException(KAE.H(26730));
			}
			if (port == null)
			{
				throw new ArgumentNullException(KAE.H(23976));
			}
			try
			{
				// Standard lookups are tried on the attribute first and then on its parent; only
				// when both miss are the manufacturer-specific lookups tried, in the same order.
				RdmParameterId? parameterId = RdmStaticDefs.GetRdmParameterIdByIdentifier(attribute.Identifier) ?? RdmStaticDefs.GetRdmParameterIdByIdentifier(attribute.Parent.Identifier);
				if (parameterId == null)
				{
					parameterId = RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(attribute.Identifier) ?? RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(attribute.Parent.Identifier);
				}
				// The grandparent must hold this element, and the element must contain an
				// attribute named after the parameter id; if either is missing, no command is
				// built.
				RdmElement rdmElement = attribute.Parent.Parent.GetElement(KAE.H(7943));
				if (rdmElement != null && parameterId != null)
				{
					string name = RdmStaticDefs.H(parameterId.Value);
					if (rdmElement.GetAttribute(name) != null)
					{
						return SGA.CreateCommand(parameterId.Value, attribute, port);
					}
				}
			}
			catch (Exception)
			{
			}
			// Reached when the id is not resolved, when the element or the listing is missing, or
			// on any exception, such as a null Parent or a failed cast in the factory methods.
			return null;
		}

		private static WGA CreateCommand(RdmParameterId parameterId, RdmAttributeBase attribute, OYA port)
		{
			if (attribute == null)
			{
				throw new ArgumentNullException(KAE.H(26730));
			}
			if (port == null)
			{
				throw new ArgumentNullException(KAE.H(23976));
			}
			RdmIdentifier rdmIdentifier;
			WGA result;
			// Without a fixture identifier there is no target device, so the result is null before
			// the parameter id is inspected.
			if (SGA.TryGetFixtureIdentifier(attribute, out rdmIdentifier))
			{
				if (parameterId.IsWellKnownRdmParameterId())
				{
					result = SGA.CreateWellKnownCommand(parameterId, attribute, rdmIdentifier, port);
				}
				else if (parameterId.IsManufacturerSpecificParameterId())
				{
					result = SGA.CreateManufacturerSpecificCommand(parameterId, attribute, rdmIdentifier, port);
				}
				else
				{
					// Ids that are neither well-known nor manufacturer-specific yield null.
					result = null;
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		private static WGA CreateManufacturerSpecificCommand(RdmParameterId parameterId, RdmAttributeBase attribute, RdmIdentifier identifier, OYA port)
		{
			// The parent's attributes with the shared prefix supply the values; if there are none,
			// the result is null whatever the value type.
			RdmAttributeBase[] array = attribute.Parent.GetAttributesByPrefix(KAE.H(13639))?.ToArray<RdmAttributeBase>();
			Type valueType = attribute.GetValueType();
			WGA result;
			if (array != null && array.Length != 0)
			{
				if (valueType == typeof(byte))
				{
					// Each numeric branch casts every prefixed attribute to RdmAttribute of this
					// attribute's value type. Attributes holding the shorts 1, -2 and 3 give a JGA
					// with 1, 65534 and 3. An attribute of another type throws
					// InvalidCastException, which H turns into null.
					result = new VGA(identifier, port, parameterId, Array.ConvertAll<RdmAttributeBase, byte>(array, (RdmAttributeBase item) => ((RdmAttribute<byte>)item).Value));
				}
				else if (valueType == typeof(sbyte))
				{
					result = new VGA(identifier, port, parameterId, Array.ConvertAll<RdmAttributeBase, sbyte>(array, (RdmAttributeBase item) => ((RdmAttribute<sbyte>)item).Value));
				}
				else if (valueType == typeof(short))
				{
					result = new JGA(identifier, port, parameterId, Array.ConvertAll<RdmAttributeBase, short>(array, (RdmAttributeBase item) => ((RdmAttribute<short>)item).Value));
				}
				else if (valueType == typeof(ushort))
				{
					result = new JGA(identifier, port, parameterId, Array.ConvertAll<RdmAttributeBase, ushort>(array, (RdmAttributeBase item) => ((RdmAttribute<ushort>)item).Value));
				}
				else if (valueType == typeof(int))
				{
					result = new OGA(identifier, port, parameterId, Array.ConvertAll<RdmAttributeBase, int>(array, (RdmAttributeBase item) => ((RdmAttribute<int>)item).Value));
				}
				else if (valueType == typeof(uint))
				{
					result = new OGA(identifier, port, parameterId, Array.ConvertAll<RdmAttributeBase, uint>(array, (RdmAttributeBase item) => ((RdmAttribute<uint>)item).Value));
				}
				else if (valueType == typeof(string))
				{
					// String and bit-array parameters send only this attribute's own value; the
					// prefixed attributes only have to exist.
					result = new HUA(identifier, port, parameterId, ((RdmAttribute<string>)attribute).Value);
				}
				else if (valueType == typeof(BitArray))
				{
					result = new LGA(identifier, port, parameterId, ((RdmAttribute<BitArray>)attribute).Value);
				}
				else if (valueType == typeof(RdmSetEventAttribute))
				{
					result = new NGA(identifier, port, parameterId);
				}
				else
				{
					// This method has no DateTime or struct branch, so manufacturer-specific
					// attributes of those types get null.
					result = null;
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		private static WGA CreateWellKnownCommand(RdmParameterId parameterId, RdmAttributeBase attribute, RdmIdentifier identifier, OYA port)
		{
			// Only this attribute's single value is used, and the chosen class fixes the encoding:
			// bytes go through VGA, 16-bit values through JGA and 32-bit values through OGA.
			Type valueType = attribute.GetValueType();
			WGA result;
			if (valueType == typeof(byte))
			{
				result = new VGA(identifier, port, parameterId, ((RdmAttribute<byte>)attribute).Value);
			}
			else if (valueType == typeof(sbyte))
			{
				result = new VGA(identifier, port, parameterId, ((RdmAttribute<sbyte>)attribute).Value);
			}
			else if (valueType == typeof(short))
			{
				result = new JGA(identifier, port, parameterId, ((RdmAttribute<short>)attribute).Value);
			}
			else if (valueType == typeof(ushort))
			{
				result = new JGA(identifier, port, parameterId, ((RdmAttribute<ushort>)attribute).Value);
			}
			else if (valueType == typeof(int))
			{
				result = new OGA(identifier, port, parameterId, ((RdmAttribute<int>)attribute).Value);
			}
			else if (valueType == typeof(uint))
			{
				result = new OGA(identifier, port, parameterId, ((RdmAttribute<uint>)attribute).Value);
			}
			else if (valueType == typeof(string))
			{
				result = new HUA(identifier, port, parameterId, ((RdmAttribute<string>)attribute).Value);
			}
			else if (valueType == typeof(DateTime))
			{
				result = new RGA(identifier, port, parameterId, ((RdmAttribute<DateTime>)attribute).Value);
			}
			else if (valueType == typeof(BitArray))
			{
				result = new LGA(identifier, port, parameterId, ((RdmAttribute<BitArray>)attribute).Value);
			}
			else if (valueType == typeof(RdmSetEventAttribute))
			{
				result = new NGA(identifier, port, parameterId);
			}
			else if (valueType == typeof(RdmRecordSensorEventAttribute))
			{
				// Event attributes send one field rather than the whole attribute: the recorded
				// sensor index, the test id, or, further down, the reset type cast to a byte.
				result = new VGA(identifier, port, parameterId, ((RdmRecordSensorEventAttribute)attribute).RecordedSensorIndex);
			}
			else if (valueType == typeof(RdmPerformSelfTestStateAttribute))
			{
				result = new VGA(identifier, port, parameterId, ((RdmPerformSelfTestStateAttribute)attribute).TestId);
			}
			else if (valueType == typeof(RdmCommsStatus))
			{
				result = new NGA(identifier, port, parameterId);
			}
			else if (valueType == typeof(RdmCapturePreset))
			{
				// These struct values go through AUA so that VYA.H<T> receives the struct itself.
				result = new AUA<RdmCapturePreset>(identifier, port, parameterId, ((RdmCapturePresetEventAttribute)attribute).Value);
			}
			else if (valueType == typeof(RdmPresetPlayback))
			{
				result = new AUA<RdmPresetPlayback>(identifier, port, parameterId, ((RdmPresetPlaybackEventAttribute)attribute).Value);
			}
			else if (valueType == typeof(bool) && parameterId == RdmParameterId.FactoryDefaults)
			{
				result = new NGA(identifier, port, parameterId);
			}
			else if (valueType == typeof(RdmLockState))
			{
				result = new AUA<RdmLockState>(identifier, port, parameterId, ((RdmLockStateEventAttribute)attribute).Value);
			}
			else if (valueType == typeof(RdmResetDeviceEventAttribute))
			{
				result = new VGA(identifier, port, parameterId, (byte)((RdmResetDeviceEventAttribute)attribute).ResetType);
			}
			else
			{
				result = null;
			}
			return result;
		}

		private static bool TryGetFixtureIdentifier(RdmAttributeBase attribute, out RdmIdentifier identifier)
		{
			// Setting identifier to Empty first means every false return leaves a defined value in
			// it.
			identifier = RdmIdentifier.Empty;
			if (attribute == null)
			{
				return false;
			}
			RdmModelElementId rdmModelElementId = attribute.Parent.Parent.RdmModelElementId;
			// Elements without a port id fail before any conversion is tried.
			if (!rdmModelElementId.PortId.HasValue)
			{
				return false;
			}
			RdmIdentifier? fixtureIdentifier = rdmModelElementId.ToFixtureIdentifier();
			if (fixtureIdentifier == null)
			{
				return false;
			}
			identifier = fixtureIdentifier.Value;
			return true;
		}
	}
}
