/*
 * A typed template item that offers a list of entries. Entries are added in typed form but read
 * back through the untyped entry interface.
 */
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.RdmCommand
{
    public interface IRdmCommandTemplateItemCombobox<T> : IRdmCommandTemplateItem<T>
    {
        IReadOnlyList<IRdmCommandTemplateItemComboboxEntry> RdmEntries { get; }

        void AddCommandTemplateItemComboboxEntry(IRdmCommandTemplateItemComboboxEntry<T> entry);
    }
}
