/*
 * Repository of RdmDeviceImpl instances that gives each new device the MQTT accessor it received
 * and lets callers look up a device by its identifier string.
 */
using System; using System.Collections.Generic; using System.Linq; using Torverex.DistributedData; using Torverex.DistributedData.NetCore; using Torverex.DistributedData.NetCore.Mqtt; using Torverex.Fundamentals.DependencyInjection; using Torverex.Model.Devices;
using Torverex.Model.Devices.Rdm;

namespace Torverex.Sympholight.PublicApi.Rdm;

[SingletonService(typeof(DistributedRepository))]
public class RdmDeviceRepository : Model.Devices.Rdm.RdmDeviceRepository<RdmDeviceImpl>
{
    private readonly IMqttAccessor _mqttAccessor;
    public RdmDeviceRepository(
        IMqttAccessor                mqttAccessor,
        InstanceRepositoryPool       instanceRepositoryPool,
        ConfiguredDeviceRepository   configuredDeviceRepository,
        IEnumerable<FunctionRepository> functionRepositories)
        : base(instanceRepositoryPool, configuredDeviceRepository, functionRepositories, false)
    {
        _mqttAccessor = mqttAccessor;
    }

    public virtual RdmDeviceImpl GetDevice(string identifier)
    {
        // Uses an exact, case-sensitive ordinal match. Returns null when no device has that
        // identifier, and the first match if several do.
        return Objects.FirstOrDefault(device => string.Equals(device.Identifier, identifier, StringComparison.Ordinal));
    }
    
    protected override RdmDeviceImpl Construct(string type, string identifier)
    {
        // Every device built here shares the one accessor held by this repository.
        return new RdmDeviceImpl(this, type, identifier, _mqttAccessor);
    }
}
