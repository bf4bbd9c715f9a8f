using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals;
using Torverex.Fundamentals.DependencyInjection;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace HistoricalDataAccess
{
    [SingletonService(typeof(IHistoricalDataAccessor))]
    internal sealed class HistoricalDataAccessor : HistoricalDataAccessorBase
    {
        #region Static Fields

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

        private readonly IDisposable historicalDataOptionsSubscription;
        private readonly IDisposable dataHubClientOptionsSubscription;
        private DataHubClientOptions dataHubClientOptions;
        private HistoricalDataOptions historicalDataOptions;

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

        private void ConfigureClient(int attempt = default)
        {
            var historical = this.historicalDataOptions;
            var dataHub = this.dataHubClientOptions;

            if (dataHub.IsEnabled && dataHub.Server != null)
            {
                var serverUri = new Uri(dataHub.Server, UriKind.Absolute);
                var scheme = serverUri.Scheme.Replace("http", "ws", StringComparison.OrdinalIgnoreCase);

                base.SetupClient(true, $"{scheme}://{serverUri.Authority}/historicalDataHub", true, dataHub.UserName, dataHub.Password is null ? null : AesEncryption.Decrypt(Convert.FromBase64String(dataHub.Password), EncryptionKey, EncryptionIV), TimeSpan.FromDays(1d), TimeSpan.FromDays(30d), attempt, () => new HttpClient(new HttpClientHandler(), true));
            }
            else if (historical.IsEnabled)
            {
                base.SetupClient(true, historical.RemoteUrl, false, historical.UserName, historical.Password is null ? null : AesEncryption.Decrypt(Convert.FromBase64String(historical.Password), EncryptionKey, EncryptionIV), historical.DataDownsampleAge ?? TimeSpan.FromDays(1d), historical.DataRetentionAge ?? TimeSpan.FromDays(30d), attempt, () => new HttpClient(new HttpClientHandler(), true));
            }
            else
            {
                base.SetupClient(false, default, false, default, default, TimeSpan.FromDays(1d), TimeSpan.FromDays(30d), attempt);
            }
        }

        #endregion
    }
}
