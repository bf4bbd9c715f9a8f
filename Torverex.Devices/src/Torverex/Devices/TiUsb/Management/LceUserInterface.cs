using SympholightCore.TiUsb.Interop;
using System.Collections.Generic;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;

namespace Torverex.Devices.TiUsb.Management
{
    /// <summary>
    /// Implements a page on the device display that shows the text of an info object and holds child pages.
    /// </summary>
    internal sealed class DisplayPage
    {
        /// <summary>
        /// Store the manager that executes the display jobs.
        /// </summary>
        private readonly TiUsbManager _comDeviceManager;

        /// <summary>
        /// Store the info that is displayed.
        /// </summary>
        private readonly IDisplayInfo _info;

        /// <summary>
        /// Store the page id.
        /// </summary>
        private readonly string _pageId;

        /// <summary>
        /// Store the parent page.
        /// </summary>
        private readonly DisplayPage _parent;

        /// <summary>
        /// Store the child pages.
        /// </summary>
        private readonly List<DisplayPage> _children = new List<DisplayPage>();

        /// <summary>
        /// Constructor, adds the page on the device display.
        /// </summary>
        /// <param name="comDeviceManager">The manager.</param>
        /// <param name="pageId">The page id.</param>
        /// <param name="info">The info to display.</param>
        /// <param name="parent">The parent page.</param>
        public DisplayPage(TiUsbManager comDeviceManager, string pageId, IDisplayInfo info, DisplayPage parent = null)
        {
            _comDeviceManager = comDeviceManager;
            _pageId = pageId;
            _info = info;
            _parent = parent;
            // The page is added to its parent before its add job is queued, so the parent's later
            // deletion also covers this page.
            parent?.AddChild(this);
            // Pages without a parent hang under the root page id.
            _comDeviceManager.AddComJob(new DisplayTextComJob(PageId, Parent == null ? "root" : Parent.PageId, _info.ToDisplayText(), 5000, 1, 0, string.Empty));
        }

        /// <summary>
        /// The displayed text.
        /// </summary>
        public string Text
        {
            get { return _info.ToDisplayText(); }
        }

        /// <summary>
        /// The page id.
        /// </summary>
        public string PageId
        {
            get { return _pageId; }
        }

        /// <summary>
        /// The parent page.
        /// </summary>
        public DisplayPage Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Centers a text within 20 characters and cuts off what exceeds them.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The padded text.</returns>
        public static string PadAndTruncate(string text)
        {
            if (text == null)
            {
                return null;
            }

            var result = "";
            // Odd spare space puts the extra space on the right; text longer than 20 characters
            // gets no padding. For example, "LCE" (3 characters) gets 8 leading spaces.
            var padding = (20 - text.Length) / 2;
            for (var i = 0; i < padding; i++)
            {
                result += " ";
            }

            result += text;
            // Only the first 20 characters are kept.
            return result.Length <= 20 ? result : result.Substring(0, 20);
        }

        /// <summary>
        /// Returns the displayed info.
        /// </summary>
        public T GetInfo<T>()
        {
            // The cast throws InvalidCastException when T does not match the stored info type.
            return (T)(object)_info;
        }

        /// <summary>
        /// Updates the page text on the device.
        /// </summary>
        public void Update()
        {
            _comDeviceManager.AddComJob(new SetTextComJob(PageId, _info.ToDisplayText()));
        }

        /// <summary>
        /// Deletes the page and its child pages from the device.
        /// </summary>
        public void Delete()
        {
            // Children are deleted before the parent's own delete job is queued.
            DeleteChildren();
            _comDeviceManager.AddComJob(new DeleteTextComJob(PageId));
        }

        /// <summary>
        /// Adds a child page.
        /// </summary>
        /// <param name="child">The child page.</param>
        public void AddChild(DisplayPage child)
        {
            if (child != null)
            {
                lock (_children)
                {
                    _children.Add(child);
                }
            }
        }

