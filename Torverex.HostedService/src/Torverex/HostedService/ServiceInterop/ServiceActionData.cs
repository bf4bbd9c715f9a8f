using System.Runtime.InteropServices;


namespace Torverex.HostedService.ServiceInterop;


internal struct ScAction
{
    private ScActionType _Type;
    private uint _Delay;

    /// <summary>
    /// Gets or sets the type of the action to perform.
    /// </summary>
    public ScActionType Type
    {
        get => _Type;
        set => _Type = value;
    }

    /// <summary>
    /// Gets or sets the time after which the action will be performed.
    /// </summary>
    public TimeSpan Delay
    {
        get => TimeSpan.FromMilliseconds(_Delay);
        // Kept as whole milliseconds, so 1.6 ms is stored as 2 and reads back as exactly 2 ms.
        set => _Delay = (uint)Math.Round(value.TotalMilliseconds);
    }
}





[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct ServiceDescriptionInfo
{
    /// <summary>
    /// Marshalled as a pointer to a null-terminated UTF-16 string, matching the Unicode charset of
    /// the struct.
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    private string _serviceDescription;


    public ServiceDescriptionInfo(string serviceDescription)
        => _serviceDescription = serviceDescription;


    /// <summary>
    /// Gets or sets the service description.
    /// </summary>
    public string ServiceDescription
    {
        get => _serviceDescription;
        set => _serviceDescription = value;
    }
}
