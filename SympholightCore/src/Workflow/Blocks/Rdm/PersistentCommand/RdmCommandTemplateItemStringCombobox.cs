/*
 * Combobox template item whose values are strings; both constructors only forward to the generic
 * combobox base.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
    using System;

    [Serializable]
    public sealed class RdmCommandTemplateItemStringCombobox : RdmCommandTemplateItemCombobox<string>
    {
        public RdmCommandTemplateItemStringCombobox() { }
        public RdmCommandTemplateItemStringCombobox(string displayName, string description) : base(displayName, description) { }
    }
}
