namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Content.Model.PositionMappedEffects;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Implements an circular effect.
	/// </summary>
	/// <typeparam name="TValueType">The type of the value.</typeparam>
	internal sealed class CircularEffect<TValueType> : PositionMappedEffect2DRatioAdaptable
	<
		TValueType
	>
	{
		/// <summary>
		/// Lock object.
		/// </summary>
		private readonly object lck;

		/// <summary>
		/// The wrapped effect.
		/// </summary>
		private IRenderEffect<double, TValueType> effect;

		/// <summary>
		/// Whether the positions are prepared.
		/// </summary>
		private bool positionsChanged;

		/// <summary>
		/// The output value map.
		/// </summary>
		private int[] outValueMap;

		/// <summary>
		/// Whether the prepared areas have been passed to the wrapped effect.
		/// </summary>
		private bool areaChanged;

		/// <summary>
		/// The positions.
		/// </summary>
		private Vector2D[] positions;

		/// <summary>
		/// The preapred areas.
		/// </summary>
		private double[] preparedAreas;

		/// <summary>
		/// The prepared effect.
		/// </summary>
		private IRenderEffect<double, TValueType> preparedEffect;

		/// <summary>
		/// The clipping factor.
		/// </summary>
		private double clippingFactor;

		/// <summary>
		/// The width.
		/// </summary>
		private double width;

		/// <summary>
		/// Whether the size has been passed to the wrapped effect.
		/// </summary>
		private bool sizeChanged;

		/// <summary>
		/// The fill exterior flag.
		/// </summary>
		private bool fillExterior;

		/// <summary>
		/// Initializes a new instance of the <see cref="CircularEffect&lt;TValueType&gt;"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="type">The type.</param>
		/// <param name="id">The id.</param>
		/// <param name="bufferManager">The buffer manager.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		public CircularEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
			: base(owner, type, id, bufferManager, designTimeObjectIdentificator)
		{
			lck = new Object();

			// The fill-exterior flag is read once here; later changes arrive through
			// OnPropertyChanged.
			fillExterior = GetPropertyValue<bool, Boolean>(CircularEffect.PropertyFillExterior);
		}

		/// <summary>
		/// Prepares this instance.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <param name="length">The length.</param>
		public override void Prepare(long time, long length)
		{
			lock (lck)
			{
				// With no input effect nothing is prepared and preparedEffect stays null, so
				// rendering returns false.
				if (effect != null)
				{
					// Positions must be updated before the area, because UpdateArea only passes
					// areas on once positions are prepared.
					UpdatePositions();
					UpdateSize();
					UpdateArea();

					// prepare input effect
					effect.Prepare(time, length);

					// store the prepared positions for use while rendering.
					preparedEffect = effect;
					// The reference taken here is given back in AfterUpdate.
					preparedEffect.AddReference();
				}
			}
		}

		/// <summary>
		/// Does any post update stuff.
		/// </summary>
		public override void AfterUpdate()
		{
			if (preparedEffect != null)
			{
				preparedEffect.Release();
				preparedEffect = null;
			}

			base.AfterUpdate();
		}

		/// <summary>
		/// Called when a property of <see cref="EffectBase&lt;TPositiontype, TSourceValueType, TTargetValueType&gt;" /> has changed.
		/// </summary>
		/// <param name="property">The changed property.</param>
		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);

			lock (lck)
			{
				// A new input effect must be given the areas again, so the area flag is reset.
				if (property.Description.Identifier == CircularEffect.PropertyNameEffect)
				{
					effect = (IRenderEffect<double, TValueType>)((RuntimeProperty<RuntimeContentObject>)property).Value;
					RuntimeContentObject.SafeRelease(effect);
					areaChanged = false;
				}
				else if (property.Description == RatioAdaptable.PropertyRatio)
				{
					areaChanged = false;
					DirtyPositions();
				}
				else if (property.Description == CircularEffect.PropertyFillExterior)
				{
					fillExterior = ((RuntimeProperty<bool>)property).Value;
					DirtyPositions();
				}
			}
		}
		/// <summary>
		/// Will get called upon an update of the target position values.
		/// </summary>
		/// <param name="positions">The new position values, normalized from 0.0 to 1.0 for x and y axes.</param>
		protected override void UpdateTargetPositions(Vector2D[] positions)
		{
			lock (lck)
			{
				this.positions = positions;
				areaChanged = false;
				DirtyPositions();
			}
		}

		/// <summary>
		/// Will get called upon an update of the effect's board size.
		/// </summary>
		/// <param name="size">The new effect size, normalized but persisting the ratio.</param>
		protected override void UpdateSize(Vector2D size)
		{
			lock (lck)
			{
				double widthValue = size.X;
				// Only a real width change makes the input effect receive the size again on the
				// next prepare.
				if (Math.Abs(width - widthValue) > double.Epsilon)
				{
					width = size.X;
					sizeChanged = false;
				}

				// The width-to-height ratio drives the rectangle sizes, so a change rebuilds the
				// position map.
				double clippingValue = widthValue / size.Y;
				if (Math.Abs(clippingFactor - clippingValue) > double.Epsilon)
				{
					clippingFactor = clippingValue;
					DirtyPositions();
				}
			}
		}

		/// <summary>
		/// Renders the values for on specific position.
		/// </summary>
		/// <param name="positionTime">The position time.</param>
		/// <param name="length">The length.</param>
		/// <param name="startChannel">The start LED.</param>
		/// <param name="buffer">The buffer where the values should be written into.</param>
		/// <returns>Whether a rendering into the buffer was succesful.</returns>
		protected override unsafe bool RenderInternal(long positionTime, long length, int startChannel, IValueBuffer<TValueType> buffer)
		{
			IValueBuffer<TValueType> buf = preparedEffect?.Render(positionTime, length, startChannel, buffer.Length);
			if (buf != null)
			{
				TValueType[] src = buf.Data;
				TValueType[] dst = buffer.Data;

				// clear values for the buffer
				Array.Clear(dst, 0, dst.Length);
				// The map is indexed from startChannel, so outValueMap must already be built and
				// cover startChannel plus the buffer length.
				fixed (int* positionPtr = &outValueMap[startChannel])
				{
					for (int i = 0, c = buf.Length; i < c; i++)
					{
						// Entries of -1 mark positions outside the circle; after subtracting
						// startChannel they fall out of range and those outputs stay cleared.
						int pos = positionPtr[i] - startChannel;
						if (pos >= 0 && pos < dst.Length)
						{
							dst[pos] = src[i];
						}
					}
				}

				buf.Release();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Marks all relevant properties as dirty.
		/// </summary>
		private void DirtyPositions()
		{
			// Clearing the map makes UpdatePositions rebuild it on the next prepare.
			positionsChanged = false;
			outValueMap = null;
		}

		/// <summary>
		/// Prepares the positions.
		/// </summary>
		private void UpdatePositions()
		{
			if (!positionsChanged)
			{
				preparedAreas = new double[this.positions.Length];
				outValueMap = new int[this.positions.Length];

				// fill value maps
				double width, height;
				int i, c;
				for (i = 0; i < outValueMap.Length; i++)
				{
					// Every entry starts as -1 so positions outside the circle map to nothing.
					outValueMap[i] = -1;
				}

				width = 1d;
				height = 1d;

				EffectRatioMappingHelper.GetRatioFactors(this, clippingFactor, ref width, ref height);

				for (i = 0, c = positions.Length; i < c; i++)
				{
					// Positions are centred on 0.5 and scaled, so the centre of the board is at
					// distance 0.
					double x = (positions[i].X - .5d) * width;
					double y = (positions[i].Y - .5d) * height;

					// Distance is doubled, so 1 means the circle edge: a point 0.5 away from the
					// centre gives 1.
					double calc = Math.Sqrt(x * x + y * y) * 2D;
					// With fill exterior, points beyond the circle are mapped too and get areas
					// above 1.
					if (calc <= 1 || fillExterior)
					{
						outValueMap[i] = i;
						preparedAreas[i] = calc;
					}
				}

				positionsChanged = true;
			}
		}

		/// <summary>
		/// Updates the area.
		/// </summary>
		private void UpdateArea()
		{
			if (!areaChanged && positionsChanged && effect != null)
			{
				// The wrapped effect receives the normalised distances as its one-dimensional
				// target positions.
				effect.UpdateTargetPositions(preparedAreas);
				areaChanged = true;
			}
		}

		/// <summary>
		/// Updates the size.
		/// </summary>
		private void UpdateSize()
		{
			if (!sizeChanged && effect != null)
			{
				effect.UpdateSize(width);
				sizeChanged = true;
			}
		}
	}
}
