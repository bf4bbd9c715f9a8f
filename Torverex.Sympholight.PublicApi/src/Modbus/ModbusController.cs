using Torverex.DistributedData;
using Torverex.Model.Devices.Modbus;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Globalization;
using System.Linq;
using Torverex.Sympholight.PublicApi.Properties;

namespace Torverex.Sympholight.PublicApi.Modbus
{
    /// <summary>
    ///     This controller controls modbus devices.
    /// </summary>
    [ApiController]
    [RequireUserRoles(
        "Administrator",
        "ProjectMaintainer",
        "ContentMaintainer")]
    [Route("api/[controller]")]
    public sealed class ModbusController : Controller
    {
        /// <summary>
        /// The repository is resolved once per controller instance from the pool, so every action
        /// shares the same device lookup.
        /// </summary>
        private readonly ModbusDeviceRepositoryApi _modbusDeviceRepositoryApi;

        /// <summary>
        ///     Create an instance of a <see cref="ModbusController" />.
        /// </summary>
        /// <param name="dataPool"> The instance repository pool. </param>
        public ModbusController(InstanceRepositoryPool dataPool)
        {
            _modbusDeviceRepositoryApi = dataPool.GetRepository<ModbusDeviceRepositoryApi>();
        }

        /// <summary>
        ///     Gets all modbus devices.
        /// </summary>
        /// <returns> A result all modbus devices. </returns>
        /// <response code="200"> The request succeeds, the device is returned. </response>
        /// <response code="401">
        ///     The request is unauthorized, for information on how to authorize a request see
        ///     <see cref="ApiAccountController.Login" />
        /// </response>
        [HttpGet]
        [Route("")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ModbusDeviceInfo[]), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
        public ActionResult<ModbusDeviceInfo[]> GetModbusDevices()
        {
            return Json(_modbusDeviceRepositoryApi.Objects.Select(modbusDevice => new ModbusDeviceInfo(modbusDevice))
                .ToArray());
        }

        /// <summary>
        ///     Gets the data of a specific modbus device.
        /// </summary>
        /// <param name="deviceIdentifier"> The identifier of the modbus device to get the information about. </param>
        /// <returns> A result containing the data of a specific modbus device. </returns>
        /// <response code="200"> The request succeeds, the device is returned. </response>
        /// <response code="400"> The request is invalid, for example the identifier is invalid. </response>
        /// <response code="401">
        ///     The request is unauthorized, for information on how to authorize a request see
        ///     <see cref="ApiAccountController.Login" />
        /// </response>
        /// <response code="404"> The device is not known. </response>
        [HttpGet]
        [Route("{deviceIdentifier}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ModbusDeviceInfo), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        public IActionResult GetModbusDevice(string deviceIdentifier)
        {
            // check for empty device identifier
            if (string.IsNullOrEmpty(deviceIdentifier))
                return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest,
                    Resources.ErrorInvalidFormat);

            // lookup device
            var modbusDevice = _modbusDeviceRepositoryApi[deviceIdentifier];
            if (modbusDevice != null)
            {
                var response = Json(new ModbusDeviceInfo(modbusDevice));
                return response;
            }

            // device not found
            return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound,
                Resources.ModbusDeviceNotFound);
        }

        /// <summary>
        ///     Gets the info about a specific modbus device value.
        /// </summary>
        /// <param name="deviceIdentifier"> The identifier of the device for the value. </param>
        /// <param name="valueIdentifier"> The identifier of the value to get the information about. </param>
        /// <returns> A result containing information about a specific value of a modbus device. </returns>
        /// <response code="200"> The request succeeds, the device is returned. </response>
        /// <response code="400"> The request is invalid, for example the identifier is invalid. </response>
        /// <response code="401">
        ///     The request is unauthorized, for information on how to authorize a request see
        ///     <see cref="ApiAccountController.Login" />
        /// </response>
        /// <response code="404"> The device or value is not known. </response>
        [HttpGet]
        [Route("{deviceIdentifier}/{valueIdentifier}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ModbusValueInfo), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        public IActionResult GetModbusDeviceValueInfo(string deviceIdentifier, string valueIdentifier)
        {
            // check for empty device identifier or value identifier
            if (string.IsNullOrEmpty(deviceIdentifier) || string.IsNullOrEmpty(valueIdentifier))
                return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest,
                    Resources.ErrorInvalidFormat);

            // lookup device
            var device = _modbusDeviceRepositoryApi[deviceIdentifier];
            if (device == null)
                return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound,
                    Resources.ModbusValueNotFound);

            // lookup value information
            if (!device.ModbusValueInformation.TryGetValue(valueIdentifier, out var value))
                return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound,
                    Resources.ModbusValueNotFound);

