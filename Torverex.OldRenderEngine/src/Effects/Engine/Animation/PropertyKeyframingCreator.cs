/*
 * Builds keyframed animations for a design-time property and attaches them to an animator object.
 * For each animation it creates a PropertyKeyframing object with a caller-supplied or newly
 * generated id. That object points at the target property and its owner object and is added to the
 * animator's animation collection. Scalar types get one animation with two keyframes spanning the
 * given length. 2D and 3D vectors get one vector animation per component, each held at that
 * component's current value.
 */
using System;
using System.Collections.Generic;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    public class PropertyKeyframingCreator
    {
        private readonly DesignTimeContentObject animationParent;
        private readonly DesignTimeContent owner;

        private readonly DesignTimeProperty property;
        /// <summary>
        /// End time of the last keyframe; the first keyframe is always at time 0.
        /// </summary>
        private readonly long length;

        public PropertyKeyframingCreator(DesignTimeProperty targetProperty, DesignTimeContentObject animationParent, long length)
        {
            this.animationParent = animationParent;
            owner = animationParent.Owner;
            property = targetProperty;
            this.length = length;
        }

        /// <summary>
        /// Creates the proper number of propertyKeyframings necessary to animate the
        /// property. Some property types must be animated using multiple propertyKeyframings 
        /// (for instance 3D vectors).  
        /// </summary>
        public List<Guid> CreatePropertyKeyframing(List<Guid> sortedIds)
        {
            // Ids are taken in order from sortedIds, one per animation: two for 2D vectors, three
            // for 3D vectors and one otherwise.
            if (property.Description.Type == Vector2DProperty.Type)
            {
                // With too few ids, new ones are appended for every component. For example, a list
                // holding one id grows to three, and its first two are used.
                if (sortedIds.Count < 2)
                {
                    sortedIds.Add(Guid.NewGuid());
                    sortedIds.Add(Guid.NewGuid());
                }

                DesignTimeContentObject[] animations = Create2DVectorAnimations();
                CreatePropertyKeyframing(animations[0], sortedIds[0]);
                CreatePropertyKeyframing(animations[1], sortedIds[1]);

            }
            else if (property.Description.Type == Vector3DProperty.Type)
            {
                if (sortedIds.Count < 3)
                {
                    sortedIds.Add(Guid.NewGuid());
                    sortedIds.Add(Guid.NewGuid());
                    sortedIds.Add(Guid.NewGuid());
                }

                DesignTimeContentObject[] animations = Create3DVectorAnimations();
                CreatePropertyKeyframing(animations[0], sortedIds[0]);
                CreatePropertyKeyframing(animations[1], sortedIds[1]);
                CreatePropertyKeyframing(animations[2], sortedIds[2]);
            }
            else
            {
                if (sortedIds.Count < 1)
                    sortedIds.Add(Guid.NewGuid());

                DesignTimeContentObject animation = CreateAnimation();

                CreatePropertyKeyframing(animation, sortedIds[0]);
            }

            // Returns the same list instance that was passed in, now holding at least as many ids
            // as animations were created.
            return sortedIds;
        }

        private void CreatePropertyKeyframing(DesignTimeContentObject animation, Guid id)
        {
            // Created in the owning content under the supplied id.
            DesignTimeContentObject kfa = owner.CreateObject(PropertyKeyframing.Type, id);

            kfa.SetPropertyValue(PropertyKeyframing.PropertyTargetPropertyId, property.Description.Identifier);
            kfa.SetPropertyValue(PropertyKeyframing.PropertyTarget, property.OwnerObject);
            kfa.SetPropertyValue(PropertyKeyframing.PropertyAnimationSpec, animation);
            // The animation is released only after the keyframing holds it as its spec. Likewise,
            // the keyframing is released only after the animator's collection holds it.
            animation.Release();

            ((ObjectRefCollectionDesignTimeProperty)animationParent.GetProperty(PropertyAnimator.PropertyAnimations)).AddCollectionValue(kfa);
            kfa.Release();
        }

        private DesignTimeContentObject CreateAnimation()
        {
            ContentObjectPropertyType type = property.Description.Type;
            object value = property.Value;

            // An optional range attribute on the property decides the keyframe values in
            // SetKeyframes.
            ContentObjectPropertyValueRangeAttribute clampingAttr = property.Description.GetAttribute(ContentObjectPropertyValueRangeAttribute.AttributeID) as ContentObjectPropertyValueRangeAttribute;

            DesignTimeContentObject anim = null;

            // The animation type follows the property type: linear for float, int, long, double
            // and angle, and step for bool. Any other type leaves anim null.
            if (type == FloatProperty.Type)
            {
                anim = owner.CreateObject(KeyFrameAnimationTypes.FloatLinearAnimation);

                SetKeyframes(anim, (float)value, clampingAttr);
            }
            else if (type == IntProperty.Type)
            {
                anim = owner.CreateObject(KeyFrameAnimationTypes.IntLinearAnimation);

                SetKeyframes(anim, (int)value, clampingAttr);
            }
            else if (type == BoolProperty.Type)
            {
                anim = owner.CreateObject(KeyFrameAnimationTypes.BoolStepAnimation);

                SetKeyframes(anim, (bool)value, clampingAttr);
            }
            else if (type == LongProperty.Type)
            {
                anim = owner.CreateObject(KeyFrameAnimationTypes.LongLinearAnimation);

                SetKeyframes(anim, (long)value, clampingAttr);
            }
            else if (type == DoubleProperty.Type)
            {
                anim = owner.CreateObject(KeyFrameAnimationTypes.DoubleLinearAnimation);

                SetKeyframes(anim, (double)value, clampingAttr);
            }    
            else if (type == AngleProperty.Type)
            {
                anim = owner.CreateObject(KeyFrameAnimationTypes.AngleLinearAnimation);

                // Angle values are unboxed as double, the same as plain double properties.
                SetKeyframes(anim, (double)value, clampingAttr);
            }
            return anim;
        }

        private DesignTimeContentObject[] Create2DVectorAnimations()
        {
            DesignTimeContentObject[] animation = new DesignTimeContentObject[2];
            Vector2D value = (Vector2D)property.Value;
            animation[0] = owner.CreateObject(KeyFrameAnimationTypes.VectorLinearAnimation);
            // Each component gets its own vector animation, tagged with its component and a
            // dimension count of 2.
            SetKeyframes(animation[0], value.X, VectorAnimationComponent.X, 2);
            animation[1] = owner.CreateObject(KeyFrameAnimationTypes.VectorLinearAnimation);
            SetKeyframes(animation[1], value.Y, VectorAnimationComponent.Y, 2);
            return animation;
        }

        private DesignTimeContentObject[] Create3DVectorAnimations()
        {
            DesignTimeContentObject[] animation = new DesignTimeContentObject[3];
            Vector3D value = (Vector3D)property.Value;
            animation[0] = owner.CreateObject(KeyFrameAnimationTypes.VectorLinearAnimation);
            // Same per-component pattern as the 2D case, with a dimension count of 3 and a third
            // animation for Z.
            SetKeyframes(animation[0], value.X, VectorAnimationComponent.X, 3);
            animation[1] = owner.CreateObject(KeyFrameAnimationTypes.VectorLinearAnimation);
            SetKeyframes(animation[1], value.Y, VectorAnimationComponent.Y, 3);
            animation[2] = owner.CreateObject(KeyFrameAnimationTypes.VectorLinearAnimation);
            SetKeyframes(animation[2], value.Z, VectorAnimationComponent.Z, 3);
            return animation;
        }

        /// <summary>
        /// Writes exactly two keyframes. Without a range attribute both hold the current value,
        /// giving a constant. With one, the range minimum sits at time 0 and the maximum at length;
        /// for example, range 0..10 and length 1000 yield (0, 0) and (1000, 10).
        /// </summary>
        private void SetKeyframes<T>(DesignTimeContentObject anim, T single, ContentObjectPropertyValueRangeAttribute clampingAttr)
        {
            T min = single;
            T max = single;

            if (clampingAttr != null)
            {
                // The attribute's bounds are cast to T, so they must hold the property's own value
                // type.
                min = (T)clampingAttr.Min;
                max = (T)clampingAttr.Max;
            }

            anim.FindPropertyByIdentifier(KeyFrameAnimationDescription.PropertyNameKeyFrames).Value =
                new CollectionPropertyValue<KeyValuePair<long, T>>(new[] { new KeyValuePair<long, T>(0, min),
                                                                   new KeyValuePair<long, T>(length, max) });
        }

        private void SetKeyframes(DesignTimeContentObject anim, double single, VectorAnimationComponent component, int dimensions)
        {
            anim.SetPropertyValue(VectorAnimation.PropertyComponent, component);
            anim.SetPropertyValue(VectorAnimation.PropertyDimensions, dimensions);

            // No range attribute is passed, so vector components stay constant at their current
            // value.
            SetKeyframes(anim, single, null);
        }
    }
}
