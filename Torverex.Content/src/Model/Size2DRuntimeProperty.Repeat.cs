/*
 * Holds one Size2D property value at runtime. It adds nothing to its base and starts from the
 * descriptor's initial value.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	internal sealed class Size2DRuntimeProperty : RuntimeProperty<global::Torverex.Scripting.Compatibility.Size2D>
	{
		public Size2DRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<global::Torverex.Scripting.Compatibility.Size2D, global::Torverex.Scripting.Compatibility.Size2D> description)
			: base(owner, description, description.InitialValue)
		{
		}
	}
}
