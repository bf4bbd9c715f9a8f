/*
 * A command template with a version, Guid, display text, a Get or Set class and a ushort Pid. Its
 * items are exposed as a read-only list and added through AddCommandTemplateItem.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.RdmCommand
{
    public interface IRdmCommandTemplate
    {
        int Version { get; set; }
        Guid Id { get; set; }
        string DisplayName { get; set; }
        string Description { get; set; }

        RdmCommandClass CommandClass { get; set; }
        ushort Pid { get; set; }

        IReadOnlyList<IRdmCommandTemplateItem> RdmItems { get; }
        void AddCommandTemplateItem(IRdmCommandTemplateItem commandTemplateItem);
    }
}
