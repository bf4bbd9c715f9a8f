namespace Torverex.Contracts.Internal.Utils
{
    /// <summary>
    /// A shared value buffer; holders call AddReference before keeping it and Release once done,
    /// and ReferenceCount tracks how many still hold it.
    /// </summary>
    public interface IValueBuffer<TValueType>
    {
        /// <summary>
        /// Get or set the length of the buffer
        /// </summary>
        int Length { get; set; }

        /// <summary>
        /// Get the number of current references to this buffer
        /// </summary>
        int ReferenceCount { get; }

        /// <summary>
        /// get the data array of the buffer
        /// </summary>
        TValueType[] Data { get; }

        /// <summary>
        /// get the manager the buffer belongs to
        /// </summary>
        IValueBufferManager<TValueType> Manager { get; }

        /// <summary>
        /// Add a reference to this buffer
        /// </summary>
        void AddReference();

        /// <summary>
        /// Release one reference to this buffer
        /// </summary>
        void Release();
    }
}
