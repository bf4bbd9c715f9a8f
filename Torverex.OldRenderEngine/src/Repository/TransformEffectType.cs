/*
 * Base for transform kinds. Subclasses override Namespace to name the parent namespace that holds
 * their properties, and the priority key is shared by all of them.
 */
namespace Torverex.OldRenderEngine.Repository
{
    public abstract class TransformEffectType
    {
        public static string TransformationPriorityProperty = "Repository.TransformEffect.Priority";

        private readonly string _namespace;
        protected TransformEffectType()
        {
        }

        virtual public string Namespace { get { return this._namespace; } }
    }
}
