/*
 * Lets a display manager add, remove and refresh pages, while content providers render their state
 * as display text.
 */
namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    internal interface IDisplayContentProvider
    {
        string ToDisplayText();
    }

    internal interface ITiUsbDisplayUpdateManager
    {
        void AddPage(DisplayPage page);
        void RemovePage(DisplayPage page);
        void UpdateDisplayText(DisplayPage page);
    }
}
