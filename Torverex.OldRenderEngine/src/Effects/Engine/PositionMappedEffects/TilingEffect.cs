/*
 * Splits a 2D target area into a grid of columns by rows and maps each position into coordinates
 * local to its tile, so a nested effect renders the same pattern in every tile. The base class
 * drives the mapping: MapPositions and MapSize supply the per-tile transforms, property changes
 * invalidate both, and Render hands the call to the prepared nested effect.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
    using System;
    using A;
    using Torverex.Contracts.Internal.Utils;
    using Torverex.Content.Model;
    using Torverex.Content.Model.PositionMappedEffects;
    using Torverex.OldRenderEngine.Effects.Engine;
    using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Represents a tiling effect.
	/// </summary>
	/// <typeparam name="TRenderType">The type of the values to effect.</typeparam>
	internal sealed class TilingEffect<TRenderType> : NestedPositionMappedEffectImpl<Vector2D, Vector2D>, IRenderEffect<Vector2D, TRenderType>, IPositionDependentEffect<Vector2D>, IEffect, IRuntimeContentObject
    {
		#region Fields

		/// <summary>
		/// Number of columns to tile to.
		/// </summary>
		private int columns;
		/// <summary>
		/// Number of rows to tile to.
		/// </summary>
		private int rows;

		#endregion

		#region Construction
		/// <summary>
		/// Constructor.
		/// </summary>
		public TilingEffect(RuntimeContent owner, ContentObjectType type, System.Guid id, object designTimeObjectIdentificator)
            : base(owner, type, id, TilingEffect.PropertyNameEffect, designTimeObjectIdentificator)
        {
            // The starting grid counts come from the properties, and later changes arrive through
            // OnHandlePropertyChanged.
            this.columns = this.GetPropertyValue<Int32, int>(TilingEffect.PropertyColumns);
            this.rows = this.GetPropertyValue<Int32, int>(TilingEffect.PropertyRows);
        }
        #endregion

        #region IEffect<Vector2D, TRenderType>

        public IValueBuffer<TRenderType> Render(long time, long length, int start, int count)
        {
            // The result is null if no nested effect is prepared or if the nested effect does not
            // render this value type.
            IRenderEffect<Vector2D, TRenderType> renderEffect = this.PreparedEffect as IRenderEffect<Vector2D, TRenderType>;
            if (renderEffect != null)
            {
                return renderEffect.Render(time, length, start, count);
            }

            return null;
        }

        #endregion

        #region PositionMapped

        protected override void OnHandlePropertyChanged(RuntimeProperty property)
        {
            base.OnHandlePropertyChanged(property);
            // A change to either count alters both the per-tile coordinates and the tile size, so
            // positions and size are both invalidated.
            if (ReferenceEquals(property.Description, TilingEffect.PropertyColumns))
            {
                this.columns = ((Torverex.Content.Model.RuntimeProperty<Int32>)(object)property).Value;
                this.InvalidatePositions();
                this.InvalidateSize();
                return;
            }

            if (!ReferenceEquals(property.Description, TilingEffect.PropertyRows))
            {
                return;
            }

            this.rows = ((Torverex.Content.Model.RuntimeProperty<Int32>)(object)property).Value;
            this.InvalidatePositions();
            this.InvalidateSize();
        }

        protected override Vector2D[] MapPositions(Vector2D[] positions)
        {
            Vector2D[] array = new Vector2D[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                // The 0.9999 factor keeps x = 1.0 in the last tile instead of giving it index
                // columns. Example with 4 columns: x 0.6 gives index 2 and local X (0.6 - 0.5) * 4
                // = 0.4, while x 1.0 gives index 3 and local X 1.0.
                int num = (int)(positions[i].X * columns * 0.9999);
                int num2 = (int)(positions[i].Y * rows * 0.9999);
                array[i] = new Vector2D((positions[i].X - num / (double)this.columns) * columns, (positions[i].Y - num2 / (double)this.rows) * rows);
            }

            return array;
        }

        protected override Vector2D MapSize(Vector2D size)
        {
            // Each tile gets an equal share of the size, so a width of 200 over 4 columns is 50.
            return new Vector2D(size.X / columns, size.Y / rows);
        }
        #endregion


        ContentObjectType IEffect.Type
            => base.Type;
    }
}
