using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Torverex.DistributedData;
using Torverex.Fundamentals.Information;
using Xunit;

namespace Torverex.Tests.Host
{
    /// <summary>
    /// History against a real InfluxDB 1.x on 127.0.0.1:8086 (Debian influxdb, started by .ci/run).
    /// </summary>
    public class HistoricalDataTests
    {
        [Fact]
        public async Task DataPointsAreWrittenAndQueriedThroughTheHistoricalDataAccessor()
        {
            var settings = new Dictionary<string, string>
            {
                ["HistoricalData:IsEnabled"] = "true",
                ["HistoricalData:RemoteUrl"] = "http://127.0.0.1:8086"
            };
            using var services = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
            var accessor = services.GetRequiredService<IHistoricalDataAccessor>();
            var database = "sl_" + services.GetRequiredService<IInstanceInformationProvider>().InstanceId.ToString("N").Substring(0, 8);

            // the accessor pings the server and creates the database of the instance in the background
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                using var databases = await accessor.QueryDataAsync("SHOW DATABASES", "{}");
                if (databases is { IsSuccessStatusCode: true } && (await databases.Content.ReadAsStringAsync()).Contains(database))
                {
                    break;
                }
                Assert.True(DateTime.UtcNow < deadline, "no InfluxDB database " + database + " on 127.0.0.1:8086");
                await Task.Delay(250);
            }

            accessor.WriteCustomDataPoint(new Dictionary<string, string> { ["object"] = "probe", ["property"] = "temperature" }, 21.5);
            accessor.WriteCustomDataPoint("object=other", 3);

            deadline = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                using var response = await accessor.StartQuery().DeviceFilter("probe").PerformAsync();
                Assert.NotNull(response);
                var content = await response.Content.ReadAsStringAsync();
                if (content.Contains("\"values\""))
                {
                    using var json = JsonDocument.Parse(content);
                    var series = json.RootElement.GetProperty("results")[0].GetProperty("series");
                    var values = series[0].GetProperty("values");
                    var columns = series[0].GetProperty("columns").EnumerateArray().Select(c => c.GetString()).ToList();
                    var row = Assert.Single(values.EnumerateArray());
                    Assert.Equal(21.5, row[columns.IndexOf("value")].GetDouble());
                    Assert.Equal("temperature", row[columns.IndexOf("property")].GetString());
                    break;
                }
                Assert.True(DateTime.UtcNow < deadline, "the data point was not found: " + content);
                await Task.Delay(250);
            }
        }

        [Fact]
        public async Task AQueryKeepsItsRelativeTimeStartAndItsTimeFilter()
        {
            var settings = new Dictionary<string, string>
            {
                ["HistoricalData:IsEnabled"] = "true",
                ["HistoricalData:RemoteUrl"] = "http://127.0.0.1:8086"
            };
            using var services = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
            var accessor = services.GetRequiredService<IHistoricalDataAccessor>();
            var device = "probe" + Guid.NewGuid().ToString("N");

            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                accessor.WriteCustomDataPoint(new Dictionary<string, string> { ["object"] = device, ["property"] = "level" }, 7);
                using var response = await accessor.StartQuery().DeviceFilter(device).PerformAsync();
                if (response is { IsSuccessStatusCode: true } && (await response.Content.ReadAsStringAsync()).Contains("\"values\""))
                {
                    break;
                }
                Assert.True(DateTime.UtcNow < deadline, "the data point was not written");
                await Task.Delay(250);
            }

            // "now() - 1h" as the documentation of TimeStartFilter advises
            using var recent = await accessor.StartQuery().DeviceFilter(device).TimeStartFilter("now() - 1h").PerformAsync();
            Assert.Contains("\"values\"", await recent.Content.ReadAsStringAsync());

            using var future = await accessor.StartQuery().DeviceFilter(device).NewerThan(DateTime.UtcNow.AddHours(1)).PerformAsync();
            Assert.True(future.IsSuccessStatusCode);
            Assert.DoesNotContain("\"values\"", await future.Content.ReadAsStringAsync());
        }
    }
}
