/*
 * A node in a tree of display pages, each bound to a manager and a content provider. Constructing
 * a page first registers it with its parent. It then hands the manager an AddPageCommand whose
 * parent id is the parent's id, or a fixed root id when there is no parent. Refresh resends the
 * current content text, and Remove deletes all descendants before the page itself. Center shifts
 * text toward the middle of a 20-character line and trims it to that width.
 */
using A;
using System.Collections.Generic;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal sealed class DisplayPage
    {
        private readonly TiUsbManager manager;
        private readonly IDisplayContentProvider content;
        private readonly string pageId;
        private readonly DisplayPage parent;
        private readonly List<DisplayPage> children = new List<DisplayPage>();

        public DisplayPage(TiUsbManager manager, string pageId, IDisplayContentProvider content, DisplayPage parent = null)
        {
            this.manager = manager;
            this.pageId = pageId;
            this.content = content;
            this.parent = parent;
            parent?.AddChild(this);
            this.manager.H(new AddPageCommand(this.PageId, this.Parent == null ? KAE.H(52163) : this.Parent.PageId, this.content.ToDisplayText(), 5000U, 1U, 0U, string.Empty));
        }

        public string Text => this.content.ToDisplayText();

        public string PageId => this.pageId;

        public DisplayPage Parent => this.parent;

        public static string Center(string text)
        {
            if (text == null)
                return (string)null;
            // Example: a 6-character text gives (20-6)/2 = 7 copies of the pad text. A text longer
            // than 20 gives a negative count, so nothing is padded and Substring cuts the result
            // to 20.
            int num = (20 - text.Length) / 2;
            string str = "";
            for (int index = 0; index < num; ++index)
                str += KAE.H(4816);
            string s = str + text;
            return s.Length <= 20 ? s : s.Substring(0, 20);
        }

        /// <summary>
        /// Throws InvalidCastException if T does not match the provider's actual type.
        /// </summary>
        public T GetContent<T>() => (T)(object)this.content;

        public void Refresh()
        {
            this.manager.H(new SetPageTextCommand(this.PageId, this.content.ToDisplayText()));
        }

        public void Remove()
        {
            this.RemoveChildren();
            this.manager.H(new DeletePageCommand(this.PageId));
        }

        public void AddChild(DisplayPage child)
        {
            if (child == null)
                return;
            lock (this.children)
                this.children.Add(child);
        }

        public void RemoveChildren()
        {
            lock (this.children)
            {
                // The lock on the children list is held while each child removes its own subtree
                // and sends its delete command, so every descendant is deleted before this page's
                // command is queued.
                foreach (DisplayPage child in this.children)
                    child.Remove();
                this.children.Clear();
            }
        }
    }
}
