/*
 * Command that deletes one display page by id through the manager's COM interface, and does
 * nothing if either is null.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class DeletePageCommand : TiUsbCommand
    {
        private string pageId;

        public DeletePageCommand(string pageId)
        {
            this.pageId = pageId;
        }

        internal override void Execute(TiUsbManager manager)
        {
            manager?.ComInterface?.DspDeletePage(ref this.pageId);
        }
    }
}
