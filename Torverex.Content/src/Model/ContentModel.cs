using System;
using static Torverex.Content.Resources;

namespace Torverex.Content.Model
{
	/// <summary>Provides localized documentation for content model classes.</summary>
	public class ContentModelClassDescriptions
	{
		/// <summary>
		/// Description for post-render effect classes. Like every field here, the text is read from
		/// the resources once, when the class is first used, so it follows the UI culture current
		/// at that moment and does not change if the culture is switched later.
		/// </summary>
		public static readonly string PostRenderEffect = ContentModelResources.CMD0001;
		/// <summary>Description for animation classes.</summary>
		public static readonly string AnimationDescription = ContentModelResources.CMD0002;
		/// <summary>Property animator is a representation of the animation applied to a property.</summary>
		public static readonly string PropertyAnimator = ContentModelResources.CMD0003;
		/// <summary>PropertyKeyframing is a dummy animation used to trigger display of a PropertyKeyframingView.</summary>
		public static readonly string PropertyKeyframing = ContentModelResources.CMD0004;
		/// <summary>
		/// Description for vector animation classes. Each field is a static readonly string, so the
		/// text cannot be replaced at runtime and only a change to the matching resource entry
		/// alters what a show designer sees.
		/// </summary>
		public static readonly string VectorAnimation = ContentModelResources.CMD0005;
		/// <summary>ShowInformation is a descriptor for a Show.</summary>
		public static readonly string ShowInformation = ContentModelResources.CMD0006;
		/// <summary>BooleanStepAnimation is a an animation that applies constant changes, step-by-step, to a boolean property value.</summary>
		public static readonly string BooleanStepAnimation = ContentModelResources.CMD0007;
		/// <summary>IntegerStepAnimation is a an animation that applies constant changes, step-by-step, to an integer property value.</summary>
		public static readonly string IntegerStepAnimation = ContentModelResources.CMD0008;
		/// <summary>LongStepAnimation is a an animation that applies constant changes, step-by-step, to a long integer property value.</summary>
		public static readonly string LongStepAnimation = ContentModelResources.CMD0009;
		/// <summary>SingleStepAnimation is a an animation that applies constant changes, step-by-step, to a single-precision floating-point property value.</summary>
		public static readonly string SingleStepAnimation = ContentModelResources.CMD0010;
		/// <summary>DoubleStepAnimation is a an animation that applies constant changes, step-by-step, to a double-precision floating-point property value.</summary>
		public static readonly string DoubleStepAnimation = ContentModelResources.CMD0011;
		/// <summary>AngleStepAnimation is a an animation that applies constant changes, step-by-step, to an angle property value.</summary>
		public static readonly string AngleStepAnimation = ContentModelResources.CMD0012;
		/// <summary>VectorStepAnimation is a an animation that applies constant changes, step-by-step, to a vector property value.</summary>
		public static readonly string VectorStepAnimation = ContentModelResources.CMD0013;
		/// <summary>IntegerLinearAnimation is an animation that applies uniform changes over time to an integer property value.</summary>
		public static readonly string IntegerLinearAnimation = ContentModelResources.CMD0014;
		/// <summary>LongLinearAnimation is an animation that applies uniform changes over time to a long integer property value.</summary>
		public static readonly string LongLinearAnimation = ContentModelResources.CMD0015;
		/// <summary>SingleLinearAnimation is an animation that applies uniform changes over time to a single-precision floating-point property value.</summary>
		public static readonly string SingleLinearAnimation = ContentModelResources.CMD0016;
		/// <summary>DoubleLinearAnimation is an animation that applies uniform changes over time to a double-precision floating-point property value.</summary>
		public static readonly string DoubleLinearAnimation = ContentModelResources.CMD0017;
		/// <summary>AngleLinearAnimation is an animation that applies uniform changes over time to an angle property value.</summary>
		public static readonly string AngleLinearAnimation = ContentModelResources.CMD0018;
		/// <summary>VectorLinearAnimation is an animation that applies uniform changes over time to a vector property value.</summary>
		public static readonly string VectorLinearAnimation = ContentModelResources.CMD0019;
		/// <summary>KeyFrameAnimation is an animation behavior that animates property values between a set of key frames.</summary>
		public static readonly string KeyFrameAnimation = ContentModelResources.CMD0020;
		/// <summary>StepAnimation is an animation behavior that changes a property value step-by-step, without interpolation.</summary>
		public static readonly string StepAnimation = ContentModelResources.CMD0021;
		/// <summary>LinearAnimation is an animation behavior that changes values proportionately over time.</summary>
		public static readonly string LinearAnimation = ContentModelResources.CMD0022;
		/// <summary>SplineAnimation is an animation behavior that applies a Bezier spline when changing property values.</summary>
		public static readonly string SplineAnimation = ContentModelResources.CMD0023;
	}

	/// <summary>
	/// Attribute used to identify methods on ContentObject instances that serve as implementations for ContentObject methods.
	/// </summary>
	/// <remarks>
	/// The method in the inheriting class assumes the name of the specified protected virtual method,
	/// stripping the 'On' prefix.  Further, the protected virtual method is overridden to invoke the
	/// decorated method on the classs.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ContentObjectMethodAttribute : Attribute
	{
		/// <summary>Constructs a new instance.</summary>
		/// <param name="implementedMethod">The name of the ContentObject method implemented by the decorated method.</param>
		public ContentObjectMethodAttribute(string implementedMethod)
		{ ImplementedMethod = implementedMethod; }
		/// <summary>Returns the name of the ContentObject method implemented by the decorated method.</summary>
		public string ImplementedMethod { get; }
	}
}
