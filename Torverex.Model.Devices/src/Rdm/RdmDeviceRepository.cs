using Torverex.DistributedData;

namespace Torverex.Model.Devices.Rdm;

#pragma warning disable CA1825
/// <summary>
/// The static constructor runs once for each closed generic type and registers the configuration
/// factory under the object type of the RDM devices ("RdmDevice"), the type their configured
/// devices are created with.
/// </summary>
public abstract class RdmDeviceRepository<TRdmDeviceType>
    : LiveDeviceRepository<TRdmDeviceType>
    where TRdmDeviceType : RdmDevice
{
    static RdmDeviceRepository()
    {
        ConfiguredDevice.RegisterDeviceConfigurationInterface(
            ObjectType,
            device => new RdmDeviceConfiguration(device));
    }

    /// <summary>
    /// Uses the "RdmDevices" store.
    /// </summary>
    protected RdmDeviceRepository(InstanceRepositoryPool instanceRepositoryPool, ConfiguredDeviceRepository configuredDeviceRepository, IEnumerable<FunctionRepository> functionRepositories, bool enableObserver)
        : base(instanceRepositoryPool, "RdmDevices", configuredDeviceRepository, functionRepositories, enableObserver, CurrentVersion)
    {
    }

    /// <summary>
    /// ObjectType and CurrentVersion identify stored RDM objects; changing either affects how
    /// existing data is matched.
    /// </summary>
    public const string ObjectType = "RdmDevice";
    public const int CurrentVersion = 1;
}
#pragma warning restore CA1825
