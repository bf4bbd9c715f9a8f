/*
 * Command that replaces a display page's text through the manager's COM interface, and does
 * nothing if either is null.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class SetPageTextCommand : TiUsbCommand
    {
        private string pageId;
        private string text;

        public SetPageTextCommand(string pageId, string text)
        {
            this.text = text;
            this.pageId = pageId;
        }

        internal override void Execute(TiUsbManager manager)
        {
            manager?.ComInterface?.DspSetPageText(ref this.pageId, ref this.text);
        }
    }
}
