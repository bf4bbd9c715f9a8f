namespace Torverex.Modbus.Commands
{
    /// <summary>
    /// Progress of one request: to be sent, sent and waiting for the answer, answered.
    /// </summary>
    public enum ModbusCommandState
    {
        SendRequest,
        WaitForResponse,
        RequestFinished
    }
}
