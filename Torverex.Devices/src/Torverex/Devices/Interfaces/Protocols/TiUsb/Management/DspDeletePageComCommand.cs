/*
 * Removes the display page with the given id through DspDeletePage. The id is a mutable field only
 * because the call takes it by ref.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DspDeletePageComCommand : TiUsbManagerComCommand
    {
        private string _pageId;

        public DspDeletePageComCommand(string pageId)
        {
            _pageId = pageId;
        }

        internal override void Execute(TiUsbManager comUsbManager)
        {
            comUsbManager?.ComInterface?.DspDeletePage(ref _pageId);
        }
    }
}
