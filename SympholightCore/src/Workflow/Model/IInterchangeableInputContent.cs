/*
 * Common surface of anything that can fill an interchangeable input, ports and block properties
 * alike. It has an owning block, an identifier, and display name, prefix and postfix texts, each
 * raising its own change event.
 */
namespace SympholightCore.Workflow.Model
{
    using System;
    using Torverex.Contracts.Internal.EventArgs;

    public interface IInterchangeableInputContent
    {
        event EventHandler<ValueChangedEventArgs<string>> DisplayNameChanged;
        event EventHandler<ValueChangedEventArgs<string>> PrefixChanged;
        event EventHandler<ValueChangedEventArgs<string>> PostfixChanged;
        
        IDesignTimeBlock Owner { get; }

        string Identifier { get; set; }

        string Prefix { get; set; }

        string DisplayName { get; set; }

        string Postfix { get; set; }
    }
}
