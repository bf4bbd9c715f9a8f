/*
 * Treats a protection device, reached through a local HTTP service on port 28936, as a license
 * source. GetCurrentLicenseGrant sends a random challenge, checks the reply against
 * InternalChallengeResponse, then reads two 8-byte EEPROM banks for credits and feature flags and
 * builds a grant. If nothing changed, it returns the previous grant object again. A counter
 * tolerates a run of mismatched replies before falling back to Empty. GenerateLicenseOrderString
 * and UpgradeLicense both check against _lastLicenseGrant, so they depend on an earlier successful
 * read. Order strings are encrypted JSON; upgrade files are decrypted, checked against a SHA-256
 * hash of their fields, and written back through SetCreditsAndFeatures.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Fundamentals.Licensing;
using Torverex.HostedService.Properties;
using Torverex.Base.Protection.Pic;
using System.Net.Http;
using System.Text;
using Microsoft.AspNetCore.SignalR;
using System;
using System.IO;
using System.Runtime;
using System.Text.Json;
using Torverex.Fundamentals;

namespace Torverex.HostedService.Licensing.Pic;

[SingletonService(typeof(ILicenseSource))]
[RequirePlatform(PlatformID.Unix)]
internal sealed class PicProtection : ILicenseSource, IExtendedLicenseSourceAccess
{
    private readonly IInstanceInformationProvider _instanceInformationProvider;
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Seeded from the clock ticks and used only to produce challenges.
    /// </summary>
    private readonly Random _random = new(unchecked((int)DateTime.Now.Ticks));
    /// <summary>
    /// Remaining tolerated challenge mismatches; reset to MaxSuccess after every matching reply.
    /// </summary>
    private int _successCounter = 10;
    /// <summary>
    /// The last grant built from device data; reads, order strings and upgrades all compare against
    /// it.
    /// </summary>
    private LicenseGrant _lastLicenseGrant = LicenseGrant.Empty;

    /// <summary>
    /// The same key and salt go to AesEncryption for both order strings and upgrade files, so both
    /// must be produced with this pair.
    /// </summary>
    private static readonly byte[] _key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    private static readonly byte[] _salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    public PicProtection(IInstanceInformationProvider instanceInformationProvider)
    {
        _instanceInformationProvider = instanceInformationProvider;
        // Passing true disposes the handler together with the client.
        _httpClient = new HttpClient(new HttpClientHandler(), true);
        LicenseId = _instanceInformationProvider.InstanceId.ToString();
    }

    public string LicenseId { get; }

    public LicenseGrant? GetCurrentLicenseGrant()
    {
        // The signed range is reinterpreted as unsigned. Because Next excludes its upper bound,
        // every 32-bit value except 0x7FFFFFFF can occur.
        var challenge = (uint)_random.Next(int.MinValue, int.MaxValue);

        uint? response = null;
        ushort? flashLoops = null;

        try
        {
            // A blocking call; the challenge is sent as eight hex digits, so 42 becomes
            // 0x0000002A.
            var result = _httpClient.GetAsync($"http://127.0.0.1:28936/verify?challenge=0x{challenge:X8}").Result;
            if (result.IsSuccessStatusCode)
            {
                using var jsonDocument = JsonDocument.Parse(result.Content.ReadAsStringAsync().Result);
                foreach (var jsonElement in jsonDocument.RootElement.EnumerateObject())
                {
                    // The keys may come in any order; a missing or non-numeric value leaves its
                    // variable null, which is rejected below.
                    if (jsonElement.Name == "result" && jsonElement.Value.ValueKind == JsonValueKind.Number)
                    {
                        response = jsonElement.Value.GetUInt32();
                    } 
                    if (jsonElement.Name == "loops" && jsonElement.Value.ValueKind == JsonValueKind.Number)
                    {
                        flashLoops = jsonElement.Value.GetUInt16();
                    }
                }
            }
        }
        catch (Exception)
        {
            // A failed request returns Empty at once and does not touch the mismatch counter.
            return UseEmptyLicense();
        }

        if (response == null || flashLoops == null)
        {
            return UseEmptyLicense();
        }

        // Calculate the expected CRC
        if (InternalChallengeResponse(challenge, flashLoops.Value) != response.Value)
        {
            // A mismatch keeps returning the previous grant until the counter reaches zero.
            // Starting from 10, the tenth mismatch in a row returns Empty, and later mismatches
            // keep returning Empty until a reply matches.
            _successCounter--;
            return _successCounter <= 0 ? UseEmptyLicense() : _lastLicenseGrant;
        }

        _successCounter = MaxSuccess;

        var sympholightAutomationCredits = 0;
        var sympholightDmxCredits = 0;
        var sympholightFeatures = (LicensableFeatures)0L;

        // Credits bank layout: bytes 0–3 are the magic, 4–5 the automation credits and 6–7 the DMX
        // credits, read with BitConverter's byte order. A missing bank or a wrong magic leaves
        // both credit counts at 0.
        var creditsData = ReadEeprom(PicMemoryBank.Credits);
        if (creditsData != null)
        {
            var magic = BitConverter.ToUInt32(creditsData, 0);
            if (magic == CreditsMagic)
            {
                sympholightAutomationCredits = BitConverter.ToUInt16(creditsData, 4);
                sympholightDmxCredits = BitConverter.ToUInt16(creditsData, 6);
            }
        }

        var dongleData = ReadEeprom(PicMemoryBank.Dongle);
        if (dongleData != null)
        {
            var dongleDataRaw = BitConverter.ToUInt64(dongleData, 0);
            // A set top bit makes the whole feature word be ignored, leaving no features.
            if ((dongleDataRaw & 0x8000_0000_0000_0000) == 0)
            {
                sympholightFeatures = (LicensableFeatures)dongleDataRaw;
            }
        }

        // Returning the same object when nothing changed lets LicensingService's reference check
        // skip forwarding.
        if (_lastLicenseGrant.AllowsBasicFeatures && _lastLicenseGrant.ProvidedDmxCredits == sympholightDmxCredits && _lastLicenseGrant.ProvidedAutomationCredits == sympholightAutomationCredits && _lastLicenseGrant.LicensedFeatures == sympholightFeatures)
        {
            return _lastLicenseGrant;
        }

        // Basic features are on; content management and developer mode are off.
        _lastLicenseGrant = new LicenseGrant("SYMPL Core Hardware Protection", true, false, false, sympholightDmxCredits, sympholightAutomationCredits, sympholightFeatures);
        return _lastLicenseGrant;
    }

    public bool ShouldCheckRegularly(out int suggestedInterval)
    {
        // The check interval is 51 s, but regular checks run only when this file exists.
        suggestedInterval = 51000;
        return File.Exists("/etc/torverex/SymplCoreS");
    }

    public string GenerateLicenseOrderString(string orderDetails, string userData)
    {
        int? currentDmxCredits = null;
        int? orderedDmxCredits = null;
        ulong? currentFeatures = null;
        ulong? orderedFeatures = null;
        try
        {
            using var jsonDocument = JsonDocument.Parse(orderDetails);
            var element = jsonDocument.RootElement;
            // Unknown keys are ignored; any field that is missing or not a number stays null and
            // is rejected below.
            foreach (var jsonElement in jsonDocument.RootElement.EnumerateObject())
            {
                if (jsonElement.Name == "currentDmxCredits")
                {
                    element = jsonElement.Value;
                    if (element.ValueKind == JsonValueKind.Number)
                    {
                        element = jsonElement.Value;
                        currentDmxCredits = element.GetInt32();
                    }
                }
                if (jsonElement.Name == "orderedDmxCredits")
                {
                    element = jsonElement.Value;
                    if (element.ValueKind == JsonValueKind.Number)
                    {
                        element = jsonElement.Value;
                        orderedDmxCredits = element.GetInt32();
                    }
                }
                if (jsonElement.Name == "currentFeatures")
                {
                    element = jsonElement.Value;
                    if (element.ValueKind == JsonValueKind.Number)
                    {
                        element = jsonElement.Value;
                        currentFeatures = element.GetUInt64();
                    }
                }
                if (jsonElement.Name == "orderedFeatures")
                {
                    element = jsonElement.Value;
                    if (element.ValueKind == JsonValueKind.Number)
                    {
                        element = jsonElement.Value;
                        orderedFeatures = element.GetUInt64();
                    }
                }
            }
        }
        catch (Exception)
        {
            // Malformed JSON, or a number outside the Int32 or UInt64 range, ends up here.
            return Resources.OrderStringInvalid;
        }

        if (!currentDmxCredits.HasValue || !orderedDmxCredits.HasValue || !currentFeatures.HasValue || !orderedFeatures.HasValue)
        {
            return Resources.OrderStringInvalid;
        }

        // Credits are stored as 16-bit values, so the total must fit in a ushort; 60000 + 6000 =
        // 66000 exceeds 65535 and is rejected.
        if ((currentDmxCredits + orderedDmxCredits) > ushort.MaxValue)
        {
            return Resources.OrderStringInvalid;
        }

        // The order must describe the state last read from the device. Automation credits are
        // taken from the grant and ordered as 0.
        if (currentDmxCredits.Value != _lastLicenseGrant.ProvidedDmxCredits || currentFeatures.Value != (ulong)_lastLicenseGrant.LicensedFeatures)
        {
            return Resources.OrderInvalidCurrentState;
        }

        using var ms = new MemoryStream();
        using var writer = new Utf8JsonWriter(ms);

        writer.WriteStartObject();
        writer.WriteString("instance", _instanceInformationProvider.InstanceId.ToString());
        writer.WriteNumber("currentAutomationCredits", _lastLicenseGrant.ProvidedAutomationCredits);
        writer.WriteNumber("currentDmxCredits", currentDmxCredits.Value);
        writer.WriteNumber("currentFeatures", currentFeatures.Value);
        writer.WriteNumber("orderedAutomationCredits", 0);
        writer.WriteNumber("orderedDmxCredits", orderedDmxCredits.Value);
        writer.WriteNumber("orderedFeatures", orderedFeatures.Value);
        writer.WriteEndObject();
        writer.Flush();

        // The JSON bytes become a UTF-8 string, which is encrypted and then Base64-encoded.
        return Convert.ToBase64String(AesEncryption.Encrypt(Encoding.UTF8.GetString(ms.ToArray()), _key, _salt));
    }

    public bool UpgradeLicense(byte[] fileData, out string resultMessage)
    {
        try
        {
            Guid instance;
            ushort currentDmxCredits;
            ushort currentAutomationCredits;
            ulong currentFeatures;

            ushort additionalDmxCredits;
            ushort additionalAutomationCredits;
            ulong additionalFeatures;

            string receivedDetailsHash;

            try
            {
                // Any failure in decrypting, parsing, a missing property or an out-of-range number
                // is reported as a read error.
                var jsonData = AesEncryption.Decrypt(fileData, _key, _salt);
                using var jsonDocument = JsonDocument.Parse(jsonData);
                instance = Guid.Parse(jsonDocument.RootElement.GetProperty("instance").GetString() ?? Guid.Empty.ToString());
                currentDmxCredits = jsonDocument.RootElement.GetProperty("currentDmxCredits").GetUInt16();
                currentAutomationCredits = jsonDocument.RootElement.GetProperty("currentAutomationCredits").GetUInt16();
                currentFeatures = jsonDocument.RootElement.GetProperty("currentFeatures").GetUInt64();
                additionalDmxCredits = jsonDocument.RootElement.GetProperty("orderedDmxCredits").GetUInt16();
                additionalAutomationCredits = jsonDocument.RootElement.GetProperty("orderedAutomationCredits").GetUInt16();
                additionalFeatures = jsonDocument.RootElement.GetProperty("additionalFeatures").GetUInt64();
                receivedDetailsHash = jsonDocument.RootElement.GetProperty("receivedHash").GetString() ?? string.Empty;
            }
            catch (Exception)
            {
                resultMessage = Resources.LicenseUpgradeFileReadError;
                return false;
            }

            // Empty by reference means there has been no valid device read since the last failure,
            // so the upgrade is refused.
            if (instance != _instanceInformationProvider.InstanceId || ReferenceEquals(_lastLicenseGrant, LicenseGrant.Empty))
            {
                resultMessage = Resources.LicenseUpgradeWrongDeviceError;
                return false;
            }

            // An upgrade applies only on top of exactly the state it was issued for.
            if (currentDmxCredits != _lastLicenseGrant.ProvidedDmxCredits || currentAutomationCredits != _lastLicenseGrant.ProvidedAutomationCredits || currentFeatures != (ulong)_lastLicenseGrant.LicensedFeatures)
            {
                resultMessage = Resources.LicenseUpgradeWrongStateError;
                return false;
            }

            // The hash covers exactly this text, with CreditsUpgradeMagic printed in decimal; any
            // change in wording, field order or number format changes the hash.
            var receiveDetailsText = $"instance {instance} currentDmxCredits {currentDmxCredits} currentAutomationCredits {currentAutomationCredits} currentFeatures {currentFeatures} additionalDmxCredits {additionalDmxCredits} additionalAutomationCredits {additionalAutomationCredits} additionalFeatures {additionalFeatures} magic {CreditsUpgradeMagic}";

            byte[]? receivedDetailsHashRaw;
            // Reading the CryptoStream to its end feeds every byte to SHA-256 and finalizes it, so
            // Hash is set afterwards.
            using (var hashAlgorithm = new SHA256Managed())
            {
                using var messageStream = new MemoryStream(Encoding.UTF8.GetBytes(receiveDetailsText));
                using var hashStream = new CryptoStream(messageStream, hashAlgorithm, CryptoStreamMode.Read);
                while (hashStream.ReadByte() != -1) ;
                receivedDetailsHashRaw = hashAlgorithm.Hash;
            }

            var receivedDetailsHashBase64 = receivedDetailsHashRaw != null ? Convert.ToBase64String(receivedDetailsHashRaw) : string.Empty;
            // The hash is compared ordinally with the Base64 of the digest. The top feature bit is
            // refused, matching the rule used when reading.
            if (string.CompareOrdinal(receivedDetailsHash, receivedDetailsHashBase64) != 0 || ((additionalFeatures & 0x8000_0000_0000_0000) != 0))
            {
                resultMessage = Resources.LicenseUpgradeFileReadError;
                return false;
            }

            // Credits are added to the values last read. If no extra features are ordered, null
            // leaves the feature bank untouched; otherwise the extra features are OR-ed into the
            // current ones.
            var sympholightAutomationCredits = _lastLicenseGrant.ProvidedAutomationCredits + (int)additionalAutomationCredits;
            var sympholightDmxCredits = _lastLicenseGrant.ProvidedDmxCredits + (int)additionalDmxCredits;
            var sympholightFeatures = additionalFeatures != 0 ? (currentFeatures | additionalFeatures) : (ulong?)null;

            if (SetCreditsAndFeatures(sympholightAutomationCredits, sympholightDmxCredits, sympholightFeatures))
            {
                resultMessage = Resources.LicenseUpgradeSuccessful;
                return true;
            }

            resultMessage = Resources.LicenseUpgradeWriteError;
            return false;
        }
        catch (Exception ex)
        {
            // Unexpected failures are reported with the exception message wrapped in a resource
            // text.
            resultMessage = string.Format(Resources.LicenseUpgradeCustomError, ex.Message);
            return false;
        }
    }

    private const uint CreditsMagic = 0x7256_2306;
    private const uint CreditsUpgradeMagic = 0x9384_5601;
    private const int MaxSuccess = 10;

    /// <summary>
    /// Clearing _lastLicenseGrant means the next valid read builds a fresh grant, and upgrades are
    /// blocked until then.
    /// </summary>
    private Torverex.Fundamentals.Licensing.LicenseGrant UseEmptyLicense()
    {
        _lastLicenseGrant = LicenseGrant.Empty;
        return LicenseGrant.Empty;
    }

    /// <summary>
    /// Writes the same layout that GetCurrentLicenseGrant reads, truncating the credits to ushort.
    /// The feature bank is written only after the credits write succeeds, following a 50 ms pause.
    /// A false result can still mean the credits bank has already changed.
    /// </summary>
    private bool SetCreditsAndFeatures(int sympholightAutomationCredits, int sympholightDmxCredits, ulong? sympholightFeatures)
    {
        var value = new byte[8];
        Buffer.BlockCopy(BitConverter.GetBytes(CreditsMagic), 0, value, 0, 4);
        Buffer.BlockCopy(BitConverter.GetBytes((ushort)sympholightAutomationCredits), 0, value, 4, 2);
        Buffer.BlockCopy(BitConverter.GetBytes((ushort)sympholightDmxCredits), 0, value, 6, 2);

        var result = WriteEeprom(PicMemoryBank.Credits, value);
        if (result && sympholightFeatures.HasValue)
        {
            System.Threading.Thread.Sleep(50);
            result = WriteEeprom(PicMemoryBank.Dongle, BitConverter.GetBytes(sympholightFeatures.Value));
        }

        return result;
    }

    private byte[]? ReadEeprom(PicMemoryBank bank)
    {
        // The service returns "result" as a hex string of two characters per byte, up to 8 bytes.
        // A shorter string leaves the rest zero, so "0A0B" gives 0A 0B 00 00 00 00 00 00. Invalid
        // hex throws and yields null.
        var value = new byte[8];
        try
        {
            var result = _httpClient.GetAsync($"http://127.0.0.1:28936/eeprom/read?bank={(byte)bank}").Result;
            if (result.IsSuccessStatusCode)
            {
                using var jsonDocument = JsonDocument.Parse(result.Content.ReadAsStringAsync().Result);
                foreach (var jsonElement in jsonDocument.RootElement.EnumerateObject())
                {
                    if (jsonElement.Name == "result" && jsonElement.Value.ValueKind == JsonValueKind.String)
                    {
                        var raw = jsonElement.Value.GetString()!;

                        for (var i = 0; i < value.Length; i++)
                        {
                            if (raw.Length < ((i + 1) * 2))
                            {
                                break;
                            }

                            value[i] = (byte)Convert.ToInt32(raw.Substring(i * 2, 2), 16);
                        }

                        return value;
                    }
                }
            }
        }
        catch (Exception)
        {
            return null;
        }

        // A non-success status, or a reply without a string "result", yields null.
        return null;
    }

    private bool WriteEeprom(PicMemoryBank bank, byte[] data)
    {
        // Empty data counts as success, and no request is sent.
        if (data == null || data.Length == 0)
        {
            return true;
        }

        // Up to 8 bytes are encoded as uppercase two-digit hex, so { 0x0A, 0xFF } becomes "0AFF".
        var dataString = string.Empty;
        for (var i = 0; i < Math.Min(data.Length, 8); i++)
        {
            dataString += $"{data[i]:X2}";
        }

        try
        {
            var result = _httpClient.GetAsync($"http://127.0.0.1:28936/eeprom/write?bank={(byte)bank}&value={dataString}").Result;
            return result.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Each round shifts the register 32 times and sets bit i of the response when the register's
    /// low bit is 1 at step i. The response restarts every round while the register carries over,
    /// so only the last round's bits are returned. With zero loops the result is 0.
    /// </summary>
    private static uint InternalChallengeResponse(uint challenge, ushort loops)
    {
        var shiftRegister = challenge;
        uint response = 0;
        while (loops-- > 0)
        {
            response = 0;
            for (var i = 0; i < 32; i++)
            {
                if ((shiftRegister & 1) != 0)
                {
                    shiftRegister = ((shiftRegister ^ 0xD54E_FEF4) >> 1) | 0x8000_0000;
                    response += 1u << i;
                }
                else
                {
                    shiftRegister >>= 1;
                }
            }
        }

        return response;
    }
}