        /// <summary>
        /// Deletes all child pages.
        /// </summary>
        public void DeleteChildren()
        {
            lock (_children)
            {
                // The delete runs while the lock is held; each child takes only its own lock, so
                // deep trees nest locks downward.
                foreach (var child in _children)
                {
                    child.Delete();
                }
                _children.Clear();
            }
        }
    }

    /// <summary>
    /// Implements a job that adds a text page to the device display.
    /// </summary>
    internal sealed class DisplayTextComJob : TiUsbManagerComJob
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sPageID"></param>
        /// <param name="sParentPageID"></param>
        /// <param name="sText"></param>
        /// <param name="dwPageFlags"></param>
        /// <param name="dwFillPageFlags"></param>
        /// <param name="dwFlags"></param>
        /// <param name="sContext"></param>
        public DisplayTextComJob(string sPageID, string sParentPageID, string sText, uint dwPageFlags, uint dwFillPageFlags, uint dwFlags, string sContext)
        {
            _sContext = sContext;
            _dwFlags = dwFlags;
            _dwFillPageFlags = dwFillPageFlags;
            _dwPageFlags = dwPageFlags;
            _sText = sText;
            _sParentPageID = sParentPageID;
            _sPageID = sPageID;
        }

        internal override void Execute(TiUsbManager comDeviceManager)
        {
            comDeviceManager?.ComInterface?.DspAddNewPage(ref _sPageID, ref _sParentPageID, ref _sText, _dwPageFlags, _dwFillPageFlags, _dwFlags, ref _sContext);
        }

        /// <summary>
        /// Store the display flags.
        /// </summary>
        private readonly uint _dwFlags;

        /// <summary>
        /// Store the fill page flags.
        /// </summary>
        private readonly uint _dwFillPageFlags;

        /// <summary>
        /// Store the page flags.
        /// </summary>
        private readonly uint _dwPageFlags;

        /// <summary>
        /// Store the text.
        /// </summary>
        private string _sText;

        /// <summary>
        /// Store the parent page id.
        /// </summary>
        private string _sParentPageID;

        /// <summary>
        /// Store the context.
        /// </summary>
        private string _sContext;

        /// <summary>
        /// Store the page id.
        /// </summary>
        private string _sPageID;
    }

    /// <summary>
    /// Implements a job that deletes a page.
    /// </summary>
    internal sealed class DeleteTextComJob : TiUsbManagerComJob
    {
        public DeleteTextComJob(string PageID)
        {
            _PageID = PageID;
        }

        internal override void Execute(TiUsbManager comDeviceManager)
        {
            comDeviceManager?.ComInterface?.DspDeletePage(ref _PageID);
        }

        /// <summary>
        /// Store the page id.
        /// </summary>
        private string _PageID;
    }

    /// <summary>
    /// Implements a job that changes text of a page.
    /// </summary>
    internal sealed class SetTextComJob : TiUsbManagerComJob
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="PageID">The page id.</param>
        /// <param name="sText">The new text.</param>
        public SetTextComJob(string PageID, string sText)
        {
            _sText = sText;
            _PageID = PageID;
        }

        internal override void Execute(TiUsbManager comDeviceManager)
        {
            comDeviceManager?.ComInterface?.DspSetPageText(ref _PageID, ref _sText);
        }

        /// <summary>
        /// Store the page id.
        /// </summary>
        private string _PageID;

        /// <summary>
        /// Store the new text.
        /// </summary>
        private string _sText;
    }

    /// <summary>
    /// Implements a job that shows a textual alert.
    /// </summary>
    internal sealed class ShowAlertComJob : TiUsbManagerComJob
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sText">The text.</param>
        /// <param name="dwTimeOut">The display time-out.</param>
        public ShowAlertComJob(string sText, uint dwTimeOut)
        {
            _dwTimeOut = dwTimeOut;
            _sText = sText;
        }

        internal override void Execute(TiUsbManager comDeviceManager)
        {
            comDeviceManager?.ComInterface?.DspShowAlert(ref _sText, _dwTimeOut);
        }

        /// <summary>
        /// Store the time out.
        /// </summary>
        private readonly uint _dwTimeOut;

        /// <summary>
        /// Store the text.
        /// </summary>
        private string _sText;
    }
}
