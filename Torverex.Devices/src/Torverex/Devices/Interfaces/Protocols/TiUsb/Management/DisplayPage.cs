/*
 * Models a page in the stick's display tree. Each page has an id, an optional parent, a content
 * provider that renders its text, and the child pages registered under it. Construction links the
 * page to its parent and enqueues a DspAddNewPageComCommand on the TiUsbManager. UpdateDisplayText
 * and Delete enqueue the matching set-text and delete commands.
 */
using System.Collections.Generic;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Represents a page on TiUSB-Stick 
    /// </summary>
    internal class DisplayPage
    {
        private readonly TiUsbManager _tiUsbManager;
        private readonly IDisplayContentProvider _content;
        private readonly List<DisplayPage> _children = new List<DisplayPage>();

        public DisplayPage(TiUsbManager tiUsbManager, string pageId, IDisplayContentProvider content, DisplayPage parent = null)
        {
            _tiUsbManager = tiUsbManager;
            PageId = pageId;
            _content = content;
            Parent = parent;

            parent?.AddChild(this);
            // A page without a parent is attached to "Root". The constants 5000, 1 and 0 match
            // those used by TiUsbDisplayUpdateManager for AddPage.
            _tiUsbManager.EnqueueComCommand(new DspAddNewPageComCommand(PageId, Parent == null ? "Root" : Parent.PageId, _content.ToDisplayText(), 5000, 1, 0, string.Empty));
        }

        public string Text => _content.ToDisplayText();

        public string PageId { get; }

        public DisplayPage Parent { get; }

        /// <summary>
        /// Left-pads text to centre it in 20 columns, then cuts it to 20 characters. "Hello" gets
        /// (20 − 5) / 2 = 7 spaces, giving length 12. A 24-character text gives a negative count,
        /// so it gets no padding and is cut to its first 20 characters.
        /// </summary>
        public static string CenterText(string text)
        {
            if (text == null)
                return null;

            var padded = "";
            var spacesCount = (20 - text.Length) / 2;
            for (int i = 0; i < spacesCount; i++)
            {
                padded += " ";
            }

            padded += text;
            return padded.Length > 20 ? padded.Substring(0, 20) : padded;
        }

        /// <summary>
        /// Casting through object lets any type argument compile; a mismatched type throws
        /// InvalidCastException at runtime.
        /// </summary>
        public TContentType GetContentProvider<TContentType>()
        {
            return (TContentType)(object)_content;
        }

        public void UpdateDisplayText()
        {
            _tiUsbManager.EnqueueComCommand(new DspSetPageTextComCommand(PageId, _content.ToDisplayText()));
        }

        public void Delete()
        {
            ClearChildren();
            _tiUsbManager.EnqueueComCommand(new DspDeletePageComCommand(PageId));
        }

        public void AddChild(DisplayPage child)
        {
            if (child == null)
                return;

            // The lock guards the list against concurrent AddChild and ClearChildren calls.
            lock (_children)
            {
                _children.Add(child);
            }
        }

        public void ClearChildren()
        {
            lock (_children)
            {
                // Each child's Delete clears its own children first, so delete commands are queued
                // leaves first, before this page's own delete.
                foreach (var child in _children)
                {
                    child.Delete();
                }

                _children.Clear();
            }
        }
    }
}
