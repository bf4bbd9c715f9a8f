/*
 * Holds the shared content class hierarchy for intensity effects. There are three root classes for
 * 1D, 2D and 3D, and for each dimension a render class and a transform class that combine the root
 * with RenderEffect.Class or TransformEffect.Class. A separate BlendMode class sits under
 * TransformEffect.Class alone.
 */
namespace Torverex.Content.Model.IntensityEffects
{
	public static class IntensityEffectContentClasses
	{	
		/// <summary>
		/// The root classes have no parent. They must stay above the render and transform classes,
		/// because static field initializers run in textual order and a root declared later would
		/// still be null when passed as parentA.
		/// </summary>
		public static ContentClass IntensityEffect1D = new ContentClass(
			displayName: "IntensityEffect1D",
			identifier: "IntensityEffect1D",
			description: ContentClassDescriptions.IntensityEffect1D
		);
		public static ContentClass IntensityEffect2D = new ContentClass(
			displayName: "IntensityEffect2D",
			identifier: "IntensityEffect2D",
			description: ContentClassDescriptions.IntensityEffect2D
		);
		public static ContentClass IntensityEffect3D = new ContentClass(
			displayName: "IntensityEffect3D",
			identifier: "IntensityEffect3D",
			description: ContentClassDescriptions.IntensityEffect3D
		);
		
		/// <summary>
		/// Effect classes in this code choose among these by dimension; for example, RenderEffect2D
		/// is the base of the rotate effect and RenderEffect1D is the parent of the gradient
		/// effect.
		/// </summary>
		public static ContentClass RenderEffect1D = new ContentClass(
			displayName: "RenderEffect1D",
			identifier: "RenderEffect1D",
			description: ContentClassDescriptions.RenderEffect1D,
			parentA: IntensityEffect1D,
			parentB: RenderEffect.Class
		);
		public static ContentClass RenderEffect2D = new ContentClass(
			displayName: "RenderEffect2D",
			identifier: "RenderEffect2D",
			description: ContentClassDescriptions.RenderEffect2D,
			parentA: IntensityEffect2D,
			parentB: RenderEffect.Class
		);
		public static ContentClass RenderEffect3D = new ContentClass(
			displayName: "RenderEffect3D",
			identifier: "RenderEffect3D",
			description: ContentClassDescriptions.RenderEffect3D,
			parentA: IntensityEffect3D,
			parentB: RenderEffect.Class
		);
		
		/// <summary>
		/// The transform classes are the parents of the blended effect classes and the slot types
		/// of the layer classes.
		/// </summary>
		public static ContentClass TransformEffect1D = new ContentClass(
			displayName: "TransformEffect1D",
			identifier: "TransformEffect1D",
			description: ContentClassDescriptions.TransformEffect1D,
			parentA: IntensityEffect1D,
			parentB: TransformEffect.Class
		);
		public static ContentClass TransformEffect2D = new ContentClass(
			displayName: "TransformEffect2D",
			identifier: "TransformEffect2D",
			description: ContentClassDescriptions.TransformEffect2D,
			parentA: IntensityEffect2D,
			parentB: TransformEffect.Class
		);
		public static ContentClass TransformEffect3D = new ContentClass(
			displayName: "TransformEffect3D",
			identifier: "TransformEffect3D",
			description: ContentClassDescriptions.TransformEffect3D,
			parentA: IntensityEffect3D,
			parentB: TransformEffect.Class
		);
		
		/// <summary>
		/// BlendMode has the single parent TransformEffect.Class and is tied to no dimension.
		/// </summary>
		public static ContentClass BlendMode = new ContentClass(
			displayName: "BlendMode",
			identifier: "BlendMode",
			description: ContentClassDescriptions.BlendMode,
			parent: TransformEffect.Class
		);
	}
}
