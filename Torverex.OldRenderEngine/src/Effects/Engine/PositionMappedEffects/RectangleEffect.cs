/*
 * Specialises the polygon mapping to four sides whose vertices are turned by a quarter of pi, so
 * at zero rotation the edges run along the axes. It reads only rotation and fill exterior, and its
 * property handler replaces the base handler without calling it.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
	sealed class RectangleEffect<TValueType> : FormBasedEffect<TValueType>
	{
		public RectangleEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object objectIdentificator)
			: base(owner, type, id, bufferManager, false, objectIdentificator)
		{
			// The base constructor was told not to read polygon properties, so side count and
			// settings are set here.
			_sideCount = 4;
			Rotation = GetPropertyValue(RectangleEffect.PropertyRotation);
			_fillExterior = GetPropertyValue(RectangleEffect.PropertyFillExterior);
		}

		protected override double Rotation
		{
			get { return _rotation; }
			// Example: a rotation of 0 is stored as pi/4, putting the four vertices at 45, 135,
			// 225 and 315 degrees.
			set { _rotation = value + Math.PI / 4; }
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			lock (_lockObj)
			{
				if (property.Description.Identifier == RectangleEffect.PropertyNameEffect)
				{
					_effect = (IRenderEffect<double, TValueType>)((RuntimeProperty<RuntimeContentObject>)property).Value;
					SafeRelease(_effect);

					_effectPreparationRequired = true;
				}
				else if (property.Description == RectangleEffect.PropertyRotation)
				{
					Rotation = (double)property.Value;

					_effectPreparationRequired = true;
					InvalidatePositionLogic();
				}
				else if (property.Description == RatioAdaptable.PropertyRatio)
				{
					_effectPreparationRequired = true;
					InvalidatePositionLogic();
				}
				else if (property.Description == RectangleEffect.PropertyFillExterior)
				{
					_fillExterior = (bool)property.Value;

					_effectPreparationRequired = true;
					InvalidatePositionLogic();
				}
			}
		}

		#region Fields

		double _rotation;

		#endregion
	}
}
