using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using SympholightCore.AppConfiguration;
using SympholightWebApi;
using SympholightWebApi.Controllers;
using SympholightWebApi.Entities;
using SympholightWebApi.ResponseCodes;
using Torverex.Base;
using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.Contracts.UserAccess;
using Xunit;

namespace Torverex.Tests.WebApi
{
  /// <summary>
  /// The login (behind the licence gate, so called on the controller as the host builds it) issues
  /// a token that the running REST API accepts on the routes outside the gate: the user storage.
  /// </summary>
  [Collection("IoC")]
  public class LoginAndUserStorageTests
  {
    private const string SigningKey = "a signing key of the services, at least 32 bytes long";

    public class Storage : DispatchProxy
    {
      public static readonly string Root = Path.Combine(Path.GetTempPath(), "webapi-login-" + Guid.NewGuid().ToString("N"));

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        return targetMethod.Name == nameof(IUserStorage.GetPath) ? Root : null;
      }
    }

    [Fact]
    public async Task LoginTokenOpensTheUserStorageAndWrongPasswordOrNoTokenAreRefused()
    {
      Directory.CreateDirectory(Path.Combine(Storage.Root, "shows"));
      var configuration = new SympholightConfiguration { UserStorageDirectory = Storage.Root, Username = "admin" };
      var authorization = new UserAuthorization(configuration);
      configuration.Password = authorization.CalculatePasswordHash("secret");
      var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["WebServer:JwtSigningKey"] = SigningKey }).Build();
      var login = new AuthController(authorization, settings);

      Assert.IsType<ApiUnauthorized>(login.Login(new Login { Username = "admin", Password = "wrong" }));
      Assert.IsType<ApiBadRequest>(login.Login(null));
      var token = (LoginTokenResponse)Assert.IsType<OkObjectResult>(login.Login(new Login { Username = "admin", Password = "secret" })).Value;

      IoC.BootstrapApplication();
      var scope = IoC.MainLifetimeScope.BeginLifetimeScope(b =>
      {
        b.RegisterInstance(configuration).As<ISympholightConfiguration>().As<ISympholightConfigurationInternal>();
        b.RegisterInstance(DispatchProxy.Create<IUserStorage, Storage>()).As<IUserStorage>();
      });
      IWebHostBuilderIntegration restApi = new WebApiLibrary(scope);
      int port = LoopbackPort.Free();
      try
      {
        restApi.Start(new[] { "--urls", $"http://127.0.0.1:{port}", "--WebServer:JwtSigningKey", SigningKey });
        Assert.True(restApi.IsRunning);
        using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}"), Timeout = TimeSpan.FromSeconds(20) };

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/userstorage")).StatusCode);

        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Token);
        var listing = await client.GetAsync("/api/userstorage");
        Assert.Equal(HttpStatusCode.OK, listing.StatusCode);
        var entry = Assert.Single(JArray.Parse(await listing.Content.ReadAsStringAsync()), e => (string)e["name"] == "shows");
        Assert.True((bool)entry["isDirectory"]);

        var create = new HttpRequestMessage(HttpMethod.Post, "/api/userstorage/directory/create");
        create.Headers.Add("path", "shows/new");
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(create)).StatusCode);
        Assert.True(Directory.Exists(Path.Combine(Storage.Root, "shows", "new")));

        // Paths written with backslashes, as a Windows client sends them, stay in the user storage.
        var move = new HttpRequestMessage(HttpMethod.Post, "/api/userstorage/move");
        move.Headers.Add("sourceFileName", "\\shows\\new");
        move.Headers.Add("destinationFileName", "\\shows\\renamed");
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(move)).StatusCode);
        Assert.True(Directory.Exists(Path.Combine(Storage.Root, "shows", "renamed")));
        var delete = new HttpRequestMessage(HttpMethod.Post, "/api/userstorage/delete");
        delete.Headers.Add("path", "\\shows\\renamed");
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(delete)).StatusCode);
        Assert.False(Directory.Exists(Path.Combine(Storage.Root, "shows", "renamed")));
      }
      finally
      {
        restApi.Stop();
        scope.Dispose();
        IoC.Dispose();
        Directory.Delete(Storage.Root, true);
      }
    }
  }
}
