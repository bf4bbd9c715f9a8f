/*
 * Defines the serial port block: its static block type, send-buffer properties and ports, and
 * naming rules for ports and settings that are numbered per index. The static constructor builds
 * the descriptors first and then the DeviceBasedBlockType from them. The helper pairs turn an
 * index into an identifier by appending it to a fixed prefix, and read it back by dropping the
 * prefix length and parsing the rest. Data port identifiers carry a type name after the index, so
 * their index is read as the leading digits only, and the type is taken from the first "RS"
 * onward.
 */
using System;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
	internal static class SerialPortBlock
	{
		/// <summary>
		/// The encoding input name identifier (to prefix the index)
		/// </summary>
		public const string EncodingIn = "EncodingIn";
		/// <summary>
		/// The separator string name identifier (to prefix the index)
		/// </summary>
		public const string SeparatorStringNameIdentifier = "SeparatorString";
		/// <summary>
		/// The receive timeout name identifier (to prefix the index)
		/// </summary>
		public const string ReceiveTimeoutNameIdentifier = "ReceiveTimeout";
		/// <summary>
		/// The received bytes threshold name identifier (to prefix the index)
		/// </summary>
		public const string ReceivedBytesThresholdNameIdentifier = "ReceivedBytesThreshold";
		/// <summary>
		/// The separator string default value
		/// </summary>
		public const string SeparatorStringDefaultValue = "\\n";
		/// <summary>
		/// The receive timeout default value in milliseconds
		/// </summary>
		public const int ReceiveTimeoutDefaultValue = 500;
		/// <summary>
		/// The received bytes threshold default value in bytes
		/// </summary>
		public const int ReceivedBytesThresholdDefaultValue = 512;
		/// <summary>
		/// The encoding name
		/// </summary>
		public const string EncodingName = "EncodingName";
		/// <summary>
		/// The search string name
		/// </summary>
		public const string SearchStringName = "Search String";
		/// <summary>
		/// The separator string name
		/// </summary>
		public const string SeparatorStringName = "Separator String";
		/// <summary>
		/// The receive timeout name
		/// </summary>
		public const string ReceiveTimeoutName = "Receive Timeout";
		/// <summary>
		/// The received bytes threshold name
		/// </summary>
		public const string ReceivedBytesThresholdName = "Received Bytes Threshold";

		/// <summary>
		/// The encoding output (used to prefix the id + index)
		/// </summary>
		public const string EncodingOut = "EncodingOut";
		/// <summary>
		/// Prefixes for data port identifiers; the index and then a type name are appended, as in
		/// GetDataInportIdentifier.
		/// </summary>
		public const string DataIn = "DataIn";
		public const string DataOut = "DataOut";

		/// <summary>
		/// The search string name identifier (to prefix the index)
		/// </summary>
		public const string SearchStringNameIdentifier = "SearchString";

		/// <summary>
		/// The block type.
		/// </summary>
		public static readonly IBlockType Type;		
		public static readonly Int64BlockPropertyDescriptor PropertyRingBufferSize;
		public static readonly BoolBlockPropertyDescriptor PropertyEnableBuffer;
		public static readonly EventInPortDescriptor ClearBuffer;

		static SerialPortBlock()
		{
			PropertyRingBufferSize = new Int64BlockPropertyDescriptor(
				 id: "RingBufferSiize",
				 name: "Buffer Size In Bytes",
				 defaultValue: 40000,
				 access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
				 description: "The size of the intermediate buffer in bytes. This intermediate buffer is used if the hardware is currently not available.",
				 category: "Send Buffer");

			PropertyEnableBuffer = new BoolBlockPropertyDescriptor(
				id: "EnableBuffering",
				name: "Enable Buffering",
				defaultValue: false,
				access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
				description: "Turns buffering of data on/off if hardware is currently not available.",
				category: "Send Buffer"
				);
            
            ClearBuffer = new EventInPortDescriptor(
                 id: "ClearBuffer",
                 name: "Clear Send Buffer",
                 category: "Send Buffer");


            // The block's fixed in-ports are the two shared enable ports of DeactivatableBlock.
            IPortDescriptor[] defaultInPorts = new IPortDescriptor[]
            {
                DeactivatableBlock.Enable,
                DeactivatableBlock.IsEnabled,
            };

            // Limits the buffer size to 1 through 10,000,000 bytes; the default of 40000 set above
            // lies within that range.
            PropertyRingBufferSize.AddAttributes(new BlockPropertyValueRangeAttribute(1L, 10000000L));
            BlockPropertyDescriptor[] propertyDescriptors = new BlockPropertyDescriptor[]
            {
                PropertyEnableBuffer,
                PropertyRingBufferSize
            };


            // Built last because it takes the port and property arrays created above; the static
            // constructor runs before any static member is first used, so Type is never seen unset
            // from outside the class.
            Type = new DeviceBasedBlockType(
                identifier: "Serial Port",
                displayName: "Send & Receive Serial",
				fetchAndPropagatePortValuesOnConnect: false,
				ports: defaultInPorts,
				properties: propertyDescriptors);
		}

        public static string GetEncodingInIdentifier(int index)
		{
			// For example, index 3 gives "EncodingIn3".
			return EncodingIn + index;
		}
		public static int GetEncodingInIdentiferIndex(string identifier)
		{
			// The prefix is not compared; the first EncodingIn.Length characters are simply
			// dropped. "EncodingIn3" leaves "3" and returns 3; a shorter identifier makes
			// Substring throw, and a non-numeric remainder makes int.Parse throw FormatException.
			var resStr = identifier.Substring(EncodingIn.Length);
			return int.Parse(resStr);
		}
		public static string GetEncodingOutIdentifier(int index)
		{
			return EncodingOut + index;
		}
		public static int GetEncodingOutIdentiferIndex(string identifier)
		{
			// Same scheme as the in variant: "EncodingOut12" loses its 11-character prefix and
			// "12" parses to 12.
			var resStr = identifier.Substring(EncodingOut.Length);
			return int.Parse(resStr);
		}

		public static string GetSearchStringNameIdentifier(int index)
		{
			return SearchStringNameIdentifier + index;
		}

		public static string GetSeparatorStringNameIdentifier(int index)
		{
			return SeparatorStringNameIdentifier + index;
		}
		public static int GetSeparatorStringNameIdentifierIndex(string identifier)
		{
			// Reverses GetSeparatorStringNameIdentifier; the whole remainder must be digits, so
			// nothing may follow the index.
			var resStr = identifier.Substring(SeparatorStringNameIdentifier.Length);
			return int.Parse(resStr);
		}
		public static string GetReceiveTimeoutNameIdentifier(int index)
		{
			return ReceiveTimeoutNameIdentifier + index;
		}
		public static int GetReceiveTimeoutNameIdentifierIndex(string identifier)
		{
			var resStr = identifier.Substring(ReceiveTimeoutNameIdentifier.Length);
			return int.Parse(resStr);
		}
		public static string GetReceivedBytesThresholdNameIdentifier(int index)
		{
			return ReceivedBytesThresholdNameIdentifier + index;
		}
		public static int GetReceivedBytesThresholdNameIdentifierIndex(string identifier)
		{
			var resStr = identifier.Substring(ReceivedBytesThresholdNameIdentifier.Length);
			return int.Parse(resStr);
		}
		public static int GetSearchStringIdentiferIndex(string identifier)
		{
			// Reverses GetSearchStringNameIdentifier: "SearchString5" leaves "5" and returns 5.
			var resStr = identifier.Substring(SearchStringNameIdentifier.Length);
			return int.Parse(resStr);
		}

		public static string GetDataInportIdentifier(int index, string type)
		{
            // The type is appended right after the index with no separator, so index 2 and type T
            // give "DataIn2T"; the parser below depends on the index being the leading digits.
            return DataIn + index + type;
		}

        public static string GetDataInportName(int index, string type)
        {
            return "Send " + index + " (" + type + ")";
        }
		public static int GetDataInportIdentifierIndex(string inportIdentifier)
		{
			// Drops the six-character "DataIn" prefix and reads only the leading digits, because
			// the type name follows the index.
			var resStr = inportIdentifier.Substring(DataIn.Length);
			return GetIndexFromSubstring(resStr);
		}

		public static string GetDataOutportIdentifier(int index, string type)
		{
			return DataOut + index + type;
		}

		public static string GetDataOutportName(int index, string type)
		{
			return "Receive " + index + " (" + type + ")";
		}

		public static int GetDataOutportIdentifierIndex(string outportIdentifier)
		{
			// "DataOut" is seven characters; for "DataOut12" followed by a type, the leading
			// digits "12" give 12.
			var resStr = outportIdentifier.Substring(DataOut.Length);
			return GetIndexFromSubstring(resStr);
		}

		public static string GetTypeNameFromDataPortIdentifier(string identifier)
		{
            // Returns everything from the first ordinal "RS" to the end, so the type name must
            // start with those letters; if "RS" is absent, IndexOf gives -1 and Substring throws
            // ArgumentOutOfRangeException.
            return identifier.Substring(identifier.IndexOf("RS", StringComparison.Ordinal));
		}

		public static int GetIndexFromSubstring(string subString)
		{
			int i = 0;
			// Advances i past the leading run of numeric characters, stopping at the first other
			// character or the end.
			for (; i < subString.Length && char.IsNumber(subString[i]); i++)
			{
			}
			subString = subString.Substring(0, i);
			// For "12abc" the loop stops at i = 2 and "12" parses to 12; if the string is empty or
			// does not start with a digit, int.Parse receives an empty string and throws
			// FormatException.
			return int.Parse(subString);
		}
	}
}
