using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using SympholightWebApi;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.UserAccess;
using Xunit;

namespace Torverex.Tests.WebApi
{
  [Collection("IoC")]
  public class WebApiHostTests
  {

    /// <summary>
    /// The user storage that the core registers in the running program (the tus endpoint reads
    /// its folder at start), here on a temporary folder.
    /// </summary>
    public class TemporaryUserStorage : DispatchProxy
    {
      public static readonly string Root = Path.Combine(Path.GetTempPath(), "webapi-tests-" + System.Guid.NewGuid().ToString("N"));

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        return targetMethod.Name == nameof(IUserStorage.GetPath) ? Root : null;
      }
    }

    [Fact]
    public async Task UnlicensedRestApiRefusesApiRoutesAndServesTheOpenApiDocument()
    {
      IoC.BootstrapApplication();
      Assert.IsType<WebApiLibrary>(IoC.Get<string, IWebHostBuilderIntegration>("RestApi"));
      var scope = IoC.MainLifetimeScope.BeginLifetimeScope(b => b.RegisterInstance(DispatchProxy.Create<IUserStorage, TemporaryUserStorage>()).As<IUserStorage>());
      IWebHostBuilderIntegration restApi = new WebApiLibrary(scope);
      int port = LoopbackPort.Free();
      try
      {
        restApi.Start(new[] { "--urls", $"http://127.0.0.1:{port}" });
        Assert.True(restApi.IsRunning);

        using var client = new HttpClient { BaseAddress = new System.Uri($"http://127.0.0.1:{port}") };

        // Without a licence the gate answers every licensed controller, login included.
        var login = await client.PostAsync("/api/auth/login", new StringContent("{\"Username\":\"admin\",\"Password\":\"x\"}", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.Forbidden, login.StatusCode);
        Assert.Contains("\"Message\"", await login.Content.ReadAsStringAsync());
        var sequences = await client.GetAsync("/api/sequences");
        Assert.Equal(HttpStatusCode.Forbidden, sequences.StatusCode);

        // Outside "api/" the gate does not apply; a request without a token is refused.
        var staticFile = await client.GetAsync("/StaticFileAccess/index.html");
        Assert.Equal(HttpStatusCode.Unauthorized, staticFile.StatusCode);

        var document = await client.GetAsync("/swagger/OpenAPI/swagger.json");
        Assert.Equal(HttpStatusCode.OK, document.StatusCode);
        string json = await document.Content.ReadAsStringAsync();
        Assert.Contains("/api/Auth/login", json);
        Assert.Contains("Bearer", json);
      }
      finally
      {
        restApi.Stop();
        scope.Dispose();
        IoC.Dispose();
        if (Directory.Exists(TemporaryUserStorage.Root))
        {
          Directory.Delete(TemporaryUserStorage.Root, true);
        }
      }
      Assert.False(restApi.IsRunning);
    }
  }
}
