/*
 * Input instance of type 0 that adds nothing to the properties the base instance creates.
 */
using Torverex.Dali.Annotations;

namespace Torverex.Dali.Engine.Instances
{
    internal class InpConfigGenericInstance : InpConfigInstance
    {
        public InpConfigGenericInstance(byte instanceNo, [NotNull] DaliConfigStdInput parentDevice) : base(instanceNo, 0, parentDevice)
        {
        }
    }
}
