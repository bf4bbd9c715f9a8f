/*
 * Serves a web API over RDM devices in two parts. The first part is read-only views of live
 * devices and their sensors, taken from one repository. The second part is create, update and
 * delete operations on stored configurations of type RdmDevice, held in a second repository that
 * also keeps configurations of other types. Each read wraps the live device in a new RdmDeviceInfo
 * per request and returns either JSON or an ApiResponse carrying a status and a resource message.
 * Configuration writes set only the fields the request supplies and then call Commit, and the bulk
 * delete and update run their loops between StartBulkUpdate and EndBulkUpdate.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torverex.DistributedData;
using Torverex.Model.Devices;
using Torverex.Model.Devices.Rdm;
using Torverex.Sympholight.PublicApi.Devices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Torverex.Sympholight.PublicApi.Properties;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.PublicApi.Rdm
{
    /// <summary>
    /// Controller for requests on RDM devices.
    /// </summary>
    [RequireUserRoles("Administrator", "ProjectMaintainer", "ContentMaintainer")]
    [ApiController]
    [Route("api/[controller]")]
    public class RdmController : Controller
    {
        /// <summary>
        /// Repository of stored device configurations of every type. RDM entries are picked out by
        /// the Type string or found by their Identifier string.
        /// </summary>
        private readonly EditableConfiguredDeviceRepository _configurations;
        /// <summary>
        /// Repository of live RDM devices, queried by device identifier for the device and sensor
        /// endpoints.
        /// </summary>
        private readonly RdmDeviceRepository _repository;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdmController"/>.
        /// </summary>
        /// <param name="dataPool">The needed <see cref="InstanceRepositoryPool"/>.</param>
        public RdmController(InstanceRepositoryPool dataPool)
        {
            // Both repositories come from the same pool and are fetched once in the constructor,
            // so every action of this instance works on the objects obtained here.
            _repository = dataPool.GetRepository<RdmDeviceRepository>();
            _configurations = dataPool.GetRepository<EditableConfiguredDeviceRepository>();
        }

        /// <summary>
        /// Gets an <see cref="RdmDeviceInfo"/> for each stored RDM device.
        /// </summary>
        /// <response code="200">OK.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpGet]
        [Route("devices")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(RdmDeviceInfo[]), 200)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public ActionResult<RdmDeviceInfo[]> GetDevices()
        {
            // Projects every stored RDM device into an RdmDeviceInfo. When there are no devices,
            // the response is an empty JSON array rather than a 404.
            return Json(_repository.Objects.Select(device => new RdmDeviceInfo(device)).ToArray());
        }

        /// <summary>
        /// Gets an <see cref="RdmDeviceInfo"/> for requested RDM device.
        /// </summary>
        /// <response code="200">OK.</response>
        /// <response code="404">Device not found.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpGet]
        [Route("devices/{deviceIdentifier}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(RdmDeviceInfo), 200)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult GetDevice(string deviceIdentifier)
        {
            // A null result means no device has this identifier, and it becomes a 404 with the
            // RdmDeviceNotFound message.
            var device = _repository.GetDevice(deviceIdentifier);
            if (device == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.RdmDeviceNotFound);
            }

            var deviceInfo = new RdmDeviceInfo(device);

            return Json(deviceInfo);
        }

        /// <summary>
        /// Gets all sensors of the requested <see cref="RdmDeviceInfo"/>.
        /// </summary>
        /// <response code="200">OK.</response>
        /// <response code="404">Device not found.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpGet]
        [Route("devices/{deviceIdentifier}/sensors")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ICollection<RdmSensorInfo>), 200)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult GetDeviceSensors(string deviceIdentifier)
        {
            // Same lookup as GetDevice with the found branch first. Only the Sensors collection of
            // the wrapped device is serialized.
            var device = _repository.GetDevice(deviceIdentifier);
            if (device != null)
            {
                var rdmDevice = new RdmDeviceInfo(device);
                return Json(rdmDevice.Sensors);
            }

            return ApiResponse.ResultFromMessage(404, Resources.RdmDeviceNotFound);
        }

        /// <summary>
        /// Gets a specific sensor from an <see cref="RdmDeviceInfo"/>.
        /// </summary>
        /// <response code="200">OK.</response>
        /// <response code="404">If the given device or sensor could not be found.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpGet]
        [Route("devices/{deviceIdentifier}/sensors/{sensorIndex}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(RdmSensorInfo), 200)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult GetDeviceSensor(string deviceIdentifier, byte sensorIndex)
        {
            var device = _repository.GetDevice(deviceIdentifier);
            if (device == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.RdmDeviceNotFound);
            }

            var rdmDevice = new RdmDeviceInfo(device);
            // sensorIndex is used as a zero-based position in Sensors. An index past the end makes
            // ElementAtOrDefault return the default, so a device with three sensors answers index
            // 3 with the 404 below. Because the index is a byte, only positions 0 to 255 can be
            // asked for.
            var sensorInfo = rdmDevice.Sensors.ElementAtOrDefault(sensorIndex);

            if (sensorInfo == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.RdmSensorNotFound);
            }

            return Json(sensorInfo);
        }

        /// <summary>
        /// Gets the current value of the sensor from <see cref="RdmDeviceInfo"/> at the given position.
        /// </summary>
        /// <response code="200">OK, will return the value of the sensor.</response>
        /// <response code="404">Device or sensor could not be found.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpGet]
        [Route("devices/{deviceIdentifier}/sensors/{sensorIndex}/value")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(double), 200)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult GetDeviceSensorValue(string deviceIdentifier, byte sensorIndex)
        {
            var device = _repository.GetDevice(deviceIdentifier);
            if (device == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.RdmDeviceNotFound);
            }

            var rdmDevice = new RdmDeviceInfo(device);
            // Same position lookup as GetDeviceSensor, but only the sensor's Value is serialized,
            // so the body is the bare value and not a sensor object.
            var sensorInfo = rdmDevice.Sensors.ElementAtOrDefault(sensorIndex);

            if (sensorInfo == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.RdmSensorNotFound);
            }

            return Json(sensorInfo.Value);
        }

        /// <summary>
        /// Gets the ConfiguredDevices that represent <see cref="RdmDevice"/>s.
        /// </summary>
        /// <response code="200">OK, will return the configurations as RdmDeviceConfigurationInfo.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpGet]
        [Route("configurations")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(RdmDeviceConfigurationInfo[]), 200)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult GetConfiguredRdmDevices()
        {
            var configuredDevices = new List<RdmDeviceConfigurationInfo>();
            // _configurations holds configurations of every type, so each entry is checked against
            // the type name before its RDM-specific configuration is read.
            var configurations = _configurations.Objects;

            foreach (var configuredDevice in configurations)
            {
                // The same literal is passed as the type name to CreateDevice in
                // CreateDeviceConfiguration. Keep the two in step when changing either.
                if (configuredDevice.Type != "RdmDevice")
                {
                    continue;
                }

                var rdmConfiguration = configuredDevice.GetConfiguration<RdmDeviceConfiguration>();
                configuredDevices.Add(new RdmDeviceConfigurationInfo(configuredDevice, rdmConfiguration));
            }

            return Json(configuredDevices.ToArray());
        }

        /// <summary>
        /// Creates a new configuration for an <see cref="RdmDevice"/>.
        /// </summary>
        /// <param name="deviceConfigurationInfo">The deviceConfigurationData to save in.</param>
        /// <response code="200">OK, configuration could be created.</response>
        /// <response code="400">Config could not be created, bad request info.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpPost]
        [Route("configurations")]
        [ProducesResponseType(typeof(RdmDeviceConfigurationInfo), 200)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult CreateDeviceConfiguration([FromBody] RdmDeviceConfigurationData deviceConfigurationInfo)
        {
            // The live device identifier is the only required field. A missing body or an empty
            // identifier is rejected with 400 before anything is created.
            if (deviceConfigurationInfo == null || string.IsNullOrEmpty(deviceConfigurationInfo.RdmDeviceIdentifier))
            {
                return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
            }

            // The configuration identifier is a new random Guid in its default string form
            // (lowercase hex with hyphens). The Guid-routed delete and update actions rebuild this
            // same form with Guid.ToString for their ordinal comparison.
            var configuredDevice = _configurations.CreateDevice(@"RdmDevice", Guid.NewGuid().ToString());
            var rdmDeviceConfiguration = configuredDevice.GetConfiguration<RdmDeviceConfiguration>();

            configuredDevice.LiveDeviceIdentifier.Value = deviceConfigurationInfo.RdmDeviceIdentifier;

            // Each optional field is written only when supplied. An empty string or a null number
            // leaves the value the new configuration starts with.
            if (!string.IsNullOrEmpty(deviceConfigurationInfo.AliasName))
            {
                rdmDeviceConfiguration.AliasNameProperty.Value = deviceConfigurationInfo.AliasName;
            }

            if (!string.IsNullOrEmpty(deviceConfigurationInfo.LocationName))
            {
                rdmDeviceConfiguration.LocationNameProperty.Value = deviceConfigurationInfo.LocationName;
            }

            if (deviceConfigurationInfo.PositionX != null)
            {
                rdmDeviceConfiguration.PositionXProperty.Value = (int)deviceConfigurationInfo.PositionX;
            }

            if (deviceConfigurationInfo.PositionY != null)
            {
                rdmDeviceConfiguration.PositionYProperty.Value = (int)deviceConfigurationInfo.PositionY;
            }

            // Each alarm bound is set on its own, and this method does not compare AlarmMin with
            // AlarmMax.
            if (deviceConfigurationInfo.AlarmMin != null)
            {
                rdmDeviceConfiguration.AlarmMinProperty.Value = (double)deviceConfigurationInfo.AlarmMin;
            }

            if (deviceConfigurationInfo.AlarmMax != null)
            {
                rdmDeviceConfiguration.AlarmMaxProperty.Value = (double)deviceConfigurationInfo.AlarmMax;
            }

            // Commit follows all the property writes. The response is built from the same
            // configuredDevice and rdmDeviceConfiguration objects, so it shows the Guid identifier
            // assigned above together with the supplied values.
            configuredDevice.Commit();

            return Json(new RdmDeviceConfigurationInfo(configuredDevice, rdmDeviceConfiguration));
        }

        /// <summary>
        /// Deletes the configuration of an <see cref="RdmDevice"/>.
        /// </summary>
        /// <param name="identifier">The identifier of the configuration.</param>
        /// <response code="204">OK, the configuration was removed.</response>
        /// <response code="404">Configuration was not found.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpDelete]
        [Route("configurations/{identifier:Guid}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), 204)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult DeleteConfiguration(Guid identifier)
        {
            // Guid.ToString gives the lowercase hyphenated form. A route value written in
            // uppercase therefore still matches the stored lowercase identifier in the ordinal
            // comparison below.
            var strIdentifier = identifier.ToString();

            // The search runs over configurations of every type, so a stored configuration with
            // this identifier matches whatever its Type is.
            var configurationExists = _configurations.Objects
                .FirstOrDefault(obj => obj.Identifier.Equals(strIdentifier, StringComparison.Ordinal)) != null;

            if (!configurationExists)
            {
                return ApiResponse.ResultFromMessage(404, Resources.RdmConfigurationNotFound);
            }

            // The existence check comes first so that a missing identifier gets a 404 rather than
            // passing to DeleteDevice.
            _configurations.DeleteDevice(strIdentifier);

            // Success is reported as status 204 through ApiResponse with the RequestSuccessful
            // message.
            return ApiResponse.ResultFromMessage(204, Resources.RequestSuccessful);
        }

        /// <summary>
        /// Deletes multiple <see cref="RdmDevice"/>s.
        /// </summary>
        /// <param name="identifiers">An array with the identifiers of the devices to remove.</param>
        /// <response code="204">OK, the configurations were removed.</response>
        /// <response code="400">Bad Request, identifiers empty.</response>
        /// <response code="404">None of the configurations was found.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpDelete]
        [Route("configurations")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), 204)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult DeleteConfigurations([FromBody] Guid[] identifiers)
        {
            // Counts the configurations actually deleted. After the loop, this count decides
            // between the 204 and 404 answers.
            var removed = 0;

            // An empty array is answered with 400 before StartBulkUpdate, so no bulk update is
            // opened for it.
            if (identifiers.Length == 0)
            {
                return ApiResponse.ResultFromMessage(400, Resources.IdentifiersEmpty);
            }

            try
            {
                // StartBulkUpdate comes before the loop and EndBulkUpdate sits in finally. This
                // way the bulk update is ended even when DeleteDevice throws partway through the
                // list.
                _configurations.StartBulkUpdate();

                foreach (var identifier in identifiers.Select(x => x.ToString()))
                {
                    // An identifier with no stored configuration is skipped without failing the
                    // request. For input [a, b] where only a exists, removed ends at 1 and the
                    // answer is 204.
                    var configurationExists = _configurations.Objects
                        .FirstOrDefault(obj => obj.Identifier.Equals(identifier, StringComparison.Ordinal)) != null;

                    if (!configurationExists)
                    {
                        continue;
                    }

                    _configurations.DeleteDevice(identifier);
                    removed++;
                }
            }
            finally
            {
                _configurations.EndBulkUpdate();
            }

            // Only when no identifier matched does the request answer 404. A partial match still
            // counts as success.
            if (removed <= 0)
            {
                return ApiResponse.ResultFromMessage(404, Resources.RdmConfigurationNotFound);
            }

            return ApiResponse.ResultFromMessage(204, Resources.RequestSuccessful);
        }
        
        /// <summary>
        /// Updates the configuration of an <see cref="RdmDevice"/>.
        /// </summary>
        /// <param name="identifier">The identifier of the configuration.</param>
        /// <param name="deviceConfigurationInfo">The info to use for the update.</param>
        /// <response code="200">OK, configuration is updated.</response>
        /// <response code="404">Configuration was not found.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpPut]
        [Route("configurations/{identifier:Guid}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(RdmDeviceConfigurationData), 200)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult UpdateConfiguration(Guid identifier, [FromBody] RdmDeviceConfigurationData deviceConfigurationInfo)
        {
            var strIdentifier = identifier.ToString();

            // Same ordinal lookup on the lowercase Guid string as DeleteConfiguration, but the
            // found object is kept for editing.
            var configuration = _configurations.Objects
                .FirstOrDefault(obj => obj.Identifier.Equals(strIdentifier, StringComparison.Ordinal));

            if (configuration == null)
            {
                return ApiResponse.ResultFromMessage(404, Resources.RdmConfigurationNotFound);
            }

            var rdmConfiguration = configuration.GetConfiguration<RdmDeviceConfiguration>();

            // Updates are partial: a field is overwritten only when supplied. Sending an empty
            // string or null keeps the stored value, so no field can be cleared through this
            // endpoint.
            if (!string.IsNullOrEmpty(deviceConfigurationInfo.RdmDeviceIdentifier))
            {
                configuration.LiveDeviceIdentifier.Value = deviceConfigurationInfo.RdmDeviceIdentifier;
            }

            if (!string.IsNullOrEmpty(deviceConfigurationInfo.AliasName))
            {
                rdmConfiguration.AliasNameProperty.Value = deviceConfigurationInfo.AliasName;
            }

            if (!string.IsNullOrEmpty(deviceConfigurationInfo.LocationName))
            {
                rdmConfiguration.LocationNameProperty.Value = deviceConfigurationInfo.LocationName;
            }

            if (deviceConfigurationInfo.PositionX != null)
            {
                rdmConfiguration.PositionXProperty.Value = (int)deviceConfigurationInfo.PositionX;
            }

            if (deviceConfigurationInfo.PositionY != null)
            {
                rdmConfiguration.PositionYProperty.Value = (int)deviceConfigurationInfo.PositionY;
            }

            if (deviceConfigurationInfo.AlarmMin != null)
            {
                rdmConfiguration.AlarmMinProperty.Value = (double)deviceConfigurationInfo.AlarmMin;
            }

            if (deviceConfigurationInfo.AlarmMax != null)
            {
                rdmConfiguration.AlarmMaxProperty.Value = (double)deviceConfigurationInfo.AlarmMax;
            }

            // Commit runs once after every supplied field is set. The response carries only a
            // status message, not the updated configuration.
            configuration.Commit();

            return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
        }

        /// <summary>
        /// Updates the configuration of an <see cref="RdmDevice"/>.
        /// </summary>
        /// <param name="deviceConfigurationInfo">An array containing the identifiers of the configs and info for the update. </param>
        /// <response code="200">OK.</response>
        /// <response code="404">None of the configurations was found.</response>
        /// <response code="401">Unauthorized.</response>
        [HttpPut]
        [Route("configurations")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(RdmDeviceConfigurationData), 200)]
        [ProducesResponseType(typeof(ApiResponse), 404)]
        [ProducesResponseType(typeof(ApiResponse), 401)]
        public IActionResult UpdateConfigurations([FromBody] RdmUpdateDeviceConfigurationData[] deviceConfigurationInfo)
        {
            // Counts the configurations found and committed. After the loop, this count chooses
            // between 200 and 404.
            var updated = 0;

            // An empty array is answered with 400 before the bulk update is started.
            if (deviceConfigurationInfo.Length == 0)
            {
                return ApiResponse.ResultFromMessage(400, Resources.IdentifiersEmpty);
            }

            try
            {
                // As in DeleteConfigurations, EndBulkUpdate in finally closes the bulk update even
                // if a lookup or Commit throws.
                _configurations.StartBulkUpdate();

                foreach (var configurationData in deviceConfigurationInfo)
                {
                    // Each entry's Identifier is turned into a string and compared ordinally with
                    // the stored identifiers. Entries without a match are skipped and not counted.
                    var configuration = _configurations.Objects
                        .FirstOrDefault(obj => obj.Identifier.Equals(configurationData.Identifier.ToString(), StringComparison.Ordinal));

                    if (configuration != null)
                    {
                        var rdmConfiguration = configuration.GetConfiguration<RdmDeviceConfiguration>();

                        // Applies the same field-by-field rules as UpdateConfiguration: a null or
                        // empty input leaves the stored value.
                        if (!string.IsNullOrEmpty(configurationData.RdmDeviceIdentifier))
                        {
                            configuration.LiveDeviceIdentifier.Value = configurationData.RdmDeviceIdentifier;
                        }

                        if (!string.IsNullOrEmpty(configurationData.AliasName))
                        {
                            rdmConfiguration.AliasNameProperty.Value = configurationData.AliasName;
                        }

                        if (!string.IsNullOrEmpty(configurationData.LocationName))
                        {
                            rdmConfiguration.LocationNameProperty.Value = configurationData.LocationName;
                        }

                        if (configurationData.PositionX != null)
                        {
                            rdmConfiguration.PositionXProperty.Value = (int)configurationData.PositionX;
                        }

                        if (configurationData.PositionY != null)
                        {
                            rdmConfiguration.PositionYProperty.Value = (int)configurationData.PositionY;
                        }

                        if (configurationData.AlarmMin != null)
                        {
                            rdmConfiguration.AlarmMinProperty.Value = (double)configurationData.AlarmMin;
                        }

                        if (configurationData.AlarmMax != null)
                        {
                            rdmConfiguration.AlarmMaxProperty.Value = (double)configurationData.AlarmMax;
                        }

                        // Each found configuration is committed separately inside the bulk update,
                        // before updated is incremented.
                        configuration.Commit();
                        updated++;
                    }
                }
            }
            finally
            {
                _configurations.EndBulkUpdate();
            }

            // With three entries of which one matches, updated is 1 and the answer is 200. Only
            // zero matches gives 404.
            if (updated <= 0)
            {
                return ApiResponse.ResultFromMessage(404, Resources.RdmConfigurationNotFound);
            }

            return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
        }
    }
}
