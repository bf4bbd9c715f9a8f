/*
 * Keeps a repository of sequence objects in step with runtime and design-time content. When
 * runtime content of the sequence type is added, it creates an entry keyed by the content GUID's
 * string form, initializes it from the design-time object and the runtime sequence, and commits
 * it. When content is removed, it deletes the entry with the same key. Design-time changes to the
 * loop flag and the display name are pushed into the matching entry, and the event subscriptions
 * made in the constructor are removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using Torverex.DistributedData;
using Torverex.Encore.Properties;
using Torverex.Model.Dmx.Content;
using Torverex.OldRenderEngine.Sequencer.Engine;

namespace Torverex.Sympholight.EDmx
{
	public class SequenceRepositorySympholight : SequenceRepository<SequenceSympholight>, IDisposable
	{
		/// <summary>
		/// Both content sources are resolved from IoC when the repository is built; they are the
		/// event sources that drive entry creation, deletion and property updates.
		/// </summary>
		private readonly DesignTimeContent _designTimeContent = IoC.Get<DesignTimeContent>();
		private readonly RuntimeContent _runtimeContent = IoC.Get<RuntimeContent>();

		public SequenceRepositorySympholight(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories)
			: base(instanceRepositoryPool, functionRepositories, false)
		{
			// These handlers stay attached until Dispose is called, so a repository that is never
			// disposed keeps receiving content events.
			_runtimeContent.ContentChanged += RuntimeContentChanged;
			_designTimeContent.PropertyChanged += RuntimeSequencePropertyChanged;
		}

		public void Dispose()
		{
			_runtimeContent.ContentChanged -= RuntimeContentChanged;
			_designTimeContent.PropertyChanged -= RuntimeSequencePropertyChanged;
		}

		protected override SequenceSympholight Construct(string type, string identifier)
		{
			return new SequenceSympholight(this, type, identifier);
		}

		/// <summary>
		/// The key is contentGuid.ToString(), the same form the handlers below use with GetObject
		/// and DeleteObject. If the design-time lookup is null, or the runtime instance is not a
		/// SequenceImpl, the created object gets neither Initialize nor Commit.
		/// </summary>
		private void CreateRepositoryEntry(Guid contentGuid)
		{
			var designTime = _designTimeContent.GetObjectById(contentGuid);
			var sequence = _runtimeContent.GetInstance(contentGuid, true) as SequenceImpl;

			var repositorySequence = CreateObject(Torverex.Encore.Properties.Encore.StateSequence, contentGuid.ToString());
			if (repositorySequence is not null && designTime is not null && sequence is not null)
			{
				repositorySequence.Initialize(designTime, sequence);
				repositorySequence.Commit();
			}
		}

		private void RuntimeSequencePropertyChanged(object sender, DesignTimePropertyEventArgs args)
		{
			// Only two properties matter: a loop change goes to DoLoop, a display-name change goes
			// to DisplayName, and every other property is ignored. Both setters commit only when
			// the value actually differs.
			if (!ReferenceEquals(args.Property.Description, Content.Model.Sequence.PropertyLoop))
			{
				if (ReferenceEquals(args.Property.Description, BaseContentClass.PropertyDisplayName))
				{
					var sequence = (SequenceSympholight?)GetObject(args.Property.OwnerObject.ID.ToString());
					if (sequence != null)
						sequence.DisplayName = (string?)args.Property.Value;
				}
				return;
			}

			var repositorySequence = (SequenceSympholight?)GetObject(args.Property.OwnerObject.ID.ToString());
			if (repositorySequence != null)
				repositorySequence.DoLoop = (bool)args.Property.Value;
		}

		private void RuntimeContentChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
				foreach (var content in e.NewItems)
				{
					// Each added item must be a RuntimeContentObject; any other item type throws
					// InvalidCastException here.
					var runtimeContent = (RuntimeContentObject)content;
					if (ReferenceEquals(runtimeContent.Type, Content.Model.Sequence.Type))
						CreateRepositoryEntry(runtimeContent.ID);
				}
			if (e.OldItems != null)
				foreach (var id in e.OldItems)
					DeleteObject(((Guid)id).ToString());
		}
	}
}
