/*
 * Event data with three strings set in the constructor; Id is a public field that can be
 * reassigned, while Json and TabId are read-only.
 */
using System;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public class ApScriptContentUpdatedEventArgs : EventArgs
    {
        public ApScriptContentUpdatedEventArgs(string id, string json, string tabId)
        {
            Id = id;
            Json = json;
            TabId = tabId;
        }

        public string Id;
        public string Json { get; }
        public string TabId { get; }
    }
}
