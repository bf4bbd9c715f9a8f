/*
 * Creates runtime scene objects and keeps a scene's data as plain arrays. ContentSceneFactory
 * builds a ContentSceneImpl<TValueType> for each request. ContentScene copies its values, function
 * positions and function sizes from collection properties, both at initialization and on each
 * later property change. It raises Changed only when positions or sizes are replaced.
 * FunctionSceneEffectEngine subscribes to Changed to invalidate its map; a change to values alone
 * raises no event, and the engine instead reads Values afresh, bounds-checked, on every
 * ApplyEffect.
 */
using System;
using System.Linq;

using Torverex.Content.Model;
using Torverex.Content.Model.Scenes;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Scenes
{
	/// <summary>
	/// Factory object for content scenes.
	/// </summary>
	/// <typeparam name="TValueType">Scene type.</typeparam>
	public sealed class ContentSceneFactory<TValueType> : Torverex.Content.Model.ContentObjectFactory
	{
		public ContentSceneFactory(Torverex.Content.Model.ContentObjectType type) : base(type)
		{}

		public override Torverex.Content.Model.RuntimeContentObject CreateInstance(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new ContentSceneImpl<TValueType>(owner, base.ManufacturedType, id, designTimeObjectIdentificator);
		}
	}

	/// <summary>
	/// A content scene content type instance.
	/// </summary>
	/// <typeparam name="TValueType">The type of value.</typeparam>
	internal sealed class ContentScene<TValueType> : RuntimeContentObject
	{
		/// <summary>
		/// Replaced as a whole array on each update and never edited in place here, so a reader
		/// holding the old reference keeps a consistent snapshot.
		/// </summary>
		private TValueType[] _values;
		private Vector3D[] _functionPositions;
		private Size3D[] _functionSizes;

		public ContentScene(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{ }

		/// <summary>
		/// The mutable state of the scene values.
		/// </summary>
		public TValueType[] Values { get { return this._values; } private set { this._values = value; } }

		/// <summary>
		/// Contains an array of function positions.
		/// </summary>
		public Vector3D[] FunctionPositions { get { return this._functionPositions; } private set { this._functionPositions = value; } }

		/// <summary>
		/// Contains an array of function sizes.
		/// </summary>
		public Size3D[] FunctionSizes { get { return this._functionSizes; } private set { this._functionSizes = value; } }

		/// <summary>
		/// Raised when the function positions or sizes change.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Values are found by their identifier string and read with as, so a value of another type
		/// is ignored. Positions and sizes use hard casts, which throw InvalidCastException for any
		/// other property type. A null collection leaves the previous array in place.
		/// </summary>
		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);
			if (property.Description.Identifier == "SceneEffect_PropertyNameScene_Id")
			{
				CollectionPropertyValue<TValueType> cpv = property.Value as CollectionPropertyValue<TValueType>;
				if (cpv != null)
				{
					Values = cpv.ToArray();
				}
			}
			else if (property.Description == ContentScene.PropertyFunctionPositions)
			{
				var rcpv = (RuntimeProperty<CollectionPropertyValue<Vector3D>>)property;
				var value = rcpv.Value;
				if (value != null)
				{
					FunctionPositions = value.ToArray();
					OnChanged();
				}
			}
			else if (property.Description == ContentScene.PropertyFunctionSizes)
			{
				var rcpv = (RuntimeProperty<CollectionPropertyValue<Size3D>>)property;
				var value = rcpv.Value;
				if (value != null)
				{
					FunctionSizes = value.ToArray();
					OnChanged();
				}
			}
		}

		/// <summary>
		/// When both positions and sizes are present, Changed fires twice, once for each array.
		/// </summary>
		protected override void OnInitializing(Torverex.Content.Model.DesignTimeContentObject spec)
		{
			base.OnInitializing(spec);

			var cpv = ((Torverex.Content.Model.DesignTimeProperty<Torverex.Content.Model.CollectionPropertyValue<TValueType>>)spec.FindPropertyByIdentifier("SceneEffect_PropertyNameScene_Id")).Value;
			if (cpv != null)
			{
				Values = cpv.ToArray();
			}

			var positions = spec.GetPropertyValue<CollectionPropertyValue<Vector3D>, CollectionPropertyValue<Vector3D>>(ContentScene.PropertyFunctionPositions);
			if (positions != null)
			{
				FunctionPositions = positions.ToArray();
				OnChanged();
			}

			var sizes = spec.GetPropertyValue<CollectionPropertyValue<Size3D>, CollectionPropertyValue<Size3D>>(ContentScene.PropertyFunctionSizes);
			if (sizes != null)
			{
				FunctionSizes = sizes.ToArray();
				OnChanged();
			}
		}

		/// <summary>
		/// Copying the delegate to a local first keeps a handler removed on another thread from
		/// emptying the field between the null check and the call.
		/// </summary>
		private void OnChanged()
		{
			var e = this.Changed;
			if (e != null)
			{
				e(this, EventArgs.Empty);
			}
		}
	}
}
