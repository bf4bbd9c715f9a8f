/*
 * Declares named, typed attributes that can be read, written and watched. The generic form hides
 * Value with a T-typed member, so non-generic callers still see it as object.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Events;

namespace SympholightCore.Backup
{
    public interface IAttributeAccessor : IDisposable
    {
        string Name { get; set; }
        object Value { get; set; }
        Type Type { get; }
        bool IsReadonly { get; }
    }

    public interface IAttributeAccessor<T> : IAttributeAccessor
    {
        new T Value { get; set; }
        void Initialize(string name, T value, bool readOnly = false);
        event AttributeChangedEventHandler<T> Changed;
    }

    public interface IAttributedElement : IDisposable
    {
        IReadOnlyDictionary<string, IAttributeAccessor> Attributes { get; }
    }
}
