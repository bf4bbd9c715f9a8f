using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	/// <summary>
	/// Wraps one nested effect whose positions are of another type (or remapped): size and
	/// positions are mapped through <see cref="PrepareSize"/> and <see cref="PreparePositions"/> on
	/// Prepare and pushed to the child only when they changed or the child was replaced.
	/// </summary>
	internal abstract class MappedEffect<TPositionType, TMappedPositionType> : RuntimeContentObject, IPositionDependentEffect<TPositionType>, IEffect, IRuntimeContentObject
	{
		private readonly object _stateAccess = new object();

		private readonly string _effectPropertyName;

		private IPositionDependentEffect<TMappedPositionType> _effect;

		private bool _mappedPositionsApplied;

		private bool _mappedPositionsValid;

		private bool _mappedSizeApplied;

		private bool _mappedSizeValid;

		private TPositionType[] _positions;

		private TPositionType _size;

		private TMappedPositionType[] _mappedPositions;

		private TMappedPositionType _mappedSize;

		protected MappedEffect(RuntimeContent owner, ContentObjectType type, Guid id, string effectPropertyName, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{
			_effectPropertyName = effectPropertyName;
		}

		/// <summary>
		/// The nested effect between Prepare and AfterUpdate; null otherwise or when none is set.
		/// </summary>
		public IPositionDependentEffect<TMappedPositionType> PreparedEffect { get; private set; }

		protected abstract TMappedPositionType PrepareSize(TPositionType size);

		protected abstract TMappedPositionType[] PreparePositions(TPositionType[] positions);

		public void UpdateTargetPositions(TPositionType[] positions)
		{
			lock (_stateAccess)
			{
				_positions = positions;
				_mappedPositionsValid = false;
			}
		}

		public void UpdateSize(TPositionType size)
		{
			lock (_stateAccess)
			{
				_size = size;
				_mappedSizeValid = false;
			}
		}

		/// <summary>
		/// Maps and applies size and positions before the child prepares; the reference taken here
		/// is released in AfterUpdate.
		/// </summary>
		public void Prepare(long time, long length)
		{
			lock (_stateAccess)
			{
				if (!_mappedSizeValid)
				{
					_mappedSize = PrepareSize(_size);
					_mappedSizeValid = true;
					_mappedSizeApplied = false;
				}
				if (!_mappedPositionsValid)
				{
					_mappedPositions = _positions == null ? null : PreparePositions(_positions);
					_mappedPositionsValid = true;
					_mappedPositionsApplied = false;
				}
				if (_effect != null)
				{
					if (!_mappedSizeApplied)
					{
						_effect.UpdateSize(_mappedSize);
						_mappedSizeApplied = true;
					}
					if (!_mappedPositionsApplied)
					{
						_effect.UpdateTargetPositions(_mappedPositions);
						_mappedPositionsApplied = true;
					}
					_effect.Prepare(time, length);
					_effect.AddReference();
				}
				PreparedEffect = _effect;
			}
		}

		public void AfterUpdate()
		{
			if (PreparedEffect != null)
			{
				PreparedEffect.AfterUpdate();
				PreparedEffect.Release();
				PreparedEffect = null;
			}
		}

		/// <summary>
		/// Makes the next Prepare map size and positions again and hand them to the child, after a
		/// property that the mapping reads has changed.
		/// </summary>
		protected void InvalidatePreparedEffect()
		{
			lock (_stateAccess)
			{
				_mappedSizeValid = false;
				_mappedPositionsValid = false;
			}
		}

		/// <summary>
		/// Called when the aspect of the mapped area changed; the mapped size is taken again.
		/// </summary>
		protected virtual void OnRatioChanged()
		{
			lock (_stateAccess)
			{
				_mappedSizeValid = false;
			}
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);
			if (property.Description.Identifier == _effectPropertyName)
			{
				lock (_stateAccess)
				{
					// A new child has not received size or positions yet.
					_effect = (IPositionDependentEffect<TMappedPositionType>)property.Value;
					RuntimeContentObject.SafeRelease(_effect as RuntimeContentObject);
					_mappedSizeApplied = false;
					_mappedPositionsApplied = false;
				}
			}
		}

		ContentObjectType IEffect.Type => Type;
	}
}
