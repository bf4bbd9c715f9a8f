/*
 * Base for repositories of Art-Net devices. The constructor passes its pool, function repositories
 * and lifetime flag to DistributedRepository, together with the fixed name "ArtNetDevices" and
 * CurrentVersion 1.
 */
using Torverex.DistributedData;
using System.Collections.Generic;

namespace Torverex.Model.Dmx.ArtNet;

public abstract class ArtNetDeviceRepository<TArtNetDeviceType> : DistributedRepository<TArtNetDeviceType>
   where TArtNetDeviceType : ArtNetDevice
{
    #region Constructors

    protected ArtNetDeviceRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories, bool enforceLocalObjectLifetime)
        : base(instanceRepositoryPool, "ArtNetDevices", functionRepositories, enforceLocalObjectLifetime, CurrentVersion)
    {
    }

    #endregion Constructors

    #region Fields

    /// <summary>
    /// Passed to the base constructor as the repository version.
    /// </summary>
    public const int CurrentVersion = 1;
    /// <summary>
    /// Protected, so derived repositories can use this type string.
    /// </summary>
    protected const string DeviceType = "ArtNetDevice";

    #endregion Fields
}
