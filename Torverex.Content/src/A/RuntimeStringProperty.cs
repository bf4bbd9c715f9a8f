namespace A {
    using Torverex.Content.Model;

    internal sealed class RuntimeStringProperty<T> : RuntimeProperty<T> {

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeStringProperty{T}"/>
        /// class.
        /// 
        /// </summary>
        /// <param name="owner">
        /// Runtime content object.
        /// 
        /// </param>
        /// <param name="description">
        /// String property descriptor.
        /// 
        /// </param>
        public RuntimeStringProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<T, T> description
            ) : base(owner, description, description.InitialValue) {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A null value yields null, not an empty string. Other values use their own ToString.
        /// </summary>
        public override string GetTextValue() {
            T value = Value;
            if (value == null) {
                return null;
            }
            return value.ToString();
        }

        /// <summary>
        /// Text input is never accepted: this always returns false and leaves Value unchanged.
        /// </summary>
        public override bool TryParse(string textValue) {
            return false;
        }
        #endregion
    }
}
