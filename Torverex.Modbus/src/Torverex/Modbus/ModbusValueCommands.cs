using System;
using System.Collections.Generic;
using Torverex.Modbus.Commands;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Modbus;

namespace Torverex.Modbus
{
	/// <summary>
	/// Groups all commands of one Modbus value.
	/// </summary>
	internal sealed class ModbusValueCommands
	{
		public enum RequestState
		{
			Finished,
			Pending,
			Error
		}

		public ModbusValueCommands(IInternalModbusValue modbusValue, ModbusFunctionCode readFunctionCode)
		{
			this.ModbusValue = modbusValue;
			this.functionCode = readFunctionCode;
			this.ModbusCommands = new List<ModbusCommand>();
			this.registerValues = new SortedDictionary<ushort, ModbusRegisterValue>();
			// The byte cast keeps only the low 8 bits of the function code before the
			// defined-value check.
			this.isReadFunction = Enum.IsDefined(typeof(ModbusReadFunction), (int)(byte)readFunctionCode);
		}

		public IInternalModbusValue ModbusValue
		{
			get;
		}

		public List<ModbusCommand> ModbusCommands
		{
			get;
		}

		/// <summary>
		/// Returns null once the index has moved past the last command.
		/// </summary>
		public ModbusCommand GetCurrentCommand()
		{
			return (this._nextCommandIndex < 0 || this._nextCommandIndex >= this.ModbusCommands.Count) ? null : this.ModbusCommands[this._nextCommandIndex];
		}

		public void AddCommand(ModbusCommand commandInfo)
		{
			this.ModbusCommands.Add(commandInfo);
		}

		public RequestState ProcessNextCommand(IModbusDevice device)
		{
			ModbusCommand commandInfo = this.GetCurrentCommand();
			if (commandInfo is null)
			{
				return ModbusValueCommands.RequestState.Error;
			}

			if (device is ModbusDeviceBase clientService)
			{
				switch (commandInfo.CommandState)
				{
					case ModbusCommandState.SendRequest:
					{
						commandInfo.WriteModbusRequest(clientService);
						return ModbusValueCommands.RequestState.Pending;
					}
					case ModbusCommandState.WaitForResponse:
					{
						switch (commandInfo.ReadModbusResponse(clientService))
						{
							case ModbusCommand.RequestState.Pending:
							{
								return ModbusValueCommands.RequestState.Pending;
							}
							case ModbusCommand.RequestState.Finished:
							{
								// Register values are written back to the device value only after
								// the last command of a read, when all responses have been
								// collected.
								if (this._nextCommandIndex + 1 >= this.ModbusCommands.Count)
								{
									if (this.isReadFunction)
									{
										this.ModbusValue.UpdateValue(this.registerValues, false);
									}

									return ModbusValueCommands.RequestState.Error;
								}
								return ModbusValueCommands.RequestState.Finished;
							}
							case ModbusCommand.RequestState.Error:
							{
								return ModbusValueCommands.RequestState.Error;
							}
							case ModbusCommand.RequestState.Timeout:
							{
								return ModbusValueCommands.RequestState.Error;
							}
							default:
							{
								throw new ArgumentOutOfRangeException();
							}
						}
					}
					case ModbusCommandState.RequestFinished:
					{
						// The index moves on only here, so each command is sent and answered
						// before the next one starts.
						this._nextCommandIndex += 1;
						if (this._nextCommandIndex < this.ModbusCommands.Count)
						{
							return ModbusValueCommands.RequestState.Finished;
						}

						break;
					}
				}
			}

			// Devices that are not client services always get Error.
			return ModbusValueCommands.RequestState.Error;
		}

		public readonly SortedDictionary<ushort, ModbusRegisterValue> registerValues;

		public readonly ModbusFunctionCode functionCode;

		private int _nextCommandIndex;

		public readonly bool isReadFunction;
	}
}
