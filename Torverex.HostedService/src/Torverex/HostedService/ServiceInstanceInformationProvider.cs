using System.Net.NetworkInformation;
using System.Security.Cryptography;

using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;

using Microsoft.Extensions.Options;

namespace Torverex.HostedService;

/// <summary>
/// Provides information about the hosting instance.
/// </summary>
[SingletonService(typeof(IInstanceInformationProvider))]
internal sealed class ServiceInstanceInformationProvider : IInstanceInformationProvider, IDisposable
{
    private readonly IDisposable _instanceOptionsReloadToken;

    private InstanceOptions _instanceOptions;
    /// <summary>
    /// Holds the hash of the raw name before the placeholders are expanded. A start value of 0
    /// still lets the first name through unless its hash happens to be 0.
    /// </summary>
    private int _lastNameHash;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceInstanceInformationProvider"/> class. The instance id is derived from the MAC address
    /// of the first operational network adapter (the machine name if there is none), so it stays the same across restarts.
    /// </summary>
    /// <param name="instanceOptions">The instance options.</param>
    public ServiceInstanceInformationProvider(IOptionsMonitor<InstanceOptions> instanceOptions)
    {
        var macAddress = NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && nic.OperationalStatus == OperationalStatus.Up)
            .Select(nic => nic.GetPhysicalAddress().ToString())
            .FirstOrDefault(address => address.Length > 0 && address.Length % 2 == 0);
        var idSource = macAddress != null ? StringToByteArray(macAddress) : System.Text.Encoding.UTF8.GetBytes(Environment.MachineName);
        InstanceId = new Guid(MD5.HashData(idSource));

        InstanceType = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty;
        InstanceVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);
        UserDirectory = GetUserDirectory();

        _instanceOptionsReloadToken = instanceOptions.OnChange(ReloadInstanceOptions);
        ReloadInstanceOptions(instanceOptions.CurrentValue);
    }

    /// <summary>
    /// Cleans up all resources that are being used.
    /// </summary>
    public void Dispose()
    {
        _instanceOptionsReloadToken.Dispose();
    }

    /// <summary>
    /// Gets the id of the instance.
    /// </summary>
    public Guid InstanceId { get; }

    /// <summary>
    /// Gets the type of the instance.
    /// </summary>
    public string InstanceType
    {
        get;
        internal set;
    }

    /// <summary>
    /// Gets the name of the instance.
    /// </summary>
    public string InstanceName { get; private set; }

    /// <summary>
    /// Gets the version of the instance.
    /// </summary>
    public Version InstanceVersion { get; }

    /// <summary>
    /// Gets the path of the user directory.
    /// </summary>
    public string UserDirectory { get; }

    /// <summary>
    /// Occurs when the instance name was changed.
    /// </summary>
    public event EventHandler? InstanceNameChanged;

    /// <summary>
    /// Gets the path for the user data directory.
    /// </summary>
    internal static string GetUserDirectory()
    {
        return OperatingSystem.IsWindows() ?
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "torverex") :
            "/mnt/data";
    }

    /// <summary>
    /// Reloads the container of the instance options.
    /// </summary>
    /// <param name="options">The options to reload.</param>
    private void ReloadInstanceOptions(InstanceOptions options)
    {
        _instanceOptions = options;
        var machineName = Environment.MachineName;
        // A non-empty FQDN environment variable takes precedence over the machine name, both as
        // the default name and for "%h".
        var fqdn = Environment.GetEnvironmentVariable("FQDN");

        if (!string.IsNullOrEmpty(fqdn))
        {
            machineName = fqdn;
        }

        // If no name is configured, the resolved host name is used.
        var instanceName = _instanceOptions?.Name ?? machineName;
        var nameHash = instanceName.GetHashCode();

        // The change event fires only when the raw configured name differs. A different name with
        // the same hash is missed, and so is a change in user or host alone.
        if (nameHash != _lastNameHash)
        {
            // "%u" is replaced with the OS user and "%h" with the resolved host, e.g. "%h-main"
            // becomes "node1-main".
            InstanceName = instanceName
                .Replace("%u", Environment.UserName)
                .Replace("%h", machineName);
            _lastNameHash = nameHash;

            InstanceNameChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Converts a string with hexadecimal representation of bytes into the equivalent array of bytes.
    /// </summary>
    /// <param name="hex">The string to convert.</param>
    /// <returns>The converted array.</returns>
    private static byte[] StringToByteArray(string hex)
    {
        // Expects an even length. An odd length makes the final two-character Substring throw.
        var bytes = new byte[hex.Length / 2];

        for (var i = 0; i < hex.Length; i += 2)
        {
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        }

        return bytes;
    }
}
