/*
 * Event payload carrying the design-time block that was updated.
 */
using System;

namespace SympholightCore.Workflow.Model {
	public sealed class BlockUpdatedEventArgs : EventArgs {
		public BlockUpdatedEventArgs(IDesignTimeBlock block) {
			this.Block = block;
		}

		public IDesignTimeBlock Block { get; }
	}
}
