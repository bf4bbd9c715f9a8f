using System;
using System.Reflection;

namespace Torverex.Tests.VideoInput
{
    /// <summary>
    /// Stands in for collaborators of other parts by an interface proxy: each call goes to the
    /// given handler; value-type results default when the handler returns null.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Func<MethodInfo, object[], object> _handler;

        public static T Of(Func<MethodInfo, object[], object> handler = null)
        {
            var proxy = Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy)._handler = handler ?? ((m, a) => null);
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var result = _handler(targetMethod, args);
            if (result == null && targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void))
            {
                result = Activator.CreateInstance(targetMethod.ReturnType);
            }
            return result;
        }
    }
}
