namespace Torverex.Dali
{
    using System.Collections.Generic;

    /// <summary>
    /// Holds the instance properties of one device, keyed by full name and instance index.
    /// </summary>
    internal sealed class DaliInstancePropertyContainer
    {
        #region · Private fields ·

        private readonly Dictionary<(string, byte), DaliInstanceProperty> properties = new Dictionary<(string, byte), DaliInstanceProperty>();

        #endregion

        #region · Public properties ·

        /// <summary>
        /// Gets the number of properties held.
        /// </summary>
        public int Count => this.properties.Count;

        #endregion

        #region · Public methods ·

        /// <summary>
        /// Adds a property; one with the same name and instance index is replaced.
        /// </summary>
        public void Add(DaliInstanceProperty property)
        {
            this.properties[(property.FullName, property.InstanceIndex)] = property;
        }

        /// <summary>
        /// Removes a property, if it is the one held under its name and instance index.
        /// </summary>
        public void Remove(DaliInstanceProperty property)
        {
            if (this.properties.TryGetValue((property.FullName, property.InstanceIndex), out DaliInstanceProperty held) && ReferenceEquals(held, property))
            {
                this.properties.Remove((property.FullName, property.InstanceIndex));
            }
        }

        /// <summary>
        /// Gets the property of a name and instance index; null when there is none.
        /// </summary>
        public DaliInstanceProperty Get(string fullName, byte instanceIndex = 255)
        {
            return this.properties.TryGetValue((fullName, instanceIndex), out DaliInstanceProperty property) ? property : null;
        }

        #endregion
    }
}
