/*
 * Presents any runtime workflow block to the web API as a read-only view. Id, display name and
 * type are forwarded from the wrapped block. Ports and properties are forwarded too but left out
 * of JSON, so serialized output carries only those three fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Torverex.Contracts.Workflow;

using Newtonsoft.Json;

namespace SympholightWebApi.Entities.Workflow
{
	public class WorkflowBlock : IRuntimeBlock
	{
		private readonly IRuntimeBlock _runtimeBlock;

		public WorkflowBlock(IRuntimeBlock runtimeBlock)
		{
			if (runtimeBlock == null)
			{
				throw new ArgumentNullException(nameof(runtimeBlock));
			}

			_runtimeBlock = runtimeBlock;
		}

		[ReadOnly(true)]
		public Guid Id => _runtimeBlock.Id;

		[ReadOnly(true)]
		public string DisplayName => _runtimeBlock.DisplayName;

		[ReadOnly(true)]
		public string Type => _runtimeBlock.Type;

		[JsonIgnore]
		public IEnumerable<IRuntimePort> Ports => _runtimeBlock.Ports;

		[JsonIgnore]
		public IEnumerable<IRuntimeBlockProperty> Properties => _runtimeBlock.Properties;
	}
}
