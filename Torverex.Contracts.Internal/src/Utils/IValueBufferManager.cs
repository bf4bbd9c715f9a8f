namespace Torverex.Contracts.Internal.Utils
{
    /// <summary>
    /// Hands out value buffers that can be shared by reference counting.
    /// </summary>
    public interface IValueBufferManager<TValueType>
    {
        /// <summary>
        /// Length of the sample buffers managed by this class
        /// </summary>
        int BufferLength { get; set; }

        /// <summary>
        /// Allocate a sample buffer with a specified length
        /// </summary>
        /// <param name="length">number of required samples</param>
        /// <returns>sample buffer that was allocated</returns>
        IValueBuffer<TValueType> AllocateBuffer(int length);
    }
}
