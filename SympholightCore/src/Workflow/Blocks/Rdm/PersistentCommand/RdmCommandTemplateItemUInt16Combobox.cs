/*
 * Combobox template item whose values are ushort; both constructors only forward to the generic
 * combobox base.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
    using System;

    [Serializable]
    public sealed class RdmCommandTemplateItemUInt16Combobox : RdmCommandTemplateItemCombobox<ushort>
    {
        public RdmCommandTemplateItemUInt16Combobox() { }
        public RdmCommandTemplateItemUInt16Combobox(string displayName, string description) : base(displayName, description) { }
    }
}
