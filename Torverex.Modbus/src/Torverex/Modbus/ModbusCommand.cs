using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Torverex.Modbus.Annotations;
using Torverex.Modbus.Commands;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
	/// <summary>
	/// Base class of a single Modbus command that sends its request and processes the response.
	/// </summary>
	internal abstract class ModbusCommand : IDisposable
	{
		protected ModbusCommand(ModbusValueCommands modbusCommands, ModbusFunctionCode modbusFunctionCode, ushort startAddress, List<ushort> addressValues, int responseTimeout)
		{
			this.disposed = false;
			this.modbusCommands = modbusCommands;
			this._functionCode = modbusFunctionCode;
			this.startAddress = startAddress;
			this.addressValues = new List<ushort>(addressValues);
			this.CommandState = ModbusCommandState.SendRequest;
			this.responseDeadline = 0L;
			// The longer of the configured timeout and the passed timeout is used.
			this.timeout = ((modbusCommands.ModbusValue.ValueConfig.ResponseTimeoutInMilliseconds < responseTimeout)
				? responseTimeout
				: modbusCommands.ModbusValue.ValueConfig.ResponseTimeoutInMilliseconds);
		}

		public void Dispose()
		{
			this.Dispose(!this.disposed);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.disposed = true;
			}
		}

		public ModbusFunctionCode FunctionCode => this._functionCode;

		public ModbusCommandState CommandState
		{
			get;
			private set;
		}

		protected IModbusValue ModbusValue => this.modbusCommands.ModbusValue;

		public abstract byte[] BuildRequest();

		public void WriteModbusRequest(ModbusDeviceBase clientService)
		{
			// One tick is 100 ns, so 10000 ticks make one millisecond; a 150 ms timeout sets the
			// deadline 1,500,000 ticks from now.
			this.responseDeadline = DateTime.UtcNow.Ticks + TimeSpan.TicksPerMillisecond * this.timeout;
			// The deadline is set before the request is sent, so the time spent sending counts
			// against the timeout.
			clientService.ProcessOutgoingData(this.BuildRequest());
			this.CommandState = ModbusCommandState.WaitForResponse;
		}

		public RequestState ReadModbusResponse(ModbusDeviceBase clientService)
		{
			if (!clientService.ResponseCommands.TryDequeue(out ModbusResponse modbusResponse))
			{
				if (this.responseDeadline < DateTime.UtcNow.Ticks)
				{
					this.SetResponseState(ModbusValueResponseState.NoResponse);

					return RequestState.Timeout;
				}

				return RequestState.Pending;
			}

			// After one response is taken, the rest of the queue is discarded so that older
			// replies are not read by the next command.
			clientService.ResponseCommands.Clear();
			switch (modbusResponse.IsValidResponse(this, this.modbusCommands.registerValues))
			{
				case ModbusResponseResult.ValidData:
				{
					this.SetResponseState(ModbusValueResponseState.Ok);
					this.CommandState = ModbusCommandState.RequestFinished;
					return RequestState.Finished;
				}
				case ModbusResponseResult.ValidErrorCode:
				{
					this.SetResponseState(ModbusValueResponseState.ErrorResponse);
					break;
				}
				case ModbusResponseResult.Invalid:
				{
					this.SetResponseState(ModbusValueResponseState.InvalidResponse);
					break;
				}
			}
			// Error codes and invalid responses are both reported to the caller as Timeout.
			return RequestState.Timeout;
		}

		protected bool AddFunctionCode(ModbusFunctionCode modbusFunctionCode, ref List<byte> responseData)
		{
			responseData.Add((byte)modbusFunctionCode);

			return true;
		}

		private void SetResponseState(ModbusValueResponseState modbusValueResponseState)
		{
			IInternalModbusValue? modbusValue = this.ModbusValue as IInternalModbusValue;
			if (modbusValue is not null)
			{
				// The function code name decides whether the read or the write state is updated; a
				// name in neither enum changes nothing.
				if (Enum.TryParse(FunctionCode.ToString(), ignoreCase: true, out ModbusReadFunction modbusReadFunction))
				{
					modbusValue.ReadResponse = modbusValueResponseState;
				}
				else if (Enum.TryParse(FunctionCode.ToString(), ignoreCase: true, out ModbusWriteFunction modbusWriteFunction))
				{
					modbusValue.WriteResponse = modbusValueResponseState;
				}
			}
		}

		public enum RequestState
		{
			Pending,
			Finished,
			Error,
			Timeout
		}

		private readonly int timeout;

		public readonly ushort startAddress;

		public readonly List<ushort> addressValues;

		public readonly ModbusValueCommands modbusCommands;

		private long responseDeadline;

		private bool disposed;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ModbusFunctionCode _functionCode;
	}
}