            // The stored type name picks the generic property type; an unknown type name or a
            // missing property both yield null, which is reported as 404 rather than as a type
            // error.
            object? modbusValue = value.ValueType switch
            {
                "Bool" => device.GetProperty<bool>(value.ValueIdentifier)?.Value,
                "Float32" => device.GetProperty<float>(value.ValueIdentifier)?.Value,
                "UInt16" => device.GetProperty<ushort>(value.ValueIdentifier)?.Value,
                "Int16" => device.GetProperty<short>(value.ValueIdentifier)?.Value,
                "UInt32" => device.GetProperty<uint>(value.ValueIdentifier)?.Value,
                "Int32" => device.GetProperty<int>(value.ValueIdentifier)?.Value,
                _ => null
            };

            // A boxed default such as false or 0 is not null, so only an unknown type or a missing
            // property reaches this branch.
            if (modbusValue is null)
                return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound,
                    Resources.ModbusValueNotFound);

            // information found, return it
            var response = Json(new ModbusValueInfo(value, deviceIdentifier, modbusValue));
            return response;
        }

        /// <summary>
        ///     Gets the value of a specific modbus device value.
        /// </summary>
        /// <param name="deviceIdentifier"> The identifier of the device for the value. </param>
        /// <param name="valueIdentifier"> The identifier of the value to get the information about. </param>
        /// <returns> The value of a specific value of a modbus device. </returns>
        /// <response code="200"> The request succeeds, the device is returned. </response>
        /// <response code="400"> The request is invalid, for example the identifier is invalid. </response>
        /// <response code="401">
        ///     The request is unauthorized, for information on how to authorize a request see
        ///     <see cref="ApiAccountController.Login" />
        /// </response>
        /// <response code="404"> The device or value is not known. </response>
        [HttpGet]
        [Route("{deviceIdentifier}/{valueIdentifier}/value")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ModbusValueInfo), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        public IActionResult GetModbusDeviceValueGet(string deviceIdentifier, string valueIdentifier)
        {
            // check for empty device identifier or value identifier
            if (string.IsNullOrEmpty(deviceIdentifier) || string.IsNullOrEmpty(valueIdentifier))
                return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest,
                    Resources.ErrorInvalidFormat);

            // lookup device
            var device = _modbusDeviceRepositoryApi[deviceIdentifier];
            if (device == null)
                return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound,
                    Resources.ModbusValueNotFound);

            // lookup value information
            if (!device.ModbusValueInformation.TryGetValue(valueIdentifier, out var value))
                return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound,
                    Resources.ModbusValueNotFound);

            // value not readable
            if (!value.IsReadable)
                return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest,
                    Resources.ModbusValueNotReadable);

            // Unlike the info endpoint there is no null check here, so an unknown type or a
            // missing property is returned as a JSON null with status 200.
            object? modbusValue = value.ValueType switch
            {
                "Bool" => device.GetProperty<bool>(value.ValueIdentifier)?.Value,
                "Float32" => device.GetProperty<float>(value.ValueIdentifier)?.Value,
                "UInt16" => device.GetProperty<ushort>(value.ValueIdentifier)?.Value,
                "Int16" => device.GetProperty<short>(value.ValueIdentifier)?.Value,
                "UInt32" => device.GetProperty<uint>(value.ValueIdentifier)?.Value,
                "Int32" => device.GetProperty<int>(value.ValueIdentifier)?.Value,
                _ => null
            };

            // information found, return it
            return Json(modbusValue);
        }

        /// <summary>
        ///     Sets the value of a specific modbus device value.
        /// </summary>
        /// <param name="deviceIdentifier"> The identifier of the device for the value. </param>
        /// <param name="valueIdentifier"> The identifier of the value to get the information about. </param>
        /// <param name="value"> The value string to set the device to. </param>
        /// <returns> Ok result if the value was set successfully. </returns>
        /// <response code="200"> The request succeeds, the device is returned. </response>
        /// <response code="400"> The request is invalid, for example the identifier is invalid. </response>
        /// <response code="401">
        ///     The request is unauthorized, for information on how to authorize a request see
        ///     <see cref="ApiAccountController.Login" />
        /// </response>
        /// <response code="404"> The device or value is not known. </response>
        [HttpPost]
        [Route("{deviceIdentifier}/{valueIdentifier}/value")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        public IActionResult SetModbusDeviceValueSet(string deviceIdentifier, string valueIdentifier,
            [FromQuery] string? value)
        {
            // check for empty device identifier or value identifier
            if (string.IsNullOrEmpty(deviceIdentifier) || string.IsNullOrEmpty(valueIdentifier) ||
                string.IsNullOrEmpty(value))
                return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest,
                    Resources.ErrorInvalidFormat);

            // lookup device
            var device = _modbusDeviceRepositoryApi[deviceIdentifier];
            if (device == null)
                return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound,
                    Resources.ModbusValueNotFound);

            // lookup value information
            if (!device.ModbusValueInformation.TryGetValue(valueIdentifier, out var value_information))
                return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound,
                    Resources.ModbusValueNotFound);

            // value not writable
            if (!value_information.IsWritable)
                return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest,
                    Resources.ModbusValueNotWritable);

            // Any exception from parsing, the property setter or Commit is swallowed and falls
            // through to the data type error below, so a failed commit is reported as 400 and not
            // as a server error.
            try
            {
                // The type strings must match the ones used by the read endpoints and
                // ModbusDeviceInfo; a type listed there but missing here can be read but never
                // written.
                switch (value_information.ValueType)
                {
                    case "Bool":
                        // bool.TryParse accepts only "true" or "false" in any letter case, with
                        // surrounding white space allowed; "1" or "0" are rejected and end in the
                        // data type error.
                        if (bool.TryParse(value, out var boolValue))
                        {
                            var prop = device.GetProperty<bool>(value_information.ValueIdentifier);
                            if (prop != null)
                            {
                                // The value is only staged on the property; it takes effect once
                                // the owning object is committed on the next line.
                                prop.Value = boolValue;
                                // Commit is called on the property's owner, not on the device
                                // variable, so whatever the owner groups is committed together.
                                prop.Owner.Commit();
                                return ApiResponse.ResultFromMessage(StatusCodes.Status200OK,
                                    Resources.RequestSuccessful);
                            }
                        }

                        // Reached when parsing fails or the property is missing; both end in the
                        // same 400 response after the switch.
                        break;
                    case "Float32":
                        // Invariant culture keeps "1.5" valid and "1,5" invalid no matter the
                        // server locale; NumberStyles.Float also takes exponents such as "1e3" and
                        // the strings "NaN" and "Infinity".
                        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var floatValue))
                        {
                            var prop = device.GetProperty<float>(value_information.ValueIdentifier);
                            if (prop != null)
                            {
                                prop.Value = floatValue;
                                prop.Owner.Commit();
                                return ApiResponse.ResultFromMessage(StatusCodes.Status200OK,
                                    Resources.RequestSuccessful);
                            }
                        }

                        break;
                    case "UInt16":
                        // Values outside 0 to 65535, for example "70000" or "-1", fail parsing
                        // instead of wrapping around, and end in the data type error.
                        if (ushort.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture,
                                out var uint16Value))
                        {
                            var prop = device.GetProperty<ushort>(value_information.ValueIdentifier);
                            if (prop != null)
                            {
                                prop.Value = uint16Value;
                                prop.Owner.Commit();
                                return ApiResponse.ResultFromMessage(StatusCodes.Status200OK,
                                    Resources.RequestSuccessful);
                            }
                        }

                        break;
                    case "Int16":
                        // The range is -32768 to 32767; "32768" fails instead of wrapping to a
                        // negative number.
                        if (short.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var int16Value))
                        {
                            var prop = device.GetProperty<short>(value_information.ValueIdentifier);
                            if (prop != null)
                            {
                                prop.Value = int16Value;
                                prop.Owner.Commit();
                                return ApiResponse.ResultFromMessage(StatusCodes.Status200OK,
                                    Resources.RequestSuccessful);
                            }
                        }

                        break;
                    case "UInt32":
                        // NumberStyles.Integer allows a leading sign and white space but no
                        // thousands separators or decimals, so "1,000" and "1.0" are rejected.
                        if (uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var uint32Value))
                        {
                            var prop = device.GetProperty<uint>(value_information.ValueIdentifier);
                            if (prop != null)
                            {
                                prop.Value = uint32Value;
                                prop.Owner.Commit();
                                return ApiResponse.ResultFromMessage(StatusCodes.Status200OK,
                                    Resources.RequestSuccessful);
                            }
                        }

                        break;
                    case "Int32":
                        // Text outside the Int32 range fails parsing and is never truncated.
                        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var int32Value))
                        {
                            var prop = device.GetProperty<int>(value_information.ValueIdentifier);
                            if (prop != null)
                            {
                                prop.Value = int32Value;
                                prop.Owner.Commit();
                                return ApiResponse.ResultFromMessage(StatusCodes.Status200OK,
                                    Resources.RequestSuccessful);
                            }
                        }

                        break;
                }
            }
            catch (Exception)
            {
                // ignore
            }


            // This one response covers an unparsable value, a missing property, an unknown type
            // name and any exception thrown while writing.
            return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest,
                Resources.ModbusValueDataTypeError);
        }
    }
}
