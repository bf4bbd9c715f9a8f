using System.Buffers;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using Torverex.DistributedData;
using Torverex.Fundamentals.Information;
using Torverex.Sympholight.PublicApi.Properties;
using Microsoft.AspNetCore.Mvc;

namespace Torverex.Sympholight.PublicApi.Configuration;

/// <summary>
/// Programming interface for reading and modifying the configuration of the local protocol server and of services on the local host.
/// </summary>
[Route("api/[controller]")]
[ApiController]
[RequireUserRoles(["Administrator"])]
public sealed class ConfigurationController : Controller
{
	private readonly IConfiguration _configuration;
	private readonly IInstanceInformationProvider _instanceInformationProvider;
	private readonly InstanceRepositoryPool _localPool;

	/// <summary>
	/// Creates a new instance.
	/// </summary>
	/// <param name="configuration">Configuration of the application.</param>
	/// <param name="instanceInformationProvider">Information provider of this instance.</param>
	/// <param name="localPool">Instance repository this object works on.</param>
	public ConfigurationController(IConfiguration configuration, IInstanceInformationProvider instanceInformationProvider, InstanceRepositoryPool localPool)
	{
		_configuration = configuration;
		_instanceInformationProvider = instanceInformationProvider;
		_localPool = localPool;
	}

	/// <summary>
	/// Gets a list of the current configuration of the local instance of Sympholight.
	/// </summary>
	/// <returns>Current configuration as a JSON object with only string properties.</returns>
	[HttpGet]
	[Route("get")]
	[Produces("application/json")]
	[ProducesResponseType(typeof(Dictionary<string, string>), 200)]
	[ProducesResponseType(typeof(ApiResponse), 401)]
	public ActionResult<Information.SystemInformation> GetLocalConfiguration()
	{
		// IConfiguration.AsEnumerable also yields section paths whose value is null. Those entries
		// are skipped when the JSON is written.
		List<KeyValuePair<string, string?>> items = new List<KeyValuePair<string, string?>>(_configuration.AsEnumerable());
		// Sort alphabetically
		items.Sort((a,b) => string.CompareOrdinal(a.Key, b.Key));

		// The body is written directly to the response pipe, so the content type must be set
		// before any bytes go out.
		HttpContext.Response.ContentType = "application/json; charset=utf-8";

		using Utf8JsonWriter writer = new Utf8JsonWriter(HttpContext.Response.BodyWriter, new JsonWriterOptions() { Indented = true });
		writer.WriteStartObject();
		foreach ((string key, string? value) in items)
		{
			// Null values have no string to write, so the key is left out of the object entirely.
			if (value is not null)
			{
				writer.WriteString(key, value);
			}
		}
		writer.WriteEndObject();
		// Fire and forget, as there can be some error which can only be logged
		_ = writer.FlushAsync();

		return Ok();
	}

	/// <summary>
	/// Sets one or more configuration entries of the local instance of Sympholight with a change valid during the process lifetime.<br/>
	/// It is valid as long as the instance of Sympholight still runs. Restarting the Sympholight service loses the setting. Also valid on other Sympholight instances.
	/// </summary>
	/// <param name="data">Information about the configuration entries to change.</param>
	/// <returns>Request result.</returns>
	[HttpPost]
	[Route("set")]
	[Produces("application/json")]
	[ProducesResponseType(typeof(ApiResponse), 200)]
	[ProducesResponseType(typeof(ApiResponse), 400)]
	[ProducesResponseType(typeof(ApiResponse), 401)]
	public IActionResult SetLocalConfiguration([FromBody] ConfigurationItemData? data)
	{
		// A missing body, a missing key and an empty key are all rejected here, before the value
		// is inspected.
		if (string.IsNullOrEmpty(data?.Key))
		{
			return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
		}
		// A single string is published as a one-element array with the flag set to false.
		if (data.Value.ValueKind == JsonValueKind.String)
		{
			_localPool.PublishConfigureInstance(_instanceInformationProvider.InstanceId, _instanceInformationProvider.InstanceType, data.Key, false, [data.Value.GetString()!]);
			return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
		}
		// Only string items are kept. For example, ["a", 1, "b"] publishes ["a", "b"] with the
		// flag set to true. An empty array, or an array with no strings, publishes an empty array.
		if (data.Value.ValueKind == JsonValueKind.Array)
		{
			string[] stringArray =
				data.Value.EnumerateArray().
					Where(item => item.ValueKind == JsonValueKind.String).
					Select(item => item.GetString()!).
					ToArray();
			_localPool.PublishConfigureInstance(_instanceInformationProvider.InstanceId, _instanceInformationProvider.InstanceType, data.Key, true, stringArray);
			return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
		}
		// Numbers, booleans, null, objects and an absent Value all end here. An absent Value has
		// ValueKind Undefined.
		return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
	}

