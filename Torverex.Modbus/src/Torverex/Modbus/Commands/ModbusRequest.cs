/*
 * Base class for one Modbus request within a command sequence. It builds the PDU through the
 * subclass's CreateModbusCommandFrame, sends it to the device, then polls the device's response
 * queue until a reply arrives or the deadline passes. CommandState moves from SendRequest to
 * WaitForResponse on Send, and to RequestFinished only after a reply evaluated as valid data; the
 * sequence reads this state to choose its next step. Each evaluated outcome is written back to the
 * owning value as its read or write response state. Parsed words land in the sequence's shared
 * ResponseWordValues dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus.Commands
{
    abstract class ModbusRequest : IDisposable
    {
        public enum ReceiveResult
        {
            Wait,
            DoneOk,
            DoneError,
            Abort
        }
        private readonly int _responseTimeoutInMilliseconds;
        private bool _isDisposed;
        /// <summary>
        /// Deadline in UTC DateTime ticks, set by Send; it stays zero until the first send.
        /// </summary>
        private long _waitForResponseUntil;
        public readonly ushort ModbusStartAddress;
        public readonly List<ushort> ModbusValues;
        public readonly ModbusRequestCommandSequence CommandSequence;

        protected ModbusRequest(ModbusRequestCommandSequence commandSequence, ModbusFunctionCode functionCode,
            ushort modbusStartAddress, List<ushort> modbusValues, int deviceResponseTimeoutInMilliseconds)
        {
            _isDisposed = false;
            CommandSequence = commandSequence;
            FunctionCode = functionCode;
            ModbusStartAddress = modbusStartAddress;
            // The values are copied, so later changes to the caller's list do not alter this
            // request.
            ModbusValues = new List<ushort>(modbusValues);
            CommandState = ModbusCommandState.SendRequest;

            _waitForResponseUntil = 0;
            // Uses the larger of the value's own timeout and the device timeout; for example, 200
            // ms on the value and 1000 ms on the device gives 1000 ms.
            _responseTimeoutInMilliseconds = 
                commandSequence.ModbusValue.ValueConfig.ResponseTimeoutInMilliseconds < deviceResponseTimeoutInMilliseconds
                    ? deviceResponseTimeoutInMilliseconds
                    : commandSequence.ModbusValue.ValueConfig.ResponseTimeoutInMilliseconds;
        }

        public abstract byte[] CreateModbusCommandFrame();

        public void Dispose()
        {
            Dispose(!_isDisposed);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _isDisposed = true;
            }
        }

        public ModbusFunctionCode FunctionCode { get; }

        public ModbusCommandState CommandState { get; private set; }

        protected IModbusValue ModbusValue => CommandSequence.ModbusValue;

        public void Send(IInternalModbusDevice modbusDevice)
        {

            // A tick is 100 ns, so 10000 ticks make a millisecond; a 500 ms timeout puts the
            // deadline 5,000,000 ticks ahead. The deadline is set before the frame goes out, so
            // the wait also covers the send.
            _waitForResponseUntil = DateTime.UtcNow.Ticks + (10000L * _responseTimeoutInMilliseconds);
            modbusDevice.SendPduFrameToBus(CreateModbusCommandFrame());
            CommandState = ModbusCommandState.WaitForResponse;
        }

        public ReceiveResult Receive(IInternalModbusDevice modbusDevice)
        {
            // With an empty queue the request aborts only once the deadline has strictly passed,
            // and records NoResponse on the value; until then it keeps waiting.
            if (!modbusDevice.ResponseCommands.TryDequeue(out var response))
            {
                if (_waitForResponseUntil < DateTime.UtcNow.Ticks)
                {
                    SetCurrentResponseState(ModbusValueResponseState.NoResponse);
                    return ReceiveResult.Abort;
                }
                else
                {
                    return ReceiveResult.Wait;
                }
            }

            // Only the first queued response is evaluated. Anything else left in the device queue
            // is dropped so it cannot be matched to a later request.
            modbusDevice.ResponseCommands.Clear();

            // Only ValidData finishes the request. Error codes and invalid replies record their
            // state and abort, leaving CommandState at WaitForResponse.
            switch (response.EvaluateResponse(this, CommandSequence.ResponseWordValues))
            {
                case ModbusResponseResult.ValidData:
                    SetCurrentResponseState(ModbusValueResponseState.Ok);
                    CommandState = ModbusCommandState.RequestFinished;
                    return ReceiveResult.DoneOk;

                case ModbusResponseResult.ValidErrorCode:
                    SetCurrentResponseState(ModbusValueResponseState.ErrorResponse);
                    break;

                case ModbusResponseResult.Invalid:
                    SetCurrentResponseState(ModbusValueResponseState.InvalidResponse);
                    break;
            }
            return ReceiveResult.Abort;
        }

        /// <summary>
        /// Appends the function code as the first PDU byte; the result is always true.
        /// </summary>
        protected bool AddFunctionCodeToFrame(ModbusFunctionCode functionCode, ref List<byte> frameBytes)
        {
            frameBytes.Add((byte)functionCode);
            return true;
        }

        /// <summary>
        /// Chooses between read and write state by matching the function code's name,
        /// case-insensitively, first against the ModbusReadFunction names and then against the
        /// ModbusWriteFunction names. A code found in neither, or a value that is not an
        /// IInternalModbusValue, records nothing.
        /// </summary>
        private void SetCurrentResponseState(ModbusValueResponseState responseState)
        {
            if (ModbusValue is IInternalModbusValue modbusValue)
            {
                if (Enum.TryParse(FunctionCode.ToString(), true, out ModbusReadFunction readFunction))
                {
                    modbusValue.ReadResponse = responseState;
                }
                else if (Enum.TryParse(FunctionCode.ToString(), true, out ModbusWriteFunction writeFunction))
                {
                    modbusValue.WriteResponse = responseState;
                }
            }
        }
    }
}
