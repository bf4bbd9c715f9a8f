/*
 * A versioned, Guid-identified, named collection of command templates. It is read as a read-only
 * list and extended one template at a time.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.RdmCommand
{
    public interface IRdmCommandTemplateLibrary
    {
        int Version { get; set; }
        Guid Id { get; set; }
        string DisplayName { get; set; }

        IReadOnlyList<IRdmCommandTemplate> RdmCommands { get; }
        void AddCommandTemplate(IRdmCommandTemplate commandTemplate);
    }
}
