using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
	/// <summary>
	/// Represents runtime sequence cue control block.
	/// </summary>
	internal sealed class SequenceCueControlRuntimeBlock : ContentBasedRuntimeBlock<SequenceImpl>
	{
		/// <summary>
		/// Holds the 1-based cue number to jump to; it is read only when the GoToCue event arrives.
		/// </summary>
		private readonly RuntimeDataPort<long> _portGoToCue;
		/// <summary>
		/// Reports the current cue as a 1-based number, matching the numbering of the GoToCue port.
		/// </summary>
		private readonly RuntimeDataPort<long> _portCurrentCue;
		private readonly RuntimeEventOutPort _portCueCompleted;
		private readonly RuntimeEventOutPort _portCueChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="SequenceCueControlRuntimeBlock" /> class.
		/// </summary>
		/// <param name="owner">The reference of workflow which contains this block.</param>
		/// <param name="notifyInitialized">The scheduler which will
		///			be informed when this block is initialized.</param>
		/// <param name="runtimeContent">The runtime container for all runtime project content.</param>
		/// <param name="blockId">The identifier of this block.</param>
		/// <param name="designTimeBlockIdentifier">The identifier of design time block.</param>
		/// <param name="scheduleMode">The schedule mode.</param>
		/// <param name="scheduleInstance">The one time schedule instance.</param>
		/// <param name="targetId">Identifier of target object</param>
		public SequenceCueControlRuntimeBlock( RuntimeWorkflowModel owner
			, INotifyInitialized notifyInitialized
			, RuntimeContent runtimeContent
			, Guid blockId
			, object designTimeBlockIdentifier
			, WorkflowScheduleModes scheduleMode
			, Guid scheduleInstance
			, string targetId
		)
			: base(
				owner
			  , notifyInitialized
			  , SequenceCueControlBlock.Type
			  , runtimeContent
			  , blockId
			  , designTimeBlockIdentifier
			  , scheduleMode
			  , scheduleInstance
			  , targetId
			)
		{
			_portGoToCue = GetPort<long, long>( SequenceCueControlBlock.GoToCue );
			_portCurrentCue = GetPort<long, long>( SequenceCueControlBlock.CurrentCue );
			// Direct casts throw if the block type ever defines these ports as something other
			// than event out ports.
			_portCueCompleted = ( RuntimeEventOutPort )GetPort( SequenceCueControlBlock.CueCompleted );
			_portCueChanged = ( RuntimeEventOutPort )GetPort( SequenceCueControlBlock.CueChanged );

			var sequence = RuntimeContentObject;
			if( sequence != null )
			{
				RegisterSequenceEvents( sequence );
			}
		}

		/// <summary>
		/// Called when is valid object destroyed ...
		/// </summary>
		protected override void OnDestroy()
		{
			var sequence = RuntimeContentObject;
			if( sequence != null )
			{
				UnregisterSequenceEvents( sequence );
			}
			base.OnDestroy();
		}

		/// <summary>
		/// Called when the identifier of the target object was changed.
		/// </summary>
		/// <param name="newTargetId">New target identifier.</param>
		/// <param name="oldTargetId">Old target identifier.</param>
		protected override void OnTargetIdChanged( string newTargetId, string oldTargetId )
		{
			var sequence = RuntimeContentObject;
			if( sequence != null )
			{
				UnregisterSequenceEvents( sequence );
			}
			base.OnTargetIdChanged( newTargetId, oldTargetId );
			// Re-read after base because the target change may have resolved to a different
			// sequence.
			sequence = RuntimeContentObject;
			if( sequence != null )
			{
				RegisterSequenceEvents( sequence );
			}
		}

		/// <summary>
		/// Called when content object was changed.
		/// <see cref="ContentBasedRuntimeBlock{T}.RuntimeContentObject">ContentBasedRuntimeBlock.RuntimeContentObject</see>.
		/// </summary>
		/// <param name="oldObject">Old runtime content object.</param>
		/// <param name="newObject">New runtime content object.</param>
		protected override void OnContentObjectChanged( SequenceImpl oldObject, SequenceImpl newObject )
		{
			base.OnContentObjectChanged( oldObject, newObject );
			if( oldObject != null )
			{
				UnregisterSequenceEvents( oldObject );
			}
			if( newObject != null )
			{
				RegisterSequenceEvents( newObject );
			}
		}

		/// <seealso cref="RuntimeBlock.Run(Object, Object, RuntimePort, out List{RuntimeBlock}, ref Boolean)"/>.
		protected override bool RunInternal( object initiator
		  , object initiatorDescriptor
		  , RuntimePort remoteInitiator
		  , out List<RuntimeBlock> waitingForBlocks
		  , ref bool blockRequestedReschedule
		)
		{
			var playerUpdated = false;
			waitingForBlocks = null;
			var sequence = RuntimeContentObject;
			if( sequence != null )
			{
				playerUpdated = true;
				// A run with no initiator does nothing but still returns true when a sequence
				// exists.
				if( initiator != null && initiatorDescriptor != null )
				{
					if( initiatorDescriptor == SequenceCueControlBlock.GoToNextCue )
					{
						sequence.GoToNextCue();
					}
					else if( initiatorDescriptor == SequenceCueControlBlock.GoToPrevCue )
					{
						sequence.GoToPreviousCue();
					}
					else if( initiatorDescriptor == SequenceCueControlBlock.GoToCue )
					{
						// The long is narrowed to int; values outside the cue range are rejected
						// inside GoToCue.
						GoToCue( ( int )_portGoToCue.CurrentValue );
					}
				}
			}
			return playerUpdated;
		}

		private void GoToCue( int goToCue )
		{
			var cues = RuntimeContentObject?.GetPropertyValue<CollectionPropertyValue<DesignTimeContentObject>, IList<RuntimeContentObject>>( Sequence.PropertyCues );
			// The index is 1-based: for three cues only 1 to 3 are accepted, and 0, negatives or 4
			// are ignored.
			if( cues != null && goToCue > 0 && goToCue <= cues.Count )
			{
				// Cue 1 maps to list index 0; entries that are not SequenceCueImpl are skipped
				// silently.
				var cue = cues[ goToCue - 1 ] as SequenceCueImpl;
				if( cue != null )
				{
					RuntimeContentObject?.GoToCue( cue );
				}
			}
		}

		private void HandleSequenceCueChanged( object sender
		  , ValueEventArgs<int> e
		)
		{
			// The event fires before the port is updated, so listeners reacting to it at once may
			// still read the previous cue number.
			_portCueChanged.FireEvent();
			// The sequence reports a 0-based index; adding 1 turns index 2 into cue 3.
			_portCurrentCue.SetValueFromOwner( this, e.Value + 1 );
		}

		private void HandleSequenceCueCompleted( object sender
		  , EventArgs e
		)
		{
			_portCueCompleted.FireEvent();
		}

		private void RegisterSequenceEvents( SequenceImpl sequence )
		{
			sequence.CueChanged += HandleSequenceCueChanged;
			sequence.CueCompleted += HandleSequenceCueCompleted;
		}

		private void UnregisterSequenceEvents( SequenceImpl sequence )
		{
			sequence.CueChanged -= HandleSequenceCueChanged;
			sequence.CueCompleted -= HandleSequenceCueCompleted;
		}

	}
}
