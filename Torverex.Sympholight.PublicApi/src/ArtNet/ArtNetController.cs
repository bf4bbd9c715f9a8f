/*
 * Exposes ArtNet devices and universes over HTTP, using the two repositories taken from the pool
 * when the controller is built. Each device endpoint follows the same path. It parses an IP
 * string, packs the address bytes into a uint, finds the first device with that UnicastIp, and
 * then either returns 400 or 404 or sends an ArtNet message and returns 200. Identify, DMX, IP and
 * settings requests all go through methods on the found device object. Universe endpoints only
 * read and wrap repository objects.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Torverex.Sympholight.PublicApi.Properties;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Torverex.Sympholight.PublicApi.ArtNet
{
	/// <summary>
	/// Controller used for ArtNet device management.
	/// </summary>
	[ApiController]
	[RequireUserRoles(["Administrator", "ProjectMaintainer"])]
	[Route("api/[controller]")]
	public sealed class ArtNetController: Controller
	{
		/// <summary>
		/// Every device endpoint searches this repository's Objects by UnicastIp, so a device is
		/// reachable only once the repository lists it.
		/// </summary>
		private readonly ArtNetDeviceRepository _artNetDeviceRepository;
		private readonly ArtNetUniverseRepository _artNetUniverseRepository;

		/// <summary>
		/// Initializes a new instance of the <see cref="ArtNetController"/> class.
		/// </summary>
		/// <param name="dataPool">Instance repository pool.</param>
		public ArtNetController(DistributedData.InstanceRepositoryPool dataPool)
		{
			// Both repositories are fetched once here, and every action reads their Objects at
			// request time.
			_artNetDeviceRepository = dataPool.GetRepository<ArtNetDeviceRepository>();
			_artNetUniverseRepository = dataPool.GetRepository<ArtNetUniverseRepository>();
		}


		#region Get device information

		/// <summary>
		/// Gets informations about ArtNet devices.
		/// </summary>
		/// <returns>List of devices</returns>
		[HttpGet]
		[Route("devices")]
		[Produces("application/json")]
		[ProducesResponseType(typeof(ArtNetDeviceInfo[]), 200)]
		[ProducesResponseType(typeof(ApiResponse), 401)]
		public ActionResult<ArtNetDeviceInfo[]> GetDevices()
		{
			// Each device is wrapped in an ArtNetDeviceInfo whose properties read the device when
			// the JSON is written. An empty repository gives an empty array.
			return Json(_artNetDeviceRepository.Objects.Select(device => new ArtNetDeviceInfo(device)).ToArray());
		}

		/// <summary>
		/// Gets informations about an ArtNet device.
		/// </summary>
		/// <param name="ip">Device unicast IP address.</param>
		[HttpGet]
		[Route("deviceInfo")]
		[Produces("application/json")]
		[ProducesResponseType(typeof(ArtNetDeviceInfo), 200)]
		[ProducesResponseType(typeof(ApiResponse), 400)]
		[ProducesResponseType(typeof(ApiResponse), 401)]
		[ProducesResponseType(typeof(ApiResponse), 404)]
		public IActionResult GetDeviceInfo([FromQuery] string ip)
		{
			// A null, empty or malformed ip fails TryParse and returns 400 before any lookup.
			if (!IPAddress.TryParse(ip, out IPAddress parsedIp))
				return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.ErrorInvalidFormat);

			uint unicastIp = BitConverter.ToUInt32(parsedIp.GetAddressBytes(), 0);
			// If several devices share the address, the first one in enumeration order is used.
			Model.Dmx.ArtNet.ArtNetDevice device = _artNetDeviceRepository.Objects.FirstOrDefault(d => d.UnicastIp == unicastIp);
			if (device == null)
				return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ArtNetDeviceNotFound);

			IActionResult result = Json(new ArtNetDeviceInfo(device));
			return result;
		}

		#endregion

		#region ArtAddress device actions

		/// <summary>
		/// Sets or disables the device identification mode.
		/// </summary>
		/// <param name="ip">Device unicast IP address.</param>
		/// <param name="bindIndex">Binding index (optional).</param>
		/// <param name="enable">'true' to enable the identification mode, 'false' to disable it.</param>
		[HttpPost]
		[Route("identify")]
		[Produces("application/json")]
		[ProducesResponseType(typeof(ArtNetDeviceInfo), 200)]
		[ProducesResponseType(typeof(ApiResponse), 400)]
		[ProducesResponseType(typeof(ApiResponse), 401)]
		[ProducesResponseType(typeof(ApiResponse), 404)]
		public IActionResult SetIdentifyMode([FromQuery] string ip, [FromQuery] byte? bindIndex, [FromQuery] bool enable)
		{
			if (!IPAddress.TryParse(ip, out IPAddress parsedIp))
				return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.ErrorInvalidFormat);

			uint unicastIp = BitConverter.ToUInt32(parsedIp.GetAddressBytes(), 0);
			// Same lookup as GetDeviceInfo; the 404 is returned before any message is sent.
			Model.Dmx.ArtNet.ArtNetDevice device = _artNetDeviceRepository.Objects.FirstOrDefault(d => d.UnicastIp == unicastIp);
			if (device == null)
				return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ArtNetDeviceNotFound);

			// 127 for both switches and 0x7F7F7F7F (2139062143) for the port words leave those
			// settings as they are, so only the identify command reaches the device; 4 turns
			// identification on and 2 returns the indicators to normal.
			device.SendAddressMessage(bindIndex ?? 0, 127, 127, null, null, 2139062143U, 2139062143U, (byte)(enable ? 4 : 2));
			// Success is reported as soon as SendAddressMessage returns.
			return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
		}

		/// <summary>
		/// Sends DMX data to a device converted to ArtDmx messages.
		/// </summary>
		/// <param name="ip">Device unicast IP address.</param>
		/// <param name="universe">Destination universe.</param>
		/// <param name="startByte">Start byte index.</param>
		[HttpPost]
		[Route("sendDmx")]
		[Produces("application/json")]
		[ProducesResponseType(typeof(ArtNetDeviceInfo), 200)]
		[ProducesResponseType(typeof(ApiResponse), 400)]
		[ProducesResponseType(typeof(ApiResponse), 401)]
		[ProducesResponseType(typeof(ApiResponse), 404)]
		public async Task<IActionResult> SendDmx([FromQuery] string ip, [FromQuery] int universe, [FromQuery] byte startByte)
		{
			if (!IPAddress.TryParse(ip, out IPAddress parsedIp))
				return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.ErrorInvalidFormat);

			uint unicastIp = BitConverter.ToUInt32(parsedIp.GetAddressBytes(), 0);
			Model.Dmx.ArtNet.ArtNetDevice device = _artNetDeviceRepository.Objects.FirstOrDefault(d => d.UnicastIp == unicastIp);
			if (device == null)
				return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ArtNetDeviceNotFound);

			// The body is read into a buffer of at most 512 bytes, one DMX universe.
			byte[] universeData = new byte[512];
			// Reading stops at 512 bytes, one universe; longer bodies are cut off.
			int universeDataLength = await Request.Body.ReadAtLeastAsync(universeData, universeData.Length, throwOnEndOfStream: false);

			// A shorter body is trimmed to what was read: 100 bytes give a 100-byte array, and an
			// empty body gives a zero-length array.
			if (universeDataLength < 512)
				Array.Resize(ref universeData, universeDataLength);

			// The int universe is cast to ushort, so values outside 0 to 65535 wrap; for example
			// 65536 becomes 0.
			device.SendCustomDmx((ushort)universe, startByte, universeData);
			return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
		}

		/// <summary>
		/// Changes the IP address and subnet mask of an ArtNet device.
		/// </summary>
		/// <param name="data">Request JSON data.</param>
		[HttpPost]
		[Route("change/ip")]
		[Produces("application/json")]
		[ProducesResponseType(typeof(ApiResponse), 200)]
		[ProducesResponseType(typeof(ApiResponse), 400)]
		[ProducesResponseType(typeof(ApiResponse), 401)]
		[ProducesResponseType(typeof(ApiResponse), 404)]
		public IActionResult ChangeIp([FromBody] ArtNetChangeIpData data)
		{
			// A missing body or an unparsable CurrentIp returns 400, and NewIp and NewSubnetMask
			// are not checked here.
			if (data == null || !IPAddress.TryParse(data.CurrentIp, out IPAddress parsedIp))
				return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.ErrorInvalidFormat);

			uint unicastIp = BitConverter.ToUInt32(parsedIp.GetAddressBytes(), 0);
			Model.Dmx.ArtNet.ArtNetDevice device = _artNetDeviceRepository.Objects.FirstOrDefault(d => d.UnicastIp == unicastIp);
			if (device == null)
				return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ArtNetDeviceNotFound);

			if (data.EnableDhcp)
			{
				// In the DHCP branch NewIp and NewSubnetMask are ignored and zeros are sent; 0xC0
				// is 0x80 | 0x40.
				device.SendIpProgMessage(0xC0, 0, 0);
				return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
			}
			else
			{
				// A field that does not parse stays 0 and adds no bit to command.
				uint newIp = 0;
				uint newSubnetMask = 0;
				byte command = 0x00;

				if (IPAddress.TryParse(data.NewIp, out IPAddress newIpAddress))
				{
					// Same byte-order packing as the current IP above.
					newIp = BitConverter.ToUInt32(newIpAddress.GetAddressBytes());
					// 0x80 is set together with each field bit. A request with only a valid NewIp
					// gives command 0x84 and a mask of 0, and one with both gives 0x86.
					command |= 0x04 | 0x80;
				}

				if (IPAddress.TryParse(data.NewSubnetMask, out IPAddress newSubnetMaskAddress))
				{
					newSubnetMask = BitConverter.ToUInt32(newSubnetMaskAddress.GetAddressBytes());
					command |= 0x02 | 0x80;
				}

				// If neither field parses, command stays 0x00 and is still sent.
				device.SendIpProgMessage(command, newIp, newSubnetMask);
				return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
			}
		}

		/// <summary>
		/// Changes the settings of an ArtNet device.
		/// </summary>
		/// <param name="data">Request JSON data.</param>
		[HttpPost]
		[Route("change/settings")]
		[Produces("application/json")]
		[ProducesResponseType(typeof(ApiResponse), 200)]
		[ProducesResponseType(typeof(ApiResponse), 400)]
		[ProducesResponseType(typeof(ApiResponse), 401)]
		[ProducesResponseType(typeof(ApiResponse), 404)]
		public IActionResult ChangeSettings([FromBody] ArtNetChangeSettingsData data)
		{
			if (data == null || !IPAddress.TryParse(data.CurrentIp, out IPAddress parsedIp))
				return ApiResponse.ResultFromMessage(StatusCodes.Status400BadRequest, Resources.ErrorInvalidFormat);

			uint unicastIp = BitConverter.ToUInt32(parsedIp.GetAddressBytes(), 0);
			Model.Dmx.ArtNet.ArtNetDevice device = _artNetDeviceRepository.Objects.FirstOrDefault(d => d.UnicastIp == unicastIp);
			if (device == null)
				return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.ArtNetDeviceNotFound);

			// Omitted switches fall back to 127, the same value SetIdentifyMode sends to leave a
			// switch as it is.
			data.NetSwitch ??= 127;
			data.SubSwitch ??= 127;

			#region Universe switches

			// Every byte starts as 0x7F, and element i of SwIn replaces byte i (bits 8i to 8i+7).
			// For example, SwIn [1, 2] gives 0x7F7F0201. Missing elements keep 0x7F, and elements
			// beyond the fourth are ignored.
			uint swIn = 0x7F7F7F7F;
			if (data.SwIn != null)
			{
				if (data.SwIn.Length > 0)
					swIn = (swIn & 0xFFFFFF00) | (byte)data.SwIn[0];

				if (data.SwIn.Length > 1)
					swIn = (swIn & 0xFFFF00FF) | ((uint)(byte)data.SwIn[1] << 8);

				if (data.SwIn.Length > 2)
					swIn = (swIn & 0xFF00FFFF) | ((uint)(byte)data.SwIn[2] << 16);

				if (data.SwIn.Length > 3)
					swIn = (swIn & 0x00FFFFFF) | ((uint)(byte)data.SwIn[3] << 24);
			}

			// Output switches are packed the same way as swIn, from SwOut.
			uint swOut = 0x7F7F7F7F;
			if (data.SwOut != null)
			{
				if (data.SwOut.Length > 0)
					swOut = (swOut & 0xFFFFFF00) | ((byte)data.SwOut[0]);

				if (data.SwOut.Length > 1)
					swOut = (swOut & 0xFFFF00FF) | ((uint)(byte)data.SwOut[1] << 8);

				if (data.SwOut.Length > 2)
					swOut = (swOut & 0xFF00FFFF) | ((uint)(byte)data.SwOut[2] << 16);

				if (data.SwOut.Length > 3)
					swOut = (swOut & 0x00FFFFFF) | ((uint)(byte)data.SwOut[3] << 24);
			}

			#endregion

			// The final command byte is 0, so only the switches, names and port words are sent.
			// ShortName and LongName are passed as given, including null.
			device.SendAddressMessage(data.BindIndex, (byte)data.NetSwitch, (byte)data.SubSwitch, data.ShortName, data.LongName, swIn, swOut, 0);
			return ApiResponse.ResultFromMessage(StatusCodes.Status200OK, Resources.RequestSuccessful);
		}

		#endregion

		#region Get universe information

		/// <summary>
		/// Gets information about ArtNet universes.
		/// </summary>
		/// <returns>List of universes</returns>
		[HttpGet]
		[Route("universes")]
		[Produces("application/json")]
		[ProducesResponseType(typeof(ArtNetUniverseInfo[]), 200)]
		[ProducesResponseType(typeof(ApiResponse), 401)]
		public ActionResult<ArtNetDeviceInfo[]> GetUniverses()
		{
			// Each universe is wrapped the same way as the devices in GetDevices, so an empty
			// repository again yields an empty array.
			return Json(_artNetUniverseRepository.Objects.Select(universe => new ArtNetUniverseInfo(universe)).ToArray());
		}

		/// <summary>
		/// Gets information about an ArtNet universe.
		/// </summary>
		/// <param name="universeId">Universe ID.</param>
		[HttpGet]
		[Route("universeInfo")]
		[Produces("application/json")]
		[ProducesResponseType(typeof(ArtNetDeviceInfo), 200)]
		[ProducesResponseType(typeof(ApiResponse), 401)]
		[ProducesResponseType(typeof(ApiResponse), 404)]
		public IActionResult GetUniverseInfo([FromQuery] int universeId)
		{
			// universeId needs no parsing, so this endpoint has no 400 path; the first universe
			// with a matching UniverseId is used.
			Model.Dmx.ArtNet.ArtNetUniverse universe = _artNetUniverseRepository.Objects.FirstOrDefault(u => u.UniverseId == universeId);
			if (universe == null)
				return ApiResponse.ResultFromMessage(StatusCodes.Status404NotFound, Resources.UniverseNotFound);

			// The wrapper reads the universe's properties when the JSON is written.
			IActionResult result = Json(new ArtNetUniverseInfo(universe));
			return result;
		}

		#endregion
	}
}
