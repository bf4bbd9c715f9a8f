using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.Content.Internal
{
    /// <summary>
    /// Keyframe list of an animation, stored as time keys with values: the form of
    /// <see cref="GenericAnimationStepsDesignTimeProperty{TValueType}"/> whose subclasses name
    /// the value text format TryFormatValue and TryParseValue.
    /// </summary>
    internal abstract class KeyframeArrayDesignTimeProperty<TValueType> : GenericAnimationStepsDesignTimeProperty<TValueType>
        where TValueType : IConvertible
    {
        protected KeyframeArrayDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<KeyValuePair<long, TValueType>>, CollectionPropertyValue<KeyValuePair<long, TValueType>>> description)
            : base(owner, description)
        {
        }

        protected abstract bool TryFormatValue(TValueType value, out string text);

        protected abstract bool TryParseValue(string text, out TValueType value);

        protected sealed override bool GetPersistentAnimationValue(TValueType value, out string result)
        {
            return TryFormatValue(value, out result);
        }

        protected sealed override bool ReadPersistentAnimationValue(string value, out TValueType result)
        {
            return TryParseValue(value, out result);
        }
    }
}
