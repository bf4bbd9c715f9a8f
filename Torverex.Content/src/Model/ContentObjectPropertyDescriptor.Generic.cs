/*
 * Adds strong typing over the non-generic descriptor: it keeps the property type in its generic
 * form and stores a design-time initial value alongside what the base class already holds. The two
 * constructors differ only in how naming is supplied. AddAttributes is re-declared so that chained
 * calls keep the generic descriptor type.
 */
using Torverex.Contracts;

namespace Torverex.Content.Model
{
    public abstract class
	    ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> : ContentObjectPropertyDescriptor
    {
        /// <summary>
        /// The same object is passed to the base as type; keeping it here in generic form lets Type
        /// return it without a cast.
        /// </summary>
        private readonly ContentObjectPropertyType<TDesignTimeValueType, TRuntimeValueType> innerType;
        private readonly TDesignTimeValueType initialValue;


        protected ContentObjectPropertyDescriptor(string identifier, string displayName,
            ContentObjectPropertyType<TDesignTimeValueType, TRuntimeValueType> type,
            TDesignTimeValueType initialValue, ContentObjectPropertyAccess access,
            string description, string category)
            : base(identifier, displayName, type, access, description, category)
        {
	        innerType = type;
            this.initialValue = initialValue;
        }

        /// <summary>
        /// The name serves as display name, and the base receives an identifier derived from it by
        /// IdentifierCreator.
        /// </summary>
        protected ContentObjectPropertyDescriptor(string name,
            ContentObjectPropertyType<TDesignTimeValueType, TRuntimeValueType> type,
            TDesignTimeValueType initialValue, ContentObjectPropertyAccess access,
            string description, string category)
            : base(Torverex.Base.Utils.IdentifierCreator.CreateIdentifierFromPrettyString(name), name,
                type, access, description, category)
        {
            innerType = type;
            this.initialValue = initialValue;
        }


        public ContentObjectPropertyType<TDesignTimeValueType, TRuntimeValueType> Type
        {
            get { return innerType; }
        }

        public TDesignTimeValueType InitialValue
        {
            get { return initialValue; }
        }


        /// <summary>
        /// This hides the base method rather than overriding it, so calls through a base-typed
        /// reference run the base version and get the base type back.
        /// </summary>
        public new
	        ContentObjectPropertyDescriptor<TDesignTimeValueType, TRuntimeValueType> AddAttributes(params ContentObjectPropertyAttribute[] attributes)
        {
            base.AddAttributes(attributes);
            return this;
        }
    }
}
