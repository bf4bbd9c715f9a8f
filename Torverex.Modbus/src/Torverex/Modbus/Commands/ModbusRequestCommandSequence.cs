/*
 * Runs the ordered requests built for one value and function code as a step-by-step state machine.
 * Each Execute call sends, polls or advances one request, then tells the scheduler whether to run
 * again at once, run again after a pause, or stop. All requests share ResponseWordValues, so the
 * words parsed from several replies are collected in one address-keyed map. Only after the last
 * request of a read sequence succeeds is that map handed to the value through UpdateValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    class ModbusRequestCommandSequence
    {
        public enum ExecuteResult
        {
            ExecuteNext,
            SleepAndExecuteNext,
            Finished
        }
        public IInternalModbusValue ModbusValue { get; }
        public List<ModbusRequest> ModbusCommands { get; }
        public readonly SortedDictionary<ushort, ModbusWordValue> ResponseWordValues;
        public readonly ModbusFunctionCode FunctionCode;
        public readonly bool IsReadFunction;

        /// <summary>
        /// Position of the request being worked on. It starts at zero and moves forward only in the
        /// RequestFinished branch of Execute.
        /// </summary>
        private int _currentCommandIndex;
        
        public ModbusRequestCommandSequence(IInternalModbusValue modbusValue, ModbusFunctionCode functionCode)
        {
            ModbusValue = modbusValue;
            FunctionCode = functionCode;
            ModbusCommands = new List<ModbusRequest>();
            ResponseWordValues = new SortedDictionary<ushort, ModbusWordValue>();
            // The code is checked as its byte value against the ModbusReadFunction values, so
            // whether a sequence counts as a read depends on those numeric values matching.
            IsReadFunction = Enum.IsDefined(typeof(ModbusReadFunction), (int)(byte)functionCode);
        }

        
        /// <summary>
        /// Returns null once the index has run past the list, which includes an empty sequence;
        /// Execute treats that as finished.
        /// </summary>
        public ModbusRequest GetCurrentModbusCommand()
        {
            if (_currentCommandIndex < 0 || _currentCommandIndex >= ModbusCommands.Count)
            {
                return null;
            }

            return ModbusCommands[_currentCommandIndex];
        }

        public void AddModbusCommand(ModbusRequest modbusRequest)
        {
            ModbusCommands.Add(modbusRequest);
        }

        /// <summary>
        /// Each call performs one step for the current request. A device that is not an
        /// IInternalModbusDevice ends the sequence at once.
        /// </summary>
        public ExecuteResult Execute(IModbusDevice modbusDevice)
        {
            ModbusRequest modbusRequest = GetCurrentModbusCommand();
            if (modbusRequest == null)
            {
                return ExecuteResult.Finished;
            }

            if (modbusDevice is IInternalModbusDevice internalModbusDevice)
            {
                switch (modbusRequest.CommandState)
                {
                    // After sending, the caller should pause before polling for the reply.
                    case ModbusCommandState.SendRequest:
                        modbusRequest.Send(internalModbusDevice);
                        return ExecuteResult.SleepAndExecuteNext;

                    case ModbusCommandState.WaitForResponse:
                        switch (modbusRequest.Receive(internalModbusDevice))
                        {
                            case ModbusRequest.ReceiveResult.Wait: 
                                return ExecuteResult.SleepAndExecuteNext;
                            case ModbusRequest.ReceiveResult.DoneOk:
                                // On the last request, a read sequence pushes the collected words
                                // to the value, while a write sequence just finishes. Otherwise
                                // ExecuteNext leads to the RequestFinished branch on the next
                                // call, which moves the index on.
                                if (_currentCommandIndex + 1 >= ModbusCommands.Count)
                                {
                                    if (IsReadFunction)
                                    {
                                        ModbusValue.UpdateValue(ResponseWordValues, false);
                                    }
                                    return ExecuteResult.Finished;
                                }
                                return ExecuteResult.ExecuteNext;

                            case ModbusRequest.ReceiveResult.DoneError:
                                return ExecuteResult.Finished;

                            // A timeout or a rejected reply stops the whole sequence; later
                            // requests are not sent.
                            case ModbusRequest.ReceiveResult.Abort:
                                return ExecuteResult.Finished;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                    // Advances to the next request, whose state is still SendRequest, so the
                    // following call sends it; past the end, the sequence finishes.
                    case ModbusCommandState.RequestFinished:
                        _currentCommandIndex++;
                        if (_currentCommandIndex < ModbusCommands.Count)
                        {
                            return ExecuteResult.ExecuteNext;
                        }
                        break;

                    default:
                        break;
                }
            }

            return ExecuteResult.Finished;
        }
    }
}
