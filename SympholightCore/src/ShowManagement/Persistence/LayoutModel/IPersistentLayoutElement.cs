namespace SympholightCore.ShowManagement.Persistence.LayoutModel
{
    /// <summary>
    /// One stored element of a layout: a fixture item, an image or a label.
    /// </summary>
    public interface IPersistentLayoutElement
    {
    }
}
