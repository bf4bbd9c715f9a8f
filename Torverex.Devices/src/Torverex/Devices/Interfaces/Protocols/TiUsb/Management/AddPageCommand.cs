/*
 * Command that, when the manager executes it, asks the manager's COM interface to add a display
 * page with the stored page id, parent id, text, timeout, mode, flags and image.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class AddPageCommand : TiUsbCommand
    {
        private readonly uint timeout;
        private readonly uint mode;
        private readonly uint flags;
        private string pageId;
        private string parentId;
        private string text;
        private string image;

        public AddPageCommand(string pageId, string parentId, string text, uint timeout, uint mode, uint flags, string image)
        {
            this.image = image;
            this.flags = flags;
            this.mode = mode;
            this.timeout = timeout;
            this.text = text;
            this.parentId = parentId;
            this.pageId = pageId;
        }

        internal override void Execute(TiUsbManager manager)
        {
            // Does nothing if the manager or its ComInterface is null. The string fields are
            // passed by ref, which is why they cannot be readonly.
            manager?.ComInterface?.DspAddNewPage(ref this.pageId, ref this.parentId, ref this.text, this.timeout, this.mode, this.flags, ref this.image);
        }
    }
}
