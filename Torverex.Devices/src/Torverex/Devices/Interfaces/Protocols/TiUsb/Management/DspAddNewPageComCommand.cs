/*
 * Adds a page to the stick display through DspAddNewPage. It passes the page id, parent id, text,
 * cycle time in milliseconds, the child ring and OK-key values, and the goto id.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal class DspAddNewPageComCommand : TiUsbManagerComCommand
    {
        private readonly uint _cycleTimeMs;
        private readonly uint _childRingNavigate;
        private readonly uint _keyOkEnabled;
        /// <summary>
        /// The string fields are not readonly because the interop call takes them by ref.
        /// </summary>
        private string _pageId;
        private string _parentPageId;
        private string _text;
        private string _gotoKeyOkPageId;

        public DspAddNewPageComCommand(string pageId, string parentPageId, string text, uint cycleTimeMs, uint childRingNavigate, uint keyOkEnabled, string gotoKeyOkPageId)
        {
            _gotoKeyOkPageId = gotoKeyOkPageId;
            _keyOkEnabled = keyOkEnabled;
            _childRingNavigate = childRingNavigate;
            _cycleTimeMs = cycleTimeMs;
            _text = text;
            _parentPageId = parentPageId;
            _pageId = pageId;
        }

        internal override void Execute(TiUsbManager comUsbManager)
        {
            // The page is not added when the manager or its ComInterface is null.
            comUsbManager?.ComInterface?.DspAddNewPage(ref _pageId, ref _parentPageId, ref _text, _cycleTimeMs, _childRingNavigate, _keyOkEnabled, ref _gotoKeyOkPageId);
        }
    }
}
