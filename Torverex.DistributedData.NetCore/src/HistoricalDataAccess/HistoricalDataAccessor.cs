/*
 * Keeps one historical-data client in step with two monitored option sets and rebuilds the base
 * client whenever either set really changes. The constructor stores both current values,
 * subscribes to changes and then configures once. OnDispose releases both subscriptions before
 * base disposal. ConfigureClient prefers the data hub settings, falls back to the historical
 * settings, and otherwise turns the client off, always passing ages as whole-hour strings.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace HistoricalDataAccess
{
    [SingletonService(typeof(IHistoricalDataAccessor))]
    internal sealed class HistoricalDataAccessor : HistoricalDataAccessorBase
    {
        #region Static Fields

        /// <summary>
        /// Both stored passwords are decrypted with this key and the IV below, so changing either
        /// one stops existing stored passwords from decrypting to the same text.
        /// </summary>
        private static readonly byte[] EncryptionKey = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        };

        private static readonly byte[] EncryptionIV = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
        };

        #endregion

        #region Instance Fields

        /// <summary>
        /// Handles returned by OnChange, kept so OnDispose can stop further callbacks.
        /// </summary>
        private readonly IDisposable historicalDataOptionsSubscription;
        private readonly IDisposable dataHubClientOptionsSubscription;
        /// <summary>
        /// Last applied snapshots: ConfigureClient reads them and the change handlers compare
        /// against them.
        /// </summary>
        private DataHubClientOptions dataHubClientOptions;
        private HistoricalDataOptions historicalDataOptions;

        #endregion

        #region Constructors

        /// <summary>
        /// The factory's HttpClient is built with disposeHandler true, so disposing the client also
        /// disposes its handler.
        /// </summary>
        public HistoricalDataAccessor(IInstanceInformationProvider instanceInformationProvider, IOptionsMonitor<HistoricalDataOptions> historicalDataOptions, IOptionsMonitor<DataHubClientOptions> dataHubClientOptions)
            : base(instanceInformationProvider.InstanceId, () => new HttpClient(new HttpClientHandler(), true), true)
        {
            this.historicalDataOptions = historicalDataOptions.CurrentValue;
            this.dataHubClientOptions = dataHubClientOptions.CurrentValue;
            // Both fields are assigned before subscribing, so ConfigureClient below sees two set
            // snapshots.
            this.historicalDataOptionsSubscription = historicalDataOptions.OnChange(this.OnHistoricalDataOptionsChanged);
            this.dataHubClientOptionsSubscription = dataHubClientOptions.OnChange(this.OnDataHubClientOptionsChanged);

            this.ConfigureClient();
        }

        #endregion

        #region Instance Methods

        protected override void OnDispose()
        {
            this.historicalDataOptionsSubscription.Dispose();
            this.dataHubClientOptionsSubscription.Dispose();

            base.OnDispose();
        }

        private void OnHistoricalDataOptionsChanged(HistoricalDataOptions options)
        {
            // A reload that yields an equal value is ignored, so the client is not rebuilt
            // needlessly.
            if (!options.Equals(this.historicalDataOptions))
            {
                this.historicalDataOptions = options;

                this.ConfigureClient();
            }
        }

        private void OnDataHubClientOptionsChanged(DataHubClientOptions options)
        {
            if (!options.Equals(this.dataHubClientOptions))
            {
                this.dataHubClientOptions = options;

                this.ConfigureClient();
            }
        }

        /// <summary>
        /// The attempt count, 0 by default, goes to SetupClient unchanged; this method does no
        /// retrying itself.
        /// </summary>
        private void ConfigureClient(int attempt = default)
        {
            // Each field is read once, so the branch test and the SetupClient arguments come from
            // the same snapshot.
            var historical = this.historicalDataOptions;
            var dataHub = this.dataHubClientOptions;

            if (dataHub.IsEnabled && dataHub.Server != null)
            {
                // A relative string throws UriFormatException here; only scheme and authority go
                // on, dropping path, query and fragment.
                var serverUri = new Uri(dataHub.Server, UriKind.Absolute);

                // The data hub branch uses fixed ages of "24h" and "720h" and ignores the
                // historical ages. A non-null password is Base64-decoded, which throws
                // FormatException on bad input, and then decrypted.
                base.SetupClient(true, $"{serverUri.Scheme}://{serverUri.Authority}", true, dataHub.UserName, dataHub.Password is null ? null : AesEncryption.Decrypt(Convert.FromBase64String(dataHub.Password), EncryptionKey, EncryptionIV), ToInfluxDuration(TimeSpan.FromDays(1d)), ToInfluxDuration(TimeSpan.FromDays(30d)), attempt);
            }
            else if (historical.IsEnabled)
            {
                // The configured ages are rounded up to whole hours, so 90 minutes becomes 1.5 h
                // and then "2h". A missing age falls back to 1 day or 30 days.
                base.SetupClient(true, historical.RemoteUrl, false, historical.UserName, historical.Password is null ? null : AesEncryption.Decrypt(Convert.FromBase64String(historical.Password), EncryptionKey, EncryptionIV), ToInfluxDuration(historical.DataDownsampleAge ?? TimeSpan.FromDays(1d)), ToInfluxDuration(historical.DataRetentionAge ?? TimeSpan.FromDays(30d)), attempt);
            }
            else
            {
                // Disabled: there is no URL or credentials, but the default ages are still
                // supplied.
                base.SetupClient(false, default, false, default, default, ToInfluxDuration(TimeSpan.FromDays(1d)), ToInfluxDuration(TimeSpan.FromDays(30d)), attempt);
            }
        }

        /// <summary>
        /// Writes a duration the way InfluxQL reads it, in whole hours (for example "24h").
        /// </summary>
        private static string ToInfluxDuration(TimeSpan timeSpan) => $"{(long)Math.Ceiling(timeSpan.TotalHours)}h";

        #endregion
    }
}
