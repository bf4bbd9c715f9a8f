/*
 * Runtime angle property holding a Double that starts from the descriptor's initial value, with no
 * added behaviour.
 */
using System;

namespace Torverex.Content.Model
{
    sealed class AngleRuntimeProperty
        : RuntimeProperty<Double>
    {
        public AngleRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Double, Double> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
