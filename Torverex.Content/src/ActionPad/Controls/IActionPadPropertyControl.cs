using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls
{
    /// <summary>
    /// Gives the controls of an ActionPad access to the objects and properties they act on, by
    /// name, and to the colour action objects of the show.
    /// </summary>
    public interface IActionPadPropertyControl
    {
        string GetCategoryType(string name);

        string GetCategoryGuid(string name);

        string GetPropertyValue(string categoryName, ContentObjectPropertyDescriptor propertyDescriptor);

        string GetPropertyValue(string categoryName, string propertyName);

        string GetPropertyIdentifer(string categoryName, string propertyName);

        string GetTabpageNamebyAbsolute(string name);

        string GetTabpageName(string name, string tabId);

        string GetTabpageNamebyType(string name, string tabId);

        string GetTabpageNamebyRelative(string name, string tabId);

        bool IsRuntimeProperty(string categoryName, string propertyName);

        /// <summary>
        /// Gets the colour action object whose design-time object has the given id (as text), or
        /// null.
        /// </summary>
        ColorActionObject GetColorActionObject(string name);
    }

    /// <summary>
    /// Receives the requests of running ActionPad objects: property refreshes and tab page names.
    /// </summary>
    public interface IActionPadHandler
    {
        event System.EventHandler ApRefreshProperty;

        event System.EventHandler<ApGetTabpageNameEventArgs> ApGetTabpageName;
    }
}
