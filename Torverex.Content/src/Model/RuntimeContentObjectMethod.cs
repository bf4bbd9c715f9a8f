using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Torverex.Content.Model
{
    /// <summary>
    /// A method of a runtime content object: the <see cref="ContentObjectMethodDescriptor"/> that
    /// the object's content class declares, bound to the method of the object's class that is
    /// marked with a <see cref="ContentObjectMethodAttribute"/> of the same name.
    /// </summary>
    /// <remarks>
    /// Arguments are passed in the order of the descriptor's arguments. After the call the values
    /// of Out and InOut arguments are written back into the argument array.
    /// </remarks>
    public sealed class RuntimeContentObjectMethod
    {
        #region Members

        /// <summary>
        /// Implementing methods of each runtime class, by the name of the content method they
        /// implement.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Dictionary<string, MethodInfo>> implementations = new ConcurrentDictionary<Type, Dictionary<string, MethodInfo>>();

        private readonly RuntimeContentObject owner;
        private readonly ContentObjectMethodDescriptor descriptor;
        private readonly MethodInfo implementation;

        #endregion

        #region Constructor

        internal RuntimeContentObjectMethod(RuntimeContentObject owner, ContentObjectMethodDescriptor descriptor)
        {
            this.owner = owner;
            this.descriptor = descriptor;
            MethodInfo method;
            implementation = GetImplementations(owner.GetType()).TryGetValue(descriptor.Name, out method) ? method : null;
        }

        #endregion

        #region Properties

        /// <summary>Gets the object the method is called on.</summary>
        public RuntimeContentObject Owner
        {
            get { return owner; }
        }

        /// <summary>Gets the descriptor of the method.</summary>
        public ContentObjectMethodDescriptor Descriptor
        {
            get { return descriptor; }
        }

        /// <summary>Gets the name of the method.</summary>
        public string Name
        {
            get { return descriptor.Name; }
        }

        /// <summary>Gets whether the object's class implements the method.</summary>
        public bool IsImplemented
        {
            get { return implementation != null; }
        }

        #endregion

        #region Invocation

        /// <summary>
        /// Calls the method. Out arguments may be passed as <c>null</c>; after the call the array
        /// holds the values of the Out and InOut arguments.
        /// </summary>
        /// <param name="args">One value for each argument of the descriptor, in its order.</param>
        /// <returns>The return value, or <c>null</c> for a method without one.</returns>
        /// <exception cref="NotSupportedException">The object's class does not implement the method.</exception>
        /// <exception cref="TargetParameterCountException">The number of arguments does not match.</exception>
        public object Invoke(object[] args)
        {
            if (implementation == null)
            {
                throw new NotSupportedException("The content object " + owner + " does not implement the method " + descriptor.Name + ".");
            }

            ParameterInfo[] parameters = implementation.GetParameters();
            int count = args != null ? args.Length : 0;
            if (count != parameters.Length || count != descriptor.Arguments.Count)
            {
                throw new TargetParameterCountException("The method " + descriptor.Name + " takes " + descriptor.Arguments.Count + " arguments, not " + count + ".");
            }

            var values = new object[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = ConvertArgument(args[i], parameters[i].ParameterType);
            }

            object result;
            try
            {
                result = implementation.Invoke(owner, values);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }

            for (int i = 0; i < count; i++)
            {
                if (descriptor.Arguments[i].Direction != ContentObjectMethodArgumentDirection.In)
                {
                    args[i] = values[i];
                }
            }

            return result;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Brings an argument to the parameter's type: <c>null</c> becomes the default of a value
        /// type, other convertible values are converted.
        /// </summary>
        private static object ConvertArgument(object value, Type parameterType)
        {
            Type type = parameterType.IsByRef ? parameterType.GetElementType() : parameterType;
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
            {
                return value is string text ? Enum.Parse(type, text) : Enum.ToObject(type, value);
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }

            return value;
        }

        private static Dictionary<string, MethodInfo> GetImplementations(Type runtimeType)
        {
            return implementations.GetOrAdd(runtimeType, t =>
            {
                var methods = new Dictionary<string, MethodInfo>();
                // The most derived class comes first, so a method of a subclass wins over one of
                // its base class.
                for (Type current = t; current != null && current != typeof(object); current = current.BaseType)
                {
                    foreach (MethodInfo method in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = method.GetCustomAttribute<ContentObjectMethodAttribute>();
                        if (attribute != null && !methods.ContainsKey(attribute.ImplementedMethod))
                        {
                            methods.Add(attribute.ImplementedMethod, method);
                        }
                    }
                }

                return methods;
            });
        }

        #endregion

        public override string ToString()
        {
            return descriptor.Name;
        }
    }
}
