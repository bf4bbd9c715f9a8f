/*
 * Handler signature taking a sender and MediaLibraryRemoveItemEventArgs.
 */
namespace Torverex.Content.MediaLibrary
{
    public delegate void MediaLibraryItemRemovingEventHandler(object sender, MediaLibraryRemoveItemEventArgs e);
}
