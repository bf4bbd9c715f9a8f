using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Torverex.Base.Data
{
    /// <summary>
    /// Basic class of value description pair.
    /// </summary>
    public abstract class ValueDescriptionPair
    {
        /// <summary>
        /// Gets or sets the value of the value description pair.
        /// </summary>
        public object Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Returns the value of the pair.
        /// </summary>
        /// <returns>Value of the pair.</returns>
        public abstract object GetValue();

        /// <summary>
        /// Sets the value of the pair.
        /// </summary>
        /// <param name="value">Value of the pair.</param>
        public abstract void SetValue(object value);

        /// <summary>
        /// Initializes a new instance of the ValueDescriptionPair class.
        /// </summary>
        protected ValueDescriptionPair()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ValueDescriptionPair class.
        /// </summary>
        /// <param name="name">Description of the value pair.</param>
        protected ValueDescriptionPair(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The description of the pair.
        /// </summary>
        private string name;

        /// <summary>
        /// Gets or sets whether compare operation inside Equals method 
        /// compares only values or not.
        /// </summary>
        public bool DoCompareOnlyValue = false;

        /// <summary>
        /// Gets or sets the description of the value description pair.
        /// </summary>
        public string Name
        {
            get
            {
                lock (syncObject)
                {
                    return name;
                }
            }
            set
            {
                lock (syncObject)
                {
                    name = value;
                }
            }
        }

        /// <summary>
        /// Synchronization object.
        /// </summary>
        private readonly object syncObject = new object();
    }

    /// <summary>
    /// Implementation of '<see cref="ValueDescriptionPair"/>' for generic using.
    /// </summary>
    /// <typeparam name="TValueType">The type of the value.</typeparam>
    public abstract class ValueDescriptionPair<TValueType> : ValueDescriptionPair, 
                                                             IEquatable<ValueDescriptionPair<TValueType>>
    {
        /// <summary>
        /// Synchronization object.
        /// </summary>
        private readonly object syncObject;

        /// <summary>
        /// The value of the pair.
        /// </summary>
        private TValueType value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueDescriptionPair{TValueType}"/> class.
        /// </summary>
        protected ValueDescriptionPair()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueDescriptionPair{TValueType}"/> class.
        /// </summary>
        /// <param name="name">Description of the value pair.</param>
        protected ValueDescriptionPair(string name)
            : this(default(TValueType), name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueDescriptionPair{TValueType}"/> class.
        /// </summary>
        /// <param name="value">Value of the pair.</param>
        /// <param name="name">Description of the value pair.</param>
        protected ValueDescriptionPair(TValueType value, string name)
            : base(name)
        {
            syncObject = new object();
            // This runs through the typed setter, so it relies on syncObject being set on the line
            // before.
            Value = value;
        }

        /// <summary>
        /// Gets/sets the value of the pair.
        /// </summary>
        public new TValueType Value
        {
            get
            {
                lock (syncObject)
                {
                    return value;
                }
            }
            set
            {
                lock (syncObject)
                {
                    // An equal value is not written again.
                    if (!Object.Equals(this.value, value))
                    {
                        this.value = value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the type save value of the pair.
        /// </summary>
        /// <returns>Type save extern value of the pair.</returns>
        public sealed override object GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Sets the type save value of the pair.
        /// </summary>
        /// <param name="value">Type save extern value of the pair.</param>
        public sealed override void SetValue(object value)
        {
            // A null or wrongly typed object throws here: InvalidCastException for a wrong type,
            // NullReferenceException for null with a value type.
            Value = (TValueType)value;
        }

        #region IEquatable<ValueDescriptionPair<ValueType>> Members

        /// <summary>
        /// Determines, whether the passed '<see cref="ValueDescriptionPair{TValueType}"/>'
        /// is equal to this one.
        /// </summary>
        /// <param name="other">'<see cref="ValueDescriptionPair{TValueType}"/>'
        /// inside compare operation.</param>
        /// <returns>True, if both '<see cref="ValueDescriptionPair{TValueType}"/>' are equal; elsewise
        /// false.</returns>
        public bool Equals(ValueDescriptionPair<TValueType> other)
        {
            // Compare reference type
            if (Object.ReferenceEquals(this, other))
                return true;

            // With the == operator this compares references; nothing for this type overloads it.
            if (other == null)
                return false;

            // Compare value first
            bool eq = Value != null ? Value.Equals(other.Value) : false;

            // Only compare value ?
            if (!this.DoCompareOnlyValue && eq)
            {
                // With description
                eq = String.CompareOrdinal(Name, other.Name) == 0;
            }

            // Example: values 5 and 5 with names "A" and "B" differ, but are equal when
            // DoCompareOnlyValue is true.
            return eq;
        }

        #endregion

        /// <summary>
        /// Determines, whether the passed '<see cref="object"/>' ist equal to 
        /// this <see cref="ValueDescriptionPair{TValueType}"/>.
        /// </summary>
        /// <param name="obj">'<see cref="object"/>' to compare to.</param>
        /// <returns><c>true</c>, if the passed '<see cref="object"/>' 
        /// is equal to this one; elsewise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(this, obj))
                return true;

            if (obj == null)
                return false;

            ValueDescriptionPair<TValueType> other = obj as ValueDescriptionPair<TValueType>;
            return other != null ? this.Equals(other) : false;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>The string that represents this instance.</returns>
        public override string ToString()
        {
            return this.Name;
        }
        
        /// <summary>
        /// Gets the hash code of this object.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash uses only the value, so it agrees with Equals both with and without the
            // name compare.
            return (this.Value == null) ? 0 : this.Value.GetHashCode();
        }

        /// <summary>
        /// Gets the string that serialize this pair.
        /// </summary>
        /// <returns>The string that serialize this pair.</returns>
        public virtual string ToTextValue()
        {
            // Serialize type save value for persistency
            BinaryFormatter binFormatter = new BinaryFormatter();
            using (MemoryStream serializationStream = new MemoryStream())
            {
                // The value is written first and the name second; FromTextValue reads them back in
                // that same order.
                binFormatter.Serialize(serializationStream, this.Value);

                // Also signal description
                binFormatter.Serialize(serializationStream, this.Name == null ? string.Empty : this.Name);

                // To string
                return System.Convert.ToBase64String(serializationStream.ToArray());
            }
        }

        /// <summary>
        /// Initializes the object from a string created by <see cref="ToTextValue"/>.
        /// </summary>
        /// <param name="textValue">The string value.</param>
        /// <returns>true if the value and the description could be read; otherwise, false.</returns>
        public virtual bool FromTextValue(string textValue)
        {
            if (String.IsNullOrEmpty(textValue))
                return false;

            try
            {
                // Deserialize value
                byte[] valueRaw = System.Convert.FromBase64String(textValue);

                using (MemoryStream deserializationStream = new MemoryStream(valueRaw, false))
                {
                    BinaryFormatter binFormatter = new BinaryFormatter();
                    // The binder allows only string and types assignable to TValueType; anything
                    // else throws, and the catch below returns false.
                    binFormatter.Binder = new ValueTypeBinder();
                    // If reading the name fails, Value has already been changed; a failed call can
                    // leave the pair half updated.
                    Value = (TValueType)binFormatter.Deserialize(deserializationStream);

                    // Also read description
                    this.Name = (string)binFormatter.Deserialize(deserializationStream);
                }
            }
            catch (System.Exception)
            {
                // Every failure, bad Base64 or a rejected type, gives false instead of an
                // exception.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restricts deserialization to the value type and strings.
        /// </summary>
        private sealed class ValueTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the type to deserialize.
            /// </summary>
            /// <param name="assemblyName">The assembly name.</param>
            /// <param name="typeName">The type name.</param>
            /// <returns>The allowed type.</returns>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // An unknown type gives null instead of throwing, and is then rejected by the
                // check below.
                Type type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName), false);

                if (type != null &&
                    (type == typeof(string) || typeof(TValueType).IsAssignableFrom(type)))
                {
                    return type;
                }

                throw new SerializationException("The type is not allowed.");
            }
        }
    }

    /// <summary>
    /// Implementation of '<see cref="ValueDescriptionPair{ValueType}"/>' 
    /// as value description pair with an <see cref="System.Int32"/> value.
    /// For e.g. object identification.
    /// </summary>
    public sealed class IndexDescriptionPair : ValueDescriptionPair<int>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IndexDescriptionPair"/> class.
        /// </summary>
        public IndexDescriptionPair()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexDescriptionPair"/> class.
        /// </summary>
        /// <param name="name">Description of the id.</param>
        public IndexDescriptionPair(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexDescriptionPair"/> class.
        /// </summary>
        /// <param name="value">Id (<see cref="Index"/>) of the pair.</param>
        /// <param name="name">Description of the id.</param>
        public IndexDescriptionPair(int value, string name) : base(value, name)
        {
        }

        /// <summary>
        /// Gets/sets the index of the pair.
        /// </summary>
        public int Index
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }
    }

    /// <summary>
    /// Implementation of '<see cref="ValueDescriptionPair{ValueType}"/>' 
    /// as value description pair with an <see cref="System.Guid"/> value.
    /// For e.g. object identification.
    /// </summary>
    public sealed class GuidDescriptionPair : ValueDescriptionPair<Guid>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GuidDescriptionPair"/> class.
        /// </summary>
        public GuidDescriptionPair() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GuidDescriptionPair"/> class.
        /// </summary>
        /// <param name="name">Description of the id.</param>
        public GuidDescriptionPair(string name) : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GuidDescriptionPair"/> class.
        /// </summary>
        /// <param name="value">Id (<see cref="Id"/>) of the pair.</param>
        /// <param name="name">Description of the id.</param>
        public GuidDescriptionPair(Guid value, string name) : base(value, name)
        {
        }

        /// <summary>
        /// Gets/sets the id of the pair.
        /// </summary>
        public Guid Id
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }
    }

    /// <summary>
    /// Implementation of '<see cref="ValueDescriptionPair{ValueType}"/>' 
    /// as value description pair with an <see cref="System.String"/> value.
    /// For e.g. object identification.
    /// </summary>
    public sealed class StringDescriptionPair : ValueDescriptionPair<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringDescriptionPair"/> class.
        /// </summary>
        public StringDescriptionPair() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringDescriptionPair"/> class.
        /// </summary>
        /// <param name="name">Description of the id.</param>
        public StringDescriptionPair(string name) : base(string.Empty, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringDescriptionPair"/> class.
        /// </summary>
        /// <param name="value">Id (<see cref="Id"/>) of the pair.</param>
        /// <param name="name">Description of the id.</param>
        public StringDescriptionPair(string value, string name) : base(value, name)
        {
        }

        /// <summary>
        /// Gets/sets the id of the pair.
        /// </summary>
        public string Id
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }
    }
}