	/// <summary>
	/// Resets all configuration entries of the local instance of Sympholight to be set in the next runtime instance of Sympholight.
	/// </summary>
	/// <returns>Request result.</returns>
	[HttpPost]
	[Route("reset")]
	[Produces("application/json")]
	[ProducesResponseType(typeof(ApiResponse), 200)]
	[ProducesResponseType(typeof(ApiResponse), 401)]
	public IActionResult ResetLocalConfiguration()
	{
		// Takes no body; the target is always this instance's own ID and type.
		_localPool.PublishResetInstanceConfiguration(_instanceInformationProvider.InstanceId, _instanceInformationProvider.InstanceType);
		return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
	}

	/// <summary>
	/// Gets a list of the current configuration of a service on the local host.
	/// </summary>
	/// <param name="serviceId">ID of the service to get the configuration of. Required.</param>
	/// <param name="serviceType">Type of the service to get the configuration of. Required.</param>
	/// <returns>Current configuration of the service as a JSON object with only string properties.</returns>
	[HttpGet]
	[Route("service/get")]
	[Produces("application/json")]
	[ProducesResponseType(typeof(Dictionary<string, string>), 200)]
	[ProducesResponseType(typeof(ApiResponse), 400)]
	[ProducesResponseType(typeof(ApiResponse), 401)]
	[ProducesResponseType(typeof(ApiResponse), 404)]
	public IActionResult GetServiceConfiguration([FromQuery] string? serviceId, [FromQuery] string? serviceType)
	{
		// Only a missing type is rejected here. An empty string passes on to the lookup.
		if (serviceType is null)
		{
			return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
		}
		// Guid.TryParse returns false for null, so a missing ID also gets a 400 rather than a 404.
		if (!Guid.TryParse(serviceId, out Guid serviceGuid))
		{
			return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
		}
		IReadOnlyDictionary<string, string>? configuration = _localPool.GetCurrentClientConfiguration(serviceGuid, serviceType);
		// A null result means the pool has no configuration for that ID and type pair, which is
		// reported as 404.
		if (configuration is null)
		{
			return ApiResponse.ResultFromMessage(404, Resources.ServiceNotFound);
		}
		// The entries are copied into a list so they can be sorted in ordinal key order. The
		// dictionary's own enumeration order is not relied on.
		List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>(configuration);
		// Sort alphabetically
		items.Sort((a,b) => string.CompareOrdinal(a.Key, b.Key));

		HttpContext.Response.ContentType = "application/json; charset=utf-8";

		using Utf8JsonWriter writer = new Utf8JsonWriter(HttpContext.Response.BodyWriter, new JsonWriterOptions() { Indented = true });
		writer.WriteStartObject();
		// The output follows the same layout as GetLocalConfiguration: one string property per
		// non-null entry.
		foreach ((string key, string? value) in items)
		{
			if (value is not null)
			{
				writer.WriteString(key, value);
			}
		}
		writer.WriteEndObject();
		// Fire and forget, as there can be some error which can only be logged
		_ = writer.FlushAsync();

		return Ok();
	}
	
