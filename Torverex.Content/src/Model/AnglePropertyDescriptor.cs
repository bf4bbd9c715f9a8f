/*
 * Descriptor for a double-valued angle property, tying an identifier and access level to
 * AngleProperty.Type and an initial value that defaults to 0.0.
 */
namespace Torverex.Content.Model {
    using Torverex.Base.Data.Serialization;

    public sealed class AnglePropertyDescriptor : ValueTypePropertyDescriptor<double> {
        #region Construction and Destruction

        /// <summary>
        /// Takes separate identifier and display name; note the base receives the type before
        /// initialValue and access, unlike this parameter order.
        /// </summary>
        public AnglePropertyDescriptor(
            string identifier,
            string displayName,
            ContentObjectPropertyAccess access,
            double initialValue
            = 0.0,
            string description = null,
            string category = null) :
            base(identifier, displayName, Torverex.Content.Model.AngleProperty.Type, initialValue, access, description, category) {

        }

        /// <summary>
        /// Single-name form, passing name alone where the other overload passes identifier and
        /// displayName.
        /// </summary>
        public AnglePropertyDescriptor(
            string name,
            ContentObjectPropertyAccess access,
            double initialValue = 0.0,
            string description = null,
            string category = null) :
            base(name, Torverex.Content.Model.AngleProperty.Type, initialValue, access, description, category) {

        }

        #endregion
    }
}
