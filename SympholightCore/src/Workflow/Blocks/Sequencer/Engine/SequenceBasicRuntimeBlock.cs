/*
 * Connects a sequence content object to the workflow. Input event ports call Play, Stop, Pause,
 * Resume or Finish on the sequence, and the opacity input sets its opacity. The sequence's
 * Started, Stopped, Paused, Resumed and Completed events fire matching output event ports. Opacity
 * and playback state are mirrored on two output data ports, which are refreshed from
 * property-change notifications of the shared RuntimeContent, filtered to the bound object. When
 * the bound object changes through a target id change or a content object change, handlers move
 * from the old object to the new one and the ports are re-seeded; OnDestroy removes every
 * subscription.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Contracts.Internal.Common;
using Torverex.Scripting.Compatibility;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Sequencer.Engine
{
	/// <summary>
	/// Represents runtime sequence basic block.
	/// </summary>
	internal sealed class SequenceBasicRuntimeBlock : ContentBasedRuntimeBlock<SequenceImpl>
	{
		/// <summary>
		/// Output data port that mirrors the bound sequence's opacity. It is written by the
		/// constructor, both rebinding hooks, OnPortConnected and the property-change handler.
		/// </summary>
		private readonly RuntimeDataPort<double> _opacityOutPort;
		/// <summary>
		/// Output data port that carries the sequence's playback state. It is written at the same
		/// points as the opacity port.
		/// </summary>
		private readonly RuntimeDataPort<long> _playbackStatePort;

		/// <summary>
		/// Initializes a new instance of the <see cref="SequenceBasicRuntimeBlock" /> class.
		/// </summary>
		/// <param name="owner">The reference of workflow which contains this block.</param>
		/// <param name="notifyInitialized">The scheduler which will be
		/// informed when this block is initialized.</param>
		/// <param name="runtimeContent">The runtime container for all runtime project content.</param>
		/// <param name="blockId">The identifier of this block.</param>
		/// <param name="designTimeBlockIdentifier">The identifier of design time block.</param>
		/// <param name="scheduleMode">The schedule mode.</param>
		/// <param name="scheduleInstance">The one time schedule instance.</param>
		/// <param name="targetId">Identifier of target object</param>
		public SequenceBasicRuntimeBlock( RuntimeWorkflowModel owner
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
			  , SequenceBasicBlock.Type
			  , runtimeContent
			  , blockId
			  , designTimeBlockIdentifier
			  , scheduleMode
			  , scheduleInstance
			  , targetId
			)
		{
			// With no bound sequence, no events are hooked here; OnTargetIdChanged or
			// OnContentObjectChanged registers them once an object appears.
			if( RuntimeContentObject != null )
			{
				RegisterSequenceEvents( RuntimeContentObject );
			}
			// This subscribes to property changes of the whole RuntimeContent container, not only
			// this sequence, so the handler must filter by owner. Because the container holds a
			// reference to this handler, OnDestroy has to remove it.
			RuntimeContent.PropertyChanged += HandleRuntimeContentPropertyChanged;

			// wrapper for Sequence.PropertyOpacity
			_opacityOutPort = GetPort<double, double>( SequenceBasicBlock.OpacityOut );
			// Seeds the port so downstream blocks can read opacity before any change notification;
			// with no bound sequence the port gets 0.
			_opacityOutPort.SetValueFromOwner( this, RuntimeContentObject?.Opacity ?? 0 );

			// wrapper for Sequence.PropertyPlaybackState
			_playbackStatePort = GetPort<long, long>( SequenceBasicBlock.SequencePlaybackState );
			// With no bound sequence the port gets the zero value instead of a playback state read
			// from the object.
			_playbackStatePort.SetValueFromOwner( this, RuntimeContentObject?.GetPropertyValue<PlaybackState, PlaybackState>( Sequence.PropertyPlaybackState ) ?? 0 );
		}

		/// <summary>
		/// Called when is valid object destroyed ...
		/// </summary>
		protected override void OnDestroy()
		{
			// Removes the handlers from the currently bound sequence only, so its later events no
			// longer call into this destroyed block.
			if( RuntimeContentObject != null )
			{
				UnregisterSequenceEvents( RuntimeContentObject );
			}
			// Detaches the container-wide property handler added in the constructor.
			if( RuntimeContent != null )
			{
				RuntimeContent.PropertyChanged -= HandleRuntimeContentPropertyChanged;
			}
			base.OnDestroy();
		}

		/// <seealso cref="RuntimeBlock.Run(Object, Object, RuntimePort, out List{RuntimeBlock}, ref Boolean)"/>.
		protected override bool RunInternal( object initiator
		  , object initiatorDescriptor
		  , RuntimePort remoteInitiator
		  , out List<RuntimeBlock> waitingForBlocks
		  , ref bool blockRequestedReschedule
		)
		{
			// The result is true whenever a sequence is bound, even when the descriptor matches no
			// branch or the opacity input is still waiting; it is false only when there is no
			// sequence.
			var playerUpdated = false;
			waitingForBlocks = null;
			if( RuntimeContentObject != null )
			{
				playerUpdated = true;
				// initiatorDescriptor is compared by reference with this block's port descriptors,
				// which identifies the input port that triggered the run.
				if( initiatorDescriptor == SequenceBasicBlock.OpacityIn )
				{
					// The double input is narrowed to float for Opacity; for example, 0.75 becomes
					// 0.75f. A non-null waitingForBlocks goes back to the caller through the out
					// parameter, and in that case the opacity is left unchanged.
					var opacity = ( float )GetInPortValue<double, double>( SequenceBasicBlock.OpacityIn, out waitingForBlocks );
					if( waitingForBlocks == null )
					{
						RuntimeContentObject.Opacity = opacity;
					}
				}
				else if( initiatorDescriptor == SequenceBasicBlock.StartSequence )
				{
					// Output event ports are fired by the Handle* event handlers below, not by
					// these branches.
					RuntimeContentObject.Play();
				}
				else if( initiatorDescriptor == SequenceBasicBlock.StopSequence )
				{
					RuntimeContentObject.Stop();
				}
				else if( initiatorDescriptor == SequenceBasicBlock.PauseSequence )
				{
					RuntimeContentObject.Pause();
				}
				else if( initiatorDescriptor == SequenceBasicBlock.ResumeSequence )
				{
					RuntimeContentObject.Resume();
				}
				else if( initiatorDescriptor == SequenceBasicBlock.FinishSequence )
				{
					RuntimeContentObject.Finish();
				}
			}
			return playerUpdated;
		}

		/// <summary>
		/// Called when the identifier of the target object was changed.
		/// </summary>
		/// <param name="newTargetId">New target identifier.</param>
		/// <param name="oldTargetId">Old target identifier.</param>
		protected override void OnTargetIdChanged( string newTargetId, string oldTargetId )
		{
			// Handlers are removed from the object bound before the base call.
			// RuntimeContentObject is read again afterward because it may then refer to a
			// different sequence.
			if( RuntimeContentObject != null )
			{
				UnregisterSequenceEvents( RuntimeContentObject );
			}
			base.OnTargetIdChanged( newTargetId, oldTargetId );
			if( RuntimeContentObject != null )
			{
				RegisterSequenceEvents( RuntimeContentObject );

				// update port values
				_opacityOutPort.SetValueFromOwner( this, RuntimeContentObject?.Opacity ?? 0 );
				// Re-seeds both ports from the newly bound sequence. When the new target has no
				// object, nothing is written and the ports keep their previous values.
				_playbackStatePort.SetValueFromOwner( this, RuntimeContentObject?.GetPropertyValue<PlaybackState, PlaybackState>( Sequence.PropertyPlaybackState ) ?? 0 );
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
			// Moves the five event handlers from the old object to the new one, so events from
			// only the current sequence reach this block.
			base.OnContentObjectChanged( oldObject, newObject );
			if( oldObject != null )
			{
				UnregisterSequenceEvents( oldObject );
			}
			if( newObject != null )
			{
				RegisterSequenceEvents( newObject );

				// update port values
				_opacityOutPort.SetValueFromOwner( this, newObject.GetPropertyValue<float, float>( Sequence.PropertyOpacity ) );
				// Opacity is read here through Sequence.PropertyOpacity as a float, while the
				// constructor and OnTargetIdChanged use the Opacity member.
				_playbackStatePort.SetValueFromOwner( this, newObject.GetPropertyValue<PlaybackState, PlaybackState>( Sequence.PropertyPlaybackState ) );
			}
		}

		/// <seealso cref="RuntimeBlock.OnPortConnected(WorkflowConnection{RuntimePort})"/>.
		protected override void OnPortConnected( WorkflowConnection<RuntimePort> connection )
		{
			// Only connections whose OutPort matches one of this block's two data-port descriptors
			// are handled. That port is written again with the current property value when the
			// connection is made.
			base.OnPortConnected( connection );
			if( RuntimeContentObject != null )
			{
				if( connection.OutPort.PortDescriptor == _opacityOutPort.PortDescriptor )
				{
					_opacityOutPort.SetValueFromOwner( this, RuntimeContentObject.GetPropertyValue<float, float>( Sequence.PropertyOpacity ) );
				}
				else if( connection.OutPort.PortDescriptor == _playbackStatePort.PortDescriptor )
				{
					_playbackStatePort.SetValueFromOwner( this, RuntimeContentObject.GetPropertyValue<PlaybackState, PlaybackState>( Sequence.PropertyPlaybackState ) );
				}
			}
		}

		private void HandleRuntimeContentPropertyChanged( object sender
		  , ValueEventArgs<RuntimeProperty> e
		)
		{
			// The container reports changes for all of its objects; the reference comparison drops
			// any property not owned by the bound sequence.
			if( RuntimeContentObject == e.Value.OwnerObject )
			{
				// Sequence.PropertyOpacity
				if( e.Value.Description == Sequence.PropertyOpacity )
				{
					// The cast assumes PropertyOpacity is a float property; any other runtime type
					// would throw InvalidCastException here.
					var opacity = ( RuntimeProperty<float> )e.Value;
					_opacityOutPort.SetValueFromOwner( this, opacity.Value );
				}
				// Sequence.PropertyPlaybackState
				else if( e.Value.Description == Sequence.PropertyPlaybackState )
				{
					var playbackState = ( RuntimeProperty<PlaybackState> )e.Value;
					_playbackStatePort.SetValueFromOwner( this, playbackState.Value );
				}
			}
		}

		/// <summary>
		/// The port is looked up on every event. Because of the 'as' cast and ?., a missing port or
		/// one that is not an event output port is skipped without error.
		/// </summary>
		private void HandleSequenceStarted( object sender
		  , EventArgs e
		)
		{
			var outPort = GetPort( SequenceBasicBlock.SequenceStarted ) as RuntimeEventOutPort;
			outPort?.FireEvent();
		}

		private void HandleSequenceStopped( object sender
		  , EventArgs e
		)
		{
			var outPort = GetPort( SequenceBasicBlock.SequenceStopped ) as RuntimeEventOutPort;
			outPort?.FireEvent();
		}

		private void HandleSequencePaused( object sender
		  , EventArgs e
		)
		{
			var outPort = GetPort( SequenceBasicBlock.SequencePaused ) as RuntimeEventOutPort;
			outPort?.FireEvent();
		}

		private void HandleSequenceResumed( object sender
		  , EventArgs e
		)
		{
			var outPort = GetPort( SequenceBasicBlock.SequenceResumed ) as RuntimeEventOutPort;
			outPort?.FireEvent();
		}

		private void HandleSequenceCompleted( object sender
		  , EventArgs e
		)
		{
			var outPort = GetPort( SequenceBasicBlock.SequenceCompleted ) as RuntimeEventOutPort;
			outPort?.FireEvent();
		}

		/// <summary>
		/// Register and Unregister must cover the same five events; registering twice without
		/// unregistering would make each output port fire twice.
		/// </summary>
		private void RegisterSequenceEvents( SequenceImpl sequence )
		{
			sequence.Started += HandleSequenceStarted;
			sequence.Stopped += HandleSequenceStopped;
			sequence.Paused += HandleSequencePaused;
			sequence.Resumed += HandleSequenceResumed;
			sequence.Completed += HandleSequenceCompleted;
		}

		private void UnregisterSequenceEvents( SequenceImpl sequence )
		{
			sequence.Started -= HandleSequenceStarted;
			sequence.Stopped -= HandleSequenceStopped;
			sequence.Paused -= HandleSequencePaused;
			sequence.Resumed -= HandleSequenceResumed;
			sequence.Completed -= HandleSequenceCompleted;
		}

	}
}
