/*
 * Base for a transform attached to a blended effect. Construction asks the parent to open a
 * namespace named by the type's Namespace and throws if it cannot. RemoveFromParent later removes
 * that namespace by the same name.
 */
using Torverex.Contracts.Internal.KeyValueStore;
using System;

namespace Torverex.OldRenderEngine.Repository
{
    public abstract class TransformEffect
    {
        private readonly BlendedEffect _parent;
        private readonly TransformEffectType _type;
        private readonly IStoredPropertyNamespace _namespace;
        public TransformEffect(BlendedEffect parentEffect, TransformEffectType type)
        {
            this._parent = parentEffect;
            this._type = type;
            // Uses the Parent property, so _parent must be assigned before this line.
            _namespace = Parent.CreateNamespace(type.Namespace);
        }

        public BlendedEffect Parent
        {
            get { return _parent; }
        }

        public TransformEffectType Type
        {
            get { return _type; }
        }

        public IStoredPropertyNamespace Namespace
        {
            get { return _namespace; }
        }

        public virtual void RemoveFromParent()
        {
            this.Parent.RemoveNamespace(Type.Namespace);
        }
    }
}