	/// <summary>
	/// Sets one or more configuration entries of a service on the local host with a change valid during the process lifetime.<br/>
	/// It is valid as long as the running instance of the service still runs. Restarting the Sympholight service loses the setting. Also valid on other Sympholight instances.
	/// </summary>
	/// <param name="data">Information about the configuration entries to change, including the ID of the service. Required.</param>
	/// <returns>Request result.</returns>
	[HttpPost]
	[Route("service/set")]
	[Produces("application/json")]
	[ProducesResponseType(typeof(ApiResponse), 200)]
	[ProducesResponseType(typeof(ApiResponse), 400)]
	[ProducesResponseType(typeof(ApiResponse), 401)]
	public IActionResult SetServiceConfiguration([FromBody] ServiceConfigurationItemData? data)
	{
		// Checks run in this order: key, then type, then ID. Each failure returns the same 400
		// message, so the caller cannot tell which field failed.
		if (string.IsNullOrEmpty(data?.Key))
		{
			return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
		}
		if (data.ServiceType is null)
		{
			return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
		}
		if (!Guid.TryParse(data.ServiceId, out Guid serviceId))
		{
			return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
		}

		// Value is handled exactly as in SetLocalConfiguration, but is published to the service's
		// ID and type instead of this instance's.
		if (data.Value.ValueKind == JsonValueKind.String)
		{
			_localPool.PublishConfigureInstance(serviceId, data.ServiceType, data.Key, false, new [] { data.Value.GetString()! });
			return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
		}
		// Non-string array items are dropped, and the flag set to true marks the array form.
		if (data.Value.ValueKind == JsonValueKind.Array)
		{
			string[] stringArray =
				data.Value.EnumerateArray().
					Where(item => item.ValueKind == JsonValueKind.String).
					Select(item => item.GetString()!).
					ToArray();
			_localPool.PublishConfigureInstance(serviceId, data.ServiceType, data.Key, true, stringArray);
			return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
		}
		return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
	}

	/// <summary>
	/// Resets all configuration entries of a service on the local host to be set in the next runtime instance of the service.
	/// </summary>
	/// <param name="data">Information about the configuration entries to reset, including the ID of the service. Required.</param>
	/// <returns>Request result.</returns>
	[HttpPost]
	[Route("service/reset")]
	[Produces("application/json")]
	[ProducesResponseType(typeof(ApiResponse), 200)]
	[ProducesResponseType(typeof(ApiResponse), 400)]
	[ProducesResponseType(typeof(ApiResponse), 401)]
	public IActionResult ResetServiceConfiguration([FromBody] ServiceIdentification? data)
	{
		// A null body and a null Type are both caught by this single check. An empty Type still
		// passes.
		if (data?.Type is null)
		{
			return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
		}
		// The ID must parse as a Guid. Otherwise nothing is published.
		if (!Guid.TryParse(data.Id, out Guid serviceId))
		{
			return ApiResponse.ResultFromMessage(400, Resources.ErrorInvalidFormat);
		}

		_localPool.PublishResetInstanceConfiguration(serviceId, data.Type);
		return ApiResponse.ResultFromMessage(200, Resources.RequestSuccessful);
	}
}

/// <summary>
/// Identification of a local service to manipulate the configuration of.
/// </summary>
public sealed class ServiceIdentification
{
	/// <summary>
	/// ID of the service. Cannot be <c>null</c>.
	/// </summary>
	[Required]
	[ReadOnly(false)]
	public string? Id { get; set; }

	/// <summary>
	/// Type of the service. Cannot be <c>null</c>.
	/// </summary>
	[Required]
	[ReadOnly(false)]
	public string? Type { get; set; }
}

/// <summary>
/// Object containing information about a value to set for a service on the local host using the API.
/// </summary>
public sealed class ServiceConfigurationItemData
{
	/// <summary>
	/// ID of the service to set the configuration of. Cannot be <c>null</c>.
	/// </summary>
	[Required]
	[ReadOnly(false)]
	public string? ServiceId { get; set; }

	/// <summary>
	/// Type of the service to set the configuration of. Cannot be <c>null</c>.
	/// </summary>
	[Required]
	[ReadOnly(false)]
	public string? ServiceType { get; set; }

	/// <summary>
	/// The key to set. Cannot be <c>null</c>.
	/// </summary>
	[Required]
	[ReadOnly(false)]
	public string? Key { get; set; }
	
	/// <summary>
	/// The value to set. Can either be a string, then it gets set. If it is an array, all string items are set. Other values are ignored.
	/// </summary>
	[Required]
	[ReadOnly(false)]
	public JsonElement Value { get; set; }
}

/// <summary>
/// Object containing information about a value to set using the API.
/// </summary>
public sealed class ConfigurationItemData
{
	/// <summary>
	/// Configuration entry key to change. Cannot be <c>null</c>.
	/// </summary>
	[Required]
	[ReadOnly(false)]
	public string? Key { get; set; }
	
	/// <summary>
	/// The value to set as temporary configuration data. Can either be a string, then it gets set. If it is an array, all string items are set. Other values are ignored.
	/// </summary>
	[Required]
	[ReadOnly(false)]
	public JsonElement Value { get; set; }
}
