/*
 * Builds an RDM command object each time the workflow runs the block, and puts it on the Command
 * output port. Property changes first pick a template library from the injected manager, then a
 * command template inside that library. At run time, values from properties and input data ports
 * whose identifiers start with "Param" are gathered into one list sorted by index. Each value is
 * encoded against the template item at the same position, with multi-byte numbers byte-swapped.
 * The joined bytes become the payload, together with the template's PID and Get flag.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using Torverex.Base.Data;
    using Torverex.Contracts.Internal.RdmCommand;
    using Torverex.Contracts.Rdm;
    using SympholightCore.Workflow.Blocks.Rdm.Model;
    using SympholightCore.Workflow.Blocks.Rdm.PersistentCommand;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;

    internal sealed class RdmCommandBuilderRuntimeBlock : EventTriggeredRuntimeBlock
    {
        /// <summary>
        /// Sequential layout with Pack = 1 marshals to exactly 7 bytes in declaration order: two
        /// year bytes, then month, day, hour, minute and second. This order holds regardless of the
        /// order in which the fields are assigned below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct RdmRealTimeClock
        {
            public UInt16 Year;
            public Byte Month;
            public Byte Day;
            public Byte Hour;
            public Byte Minute;
            public Byte Second;
        }

        /// <summary>
        /// Minimal command value placed on the output port. IsGetCommand is true only for templates
        /// whose CommandClass is Get; every other class yields false.
        /// </summary>
        private sealed class RdmCommandInternal : IRdmCommand
        {
            public RdmCommandInternal(UInt16 pid, Boolean isGetCommand, Byte[] payload)
            {
                this.Pid = pid;
                this.IsGetCommand = isGetCommand;
                this.Payload = payload;
            }

            public UInt16 Pid { get; set; }
            public Boolean IsGetCommand { get; set; }
            public Byte[] Payload { get; set; }
        }

        /// <summary>
        /// Source of the template libraries; it is searched by Id again each time the library
        /// property changes.
        /// </summary>
        private readonly IRdmCommandTemplateLibraryManager _rdmCommandTemplateLibraryManager;

        /// <summary>
        /// Both selections are null until the matching property change resolves them, and they stay
        /// null when no entry has the requested Id.
        /// </summary>
        private IRdmCommandTemplateLibrary _selectedLibrary;
        private IRdmCommandTemplate _selectedCommandTemplate;

        public RdmCommandBuilderRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType type, Guid blockId, Object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, IRdmCommandTemplateLibraryManager rdmCommandTemplateLibraryManager)
            : base(owner, notifyInitialized, type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            this._rdmCommandTemplateLibraryManager = rdmCommandTemplateLibraryManager;
        }

        /// <summary>
        /// Never waits on other blocks. Any exception from building the command is reported through
        /// the notifier and returns false, leaving the output port untouched. This includes a
        /// missing template, a bad parameter identifier or a parameter count mismatch. Only a
        /// successful build sets the port and returns true.
        /// </summary>
        protected override bool RunInternal(Object initiator,
                                            Object initiatorDescriptor,
                                            RuntimePort remoteInitiator,
                                            out List<RuntimeBlock> waitingForBlocks,
                                            ref Boolean blockRequestedReschedule)
        {
            waitingForBlocks = null;

            try
            {
                IRdmCommand rdmCommand = this.CreateRdmCommand();
                this.SetOutPortValue(RdmCommandBuilderBlock.Command, rdmCommand);
            }
            catch (Exception ex)
            {
                this._notifier.Error("Can not execute RDM sender block '" + this.DisplayName + "', because there was an error creating the RDM command. " + ex.Message);
                return(false);
            }
            return(true);
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            // The command template is looked up inside the currently selected library, so the
            // library property must be applied first. Changing the library later neither clears
            // nor re-resolves a template that was already chosen.
            if (property.Descriptor == RdmCommandBuilderBlock.PropertyTemplateLibrary)
            {
                Guid libEntryId = ((RuntimeBlockProperty<GuidDescriptionPair>)property).Value.Id;
                this._selectedLibrary = this._rdmCommandTemplateLibraryManager.Libraries.FirstOrDefault(libEntry => libEntry.Id == libEntryId);
                return;
            }

            if (property.Descriptor == RdmCommandBuilderBlock.PropertyCommandTemplate)
            {
                Guid commandEntryId = ((RuntimeBlockProperty<GuidDescriptionPair>)property).Value.Id;
                // With no library selected, the null-conditional yields null, so the template is
                // cleared rather than an exception being thrown.
                this._selectedCommandTemplate = this._selectedLibrary?.RdmCommands.FirstOrDefault(cmdEntry => cmdEntry.Id == commandEntryId);
                return;
            }
        }

        /// <summary>
        /// Collects Param values from properties first, then from input data ports, into one list
        /// keyed by the index taken from each identifier. SortedList rejects a repeated key, so a
        /// property and a port carrying the same index make Add throw. RunInternal then reports
        /// this as a failure.
        /// </summary>
        private IRdmCommand CreateRdmCommand()
        {
            if (this._selectedCommandTemplate == null)
                throw new InvalidOperationException("No RDM command template was selected.");

            // create sorted list for parameter as the command template items defines it
            var cmdIndexParamsTuples = new SortedList<Int32, Object>();

            // iterate over properties
            foreach (var property in this.Properties)
            {
                var propertyId = property.Identifier;
                if (propertyId.StartsWith("Param", StringComparison.Ordinal))
                {
                    if (!UpdateRdmParamIndexList(ref cmdIndexParamsTuples, property.Identifier, property.Value))
                        throw new ArgumentException("Failed to extract RDM parameters from port value.");
                }
            }
            // iterate over input data ports
            foreach (var port in this.Ports)
            {
                if (port.PortDescriptor.Direction == PortDirection.In &&
                        port.Identifier.StartsWith("Param", StringComparison.Ordinal))
                {
                    // Only data ports expose a CurrentValue, so an input port of another kind with
                    // a Param identifier is skipped without error.
                    var dataPort = port as RuntimeDataPort;
                    if (dataPort != null)
                    {
                        if (!UpdateRdmParamIndexList(ref cmdIndexParamsTuples, port.Identifier, dataPort.CurrentValue))
                            throw new ArgumentException("Failed to extract RDM parameters from port value.");
                    }
                }
            }

            // Create command payload data
            Byte[] cmdPayload = GenerateCommandPayloadData(this._selectedCommandTemplate, cmdIndexParamsTuples.Values.ToArray());            

            // The PID and the Get flag come straight from the selected template; only the payload
            // depends on the gathered values.
            return new RdmCommandInternal(this._selectedCommandTemplate.Pid,
                                          this._selectedCommandTemplate.CommandClass == RdmCommandClass.Get, cmdPayload);
        }

        /// <summary>
        /// Requires exactly one value per template item. Values are matched to items by rank, not
        /// by index value: with indices 0 and 5 gathered, the value at index 5 encodes the second
        /// item. Each item type casts or converts its value and appends its bytes in item order. An
        /// item type not handled here throws.
        /// </summary>
        private static Byte[] GenerateCommandPayloadData(IRdmCommandTemplate commandTemplate,  params Object[] commandParams)
        {
            if (commandParams == null)
                throw new ArgumentNullException(nameof(commandParams));

            if (commandTemplate.RdmItems.Count != commandParams.Length)
                throw new ArgumentException("Wrong amount of RDM command parameters passed in.");

            List<Byte> payloadBytes = new List<byte>();

            for (int i = 0; i < commandTemplate.RdmItems.Count; i++)
            {
                // Get the template comand at the current index
                var currTemplateItem = commandTemplate.RdmItems[i];

                // Convert the parameter according to the template item type
                switch (currTemplateItem)
                {
                    // Rounds the bit count up to whole bytes, so 10 bits give (10 + 7) / 8 = 2
                    // bytes. BitArray.CopyTo puts bit 0 in the lowest bit of the first byte, and
                    // the unused high bits of the last byte stay zero. A value that is not a
                    // BitArray fails the cast.
                    case RdmCommandTemplateItemBitfield bf:
                        // The bitfield
                        var params_cast = (System.Collections.BitArray)commandParams[i];
                        var tmp = new byte[(params_cast.Length + 7) / 8];
                        params_cast.CopyTo(tmp, 0);
                        payloadBytes.AddRange(tmp);
                        break;                    
                    // Convert.ToByte accepts a Boolean, giving 1 for true and 0 for false.
                    case RdmCommandTemplateItemBoolField qf:
                        // BOOL - 0.. no, 1.. yes
                        // Add the parameter to the packet data buffer
                        payloadBytes.Add(Convert.ToByte(commandParams[i]));
                        break;
                    // Only year through second are sent; milliseconds and the DateTime kind are
                    // dropped.
                    case RdmCommandTemplateItemDateTimeField df:
                        // Convert the date
                        DateTime dateTimeValue = Convert.ToDateTime(commandParams[i]);

                        // Convert the DateTime into an RdmRealTimeClock structure
                        var rtc = new RdmRealTimeClock();

                        // CARE: RDM uses BigEndian encoding for the command data
                        rtc.Year = SwapUInt16((ushort)dateTimeValue.Year);
                        rtc.Day = (Byte)dateTimeValue.Day;
                        rtc.Hour = (Byte)dateTimeValue.Hour;
                        rtc.Minute = (Byte)dateTimeValue.Minute;
                        rtc.Month = (Byte)dateTimeValue.Month;
                        rtc.Second = (Byte)dateTimeValue.Second;

                        // Create a byte array from the structure
                        Byte[] dateAsBytes = StructureToBytes<RdmRealTimeClock>(rtc);

                        // Add the parameter to the packet data buffer
                        payloadBytes.AddRange(dateAsBytes);

                        break;

                    // ASCII encoding turns characters outside ASCII into '?'. Strings longer than
                    // 32 bytes are cut to 32. Shorter ones are appended at their own length, with
                    // no padding or terminator added.
                    case RdmCommandTemplateItemStringField sf:
                        Byte[] paramAsBytes;

                        paramAsBytes = StringToByteArray(Convert.ToString(commandParams[i]));
                        if (paramAsBytes.Length > 32)
                            Array.Resize<Byte>(ref paramAsBytes, 32);                        

                        payloadBytes.AddRange(paramAsBytes);
                        break;
                    // The value must be a StringDescriptionPair; its Value is encoded and
                    // truncated exactly like a plain string field.
                    case RdmCommandTemplateItemStringCombobox scb:
                        String selectedString = ((StringDescriptionPair)commandParams[i]).Value;
                        paramAsBytes = StringToByteArray(Convert.ToString(selectedString));
                        if (paramAsBytes.Length > 32)
                            Array.Resize<Byte>(ref paramAsBytes, 32);
                        payloadBytes.AddRange(paramAsBytes);
                        break;
                    // Through ConvertValues, an Int32[] can supply several numbers for one item,
                    // and each is swapped and appended. For example, {1, 2} gives the bytes 00 01
                    // 00 02 on a little-endian host. A number outside Int16 range makes Convert
                    // throw an OverflowException.
                    case RdmCommandTemplateItemInt16Field i16:
                        // Add the parameter to the packet data buffer
                        payloadBytes.AddRange(NumberParamToByteCollection<Int16>(SwapInt16, ConvertValues<Int16>(Convert.ToInt16, commandParams[i])));
                        break;
                    case RdmCommandTemplateItemInt32Field i32:
                        // Add the parameter to the packet data buffer
                        payloadBytes.AddRange(NumberParamToByteCollection<Int32>(SwapInt32, ConvertValues<Int32>(Convert.ToInt32, commandParams[i])));
                        break;
                    case RdmCommandTemplateItemUInt16Field ui16:
                        payloadBytes.AddRange(NumberParamToByteCollection<UInt16>(SwapUInt16, ConvertValues<UInt16>(Convert.ToUInt16, commandParams[i])));
                        break;
                    // Sends the selected entry's Index as two swapped bytes rather than its text.
                    // An Index outside the UInt16 range makes Convert throw.
                    case RdmCommandTemplateItemUInt16Combobox ui16cb:
                        payloadBytes.AddRange(BitConverter.GetBytes(SwapUInt16(Convert.ToUInt16(((IndexDescriptionPair)commandParams[i]).Index))));
                        break;
                    case RdmCommandTemplateItemUInt32Field f32:
                        // Add the parameter to the packet data buffer
                        payloadBytes.AddRange(NumberParamToByteCollection<UInt32>(SwapUInt32, ConvertValues<UInt32>(Convert.ToUInt32, commandParams[i])));
                        break;
                    // Single-byte types need no swapping, so the identity function is passed.
                    case RdmCommandTemplateItemSByteField sb:
                        // Add the parameter to the packet data buffer
                        payloadBytes.AddRange(NumberParamToByteCollection<SByte>(x => x, ConvertValues<SByte>(Convert.ToSByte, commandParams[i])));
                        break;
                    case RdmCommandTemplateItemByteField byteF:
                        payloadBytes.AddRange(NumberParamToByteCollection<Byte>(x => x, ConvertValues<Byte>(Convert.ToByte, commandParams[i])));
                        break;
                    // A single byte holding the selected entry's Index.
                    case RdmCommandTemplateItemByteCombobox byteCb:
                        payloadBytes.Add(Convert.ToByte(((IndexDescriptionPair)commandParams[i]).Index));
                        break;
                    default:
                        throw new ArgumentException("Unknown RDM command data type detected.");
                }

            }
            return payloadBytes.ToArray();
        }
        /// <summary>
        /// Only an Int32[] is expanded element by element. Any other value, including an array of
        /// another element type, goes to the converter as one object, and Convert rejects arrays
        /// because they cannot be converted.
        /// </summary>
        private static TValueType[] ConvertValues<TValueType>(Func<Object, TValueType> convertFunc, Object value)
        {
            List<TValueType> values = new List<TValueType>();
            // accept also int[] values
            Int32[] arrayValues = value as Int32[];
            if (arrayValues != null)
            {
                for (int i = 0; i < arrayValues.Length; i++)
                {
                    values.Add(convertFunc.Invoke(arrayValues[i]));
                }
            }
            else
            {
                values.Add(convertFunc.Invoke(value));
            }

            return values.ToArray();
        }

       

        /// <summary>
        /// Each value is passed through swapFunction, then marshalled in native layout. The output
        /// is therefore values.Length times the type's size: three UInt32 values give 12 bytes.
        /// </summary>
        private static ICollection<Byte> NumberParamToByteCollection<TValueType>(Func<TValueType, TValueType> swapFunction, params TValueType[] values) where TValueType:IComparable<TValueType>,IComparable
        {
            // Create the buffer
            List<Byte> byteCollection = new List<Byte>(values.Length * Marshal.SizeOf<TValueType>());

            // Add all values
            for (int i = 0; i < values.Length; i++)
            {
                // Swap the input value
                TValueType valueToAdd = swapFunction(values[i]);

                byteCollection.AddRange(StructureToBytes<TValueType>(valueToAdd));
            }

            return(byteCollection);
        }

        /// <summary>
        /// Plain ASCII with no length prefix or terminator; callers apply any length limit.
        /// </summary>
        private static Byte[] StringToByteArray(String str)
        {
            ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }
        /// <summary>
        /// Pins the buffer so the garbage collector cannot move it while Marshal.StructureToPtr
        /// writes the value's marshalled bytes. The finally block frees the handle even if
        /// marshalling throws. The array length is Marshal.SizeOf, which is 7 for RdmRealTimeClock
        /// because of Pack = 1.
        /// </summary>
        private static Byte[] StructureToBytes<T>(T structure)
        {
            // Create an array and allocate enough room for the passed in structure
            Byte[] byteArray = new byte[Marshal.SizeOf(typeof(T))];

            // Pin the array
            var hGuard = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            try
            {
                // Copy the structure into the array
                Marshal.StructureToPtr(structure, hGuard.AddrOfPinnedObject(), false);
                return byteArray;
            }
            finally
            {
                // Release the pin
                hGuard.Free();
            }
        }
        /// <summary>
        /// Returns false for an identifier without the Param prefix, or one that
        /// GetIdFromIdentifier maps to -1; callers turn that into an ArgumentException. A duplicate
        /// index is not caught here, because SortedList.Add throws instead.
        /// </summary>
        private static Boolean UpdateRdmParamIndexList(ref SortedList<Int32, Object> cmdIndexParamsTuples, String parameterIdentifier, Object parameterValue)
        {
            if(String.IsNullOrEmpty(parameterIdentifier) ||
                !parameterIdentifier.StartsWith("Param", StringComparison.Ordinal))
            {
                return false;
            }
            Int32 parameterIndex = RdmCommandBuilderBlock.GetIdFromIdentifier(parameterIdentifier);
            if(parameterIndex == -1)
            {
                return false;
            }

            cmdIndexParamsTuples.Add(parameterIndex, parameterValue);            
          
            return true;
        }

        /// <summary>
        /// Each Swap method reverses the bytes BitConverter produced and reads them back, so 0x1234
        /// becomes 0x3412. On a little-endian host, the value's in-memory bytes then come out in
        /// big-endian order.
        /// </summary>
        private static Int16 SwapInt16(Int16 value)
        {
            Byte[] tmp = BitConverter.GetBytes(value);
            Array.Reverse(tmp);
            return BitConverter.ToInt16(tmp, 0);
        }
        private static UInt16 SwapUInt16(UInt16 value)
        {
            Byte[] tmp = BitConverter.GetBytes(value);
            Array.Reverse(tmp);
            return BitConverter.ToUInt16(tmp, 0);
        }

        private static Int32 SwapInt32(Int32 value)
        {
            Byte[] tmp = BitConverter.GetBytes(value);
            Array.Reverse(tmp);
            return BitConverter.ToInt32(tmp, 0);
        }

        private static UInt32 SwapUInt32(UInt32 value)
        {
            Byte[] tmp = BitConverter.GetBytes(value);
            Array.Reverse(tmp);
            return BitConverter.ToUInt32(tmp, 0);
        }
    }
}
