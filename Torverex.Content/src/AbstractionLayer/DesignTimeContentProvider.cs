/*
 * Turns a tree of design-time content objects into runtime effect objects, and answers whether any
 * effect refers to a media item. The recursive ConvertTo walks every property of each node
 * depth-first. It adds video and image effects to a caller-supplied list, and passes effects
 * upward either as a single returned root or through a shared set of pending effects. Sequence
 * nodes stamp and then drain that set. Effect layers time their returned root, and channel group
 * items apply timing and a target group to both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Content;
using Torverex.Contracts.Content.Effects;
using Torverex.Contracts.Internal.Content.Effects;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Providers;

namespace Torverex.Content.AbstractionLayer
{
	public partial class DesignTimeContentProvider : IDesignTimeContentProvider
	{
		private readonly IMediaContentExchanger _mediaContentExchanger;
		private readonly DesignTimeContent _designTimeContent;
		private readonly ISynchronizationTarget _synchronizationTarget;

		public DesignTimeContentProvider(DesignTimeContent designTimeContent, IMediaContentExchanger contentExchanger, ISynchronizationTarget synchronizationTarget)
		{
			_designTimeContent = designTimeContent;
			_mediaContentExchanger = contentExchanger;
			_synchronizationTarget = synchronizationTarget;
		}

		public IEnumerable<IEffect> GetEffects()
		{
			return GetEffects<IEffect>();
		}

		/// <summary>
		/// True when at least one video or image effect carries the given id; Guid.Empty matches
		/// effects built without a media file.
		/// </summary>
		public bool IsInUse(Guid id)
		{
			IEnumerable<IVideoEffect> videoEffects = GetEffects<IVideoEffect>();
			IEnumerable<IImageEffect> imageEffects = GetEffects<IImageEffect>();
			return videoEffects.Count(e => e.MediaItemId == id) >= 1 || imageEffects.Count(e => e.MediaItemId == id) >= 1;
		}

		/// <summary>
		/// Starts the walk with an empty pending set; the results end up in the list, and the set
		/// is dropped afterwards.
		/// </summary>
		private void ConvertTo<A>(ref List<A> effects, DesignTimeContentObject root) where A : IEffect
		{
			var internalEffectsList = new HashSet<IEffectInternal>();

			ConvertTo(ref effects, ref internalEffectsList, root);
		}

		/// <summary>
		/// Returns null for a null node, the new effect for a video or image node, and otherwise
		/// the last non-null result from the node's single object-reference properties.
		/// </summary>
		private IEffectInternal ConvertTo<A>(ref List<A> effectsList, ref HashSet<IEffectInternal> internalEffects, DesignTimeContentObject statementItem) where A : IEffect
		{
			if (statementItem == null)
			{
				return null;
			}

			IEffectInternal root = null;
			// Only a channel group sequence item needs the effects held before its children were
			// converted, so the set is copied for that kind alone.
			bool isChannelGroupItem = statementItem.Type.ContentClass.IsKindOf(Model.Sequencer.ChannelGroupEffectSequenceItem.Class);
			var previousEffects = isChannelGroupItem ? new HashSet<IEffectInternal>(internalEffects) : null;
			foreach (var prop in statementItem.Properties)
			{
				var collectionProp = prop as ObjectRefCollectionDesignTimeProperty;
				if (collectionProp != null)
				{
					foreach (var element in collectionProp.Value.Elements)
					{
						// Collection results are pooled in the shared set rather than returned, so
						// an enclosing sequence or channel group can adjust them later.
						var childEffectInternal = ConvertTo(ref effectsList, ref internalEffects, element);
						if(childEffectInternal != null)
						{
							internalEffects.Add(childEffectInternal);
						}
					}
					continue;
				}

				var orp = prop as DesignTimeProperty<DesignTimeContentObject>;
				if (orp != null)
				{
					root = ConvertTo(ref effectsList, ref internalEffects, orp.Value) ?? root;
				}
			}

			// Each pending effect gets this sequence's identifier, and the set is then cleared so
			// the next sequence does not restamp them.
			if (statementItem.Type.ContentClass.IsKindOf(Sequence.Class))
			{
				foreach (var effect in internalEffects)
				{
					if(effect != null)
					{
						effect.SequenceIdentifier = statementItem.GetProperty(BaseContentClass.PropertyIdentifier).Value;
					}
				}
				internalEffects.Clear();
			}


			// IsAssignableFrom lets this branch run when A is IVideoEffect or a wider type such as
			// IEffect, but not when A is IImageEffect; the (A)(object) cast relies on that.
			// Returning here skips the layer and channel group handling for this node.
			if (typeof(A).IsAssignableFrom(typeof(IVideoEffect)) && statementItem.Type.ContentClass.IsKindOf(MediaVideoEffect.Class))
			{
				DesignTimeProperty<Contracts.Internal.Content.IMediaLibraryVideoItemInternal> itemVideo = statementItem.GetProperty(MediaVideoEffect.PropertyVideo);
				DesignTimeProperty<string> itemDisplayName = statementItem.GetProperty(BaseContentClass.PropertyDisplayName);
				DesignTimeProperty<string> itemIdentifier = statementItem.GetProperty(BaseContentClass.PropertyIdentifier);

				string itemName = itemDisplayName.Value;
				string identifier = itemIdentifier.Value;

				var itemMediaFile = itemVideo.Value;

				// A missing media file gives Guid.Empty, an empty display name falls back to a
				// resource string, and a null identifier becomes "".
				var videoEffect = new Effects.VideoEffect(_mediaContentExchanger)
					{
						MediaItemId = itemMediaFile != null ? itemMediaFile.Id : Guid.Empty,
						Id = statementItem.ID,
						Name = !String.IsNullOrEmpty(itemName) ? itemName : Resources.KS_PG63C,
						Identifier = identifier ?? "",
						Repeat = statementItem.GetPropertyValue(MediaVideoEffect.PropertyRepeat)
					};

				effectsList.Add((A)(object)videoEffect);
				return videoEffect;
			}

			if (typeof(A).IsAssignableFrom(typeof(IImageEffect)) && statementItem.Type.ContentClass.IsKindOf(MediaImageEffect.Class))
			{
				DesignTimeProperty<Contracts.Internal.Content.IMediaLibraryImageItemInternal> itemImage = statementItem.GetProperty(MediaImageEffect.PropertyImage);
				DesignTimeProperty<string> itemDisplayName = statementItem.GetProperty(BaseContentClass.PropertyDisplayName);
				DesignTimeProperty<string> itemIdentifier = statementItem.GetProperty(BaseContentClass.PropertyIdentifier);

				string itemName = itemDisplayName.Value;
				string identifier = itemIdentifier.Value;

				var itemMediaFile = itemImage.Value;

				var imageEffect = new Effects.ImageEffect(_mediaContentExchanger)
				{
					MediaItemId = itemMediaFile != null ? itemMediaFile.Id : Guid.Empty,
					Id = statementItem.ID,
					Name = !String.IsNullOrEmpty(itemName) ? itemName : Resources.KS_PG63C,
					Identifier = identifier ?? "",
				};
				effectsList.Add((A)(object)imageEffect);
				return imageEffect;
			}

			if (statementItem.Type.ContentClass.IsKindOf(EffectLayer.Class))
			{
				if (root != null)
				{
					root.Start = statementItem.GetProperty(EffectLayer.PropertyStart).Value;
					root.Length = statementItem.GetProperty(EffectLayer.PropertyLength).Value;
				}
			}
			// Effects pooled below this item get its start added to theirs, so a child at 100
			// under an item starting at 500 ends at 600. They also take its offset and target
			// group, while root takes absolute values. Guid.Parse throws FormatException when the
			// target text is not a GUID.
			if (isChannelGroupItem)
			{
				long start = statementItem.GetProperty(SequenceItem.PropertyStart).Value;
				long offset = statementItem.GetProperty(SequenceItem.PropertyOffset).Value;
				long length = statementItem.GetProperty(SequenceItem.PropertyLength).Value;
				string target = statementItem.GetProperty(Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyTarget).Value;
				if (root != null)
				{
					root.Start = start;
					root.Offset = offset;
					root.Length = length;
					root.TargetGroupId = Guid.Parse(target);
				}
				if (internalEffects.Count > 0)
				{
					// Except against the snapshot taken before the children limits the shift to
					// effects added under this item, leaving earlier siblings' effects alone.
					foreach (var effect in internalEffects.Except(previousEffects))
					{
						effect.Start += start;
						effect.Offset = offset;
						effect.TargetGroupId = Guid.Parse(target);
					}
				}
			}
			return root;
		}
	}
}
