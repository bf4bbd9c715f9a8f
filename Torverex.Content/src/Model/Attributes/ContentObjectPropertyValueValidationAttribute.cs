using System;

namespace Torverex.Content.Model.Attributes
{
    /// <summary>
    /// Attribute that can be applied to a ContentObjectProperty specifying a callback function
    /// used to validate the value of this property. The callback function is called whenever
    /// the property should be validated against the attached validation function. This usually
    /// happens when the value of a property is accessed or changed.
    /// </summary>
    public class ContentObjectPropertyValueValidationAttribute : ContentObjectPropertyAttribute
    {
        /// <summary>
        /// Represents the callback interface used when validating a value.
        /// </summary>
        /// <param name="value">The new value to validate.</param>
        /// <param name="errorMessage">Function should return an error message if validation fails.</param>
        /// <returns>Returns true if the value is valid, false if not.</returns>
        public delegate bool ValidationDelegate(object value, out string errorMessage);

        private readonly ValidationDelegate _validationFunction;
        private readonly string _validationErrorMessage;

        /// <summary>
        /// Registered once per attribute type when the class is first used; every instance returns
        /// this ID.
        /// </summary>
        private static readonly int AttributeTypeID = RegisterAttributeType(typeof(ContentObjectPropertyValueValidationAttribute));

        /// <summary>
        /// Keeps the registration above ahead of the first instance, which the base constructor checks.
        /// </summary>
        static ContentObjectPropertyValueValidationAttribute()
        {
        }

        /// <summary>
        /// The callback is required and a null one throws at once. The error message may be null,
        /// in which case the message comes from whatever the callback returns.
        /// </summary>
        public ContentObjectPropertyValueValidationAttribute(ValidationDelegate validationFunction, string validationErrorMessage = null)
        {
            if (validationFunction == null)
                throw new ArgumentNullException("validationFunction");

            _validationFunction = validationFunction;
            _validationErrorMessage = validationErrorMessage;
        }

        public ValidationDelegate ValidationFunction
        {
            get { return _validationFunction; }
        }

        public string ValidationErrorMessage
        {
            get { return _validationErrorMessage; }
        }

        public static int AttributeID
        {
            get { return AttributeTypeID; }
        }

        public override int ID
        {
            get { return AttributeID; }
        }

    }
}
