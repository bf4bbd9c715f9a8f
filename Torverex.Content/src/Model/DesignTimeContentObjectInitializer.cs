/*
 * Registers property initializers under either a property descriptor or an identifier string, then
 * applies them to the properties of a design-time content object. InitializeInstance walks
 * spec.Properties in index order and, for each property, tries the descriptor registry first and
 * then the identifier registry. Properties that match neither are left as they are. Derived
 * classes use IsInitializerFor to say which objects this initializer serves.
 */
using System.Collections.Generic;
using System;

namespace Torverex.Content.Model
{
    public abstract class DesignTimeContentObjectInitializer
    {
        #region Private Fields -----------------------------------------------

        /// <summary>
        /// Keyed by descriptor, so lookups use the descriptor's own equality; matches found here
        /// take priority in InitializeInstance.
        /// </summary>
        private readonly Dictionary<ContentObjectPropertyDescriptor, IPropertyInitializer>
                         _initializers =
            new Dictionary<ContentObjectPropertyDescriptor, IPropertyInitializer>();

        /// <summary>
        /// Fallback registry keyed by property identifier, compared ordinally and case-sensitively
        /// by the default string comparer.
        /// </summary>
        private readonly Dictionary<string, IPropertyInitializer>
                         _identifierInitializers =
            new Dictionary<string, IPropertyInitializer>();

        #endregion

        //==================================================================
        public void AddPropertyInitializer(ContentObjectPropertyDescriptor descriptor, IPropertyInitializer initializer)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            if (initializer == null)
            {
                throw new ArgumentNullException("initializer");
            }

            // Indexer assignment rather than Add, so registering the same descriptor twice
            // replaces the earlier initializer instead of throwing.
            _initializers[descriptor] = initializer;
        }


        //==================================================================
        public void AddPropertyInitializer(string propertyIdentifier, IPropertyInitializer initializer)
        {
            if (propertyIdentifier == null)
            {
                throw new ArgumentNullException("propertyIdentifier");
            }

            if (initializer == null)
            {
                throw new ArgumentNullException("initializer");
            }

            // As with descriptors, a repeated identifier overwrites the previous initializer; an
            // empty string is accepted as a key.
            _identifierInitializers[propertyIdentifier] = initializer;
        }


        //==================================================================
        public void InitializeInstance(DesignTimeContentObject spec)
        {
            // spec and spec.Properties must be non-null, since both are dereferenced here without
            // a check.
            for (int i = 0; i < spec.Properties.Count; i++)
            {
                var specProp = spec.Properties[i];
                IPropertyInitializer
                propInit;

                // A descriptor match wins: if both descriptor D and its identifier "X" are
                // registered, only D's initializer runs, so each property is initialized at most
                // once.
                if (_initializers.TryGetValue(specProp.Description, out propInit))
                {
                    propInit.Initialize(specProp);
                }
                else if (_identifierInitializers.TryGetValue(specProp.Description.Identifier, out propInit))
                {
                    // Reached only when there is no descriptor match; a null
                    // Description.Identifier makes TryGetValue throw ArgumentNullException.
                    propInit.Initialize(specProp);
                }
            }
        }


        #region Abstract Members ---------------------------------------------

        /// <summary>
        /// When overridden in a derived class, returns a value indicating
        /// whether this initializer is the proper initializer for the 
        /// specified <see cref="ContentObject"/> instance.
        /// </summary>
        /// <param name="spec">
        /// The <see cref="ContentObject"/> instance for which this 
        /// initializer is to be determined.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if this initializer is appropriate for the
        /// specified <see cref="ContentObject"/> instance; otherwise,
        /// <see langword="false"/>.
        /// </returns>
        public abstract bool IsInitializerFor(DesignTimeContentObject spec);

        #endregion
    }
}
