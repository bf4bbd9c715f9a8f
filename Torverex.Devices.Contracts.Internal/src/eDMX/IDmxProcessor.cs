namespace Torverex.Devices.Contracts.Internal.eDMX;

/// <summary>
/// Represents a DMX output processor.
/// </summary>
public interface IDmxProcessor
{
    /// <summary>
    /// Updates the output buffer.
    /// </summary>
    /// <param name="dmxData">Byte array containing the DMX data for each controller/port.</param>
    /// <param name="startBytes">Array containing the start bytes for each element in the dmxDataArray.</param>
    /// <param name="outputTime">Requested output time of the output buffers.</param>
    /// <param name="frameId">Unique frame id for the output buffers.</param>
    /// <param name="universeIds">Array containing the universe ids of the contollers/ports.</param>
    /// <returns>True if update was successfull, false otherwise.</returns>
    bool ScheduleUpdate(byte[][] dmxData, byte[] startBytes, long outputTime, uint frameId, Guid[] universeIds);

    /// <summary>
    /// Finalizes the currently active update.
    /// </summary>
    /// <param name="outputTime">Actual output time.</param>
    /// <param name="frameId">The frame id of the currently prepared update.</param>
    void FinalizeUpdates(long outputTime, uint frameId);
}
