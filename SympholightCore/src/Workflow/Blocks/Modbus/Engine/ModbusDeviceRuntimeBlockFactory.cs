/*
 * Builds ModbusDeviceRuntimeBlock instances for the Modbus device block type. Each block's target
 * id comes from its design-time counterpart, found by block id, and every block created shares the
 * one external Modbus manager passed in.
 */
using System;
using Torverex.Modbus.Devices;
using SympholightCore.Modbus;
using SympholightCore.Workflow.Blocks.Modbus.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Modbus.Engine
{
	public class ModbusDeviceRuntimeBlockFactory : RuntimeBlockFactory
	{
		public ModbusDeviceRuntimeBlockFactory( IDesignTimeWorkflowModel designTimeWorkflow, ExternalModbusManager extModbusManager ) : base( ModbusDeviceBlock.Type )
		{
			_designTimeWorkflow = designTimeWorkflow;
			_extModbusManager = extModbusManager;
		}

		internal override RuntimeBlock CreateRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, Object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
		{
			ModbusDeviceRuntimeBlock block = null;
			// If no design-time block has this id, or it is a different block type, null is
			// returned and no runtime block is created. A null target id is passed as an empty
			// string, which the runtime block treats as unbound.
			if (_designTimeWorkflow.FindBlockByBlockId(blockId) is ModbusDeviceDesignTimeBlock ddtBlock)
			{
				block = new ModbusDeviceRuntimeBlock(owner, notifyInitialized, _extModbusManager, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, ddtBlock?.TargetId == null ? "" : ddtBlock.TargetId );
			}
			return block;
		}

		private readonly IDesignTimeWorkflowModel _designTimeWorkflow;
		private readonly ExternalModbusManager _extModbusManager;
	}
}
