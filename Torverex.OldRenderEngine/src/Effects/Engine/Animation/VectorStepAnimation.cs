/*
 * Supplies a runtime step animation that writes one component of a 2D or 3D vector. The factory
 * creates instances. Each instance caches its keyframes sorted by time, plus the component it
 * drives and the vector's dimension count, refreshing them on initialization and on property
 * changes. Animate takes the value of the latest keyframe at or before the given time. It returns
 * a new vector built from the previous one with only that component replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    public class VectorStepAnimationFactory : ContentObjectFactory
    {
        public VectorStepAnimationFactory(ContentObjectType type) : base(type) { }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
        {
            return new VectorStepAnimationInstance(owner, ManufacturedType, id, designTimeObjectIdentificator);
        }
    }
}

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    sealed class VectorStepAnimationInstance : AnimationDescImpl
    {
        /// <summary>
        /// Descriptor of the keyframe collection property, used to read keyframes at initialization
        /// and to recognise their changes.
        /// </summary>
        private readonly CollectionPropertyDescriptor<KeyValuePair<long, double>> propertyDescriptor;

        /// <summary>
        /// Which coordinate Animate replaces.
        /// </summary>
        private VectorAnimationComponent dimension;
        /// <summary>
        /// Dimension count: 2 or 3 produces a vector, and any other value makes Animate return
        /// null.
        /// </summary>
        private int components;
        private IList<KeyValuePair<long, double>> animationValues;

        public VectorStepAnimationInstance(RuntimeContent owner, ContentObjectType description, Guid id, Object designTimeObjectIdentificator)
            : base(owner, description, id, designTimeObjectIdentificator)
        {
            propertyDescriptor = description.ContentClass.GetPropertyDescriptionByIdentifier(KeyFrameAnimationDescription.PropertyNameKeyFrames) as CollectionPropertyDescriptor<KeyValuePair<long, double>>;
            dimension = GetPropertyValue(VectorAnimation.PropertyComponent);
            components = GetPropertyValue(VectorAnimation.PropertyDimensions);
        }

        public override Object Animate(long time, Object previousValue)
        {
            // Before the first keyframe's time, the first value is used. The keyframes are sorted
            // by time when they are read; with no keyframes the previous value is kept.
            if (animationValues == null || animationValues.Count == 0)
                return previousValue;
            // Keeps the value of the last keyframe whose time is at or before time, with no
            // interpolation. For example, keyframes (0, 1), (100, 5) and (200, 9) give 5 at time
            // 150 and 9 at time 250.
            double value = animationValues[0].Value;
            foreach (KeyValuePair<long, double> kvp in animationValues)
            {
                if (kvp.Key > time)
                    break;

                value = kvp.Value;
            }

            switch (components)
            {
                case 2:
                    // A previous value of another type starts from Vector2D.Empty, which then
                    // supplies the untouched coordinate.
                    Vector2D vector2DInput = previousValue is Vector2D ? (Vector2D)previousValue : Vector2D.Empty;

                    // Any component other than X replaces Y.
                    return dimension == VectorAnimationComponent.X 
                        ? new Vector2D(value, vector2DInput.Y) 
                        : new Vector2D(vector2DInput.X, value);

                case 3:
                    // As in the 2D case, a previous value of another type starts from
                    // Vector3D.Empty.
                    Vector3D vector3DInput = previousValue is Vector3D ? (Vector3D)previousValue : Vector3D.Empty;

                    switch (dimension)
                    {
                        case VectorAnimationComponent.X:
                            return new Vector3D(value, vector3DInput.Y, vector3DInput.Z);
                        case VectorAnimationComponent.Y:
                            return new Vector3D(vector3DInput.X, value, vector3DInput.Z);
                        default:
                            // Any component other than X or Y replaces Z.
                            return new Vector3D(vector3DInput.X, vector3DInput.Y, value);
                    }

                default:
                    return null;
            }
            
        }

        #region Override of AnimationDescImpl

        protected override void OnInitialized(DesignTimeContentObject specification)
        {
            base.OnInitialized(specification);
            // A missing keyframe value leaves animationValues null, and Animate then returns the
            // previous value unchanged.
            animationValues =
                specification.GetPropertyValue(propertyDescriptor)?.Elements.OrderBy(kvp => kvp.Key).ToList();
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            // Keeps each cached field in step with its own property; new keyframes are sorted by
            // time again, as at initialization.
            if (property.Description == propertyDescriptor)
            {
                animationValues = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, double>>>)property).Value.Elements.OrderBy(kvp => kvp.Key).ToList();
            }

            if (property.Description == VectorAnimation.PropertyComponent)
            {
                dimension = ((RuntimeProperty<VectorAnimationComponent>)property).Value;
            }

            if (property.Description == VectorAnimation.PropertyDimensions)
            {
                components = ((RuntimeProperty<int>)property).Value;
            }
        }

        #endregion
        
    }
}
