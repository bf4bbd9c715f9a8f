/*
 * Declares disposable, named import/export items with a parent link, a post-deserialization hook
 * and shallow copying under a new parent, plus sub-lists and layout item families.
 */
using System;
using System.Collections.Generic;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    public interface IIeItem : IDisposable
    {
        string Name { get; }
        IIeItem Parent { get; set; }
        void OnDeserialized(IIeItem parent);
        IIeItem ShallowCopy(IIeItem parent);
    }

    public interface IIeSubList
    {
        IList<IIeItem> SubList { get; }
    }

    public enum LayoutItemFamily
    {
        None,
        DmxIntensity,
        DmxColor,
        DmxColorX,
        DaliBallast,
        DaliInput
    }
}
