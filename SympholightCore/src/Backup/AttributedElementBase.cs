/*
 * Gives derived elements a set of named attribute accessors, resolved from an Autofac lifetime
 * scope, shown through Attributes and disposed with the element.
 */
using Autofac;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SympholightCore.Backup
{
    public abstract class AttributedElementBase : IAttributedElement
    {
        private readonly ILifetimeScope _scope;
        private readonly Dictionary<string, IAttributeAccessor> _attributes;
        protected AttributedElementBase(ILifetimeScope scope)
        {
            _scope = scope;
            _attributes = new Dictionary<string, IAttributeAccessor>();
            // The read-only wrapper is a live view over _attributes, so attributes registered
            // later show up in it without being rebuilt.
            Attributes = new ReadOnlyDictionary<string, IAttributeAccessor>(_attributes);
        }



        #region IDisposable Support
        private bool _disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Accessors are disposed only on an explicit Dispose call, and the flag makes
                    // any later call do nothing.
                    foreach (var attribute in _attributes)
                        attribute.Value.Dispose();
                }
                _disposedValue = true;
            }
        }
        #endregion



        #region IElement
        public IReadOnlyDictionary<string, IAttributeAccessor> Attributes { get; }
        #endregion


        protected IAttributeAccessor<T> RegisterAttribute<T>(string name, T initalValue, bool readOnly = false)
        {
            // The accessor is resolved and initialized before Add, so a duplicate name throws only
            // after that work is done.
            var attribute = _scope.Resolve<IAttributeAccessor<T>>();
            attribute.Initialize(name, initalValue, readOnly);
            _attributes.Add(name, attribute);
            return attribute;
        }
    }
}
