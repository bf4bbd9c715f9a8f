using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using MessagePack;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Represents an object that is identified using an identifier that
    /// is being kept synchronized via Distributed Data.
    /// </summary>
    public class DistributedObject
    {
        /// <summary>
        /// Holds the raw serialized value of every property received, including names with no
        /// registered property. A property registered later can then start from the last received
        /// value.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte[]> _genericPropertyValues = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// Keyed by the attribute's MethodName, not the CLR method name. Only filled in the
        /// constructor.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> _namedMethods = new Dictionary<string, MethodInfo>();
        /// <summary>
        /// Holds only registered properties. Commit, JSON output and pool callbacks work over this
        /// set.
        /// </summary>
        private readonly Dictionary<string, IDistributedObjectPropertyInternal> _namedProperties = new Dictionary<string, IDistributedObjectPropertyInternal>();

        /// <summary>
        /// Initializes the instance of the <see cref="DistributedObject"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="DistributedRepository" /> that owns the object.</param>
        /// <param name="type">A string distributed through Distributed Data that identifies the type of the object.</param>
        /// <param name="identifier">A string distributed through Distributed Data that identifies the object.</param>
        public DistributedObject(DistributedRepository owner, string type, string identifier)
        {
            Owner = owner;
            Type = type;
            Identifier = identifier;

            // Copied once, so later changes on the repository do not reach objects that already
            // exist.
            ReloadOnManyPropertyChangesThreshold = owner.ReloadOnManyObjectPropertyChangesThreshold;

            // analyze methods of subclasses to find methods supporting object
            // auto invoke by any client that uses this API
            const BindingFlags methodBindingFlags = BindingFlags.NonPublic
                                                    | BindingFlags.Public
                                                    | BindingFlags.Instance;
            // GetType() yields the most derived type, so subclass methods are found. Private
            // methods declared on base classes are not returned by GetMethods and cannot be
            // invoked remotely.
            var methods = GetType().GetMethods(methodBindingFlags);
            foreach (var method in methods)
            {
                var attributes = method.GetCustomAttributes<RemoteInvocableAttribute>();
                foreach (var attribute in attributes)
                {
                    // A later attribute with the same MethodName overwrites an earlier entry.
                    _namedMethods[attribute.MethodName] = method;
                }
            }
        }

        /// <summary>
        /// Link to the repository that owns this object.
        /// </summary>
        public DistributedRepository Owner { get; }

        /// <summary>
        /// A string defining the type of this object.
        /// </summary>
        public string Type { get; protected set; }

        /// <summary>
        /// A string identifying this object.
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Returns the current list of all property names known within
        /// this object instance.
        /// </summary>
        public IReadOnlyCollection<string> KnownProperties => _namedProperties.Keys;

        /// <summary>
        /// If more than N properties change at once during an update interval,
        /// the object will call <see cref="OnReload" /> method rather than the
        /// per-property <see cref="OnPropertyUpdate{TValueType}" /> methods.
        /// 
        /// If changed in derived classes, care should be taken that the
        /// value stays constant once the class is really used.
        /// </summary>
        protected int ReloadOnManyPropertyChangesThreshold { get; set; }

        /// <summary>
        /// Can be used to retrieve a distributed property that was
        /// previously registered using <see cref="RegisterProperty{TValueType}" />,
        /// or null if no such property was registered by that name.
        /// 
        /// The generic type of the method must exactly match the
        /// type of the property as passed to
        /// <see cref="RegisterProperty{TValueType}" />.
        /// </summary>
        /// <typeparam name="TValueType">The type of the data to be synchronized in the distributed property. The type must exactly match the type diven to <see cref="RegisterProperty{TValueType}" />.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        public IDistributedObjectProperty<TValueType> GetProperty<TValueType>(string propertyName)
        {
            if (!_namedProperties.TryGetValue(propertyName, out var obj))
            {
                return null;
            }
            // Null is returned both for an unknown name and for a registered property of a
            // different type.
            return obj as IDistributedObjectProperty<TValueType>;
        }

        /// <summary>
        /// Can be used to retrieve a distributed list property that was
        /// previously registered using <see cref="RegisterListProperty{TValueType}" />,
        /// or null if no such property was registered by that name.
        /// 
        /// The generic type of the method must exactly match the
        /// type of the property as passed to
        /// <see cref="RegisterListProperty{TValueType}" />.
        /// </summary>
        /// <typeparam name="TValueType">The type of the data to be synchronized in the distributed property. The type must exactly match the type diven to <see cref="RegisterListProperty{TValueType}" />.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        public IDistributedObjectListProperty<TValueType> GetListProperty<TValueType>(string propertyName)
        {
            if (!_namedProperties.TryGetValue(propertyName, out var obj))
            {
                return null;
            }
            return obj as IDistributedObjectListProperty<TValueType>;
        }

        /// <summary>
        /// Invokes a method on all clients with "RemoteInvocable" attribute, including
        /// potentially the local process.
        /// </summary>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The parameters to be passed.</param>
        public void InvokeEverywhere(string methodName, params object[] parameters)
        {
            // Guid.Empty is the address for all instances.
            InvokeAt(Guid.Empty, methodName, parameters);
        }

        /// <summary>
        /// Invokes a method on clients with "RemoteInvocable" attribute.
        /// 
        /// Potentially, this may invoke the method locally as well.
        /// </summary>
        /// <param name="targetInstance">The target client to invoke the method on or <see cref="Guid.Empty" /> if everyone shall be addressed (see <see cref="InvokeEverywhere" />).</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The parameters to be passed.</param>
        public void InvokeAt(Guid targetInstance, string methodName, params object[] parameters)
        {
            // The typeless serializer embeds type names in the payload. On receipt,
            // ParameterTypeOptions restricts which of those names are accepted.
            Owner.InvokeObjectMethod(targetInstance, Identifier, methodName, MessagePackSerializer.Typeless.Serialize(parameters));
        }

        /// <summary>
        /// Commits the changed values of all modified properties to the distributed
        /// object repository, making them available to all other clients.
        /// </summary>
        public void Commit()
        {
            // collect all to be committed values
            string genericSinglePropertyName = null;
            // A single changed property goes through the name/value overload. Two or more are sent
            // as one batch. For example, with three changes the first one held here becomes the
            // first of three tuples.
            byte[] genericSinglePropertyValue = null;
            List<ValueTuple<string, byte[]>> genericMultiplePropertyValues = null;
            foreach (var property in _namedProperties.Values)
            {
                // Reading clears the pending value, so a second Commit without new updates sends
                // nothing.
                var (hasValue, value) = property.GetAndClearUncommittedValue();
                if (!hasValue)
                {
                    continue;
                }

                if (genericSinglePropertyName != null)
                {
                    if (genericMultiplePropertyValues == null)
                    {
                        // The total property count is an upper bound on how many entries the batch
                        // can hold.
                        genericMultiplePropertyValues = new List<ValueTuple<string, byte[]>>(_namedProperties.Count)
                        {
                            new ValueTuple<string, byte[]>(genericSinglePropertyName, genericSinglePropertyValue)
                        };
                    }
                    genericMultiplePropertyValues.Add(new ValueTuple<string, byte[]>(property.Name, value));
                    continue;
                }

                genericSinglePropertyName = property.Name;
                genericSinglePropertyValue = value;
            }

            // publish new values
            if (genericMultiplePropertyValues != null)
            {
                Owner.CommitObject(Identifier, MessagePackSerializer.Serialize(genericMultiplePropertyValues));
            }
            else if (genericSinglePropertyName != null)
            {
                Owner.CommitObject(Identifier, genericSinglePropertyName, genericSinglePropertyValue);
            }
        }

        internal byte[] SerializeAllProperties()
        {
            // Only the raw pool values are serialized. Uncommitted local values and initial values
            // of registered properties are not included.
            return MessagePackSerializer.Serialize(_genericPropertyValues);
        }

        internal void SetPropertiesFromPool(bool removeExcessProperties, byte[] objectProperties)
        {
            // A payload that deserializes to null is ignored completely and no reload is raised.
            var data = MessagePackSerializer.Deserialize<ConcurrentDictionary<string, byte[]>>(objectProperties);
            if (data != null)
            {
                if (removeExcessProperties)
                {
                    // Only the raw store is cleared. Registered properties missing from the new
                    // data keep their current values.
                    _genericPropertyValues.Clear();
                }

                foreach (var propertyValue in data)
                {
                    _genericPropertyValues[propertyValue.Key] = propertyValue.Value;
                    if (_namedProperties.TryGetValue(propertyValue.Key, out var property))
                    {
                        // Passing bulkUpdate false means each property raises its own update
                        // callback here, and OnReload follows after all of them.
                        property.UpdateFromPool(propertyValue.Value, false);
                    }
                }

                OnReload();
            }
        }

        internal void ChangePropertyFromPool(string changedProperty, byte[] newValue)
        {
            // A single change always raises the per-property callback; the threshold is not
            // consulted.
            _genericPropertyValues[changedProperty] = newValue;
            if (_namedProperties.TryGetValue(changedProperty, out var property))
            {
                property.UpdateFromPool(newValue, false);
            }
        }

        internal void ChangePropertiesFromPool(byte[] changedProperties)
        {
            var data = MessagePackSerializer.Deserialize<List<ValueTuple<string, byte[]>>>(changedProperties);
            if (data != null)
            {
                var i = 0;
                var n = data.Count;
                while (i < n)
                {
                    var (propertyName, propertyValue) = data[i];
                    // The raw value is stored even when no property is registered under that name.
                    _genericPropertyValues[propertyName] = propertyValue;
                    if (_namedProperties.TryGetValue(propertyName, out var property))
                    {
                        // Above the threshold, per-property callbacks are suppressed and one
                        // OnReload follows. With a threshold of 5, six changes give six silent
                        // updates and one reload, while five changes give five callbacks and no
                        // reload.
                        property.UpdateFromPool(propertyValue, n > ReloadOnManyPropertyChangesThreshold);
                    }
                    i++;
                }

                if (data.Count > ReloadOnManyPropertyChangesThreshold)
                {
                    OnReload();
                }
            }
        }

        internal void InvokeMethodFromPool(string methodName, byte[] parameters)
        {
            // Unknown method names are ignored without any notice.
            if (_namedMethods.TryGetValue(methodName, out var method))
            {
                try
                {
                    // Deserialization failures, parameter mismatches and exceptions from the
                    // invoked method all end up in the catch. They are reported as an
                    // inconsistency instead of being thrown to the pool.
                    method.Invoke(this, (object[])MessagePackSerializer.Typeless.Deserialize(parameters, new ParameterTypeOptions(method.GetParameters())));
                }
                catch (Exception ex)
                {
                    Owner.Owner.NotifyRepositoryInconsistency(string.Format(Properties.Resources.RepositoryInconsistency_MethodInvokeError, Owner.Name, Type, methodName, ex));
                }
            }
        }

        /// <summary>
        /// Allows only the types of the invoked method's parameters, with their element and generic
        /// argument types, to be named by the payload.
        /// </summary>
        internal sealed class ParameterTypeOptions : MessagePackSerializerOptions
        {
            /// <summary>
            /// Parameter types of the method to be invoked. They decide which type names in the
            /// payload are accepted.
            /// </summary>
            private readonly ParameterInfo[] _parameters;

            public ParameterTypeOptions(ParameterInfo[] parameters)
                : base(MessagePackSerializer.Typeless.DefaultOptions)
            {
                _parameters = parameters;
            }

            public override void ThrowIfDeserializingTypeIsDisallowed(Type type)
            {
                // The default restrictions are checked first, so this can only narrow the set of
                // accepted types, never widen it.
                base.ThrowIfDeserializingTypeIsDisallowed(type);
                // The parameter array and its element type object are read before the values.
                if (type == typeof(object[]) || type == typeof(object))
                {
                    return;
                }
                foreach (var parameter in _parameters)
                {
                    if (IsPartOf(parameter.ParameterType, type))
                    {
                        return;
                    }
                }
                // Rejecting the type aborts deserialization, and the invocation is then reported
                // as an inconsistency.
                throw new MessagePackSerializationException("Type " + type + " does not match any parameter of the invoked method.");
            }

            private static bool IsPartOf(Type parameterType, Type type)
            {
                // Element types (arrays, by-ref) and generic arguments are searched recursively.
                // Dictionary<string, int[]> admits string, int[] and int. A parameter declared as
                // object admits every type.
                if (parameterType.IsAssignableFrom(type) || (parameterType.HasElementType && IsPartOf(parameterType.GetElementType(), type)))
                {
                    return true;
                }
                foreach (var argument in parameterType.GetGenericArguments())
                {
                    if (IsPartOf(argument, type))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Notifies the instance that one of the properties that it registered 
        /// using <see cref="RegisterProperty{TValueType}" />. The property's
        /// value has changed due to new information being received from the
        /// part-process server.
        /// 
        /// The method is only called for single property changes where the
        /// number of properties updated during an update interval is below the
        /// threshold configured using <see cref="ReloadOnManyPropertyChangesThreshold" />.
        /// 
        /// The implementation of this method is a noop.
        /// </summary>
        /// <typeparam name="TValueType">The type of value held in the distributed property.</typeparam>
        /// <param name="property">A reference to the distributed property (not including the current value).</param>
        /// <param name="oldValue">The previously known value.</param>
        /// <param name="newValue">The newly received value.</param>
        protected internal virtual void OnPropertyUpdate<TValueType>(IDistributedObjectProperty<TValueType> property, TValueType oldValue, TValueType newValue)
        {
        }

        /// <summary>
        /// Notifies the instance that one of the list properties that it registered 
        /// using <see cref="RegisterListProperty{TValueType}" />. The property's
        /// value has changed due to new information being received from the
        /// part-process server.
        /// 
        /// The method is only called for single property changes where the
        /// number of properties updated during an update interval is below the
        /// threshold configured using <see cref="ReloadOnManyPropertyChangesThreshold" />.
        /// 
        /// The implementation of this method is a noop.
        /// </summary>
        /// <typeparam name="TValueType">The type of values held in the distributed list property.</typeparam>
        /// <param name="property">A reference to the distributed property (not including the current value).</param>
        /// <param name="oldList">The previously known list contents (contents are the same for non-list properties).</param>
        /// <param name="newList">The newly received list contents (contents are the same for non-list properties).</param>
        protected internal virtual void OnPropertyListUpdate<TValueType>(IDistributedObjectListProperty<TValueType> property, IReadOnlyCollection<TValueType> oldList, IReadOnlyCollection<TValueType> newList)
        {
        }

        /// <summary>
        /// Registers a new distributed property of a given type.
        /// 
        /// Returns a reference to an <see cref="IDistributedObjectProperty{TValueType}"/> that
        /// allows reading the current value and setting the next value. Any property not
        /// initialized subsequentially using <see cref="IDistributedObjectProperty{TValueType}.UpdateValue" />
        /// will result in the default value of the type being set when the property is committed
        /// via <see cref="Commit" />.
        /// </summary>
        /// <typeparam name="TValueType">The type of value to be synchronized in the distributed property. For high compatibility, all types listed in <see cref="DistributedRepository.WellKnownTypes" /> should only be used with well-known types.</typeparam>
        /// <param name="propertyName">The name to be assigned to the property. Each property (as of the current version) must be identified using a unique, simple string name.</param>
        /// <param name="initialValue">The initial value that the property shall have until it has been initialized and committed. This may be used to set a reasonable default value until the received information becomes available.</param>
        protected internal IDistributedObjectProperty<TValueType> RegisterProperty<TValueType>(string propertyName, TValueType initialValue = default)
        {
            // if the property is already registered, return a reference to the already available property
            if (_namedProperties.TryGetValue(propertyName, out var property))
            {
                // Reusing a name with another value type throws. A list property and a
                // single-value property of the same name also conflict.
                if (property is DistributedObjectProperty<TValueType> propertyOfTheSameType)
                {
                    return propertyOfTheSameType;
                }
                throw new InvalidOperationException(Properties.Resources.RepositoryInconsistency_PropertyTypeMismatch);
            }

            var p = new DistributedObjectProperty<TValueType>(this, propertyName, initialValue);
            if (_genericPropertyValues.TryGetValue(propertyName, out var bin))
            {
                // A value that arrived before registration replaces initialValue. Bulk mode is
                // used so no callback fires while registering.
                p.UpdateFromPool(bin, true);
            }
            // The property is added only after the pool value has been applied, so it never
            // appears with a half-set value.
            _namedProperties[propertyName] = p;
            return p;
        }

        /// <summary>
        /// Registers a new distributed property containing an unsorted list of
        /// values of a given type.
        /// 
        /// Returns a reference to an <see cref="IDistributedObjectListProperty{TValueType}"/> that
        /// allows reading the current value and setting the next value. Any property not
        /// initialized subsequentially using <see cref="IDistributedObjectListProperty{TValueType}.UpdateValue" />
        /// will result in the property to be set to an empty list after it has been committed
        /// after which any reading operation will receive an empty
        /// <see cref="IEnumerable{TValueType}" />.
        /// </summary>
        /// <typeparam name="TValueType">The type of value to be synchronized in the distributed list property. For high compatibility, all types listed in <see cref="DistributedRepository.WellKnownTypes" /> should only be used with well-known types.</typeparam>
        /// <param name="propertyName">The name to be assigned to the property. Each property (as of the current version) must be identified using a unique, simple string name.</param>
        protected internal IDistributedObjectListProperty<TValueType> RegisterListProperty<TValueType>(string propertyName)
        {
            // if the property is already registered, return a reference to the already available property
            if (_namedProperties.TryGetValue(propertyName, out var property))
            {
                if (property is DistributedObjectListProperty<TValueType> propertyOfTheSameType)
                {
                    return propertyOfTheSameType;
                }
                throw new InvalidOperationException(Properties.Resources.RepositoryInconsistency_PropertyTypeMismatch);
            }

            var p = new DistributedObjectListProperty<TValueType>(this, propertyName);
            if (_genericPropertyValues.TryGetValue(propertyName, out var bin))
            {
                // Same rule as for single properties: a value received earlier is applied silently
                // before the property is added.
                p.UpdateFromPool(bin, true);
            }
            _namedProperties[propertyName] = p;
            return p;
        }

        /// <summary>
        /// Only registered properties are written. Raw values for unregistered names are left out.
        /// </summary>
        public void WriteToJson(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WriteString("type", Type);
            writer.WriteString("identifier", Identifier);
            foreach (var property in _namedProperties.Values)
            {
                property.WriteToJson(writer);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Requests that an invalid object type is converted to a valid one. Subclasses can override this method and change <see cref="Type"/> to something more appropriate (for example, if teh current one is unknown).
        /// </summary>
        public virtual bool RequestTypeChange(string newType)
        {
            // By default the change is refused and Type stays as it is.
            return false;
        }

        /// <summary>
        /// Notifies the instance that many properties have changed and
        /// that storing away the properties at the moment of the method
        /// being invoked still represents a consistent view on the
        /// distributed data.
        /// 
        /// When this method is invoked, the values of all properties that
        /// the <see cref="DistributedObject" />-derived instance has
        /// previously registered using <see cref="RegisterProperty{TValueType}" />
        /// will contain new values.
        /// 
        /// The default implementation of this method is a noop.
        /// 
        /// An override may provide a more efficient implementation that
        /// tears apart many smaller updates into one big one.
        /// </summary>
        protected virtual void OnReload()
        {
        }

        /// <summary>
        /// Lets subclasses raise the reload notification themselves, outside of pool updates.
        /// </summary>
        protected void TriggerReload()
        {
            OnReload();
        }
    }
}
