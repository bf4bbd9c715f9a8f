/*
 * Defines the content-model classes and object types for keyframe animation: a property animator
 * holding keyframings, the keyframing class, a vector animation class, and one object type per
 * value type for step and linear animations. It also defines design-time property types for long
 * and double keyframe arrays, helpers to make unique identifiers and to find a nested object of a
 * class, and ActionPad property types for font-family strings, color actions and property actions.
 * Descriptors are built in static field initializers and then grouped into a ContentClass in each
 * static constructor. Each property type is a singleton whose factory overrides create the
 * design-time or runtime property objects. The color and property-action design-time properties
 * load a GUID first and then look up the referenced object in a later resolve call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Torverex.Base.Data.Serialization;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Internal;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.Animation {
    // ContentObjectTypes that represents the types of Keyframe animation
    public static class KeyFrameAnimationTypes {
        /// <summary>
        /// Each field pairs a CLR element type with a type name, an identifier, a description, the
        /// step or linear animation kind, the keyframe array property type, and an optional extra
        /// class. There are seven step types (bool, int, long, float, double, angle, vector) and
        /// six linear types, since no boolean linear type is declared. Because these fields are not
        /// readonly, other code can reassign them.
        /// </summary>
        public static ContentObjectType BoolStepAnimation = KeyFrameAnimationDescription.CreateType<bool>("BoolStepAnimation", "StepKeyframing",
            ContentModelClassDescriptions.BooleanStepAnimation, KeyFrameAnimationDescription.StepAnimation, BoolKeyframesProperty.Type, null);

        public static ContentObjectType IntStepAnimation = KeyFrameAnimationDescription.CreateType<int>(
            "IntStepAnimation", "Int32StepKeyframing", ContentModelClassDescriptions.IntegerStepAnimation,
            KeyFrameAnimationDescription.StepAnimation, IntegerKeyframesProperty.Type, null);

        /// <summary>
        /// Int64KeyframeArrayProperty.Type is the single Int64KeyframeArrayPropertyType instance,
        /// so the long step type here and the long linear type further down share the same array
        /// property type.
        /// </summary>
        public static ContentObjectType LongStepAnimation = KeyFrameAnimationDescription.CreateType<long>(
            "LongStepAnimation", "Int64StepKeyframing", ContentModelClassDescriptions.LongStepAnimation,
            KeyFrameAnimationDescription.StepAnimation, Int64KeyframeArrayProperty.Type, null);

        public static ContentObjectType FloatStepAnimation = KeyFrameAnimationDescription.CreateType<float>(
            "FloatStepAnimation", "SingleStepKeyframing", ContentModelClassDescriptions.SingleStepAnimation,
            KeyFrameAnimationDescription.StepAnimation, FloatKeyframesProperty.Type, null);

        public static ContentObjectType DoubleStepAnimation = KeyFrameAnimationDescription.CreateType<double>(
            "DoubleStepAnimation", "DoubleStepKeyframing", ContentModelClassDescriptions.DoubleStepAnimation,
            KeyFrameAnimationDescription.StepAnimation, DoubleKeyframesProperty.Type, null);

        /// <summary>
        /// Angle animations use double as the element type but bind AngleKeyframesProperty.Type, so
        /// only the array property type separates them from the double animations.
        /// </summary>
        public static ContentObjectType AngleStepAnimation = KeyFrameAnimationDescription.CreateType<double>(
            "AngleStepAnimation", "AngleStepKeyframing", ContentModelClassDescriptions.AngleStepAnimation,
            KeyFrameAnimationDescription.StepAnimation, AngleKeyframesProperty.Type, null);

        /// <summary>
        /// Vector animations are the only types here that pass a class as the last argument
        /// (VectorAnimation.Class). Reading that field runs VectorAnimation's static constructor
        /// first, so the class exists before CreateType receives it. Their keyframes are long-keyed
        /// double pairs held in VectorKeyframeArrayProperty.
        /// </summary>
        public static ContentObjectType VectorStepAnimation = KeyFrameAnimationDescription.CreateType<double>(
            "VectorStepAnimation", "VectorStepKeyframing", ContentModelClassDescriptions.VectorStepAnimation,
            KeyFrameAnimationDescription.StepAnimation, VectorKeyframeArrayProperty.Type, VectorAnimation.Class);

        /// <summary>
        /// The linear types use the same array property types as the matching step types; only the
        /// animation kind argument differs.
        /// </summary>
        public static ContentObjectType IntLinearAnimation = KeyFrameAnimationDescription.CreateType<int>(
            "IntLinearAnimation", "Int32LinearKeyframing", ContentModelClassDescriptions.IntegerLinearAnimation,
            KeyFrameAnimationDescription.LinearAnimation, IntegerKeyframesProperty.Type, null);

        public static ContentObjectType LongLinearAnimation = KeyFrameAnimationDescription.CreateType<long>(
            "LongLinearAnimation", "Int64LinearKeyframing", ContentModelClassDescriptions.LongLinearAnimation,
            KeyFrameAnimationDescription.LinearAnimation, Int64KeyframeArrayProperty.Type, null);

        public static ContentObjectType FloatLinearAnimation = KeyFrameAnimationDescription.CreateType<float>(
            "FloatLinearAnimation", "SingleLinearKeyframing", ContentModelClassDescriptions.SingleLinearAnimation,
            KeyFrameAnimationDescription.LinearAnimation, FloatKeyframesProperty.Type, null);

        public static ContentObjectType DoubleLinearAnimation = KeyFrameAnimationDescription.CreateType<double>(
            "DoubleLinearAnimation", "DoubleLinearKeyframing", ContentModelClassDescriptions.DoubleLinearAnimation,
            KeyFrameAnimationDescription.LinearAnimation, DoubleKeyframesProperty.Type, null);

        public static ContentObjectType AngleLinearAnimation = KeyFrameAnimationDescription.CreateType<double>(
            "AngleLinearAnimation", "AngleLinearKeyframing", ContentModelClassDescriptions.AngleLinearAnimation,
            KeyFrameAnimationDescription.LinearAnimation, AngleKeyframesProperty.Type, null);

        /// <summary>
        /// The vector linear type reuses the vector keyframe array type and VectorAnimation.Class,
        /// just as the vector step type does.
        /// </summary>
        public static ContentObjectType VectorLinearAnimation = KeyFrameAnimationDescription.CreateType<double>(
            "VectorLinearAnimation", "VectorLinearKeyframing", ContentModelClassDescriptions.VectorLinearAnimation,
            KeyFrameAnimationDescription.LinearAnimation, VectorKeyframeArrayProperty.Type, VectorAnimation.Class);

    }
}
namespace Torverex.Content.Model.Animation {
    // ContentClass that represents the PropertyAnimator object
    // The PropertyAnimator is the parent object of all objects defining animations on the different
    // properties of an object
    public static class PropertyAnimator {

        /// <summary>
        /// Class is assigned in the static constructor. C# runs the static field initializers below
        /// first, in textual order, so PropertyAnimations is already built when the constructor
        /// reads it.
        /// </summary>
        public static readonly ContentClass Class;

        /// <summary>
        /// This is a collection type whose elements are references to PropertyKeyframing.Class.
        /// Reading that field runs PropertyKeyframing's static constructor, so the keyframing class
        /// is built before this type.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType PropertyAnimationsType =
            new ObjectRefCollectionPropertyType("PropertyAnimationsType", PropertyKeyframing.Class);

        /// <summary>
        /// The collection starts as an empty CollectionPropertyValue of design-time objects, so a
        /// new animator holds no keyframings until some are added.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyDescriptor PropertyAnimations =
            new ObjectRefCollectionPropertyDescriptor("PropertyAnimations", "PropertyAnimationsType",
                ContentObjectPropertyAccess.FullAccess, PropertyAnimationsType, new CollectionPropertyValue<DesignTimeContentObject>(), null, null);

        static PropertyAnimator() {
            // The class has exactly one property, the keyframing collection. It is marked with the
            // timeline-represented attribute.
            Class = new ContentClass(
                "PropertyAnimator",
                "TORVEREX.PropertyAnimator",
                ContentModelClassDescriptions.PropertyAnimator,
                new ContentObjectPropertyDescriptor<CollectionPropertyValue<DesignTimeContentObject>, IList<RuntimeContentObject>>[] {
                    PropertyAnimations.AddAttributes(new ContentObjectPropertyTimelineRepresentedAttribute())
                },
                null
                );
        }
    }
}
namespace Torverex.Content.Model.Animation {
    // ContentClass defining a keyframe animation for a certain property.
    public static class PropertyKeyframing {

        /// <summary>
        /// Class and Type are set together in the static constructor. Type wraps Class, so it must
        /// be created after it.
        /// </summary>
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        /// <summary>
        /// The reference is typed to BaseContentClass.Instance rather than to a narrower class.
        /// </summary>
        public static readonly ObjectRefPropertyType TargetType =
            new ObjectRefPropertyType("TargetType", BaseContentClass.Instance);

        public static readonly ObjectRefPropertyDescriptor PropertyTarget =
            new ObjectRefPropertyDescriptor("Target", ContentObjectPropertyAccess.FullAccess, TargetType,
                ContentPropertyCategories.Target, null);

        /// <summary>
        /// This string names the property on Target that the keyframing animates. Together, the
        /// target object and the identifier select one animated value.
        /// </summary>
        public static readonly StringPropertyDescriptor PropertyTargetPropertyId =
            new StringPropertyDescriptor("TargetPropertyId", ContentObjectPropertyAccess.FullAccess,
                ContentPropertyCategories.TargetPropertyId, null, null);

        /// <summary>
        /// The animation specification is a reference property typed by
        /// KeyFrameAnimationSpecProperty.Type.
        /// </summary>
        public static readonly ObjectRefPropertyDescriptor PropertyAnimationSpec =
            new ObjectRefPropertyDescriptor("AnimationSpec", ContentObjectPropertyAccess.FullAccess,
                KeyFrameAnimationSpecProperty.Type, ContentPropertyCategories.AnimationSpec, null);

        /// <summary>
        /// IsEnabled defaults to true, so a new keyframing is active unless it is switched off. Its
        /// access level is DesignTimeRuntimeReadable.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyIsEnabled =
            new BoolPropertyDescriptor("IsEnabled", "Is Enabled", ContentObjectPropertyAccess.DesignTimeRuntimeReadable, true,
                                    ContentPropertyCategories.RunSpecification, null);

        static PropertyKeyframing() {
            // Only AnimationSpec and IsEnabled are given the inspectable attribute. IsEnabled is
            // also marked as represented on the timeline. Target and TargetPropertyId are added
            // without attributes.
            Class = new ContentClass(
                "Keyframing",
                "TORVEREX.Keyframing",
                ContentModelClassDescriptions.PropertyKeyframing,
                new ContentObjectPropertyDescriptor[]
                    {
                        PropertyTarget, PropertyTargetPropertyId,
                        PropertyAnimationSpec.AddAttributes(
                            new ContentObjectPropertyInspectableAttribute()
                        ),
                        PropertyIsEnabled.AddAttributes(
                            new ContentObjectPropertyInspectableAttribute(), 
                            new ContentObjectPropertyTimelineRepresentedAttribute()
                        ),
                    },
                null
                );
            // The type uses the same name and identifier as the class. Passing Class here relies
            // on the assignment above, which would otherwise still be null.
            Type = new ContentObjectType("Keyframing", "TORVEREX.Keyframing", Class);
        }
    }
}
namespace Torverex.Content.Model.Animation {
    // ContentClass that defines a vector animation
    // A vector animation defines a single machine function.
    // The resulting value must be a machine vector.
    // The value to animate (the target property) must also be a vector.
    public static class VectorAnimation {

        /// <summary>
        /// The animation is set up by two properties: which vector component it drives and how many
        /// dimensions the vector has.
        /// </summary>
        public static readonly ContentClass Class;
        public static readonly ContentObjectType Type;

        public static readonly EnumPropertyType<VectorAnimationComponent> ComponentType =
            new EnumPropertyType<VectorAnimationComponent>("ComponentType");

        /// <summary>
        /// The descriptor's identifier is the same string as the enum type's name. Its default
        /// component is VectorAnimationComponent.X.
        /// </summary>
        public static readonly EnumPropertyDescriptor<VectorAnimationComponent> PropertyComponent =
            new EnumPropertyDescriptor<VectorAnimationComponent>("ComponentType", ContentObjectPropertyAccess.FullAccess,
                ComponentType, VectorAnimationComponent.X, ContentPropertyCategories.Configuration, null);

        /// <summary>
        /// Dimensions defaults to 2.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyDimensions =
            new IntPropertyDescriptor("Dimensions", ContentObjectPropertyAccess.FullAccess, 2,
                                    ContentPropertyCategories.Configuration, null);

        static VectorAnimation() {
            Class = new ContentClass(
                "VectorAnimation",
                "TORVEREX.VectorAnimation",
                ContentModelClassDescriptions.VectorAnimation,
                new ContentObjectPropertyDescriptor[]
                    {
                        PropertyComponent, PropertyDimensions,
                    },
                null
                );
            // Type is created after Class because it wraps the finished class.
            Type = new ContentObjectType("VectorAnimation", "TORVEREX.VectorAnimation", Class);
        }
    }
}
namespace Torverex.Content.Internal {
    /// <summary>
    /// Converts single long keyframe values to and from invariant-culture text for design-time
    /// editing. The keys of the stored pairs are also long.
    /// </summary>
    internal sealed class Int64KeyframeArrayDesignTimeProperty: KeyframeArrayDesignTimeProperty<long> {
        public Int64KeyframeArrayDesignTimeProperty(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, long>>, Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, long>>> description): base(owner, description) {
        }
        protected override bool TryFormatValue(long value, out string text) {
            // The invariant culture keeps the text free of culture-specific digit grouping and
            // signs, so the text parses back the same way on any machine.
            text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }
        protected override bool TryParseValue(string text, out long value) {
            // A null or empty string counts as a successful parse to 0. Clearing a value therefore
            // sets it to zero instead of rejecting the edit.
            if (string.IsNullOrEmpty(text)) {
                value = 0L;
                return true;
            }
            // NumberStyles.Integer allows leading and trailing whitespace and a leading sign,
            // nothing more. For example, " -42 " parses to -42, while "1,000" and "3.5" fail. A
            // value past long.MaxValue also fails, which returns false and sets value to 0.
            return long.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value);
        }
    }
    /// <summary>
    /// Exposes the singleton array property type so that content types can refer to it without
    /// naming the internal type class.
    /// </summary>
    internal static class Int64KeyframeArrayProperty {
        public static readonly Torverex.Content.Model.CollectionPropertyType<System.Collections.Generic.KeyValuePair<long, long>> Type = Int64KeyframeArrayPropertyType.Instance;
    }
    internal sealed class Int64KeyframeArrayPropertyType: Torverex.Content.Model.CollectionPropertyType<System.Collections.Generic.KeyValuePair<long, long>> {
        public Int64KeyframeArrayPropertyType(string name): base(name) {
        }
        /// <summary>
        /// This single instance is named "Int64StepKeyframingArray" and is shared by both the long
        /// step and the long linear animation types.
        /// </summary>
        public static readonly Int64KeyframeArrayPropertyType Instance = new Int64KeyframeArrayPropertyType("Int64StepKeyframingArray");
        /// <summary>
        /// Every long keyframe array property created at design time gets the text conversion
        /// defined above.
        /// </summary>
        protected override Torverex.Content.Model.DesignTimeProperty<Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, long>>> CreateDesignTimeInstance(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, long>>, Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, long>>> description) {
            return new Int64KeyframeArrayDesignTimeProperty(owner, description);
        }
    }
}
namespace Torverex.Content.Internal {
    /// <summary>
    /// Converts double keyframe values for vector animations to and from invariant-culture text.
    /// The keys stay long.
    /// </summary>
    internal sealed class VectorKeyframeArrayDesignTimeProperty: KeyframeArrayDesignTimeProperty<double> {
        public VectorKeyframeArrayDesignTimeProperty(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, double>>, Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, double>>> description): base(owner, description) {
        }
        protected override bool TryFormatValue(double value, out string text) {
            // The invariant culture always uses '.' as the decimal point, which matches the parser
            // below.
            text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }
        protected override bool TryParseValue(string text, out double value) {
            // As with the long keyframes, empty or null text counts as a successful 0.
            if (string.IsNullOrEmpty(text)) {
                value = 0d;
                return true;
            }
            // The allowed styles are surrounding whitespace, a leading sign, a decimal point,
            // thousands separators and an exponent. Under the invariant culture, ',' is the
            // thousands separator. For example, "1,234.5e2" parses as 1234.5 × 100 = 123450. Hex
            // digits, currency symbols and parenthesised negatives are not accepted.
            return double.TryParse(text, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture, out value);
        }
    }
    /// <summary>
    /// Exposes the singleton vector keyframe array type used by both vector animation types.
    /// </summary>
    internal static class VectorKeyframeArrayProperty {
        public static readonly Torverex.Content.Model.CollectionPropertyType<System.Collections.Generic.KeyValuePair<long, double>> Type = VectorKeyframeArrayPropertyType.Instance;
    }
    internal sealed class VectorKeyframeArrayPropertyType: Torverex.Content.Model.CollectionPropertyType<System.Collections.Generic.KeyValuePair<long, double>> {
        public VectorKeyframeArrayPropertyType(string name): base(name) {
        }
        /// <summary>
        /// The instance is named "DoubleStepKeyframingArray" even though it serves the linear
        /// vector type too.
        /// </summary>
        public static readonly VectorKeyframeArrayPropertyType Instance = new VectorKeyframeArrayPropertyType("DoubleStepKeyframingArray");
        protected override Torverex.Content.Model.DesignTimeProperty<Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, double>>> CreateDesignTimeInstance(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, double>>, Torverex.Content.Model.CollectionPropertyValue<System.Collections.Generic.KeyValuePair<long, double>>> description) {
            return new VectorKeyframeArrayDesignTimeProperty(owner, description);
        }
    }
}
namespace Torverex.Content.Extensions {
    public static class DesignTimeContentExtension {
        /// <summary>
        /// Builds an identifier for idwanted from originalId with its trailing digits replaced by a
        /// counter. The counter starts at the number of existing objects of the same class and
        /// moves up until no object uses the candidate. For example, with originalId "Button12" and
        /// 3 buttons in content, the prefix is "Button" and the first candidate is "Button3". If
        /// "Button3" is taken, the result is "Button4". An all-digit originalId gives an empty
        /// prefix, so the result is the counter alone. A null originalId makes Regex.Replace throw.
        /// </summary>
        public static string GetUniqueId(this DesignTimeContent content, DesignTimeContentObject idwanted, string originalId) {
            // The pattern matches only digits at the end of the string, so digits in the middle of
            // an identifier are kept.
            Regex id = new Regex("\\d+$");
            string number = id.Replace(originalId, "");
            // EnemiesWeekNames holds the objects of idwanted's class. At first it covers the whole
            // content, and the count gives the starting counter.
            var EnemiesWeekNames = content.GetElementsByClass(idwanted.Type.ContentClass);
            int index = EnemiesWeekNames.Count;
            // When idwanted belongs to a different owner than content, that owner's objects of the
            // class are added to the starting counter. A candidate is then rejected if it exists
            // in either the owner or the content, so the identifier is unique in both.
            if (idwanted.Owner != content) {
                EnemiesWeekNames = idwanted.Owner.GetElementsByClass(idwanted.Type.ContentClass);
                index += EnemiesWeekNames.Count;
                while ((idwanted.Owner.GetObjectByIdentifier(number + index.ToString()) != null) || (content.GetObjectByIdentifier(number + index.ToString()) != null)) index++;
            } else {
                while (content.GetObjectByIdentifier(number + index.ToString()) != null) index++;
            }

            // The loops above have ensured that no lookup they made finds an object with this
            // identifier.
            return number + index.ToString();
        }

        /// <summary>
        /// Finds the object of the given content class within the given object.
        /// Returns the object itself if it is of that class, otherwise the single direct property value
        /// of that class, otherwise the single nested match.
        /// Returns null if there is no match or more than one match on the same level.
        /// A reference is added to the returned object.
        /// </summary>
        /// <param name="spec"> Gets one DesignTimeContentObject</param>
        /// <param name="contentClass">Gets one ContentClass</param>
        /// <returns></returns>
        public static DesignTimeContentObject GetNestedEffect(this DesignTimeContentObject spec, ContentClass contentClass) {
            // objectRef collects the single match for the current level. It stays null when there
            // is no match or when the result would be ambiguous.
            DesignTimeContentObject objectRef = null;
            // The object itself takes priority. When spec is already of the class, its properties
            // are not searched.
            if (spec.Type.ContentClass.IsKindOf(contentClass)) {
                objectRef = spec;
            } else {
                foreach (DesignTimeProperty property in spec.Properties) {
                    // The `as` cast yields null for values that are not content objects, so the
                    // `is` test below skips both null and non-object values.
                    DesignTimeContentObject subobject = property.Value as DesignTimeContentObject;
                    if (subobject is DesignTimeContentObject && subobject.Type.ContentClass.IsKindOf(contentClass)) {
                        // The first direct match is kept. A second one at the same level returns
                        // null at once, and no reference is added.
                        if (objectRef == null) {
                            objectRef = subobject;
                        } else {
                            return null;
                        }
                    }
                }
                // The search descends only when no direct property value matched. A direct match
                // therefore hides any deeper matches.
                if (objectRef == null) {
                    foreach (DesignTimeProperty property in spec.Properties) {
                        DesignTimeContentObject subobject = property.Value as DesignTimeContentObject;
                        // Each child is searched on its own, so two matches found at different
                        // depths under different children still count as two results at this
                        // level.
                        DesignTimeContentObject nested = subobject == null ? null : GetNestedEffect(subobject, contentClass);
                        if (nested is DesignTimeContentObject) {
                            // The recursive call has already added a reference to its result.
                            // Releasing it here keeps the count balanced, so the caller gets
                            // exactly one reference from the AddReference below, or none when null
                            // is returned.
                            nested.Release();
                            if (objectRef == null) {
                                objectRef = nested;
                            } else {
                                return null;
                            }
                        }
                    }
                }
            }
            // Only the final result gets a reference. The caller is expected to release it when
            // done.
            if (objectRef != null) objectRef.AddReference();
            return objectRef;
        }
    }
}
namespace Torverex.Content.ActionPad.Resources.html {
    /// <summary>
    /// A public class with no members.
    /// </summary>
    public class ReadMe {
    }
}
namespace Torverex.Content.ActionPad.Controls {
    /// <summary>
    /// The single type instance that both descriptor constructors below attach to font-family
    /// string properties.
    /// </summary>
    public static class ApFontFamilyStringProperty {
        public static readonly ValueTypePropertyType<string> Type = ApFontFamilyStringPropertyType.Instance;
    }

    /// <summary>
    /// A string property descriptor bound to the font-family type, so its properties are created
    /// through that type's factories.
    /// </summary>
    public sealed class ApFontFamilyStringPropertyDescriptor:
    ValueTypePropertyDescriptor<string> {
        /// <summary>
        /// This overload takes a separate display name. The other overload passes only a name to
        /// the base.
        /// </summary>
        public ApFontFamilyStringPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, string initialValue = null, string description = null, string category = null):
        base(identifier, displayName, ApFontFamilyStringProperty.Type, initialValue, access, description, category) {
        }

        public ApFontFamilyStringPropertyDescriptor(string name, ContentObjectPropertyAccess access, string initialValue = null, string description = null, string category = null):
        base(name, ApFontFamilyStringProperty.Type, initialValue, access, description, category) {
        }
    }
}
namespace Torverex.Content.Internal {
    internal sealed class ApFontFamilyStringPropertyType: Torverex.Content.Model.ValueTypePropertyType<string> {
        /// <summary>
        /// The private constructor leaves Instance as the only object of this type. Values are
        /// persisted with StringSerializer.Instance.
        /// </summary>
        private ApFontFamilyStringPropertyType(): base("ApFontFamilyStringPropertyType", Torverex.Base.Data.Serialization.StringSerializer.Instance) {
        }
        public static readonly ApFontFamilyStringPropertyType Instance = new ApFontFamilyStringPropertyType();
        protected override Torverex.Content.Model.DesignTimeProperty<string> CreateDesignTimeInstance(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<string, string> description) {
            // The string type's factory makes the property. The result is cast back to the typed
            // property that this override must return.
            return ((Torverex.Content.Model.DesignTimeProperty<string>)(StringProperty.Type.CreateDesignTimeInstance(owner, description)));
        }
        /// <summary>
        /// Runtime instances are also made by the plain string type, so the font-family type only
        /// differs by its own type identity and name.
        /// </summary>
        protected override Torverex.Content.Model.RuntimeProperty<string> CreateRuntimeInstance(Torverex.Content.Model.RuntimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<string, string> description) {
            return ((Torverex.Content.Model.RuntimeProperty<string>)(StringProperty.Type.CreateRuntimeInstance(owner, description)));
        }
    }
    /// <summary>
    /// A runtime property with no text form. Its value starts from the descriptor's initial value
    /// and can only be set as an object.
    /// </summary>
    internal sealed class NoTextRuntimeProperty<T>: Torverex.Content.Model.RuntimeProperty<T> {
        public NoTextRuntimeProperty(Torverex.Content.Model.RuntimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<T, T> description): base(owner, description, description.InitialValue) {
        }
        public override string GetTextValue() {
            // Returning null gives no text for display or editing.
            return null;
        }
        public override bool TryParse(string textValue) {
            // Returning false rejects every text input, so text edits never change the value.
            return false;
        }
    }
}
namespace Torverex.Content.ActionPad.Controls {
    /// <summary>
    /// Carries a request for a tab page's name. The function name, page number and tab ID are fixed
    /// at construction, and a handler answers by setting TabpageName.
    /// </summary>
    public class ApGetTabpageNameEventArgs: EventArgs {
        private readonly string funcName;
        private readonly object pageNumber;
        private readonly object tabId;
        private string tabpageName;
        /// <summary>
        /// The page number and tab ID arrive as strings but are kept and exposed as object.
        /// </summary>
        public ApGetTabpageNameEventArgs(string funcName, string pageNumber, string tabId) {
            this.funcName = funcName;
            this.pageNumber = pageNumber;
            this.tabId = tabId;
        }
        public string FuncName { get {
                return this.funcName;
            } }
        public object PageNumber { get {
                return this.pageNumber;
            } }
        public object TabId { get {
                return this.tabId;
            } }
        public string TabpageName { get {
                return this.tabpageName;
            } set {
                this.tabpageName = value;
            } }
    }
}
namespace Torverex.Content.Internal {
    internal sealed class ColorActionObjectDesignTimeProperty: Torverex.Content.Model.DesignTimeProperty<Torverex.Content.ActionPad.Controls.Data.ColorActionObject> {
        /// <summary>
        /// specId holds the GUID read by LoadPersistentValue until ResolveValueString turns it into
        /// an object. The GUID cannot be resolved during load, so it waits for the resolve step.
        /// </summary>
        private System.Guid specId;
        public ColorActionObjectDesignTimeProperty(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.ActionPad.Controls.Data.ColorActionObject, Torverex.Content.ActionPad.Controls.Data.ColorActionObject> description): base(owner, description, description.InitialValue) {
        }
        public override bool SavePersistentValue(Torverex.Content.Model.IPersistentContentObjectProperty target) {
            // Only the referenced spec's GUID is stored. A null value and a value without a spec
            // are both saved as an empty string.
            target.Value = Value == null || Value.Spec == null ? "" : Value.Spec.ID.ToString();
            return true;
        }
        public override bool LoadPersistentValue(Torverex.Content.Model.IPersistentContentObjectProperty source, out bool needsValueResolve) {
            // Setting needsValueResolve tells the caller that the value is not ready yet and that
            // ResolveValueString is needed to finish it.
            needsValueResolve = true;
            // Empty text becomes Guid.Empty. Non-empty text that is not a valid GUID makes
            // Guid.Parse throw a FormatException.
            this.specId = string.IsNullOrEmpty(source.Value) ? System.Guid.Empty : System.Guid.Parse(source.Value);
            return true;
        }
        public override bool ResolveValueString() {
            // After a round trip, Value is never null: a null saved as "" comes back as a
            // ColorActionObject with a null spec.
            if (specId == System.Guid.Empty) {
                Value = new Torverex.Content.ActionPad.Controls.Data.ColorActionObject(null);
            } else {
                // The GUID is looked up through the owning object's Owner, so the referenced spec
                // is searched for in that container.
                Torverex.Content.Model.DesignTimeContentObject spec = OwnerObject.Owner.Find(this.specId);
                Value = new Torverex.Content.ActionPad.Controls.Data.ColorActionObject(spec);
            }
            return true;
        }
    }
}
namespace Torverex.Content.ActionPad.Controls {
    /// <summary>
    /// The singleton type used by the descriptors below for color action properties.
    /// </summary>
    public static class ColorActionObjectProperty {
        public static readonly ValueTypePropertyType<Torverex.Content.ActionPad.Controls.Data.ColorActionObject> Type = ColorActionObjectPropertyType.Instance;
    }

    /// <summary>
    /// Both constructors bind ColorActionObjectProperty.Type. They differ only in whether a
    /// separate display name is given.
    /// </summary>
    public sealed class ColorActionObjectPropertyDescriptor: ValueTypePropertyDescriptor<Torverex.Content.ActionPad.Controls.Data.ColorActionObject> {
        public ColorActionObjectPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, Torverex.Content.ActionPad.Controls.Data.ColorActionObject initialValue = null, string description = null, string category = null): base(identifier, displayName, ColorActionObjectProperty.Type, initialValue, access, description, category) {
        }
        public ColorActionObjectPropertyDescriptor(string name, ContentObjectPropertyAccess access, Torverex.Content.ActionPad.Controls.Data.ColorActionObject initialValue = null, string description = null, string category = null): base(name, ColorActionObjectProperty.Type, initialValue, access, description, category) {
        }
    }
}
namespace Torverex.Content.Internal {
    internal sealed class ColorActionObjectPropertyType: Torverex.Content.Model.ValueTypePropertyType<Torverex.Content.ActionPad.Controls.Data.ColorActionObject> {
        /// <summary>
        /// No serializer is passed. Persistence comes from the design-time property's own save and
        /// load overrides.
        /// </summary>
        private ColorActionObjectPropertyType(): base("ColorActionObjectPropertyType", null) {
        }
        public static readonly ColorActionObjectPropertyType Instance = new ColorActionObjectPropertyType();
        protected override Torverex.Content.Model.DesignTimeProperty<Torverex.Content.ActionPad.Controls.Data.ColorActionObject> CreateDesignTimeInstance(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.ActionPad.Controls.Data.ColorActionObject, Torverex.Content.ActionPad.Controls.Data.ColorActionObject> description) {
            return new ColorActionObjectDesignTimeProperty(owner, description);
        }
        /// <summary>
        /// At runtime the color action has no text form, so it uses NoTextRuntimeProperty.
        /// </summary>
        protected override Torverex.Content.Model.RuntimeProperty<Torverex.Content.ActionPad.Controls.Data.ColorActionObject> CreateRuntimeInstance(Torverex.Content.Model.RuntimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.ActionPad.Controls.Data.ColorActionObject, Torverex.Content.ActionPad.Controls.Data.ColorActionObject> description) {
            return new NoTextRuntimeProperty<Torverex.Content.ActionPad.Controls.Data.ColorActionObject>(owner, description);
        }
    }
}
namespace Torverex.Content.ActionPad.Controls {
    /// <summary>
    /// Contains the object reference and the property name to execute actions.
    /// </summary>
    public class ContentObjectPropertyAction {
        private readonly Model.DesignTimeContentObject spec;
        private readonly string propertyIdentify;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentObjectPropertyAction"/> class.
        /// </summary>
        /// <param name="designtimeOwner">The design time content object.</param>
        /// <param name="propertyIdentify">The property identify string.</param>
        public ContentObjectPropertyAction(Model.DesignTimeContentObject designtimeOwner, string propertyIdentify) {
            this.propertyIdentify = propertyIdentify;
            this.spec = designtimeOwner;
        }

        /// <summary>
        /// Gets the designtime content object.
        /// </summary>
        /// <value>
        /// The designtime content object.
        /// </value>
        public Model.DesignTimeContentObject Spec {
            get {
                return this.spec;
            }
        }

        /// <summary>
        /// Gets the property identify string.
        /// </summary>
        /// <value>
        /// The property identify string.
        /// </value>
        public string PropertyIdentify {
            get {
                return this.propertyIdentify;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            return this.BuildDisplayText();
        }

        /// <summary>
        /// Builds the display text as an object path followed by "." and the property identifier.
        /// </summary>
        private string BuildDisplayText() {
            // When no property identifier is set, the result is "(Empty)" whatever the spec is.
            if (string.IsNullOrEmpty(this.PropertyIdentify)) {
                return "(Empty)";
            }

            string propertyName = this.PropertyIdentify;
            Torverex.Content.Model.DesignTimeContentObject target = this.Spec;
            // With a null spec the text stays "(undefined)", so the result is, for example,
            // "(undefined).Text".
            string str = "(undefined)";
            if (target != null) {
                System.Collections.Generic.LinkedList<Torverex.Content.Model.DesignTimeProperty> path = target.GetPath();
                // A path of zero or one property uses the target's own identifier. If that is
                // empty, the type identifier is used. If both are empty, the text stays
                // "(undefined)".
                if (path.Count < 2) {
                    string identify = target.GetPropertyValue<string, string>(Torverex.Content.Model.BaseContentClass.PropertyIdentifier);
                    if (string.IsNullOrEmpty(identify)) {
                        identify = target.Type.Identifier;
                    }
                    if (!string.IsNullOrEmpty(identify)) {
                        str = identify;
                    }
                } else {
                    // For longer paths, the text starts with the identifier of the object that
                    // owns the first path property. Each property's identifier is then appended.
                    // For example, an owner "Screen1" with properties "Content" and "Child" and
                    // PropertyIdentify "Text" gives "Screen1.Content.Child.Text". The target's own
                    // identifier is not added.
                    System.Collections.Generic.LinkedListNode<Torverex.Content.Model.DesignTimeProperty> node = path.First;
                    str = node.Value.OwnerObject.GetPropertyValue<string, string>(Torverex.Content.Model.BaseContentClass.PropertyIdentifier);
                    while (node != null) {
                        str = str + "." + node.Value.Description.Identifier;
                        node = node.Next;
                    }
                }
            }
            return str + "." + propertyName;
        }
    }
}
namespace Torverex.Content.Internal {
    internal sealed class ContentObjectPropertyActionDesignTimeProperty: Torverex.Content.Model.DesignTimeProperty<Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction> {
        /// <summary>
        /// specId and propertyIdentify keep the loaded values until ResolveValueString builds the
        /// action. They keep their earlier values if a load finds nothing usable.
        /// </summary>
        private System.Guid specId;
        private string propertyIdentify;
        public ContentObjectPropertyActionDesignTimeProperty(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction, Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction> description): base(owner, description, description.InitialValue) {
        }
        public override bool SavePersistentValue(Torverex.Content.Model.IPersistentContentObjectProperty target) {
            // A null value writes nothing to target and still reports success.
            if (Value != null) {
                target.Keys = new System.Collections.Generic.List<string>();
                target.Values = new System.Collections.Generic.List<string>();
                // Two entries are written in order: key "0" holds the spec's GUID or "", and key
                // "1" holds the property identifier or "".
                target.Keys.Add("0");
                target.Values.Add(Value.Spec == null ? "" : Value.Spec.ID.ToString());
                target.Keys.Add("1");
                target.Values.Add(Value.PropertyIdentify ?? "");
            }

            return true;
        }
        public override bool LoadPersistentValue(Torverex.Content.Model.IPersistentContentObjectProperty source, out bool needsValueResolve) {
            needsValueResolve = true;
            // The values are read by position, not by key. This happens only when both lists
            // exist, have equal counts and hold at least two entries. Otherwise, on a new
            // instance, the fields stay at Guid.Empty and null.
            if (source.Values != null && source.Keys != null && source.Values.Count == source.Keys.Count && source.Values.Count >= 2) {
                // A non-empty first value must be a valid GUID, or Guid.Parse throws.
                this.specId = string.IsNullOrEmpty(source.Values[0]) ? System.Guid.Empty : System.Guid.Parse(source.Values[0]);
                propertyIdentify = source.Values[1];
            }

            return true;
        }
        public override bool ResolveValueString() {
            // An action is always created, even when nothing was loaded. A null saved value
            // therefore comes back as an action with a null property identifier, which displays as
            // "(Empty)".
            Value = new Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction(OwnerObject.Owner.Find(specId), propertyIdentify);
            return true;
        }
    }
}
namespace Torverex.Content.ActionPad.Controls {
    /// <summary>
    /// Marks a property that is hidden in the action pad.
    /// </summary>
    public class ContentObjectPropertyActionPadHiddenAttribute: Model.ContentObjectPropertyAttribute {
        /// <summary>
        /// The ID is registered once per attribute class in the static constructor, so all
        /// instances share the same number.
        /// </summary>
        private static readonly int attributeId;
        static ContentObjectPropertyActionPadHiddenAttribute() {
            attributeId = RegisterAttributeType(typeof(ContentObjectPropertyActionPadHiddenAttribute));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentObjectPropertyActionPadHiddenAttribute"/> class.
        /// </summary>
        public ContentObjectPropertyActionPadHiddenAttribute() {
        }

        /// <summary>
        /// Gets the attribute identifier.
        /// </summary>
        /// <value>
        /// The attribute identifier.
        /// </value>
        public static int AttributeID {
            get {
                return attributeId;
            }
        }

        /// <summary>
        /// Gets the attribute identifier.
        /// </summary>
        /// <value>
        /// The attribute identifier.
        /// </value>
        public override int ID {
            get {
                // The instance ID returns the shared static ID, so comparing IDs identifies the
                // attribute class, not the instance.
                return AttributeID;
            }
        }
    }
}
namespace Torverex.Content.ActionPad.Controls {
    /// <summary>
    /// Provides access to the <see cref="ValueTypePropertyType{T}"/> associated with
    /// <see cref="ContentObjectPropertyAction"/> properties.
    /// </summary>
    public static class ContentObjectPropertyActionProperty {
        /// <summary>
        /// The singleton type through which property-action descriptors get their factories.
        /// </summary>
        public static readonly ValueTypePropertyType<ContentObjectPropertyAction> Type = ContentObjectPropertyActionPropertyType.Instance;
    }
}
namespace Torverex.Content.Internal {
    /// <summary>
    /// Both constructors attach ContentObjectPropertyActionProperty.Type, so properties built from
    /// this descriptor store a spec reference and a property identifier.
    /// </summary>
    internal sealed class ContentObjectPropertyActionPropertyDescriptor: Torverex.Content.Model.ValueTypePropertyDescriptor<Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction> {
        public ContentObjectPropertyActionPropertyDescriptor(string identifier, string displayName, Torverex.Content.Model.ContentObjectPropertyAccess access, Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction initialValue = null, string description = null, string category = null): base(identifier, displayName, Torverex.Content.ActionPad.Controls.ContentObjectPropertyActionProperty.Type, initialValue, access, description, category) {
        }
        public ContentObjectPropertyActionPropertyDescriptor(string name, Torverex.Content.Model.ContentObjectPropertyAccess access, Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction initialValue = null, string description = null, string category = null): base(name, Torverex.Content.ActionPad.Controls.ContentObjectPropertyActionProperty.Type, initialValue, access, description, category) {
        }
    }
    internal sealed class ContentObjectPropertyActionPropertyType: Torverex.Content.Model.ValueTypePropertyType<Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction> {
        /// <summary>
        /// The null serializer leaves persistence to the design-time property's key and value
        /// lists.
        /// </summary>
        public ContentObjectPropertyActionPropertyType(): base("ContentObjectPropertyActionPropertyType", null) {
        }
        public static readonly ContentObjectPropertyActionPropertyType Instance = new ContentObjectPropertyActionPropertyType();
        protected override Torverex.Content.Model.DesignTimeProperty<Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction> CreateDesignTimeInstance(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction, Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction> description) {
            return new ContentObjectPropertyActionDesignTimeProperty(owner, description);
        }
        /// <summary>
        /// At runtime a property action has no text form and rejects text parsing.
        /// </summary>
        protected override Torverex.Content.Model.RuntimeProperty<Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction> CreateRuntimeInstance(Torverex.Content.Model.RuntimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction, Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction> description) {
            return new NoTextRuntimeProperty<Torverex.Content.ActionPad.Controls.ContentObjectPropertyAction>(owner, description);
        }
    }
}
namespace Torverex.Content.ActionPad.Controls {
    /// <summary>
    /// ForceRefreshAttribute class. The action pad will refresh the states value when
    /// this property is present.
    /// </summary>
    public class ContentObjectPropertyForceRefreshAttribute: Model.ContentObjectPropertyAttribute {
        /// <summary>
        /// Registered once, like the hidden attribute, so every instance reports the same ID.
        /// </summary>
        private static readonly int attributeId;
        static ContentObjectPropertyForceRefreshAttribute() {
            attributeId = RegisterAttributeType(typeof(ContentObjectPropertyForceRefreshAttribute));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentObjectPropertyForceRefreshAttribute"/> class.
        /// </summary>
        public ContentObjectPropertyForceRefreshAttribute() {
        }

        /// <summary>
        /// Gets the attribute identifier.
        /// </summary>
        /// <value>
        /// The attribute identifier.
        /// </value>
        public static int AttributeID {
            get {
                return attributeId;
            }
        }

        /// <summary>
        /// Gets the attribute identifier.
        /// </summary>
        /// <value>
        /// The attribute identifier.
        /// </value>
        public override int ID {
            get {
                // All instances return the shared static ID, so checking a property for this
                // attribute means checking for this number.
                return AttributeID;
            }
        }
    }
}
