/*
 * Forwards collected device data to a cloud REST service that uses bearer tokens. The constructor
 * parses a JSON configuration and starts a background thread. That thread fetches an OpenID
 * Connect discovery document, reads its token endpoint and then requests an access token. The
 * state, token and date fields are shared between that thread and callers. PushData checks the
 * token's age on each call and starts renewal threads when needed. It then sends any configuration
 * item as a PATCH and all sensor and tag readings as one ingest POST. A 401 on either request also
 * triggers token renewal, and GetConnectionStatus maps the current state to a status message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using Newtonsoft.Json.Linq;
using System.Web;


namespace Torverex.Devices.DataCollection
{
    internal sealed class LightelligenceShowCaseDataTarget
        : DataTarget
    {

        #region Private enumeration


        /// <summary>
        /// Drives both PushData's renewal decisions and GetConnectionStatus; PushData acts only on
        /// Error and Ready, so Misconfigured and the awaiting states are never retried from there.
        /// </summary>
        private enum ConnectionState
        {

            Misconfigured,
            AwaitingOidc,
            AwaitingAccessToken,
            Ready,
            Error,
            AccessTokenRenewalPending

        }


        #endregion


        #region Private fields


        private readonly string _host;
        private readonly string _oidcConfig;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _tenantId;
        private readonly string _deviceId;
        private readonly string _bucket;
        private readonly string _username;
        private readonly string _password;

        /// <summary>
        /// Filled by discovery; while it is null or empty, RequestLightelligenceAccess runs
        /// discovery first.
        /// </summary>
        private string              _accessTokenUrl;
        private string              _accessToken;
        private ConnectionState     _connectionState;
        /// <summary>
        /// Both dates stay at MaxValue until a token response carries a lifetime, so PushData never
        /// renews or expires a token that came without one.
        /// </summary>
        private DateTime            _tokenRenewalDesiredDate    = DateTime.MaxValue;
        private DateTime            _tokenExpirationDate        = DateTime.MaxValue;


        #endregion


        #region Public constructor


        public LightelligenceShowCaseDataTarget(string configuration)
            : base(configuration)
        {
            // Set first so that any exception below leaves the target reported as misconfigured
            // and no discovery thread is started.
            _connectionState = ConnectionState.Misconfigured;

            try
            {
                var configObject    = JObject.Parse(configuration);
                _host          = configObject["host"].Value<string>();
                _oidcConfig    = configObject["oidcConfig"].Value<string>();
                _clientId      = configObject["clientId"].Value<string>();
                _clientSecret  = configObject["clientSecret"].Value<string>();
                _tenantId      = configObject["tenantId"].Value<string>();
                _deviceId      = configObject["deviceId"].Value<string>();
                _bucket        = configObject["bucket"].Value<string>();
                // Username and password are optional: the null-conditional read yields null when
                // the key is absent, and a null value later selects the client_credentials grant.
                _username      = configObject["username"]?.Value<string>();
                _password      = configObject["password"]?.Value<string>();

                _connectionState = ConnectionState.AwaitingOidc;
                // Discovery runs on a background thread so construction does not wait on the
                // network; the token request follows on that same thread.
                new Thread(DoOpenIdConnectDiscovery) { Name = "Lightelligence OpenID Connect Discovery", IsBackground = true }.Start();
            }
            catch (Exception)
            {
                // This will cause the status to be updated as misconfigured, no point keeping exception info
            }
        }


        #endregion


        #region Public function overloads


        public override bool PushData(IReadOnlyCollection<CollectedData> data)
        {
            // Compared against dates that RequestLightelligenceAccess also computes from
            // DateTime.Now, so both sides use local time.
            var  now = DateTime.Now;

            // Only Error and an aging Ready token trigger renewal here; every other state falls
            // through, and the upload is attempted with whatever token is present.
            if (_connectionState == ConnectionState.Error ||
                (_connectionState == ConnectionState.Ready && now > _tokenRenewalDesiredDate))
            {
                // Refresh token - immediately if in error state, in background if approaching actual expiration date
                var wasError = _connectionState == ConnectionState.Error;
                _connectionState = ConnectionState.AccessTokenRenewalPending;
                var access = new Thread(RequestLightelligenceAccess)
                {
                    Name = "Lightelligence Access",
                    IsBackground = true
                };

                // Example: a lifetime of 3600 s received at 10:00 gives renewal at 10:30 and
                // expiry at 11:00. A push at 10:40 renews in the background and still uploads with
                // the old token. A push at 11:05, or any push in Error, skips this batch and
                // returns false.
                if (wasError || now > _tokenExpirationDate)
                {
                    _connectionState = ConnectionState.AwaitingAccessToken;
                    access.Start();
                    return false;
                }

                // The AccessTokenRenewalPending state set above stops the next push from starting
                // another renewal thread while this one runs.
                access.Start();
            }

            string          deviceConfig    = null;
            var             dataUpload      = new JArray();
            // Only configuration, sensor and tag items are used and any other data type is
            // ignored; if several configuration items arrive, the last one wins.
            foreach (var d in data)
            {
                switch (d.DataType)
                {

                    case CollectedDataType.Configuration:
                        deviceConfig = d.ToJsonString();
                        break;

                    case CollectedDataType.SensorData:
                        var sensor = (CollectedSensorData)d;
                        // The time is written in UTC with millisecond precision, and the property
                        // joins the source device's string form and the sensor index with a dot.
                        dataUpload.Add(new JObject
                        {
                            ["bucket"]   = _bucket,
                            ["label"]    = sensor.SensorType.ToString(),
                            ["tenantId"] = _tenantId,
                            ["sourceId"] = sensor.SourceDevice.ToString(),
                            ["time"]     = sensor.Timestamp.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffZ", DateTimeFormatInfo.InvariantInfo),
                            ["property"] = $"{sensor.SourceDevice}.{sensor.SensorIndex}",
                            ["value"]    = sensor.Value,
                            ["reportTo"] = "timeseries"
                        });
                        break;

                    case CollectedDataType.TrackingTagDetection:
                        var tag = (CollectedTagData)d;
                        dataUpload.Add(new JObject
                        {
                            ["bucket"]   = _bucket,
                            ["label"]    = tag.TagType,
                            ["tenantId"] = _tenantId,
                            ["sourceId"] = tag.DetectorDevice.ToString(),
                            ["time"]     = tag.Timestamp.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffZ", DateTimeFormatInfo.InvariantInfo),
                            ["property"] = tag.TagAddress.Replace(':', '-'), // MAC address without ':'
                            ["value"]    = tag.DistanceIndicator,
                            ["reportTo"] = "timeseries"
                        });
                        break;

                }
            }

            // The configuration is sent before the readings; if its PATCH fails, the readings are
            // not sent and the call returns false.
            if (deviceConfig != null)
            {
                try
                {
                    MakeAuthorizedRequest($"https://{_host}/v1/devices/{_deviceId}/custom", "PATCH", deviceConfig);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // All readings go in one POST; any exception, including a 401 that has already started
            // renewal, makes PushData return false.
            if (dataUpload.Count > 0)
            {
                var content     = dataUpload.ToString(Newtonsoft.Json.Formatting.None).Trim('{', '}');
                try
                {
                    MakeAuthorizedRequest($"https://{_host}/v1/data-ingest", "POST", content);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // Also reached when the batch contained nothing to send.
            return true;
        }


        public override string GetConnectionStatus()
        {
            switch (_connectionState)
            {
            case ConnectionState.AwaitingOidc:
                return "Connecting to SYROVIO Lightelligence";
            case ConnectionState.AwaitingAccessToken:
                return "Logging in to SYROVIO Lightelligence";
            // Renewal pending still counts as connected because the previous token stays in use
            // until it is replaced.
            case ConnectionState.AccessTokenRenewalPending:
            case ConnectionState.Ready:
                return "Connected to SYROVIO Lightelligence";
            case ConnectionState.Error:
                return "Unable to authorize at SYROVIO Lightelligence";
            // Covers Misconfigured, the state after a failed configuration parse or a discovery
            // document without a token endpoint.
            default:
                return "Invalid ticket for SYROVIO Lightelligence, please renew";
            }
        }

        #endregion


        #region Private functions


        private void DoOpenIdConnectDiscovery()
        {
            try
            {
                // The discovery path from the configuration is appended directly after the host
                // name.
                var doc = JObject.Parse(MakeWebRequest($"https://{_host}{_oidcConfig}", "GET"));
                _accessTokenUrl = doc["token_endpoint"]?.Value<string>();

                // A document without a token endpoint is treated as a configuration problem; the
                // state becomes Misconfigured and nothing retries it.
                if (string.IsNullOrEmpty(_accessTokenUrl))
                {
                    _connectionState = ConnectionState.Misconfigured;
                    return;
                }

                _connectionState = ConnectionState.AwaitingAccessToken;
                // The token request runs on the same thread, straight after discovery succeeds.
                RequestLightelligenceAccess();
            }
            catch (Exception)
            {
                // Network or parse failures set Error, so the next PushData call retries through
                // RequestLightelligenceAccess and therefore through discovery.
                _connectionState = ConnectionState.Error;
            }
        }


        private void RequestLightelligenceAccess()
        {
            // Lets renewal threads recover when discovery never produced an endpoint; discovery
            // calls back into this method once it succeeds.
            if (string.IsNullOrEmpty(_accessTokenUrl))
            {
                DoOpenIdConnectDiscovery();
                return;
            }

            // The token response may be formatted either as a JSON document or as a URI query string,
            // and the lifetime may be given as "expires" or "expires_in" in both.

            var payload = $"client_id={HttpUtility.UrlEncode(_clientId)}" +
                          $"&client_secret={HttpUtility.UrlEncode(_clientSecret)}";

            // The password grant is used only when both username and password are non-empty;
            // otherwise the client credentials grant is sent.
            if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
            {
                payload += $"&grant_type=client_credentials";
            }
            else
            {
                payload += $"&grant_type=password" +
                           $"&username={HttpUtility.UrlEncode(_username)}" +
                           $"&password={HttpUtility.UrlEncode(_password)}";
            }

            try
            {
                var response = MakeWebRequest(_accessTokenUrl, "POST", payload);

                if (response.StartsWith("{", StringComparison.Ordinal)) // A JSON document - expired could come as "expires" or "expires_in"
                {
                    var doc         = JObject.Parse(response);
                    // When both keys are present, "expires" takes precedence.
                    var expires     = doc["expires"] ?? doc["expires_in"];
                    _accessToken    = doc["access_token"]?.Value<string>();
                    if (expires != null)
                    {
                        var seconds = expires.Value<Int32>();
                        _tokenExpirationDate    = DateTime.Now.AddSeconds(seconds);
                        // Renewal is scheduled at half the lifetime: 3600 s gives renewal after
                        // 1800 s and expiry after 3600 s, and an odd 3599 gives 1799.
                        _tokenRenewalDesiredDate = DateTime.Now.AddSeconds(seconds >> 1);
                    }
                }
                else if (response.Contains("&")) // URI query string - expires_in and expires used to be synonymous
                {
                    // Each pair is split at its first '=': pairs without one are skipped, unknown
                    // keys are ignored, and values are used without URL-decoding.
                    foreach (var queryPart in response.Split('&'))
                    {
                        var eqPos = queryPart.IndexOf('=');
                        if (eqPos == -1)
                        {
                            continue;
                        }

                        var k = queryPart.Substring(0, eqPos);
                        var v = queryPart.Substring(eqPos + 1);
                        switch (k)
                        {
                        case "access_token":
                            _accessToken    = v;
                            continue;

                        case "expires":
                        case "expires_in":
                            if (Int32.TryParse(v, out var seconds))
                            {
                                _tokenExpirationDate    = DateTime.Now.AddSeconds(seconds);
                                _tokenRenewalDesiredDate = DateTime.Now.AddSeconds(seconds >> 1);
                            }

                            continue;
                        }
                    }
                }

                // Without a token the state is left unchanged, e.g. still AwaitingAccessToken or
                // AccessTokenRenewalPending; a token from an earlier response is kept if the new
                // one lacks it.
                if (!string.IsNullOrEmpty(_accessToken))
                {
                    _connectionState = ConnectionState.Ready;
                }
            }
            catch (Exception)
            {
                // Any request or parse failure sets Error, so the next PushData call starts a
                // fresh attempt.
                _connectionState = ConnectionState.Error;
            }
        }


        /// <summary>
        /// Returns the response body as text; error statuses and timeouts come out of GetResponse
        /// as WebException, and the callers turn them into state changes.
        /// </summary>
        private static string MakeWebRequest(string uri, string method = "POST", string payload = null)
        {
            // For GET the payload becomes the query string instead of a request body.
            if (method ==  "GET" && !string.IsNullOrWhiteSpace(payload))
            {
                uri += "?" + payload;
            }

            var request = WebRequest.Create(uri) as HttpWebRequest;
            if (request == null)
            {
                throw new WebException("Could not create WebRequest.");
            }

            request.Method          = method;
            request.ContentType     = "application/x-www-form-urlencoded;";
            request.Expect          = null;
            // Discovery and token calls get 5 s, a third of the timeout used for data uploads.
            request.Timeout         = 5000;
            if (!string.IsNullOrWhiteSpace(payload))
            {
                var bytes           = Encoding.UTF8.GetBytes(payload);
                request.ContentLength = bytes.Length;
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }
            }
            else
            {
                request.ContentLength   = 0;
            }

            var response = request.GetResponse() as HttpWebResponse;
            if (response == null)
            {
                throw new WebException("Could not get response from request.");
            }

            using (var responseStream = response.GetResponseStream())
            {
                if (responseStream == null)
                {
                    throw new WebException("Could not get stream from response.");
                }

                using (var reader = new StreamReader(responseStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }


        /// <summary>
        /// Sends the payload as JSON with the current bearer token and discards the response body;
        /// success means only that no exception was thrown.
        /// </summary>
        private void MakeAuthorizedRequest(string uri, string method, string payload = null)
        {
            if (method ==  "GET" && !string.IsNullOrWhiteSpace(payload))
            {
                uri += "?" + payload;
            }

            var request = WebRequest.Create(uri) as HttpWebRequest;
            if (request == null)
            {
                throw new WebException("Could not create WebRequest.");
            }

            request.Method          = method;
            request.Expect          = null;
            request.Timeout         = 15000;
            // Before any token has been obtained, the Authorization header is simply omitted.
            if (!string.IsNullOrEmpty(_accessToken))
            {
                request.Headers.Add("Authorization", $"Bearer {_accessToken}");
            }

            if (!string.IsNullOrWhiteSpace(payload))
            {
                request.ContentType     = "application/json";
                var bytes               = Encoding.UTF8.GetBytes(payload);
                request.ContentLength   = bytes.Length;
                using (var requestStream =request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }
            }
            else
            {
                request.ContentLength   = 0;
            }

            try
            {
                using (var result = request.GetResponse())
                {
                    if (!(result is HttpWebResponse))
                    {
                        throw new InvalidOperationException("Could not get response from request.");
                    }
                }
            }
            catch (WebException ex)
            {
                using (var response = ex.Response as HttpWebResponse)
                {
                    // Only a 401 triggers a renewal; other statuses and network errors just
                    // propagate.
                    if (response?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // The only thing we can do at the time being is pick up a new token
                        _connectionState = ConnectionState.AwaitingAccessToken;
                        new Thread(RequestLightelligenceAccess) { Name = "Lightelligence Access", IsBackground = true }.Start();
                    }
                }

                // Rethrown so that PushData sees the failure and returns false.
                throw;
            }
        }


        #endregion

    }

}
