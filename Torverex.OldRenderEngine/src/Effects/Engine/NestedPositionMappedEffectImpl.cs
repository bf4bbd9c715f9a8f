/*
 * Base for effects that wrap one nested effect, named by a property, and translate their own size
 * and target positions into the nested effect's position type. UpdateSize and
 * UpdateTargetPositions only store the raw values and mark the mapped ones stale. Prepare maps
 * them lazily, pushes them to the nested effect only when not yet applied, prepares the nested
 * effect and holds a reference to it as PreparedEffect until AfterUpdate. Subclasses hook in
 * through OnHandlePropertyChanged, OnPrepared, OnAfterUpdate and the size and position callbacks.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	internal abstract class NestedPositionMappedEffectImpl<TPositionType, TNestedPositionType> : RuntimeContentObject, IPositionDependentEffect<TPositionType>, IEffect, IRuntimeContentObject
	{
		private readonly object _stateAccess = new object();

		private readonly string _effectPropertyName;

		private IPositionDependentEffect<TNestedPositionType> _effect;

		/// <summary>
		/// "Valid" means the mapped value matches the stored raw value, and "applied" means it has
		/// been passed to the current nested effect. A new nested effect clears only the applied
		/// flags, so it receives the cached mapping without remapping.
		/// </summary>
		private bool _mappedPositionsApplied;

		private bool _mappedPositionsValid;

		private bool _mappedSizeApplied;

		private bool _mappedSizeValid;

		private TPositionType[] _positions;

		private TPositionType _size;

		public IPositionDependentEffect<TNestedPositionType> PreparedEffect { get; private set; }

		public TNestedPositionType[] MappedPositions { get; private set; }

		public TNestedPositionType MappedSize { get; private set; }

		protected abstract TNestedPositionType MapSize(TPositionType size);

		protected abstract TNestedPositionType[] MapPositions(TPositionType[] positions);

		protected NestedPositionMappedEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, string effectPropertyName, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{
			_effectPropertyName = effectPropertyName;
		}

		public void UpdateTargetPositions(TPositionType[] positions)
		{
			lock (_stateAccess)
			{
				_positions = positions;
				InternalInvalidatePositions();
			}
		}

		public void UpdateSize(TPositionType size)
		{
			lock (_stateAccess)
			{
				_size = size;
				InternalInvalidateSize();
			}
		}

		public void Prepare(long time, long length)
		{
			lock (_stateAccess)
			{
				UpdateSize();
				UpdatePositions();
				if (_effect != null)
				{
					_effect.Prepare(time, length);
					// The reference added here belongs to PreparedEffect and is released in
					// AfterUpdate.
					_effect.AddReference();
				}
				PreparedEffect = _effect;
				// OnPrepared runs inside the lock after PreparedEffect is set, so subclasses can
				// prepare or render against it.
				OnPrepared(time, length);
			}
		}

		public void AfterUpdate()
		{
			// When there is no PreparedEffect, only OnAfterUpdate runs.
			if (PreparedEffect != null)
			{
				PreparedEffect.AfterUpdate();
				PreparedEffect.Release();
				PreparedEffect = null;
			}
			OnAfterUpdate();
		}

		protected void InvalidatePositions()
		{
			lock (_stateAccess)
			{
				InternalInvalidatePositions();
			}
		}

		protected void InvalidateSize()
		{
			lock (_stateAccess)
			{
				InternalInvalidateSize();
			}
		}

		protected sealed override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);
			lock (_stateAccess)
			{
				// Only the configured effect property replaces the nested effect; every other
				// property goes to OnHandlePropertyChanged under the same lock.
				if (property.Description.Identifier == _effectPropertyName)
				{
					_effect = (IPositionDependentEffect<TNestedPositionType>)property.Value;
					// Releases the reference that came with the property value; the nested effect
					// holds a counted reference only while it is prepared.
					RuntimeContentObject.SafeRelease(_effect as RuntimeContentObject);
					_mappedSizeApplied = false;
					_mappedPositionsApplied = false;
				}
				else
				{
					OnHandlePropertyChanged(property);
				}
			}
		}

		protected virtual void OnHandlePropertyChanged(RuntimeProperty property)
		{
		}

		protected virtual void OnPrepared(long time, long length)
		{
		}

		protected virtual void OnAfterUpdate()
		{
		}

		protected virtual void OnSizeUpdated()
		{
		}

		protected virtual void OnPositionsUpdated()
		{
		}

		private void InternalInvalidatePositions()
		{
			// Clearing MappedPositions as well as the flag means that, between invalidation and
			// the next Prepare, readers see null rather than outdated positions.
			MappedPositions = null;
			_mappedPositionsValid = false;
		}

		private void InternalInvalidateSize()
		{
			_mappedSizeValid = false;
		}

		private void UpdateSize()
		{
			if (!_mappedSizeValid)
			{
				// OnSizeUpdated fires only when a new size was mapped, not when a new nested
				// effect just needs the existing mapping applied.
				MappedSize = MapSize(_size);
				_mappedSizeValid = true;
				_mappedSizeApplied = false;
				OnSizeUpdated();
			}
			if (!_mappedSizeApplied && _effect != null)
			{
				_effect.UpdateSize(MappedSize);
				_mappedSizeApplied = true;
			}
		}

		private void UpdatePositions()
		{
			if (!_mappedPositionsValid)
			{
				MappedPositions = MapPositions(_positions);
				_mappedPositionsValid = true;
				_mappedPositionsApplied = false;
				OnPositionsUpdated();
			}
			if (!_mappedPositionsApplied && _effect != null)
			{
				_effect.UpdateTargetPositions(MappedPositions);
				_mappedPositionsApplied = true;
			}
		}

		Torverex.Content.Model.ContentObjectType IEffect.Type
		{
			get
			{
				return Type;
			}
		}
	}
}
