using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using Microsoft.IdentityModel.Tokens;
using SympholightWebApi;
using Torverex.Base;
using Torverex.Contracts.Internal;
using Torverex.Contracts.UserAccess;
using Xunit;

namespace Torverex.Tests.WebApi
{
  [Collection("IoC")]
  public class TusUploadTests
  {
    public class UploadStorage : DispatchProxy
    {
      public static readonly string Root = Path.Combine(Path.GetTempPath(), "webapi-tus-" + Guid.NewGuid().ToString("N"));

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        return targetMethod.Name == nameof(IUserStorage.GetPath) ? Root : null;
      }
    }

    /// <summary>
    /// A token as the login issues it, signed with the key the services share.
    /// </summary>
    private static string CreateToken()
    {
      var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes("REPLACE_WITH_JWT_SIGNING_KEY_OF_AT_LEAST_32_BYTES"));
      var token = new JwtSecurityToken("Sympholight REST API", "Sympholight REST API Client",
        new[] { new Claim(ClaimTypes.Name, "admin") }, expires: DateTime.Now.AddMinutes(5),
        signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
      return new JwtSecurityTokenHandler().WriteToken(token);
    }

    [Fact]
    public async Task TusUploadNeedsATokenAndLandsInTheUserStorage()
    {
      IoC.BootstrapApplication();
      // As in the program, no ILog is registered: the completion handler logs through its own logger.
      var scope = IoC.MainLifetimeScope.BeginLifetimeScope(b => b.RegisterInstance(DispatchProxy.Create<IUserStorage, UploadStorage>()).As<IUserStorage>());
      IWebHostBuilderIntegration restApi = new WebApiLibrary(scope);
      int port = LoopbackPort.Free();
      try
      {
        restApi.Start(new[] { "--urls", $"http://127.0.0.1:{port}" });
        using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };

        var anonymous = new HttpRequestMessage(HttpMethod.Post, "/files");
        anonymous.Headers.Add("Tus-Resumable", "1.0.0");
        anonymous.Headers.Add("Upload-Length", "5");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.SendAsync(anonymous)).StatusCode);

        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", CreateToken());
        var noName = new HttpRequestMessage(HttpMethod.Post, "/files");
        noName.Headers.Add("Tus-Resumable", "1.0.0");
        noName.Headers.Add("Upload-Length", "5");
        Assert.Equal(HttpStatusCode.BadRequest, (await client.SendAsync(noName)).StatusCode);

        var create = new HttpRequestMessage(HttpMethod.Post, "/files");
        create.Headers.Add("Tus-Resumable", "1.0.0");
        create.Headers.Add("Upload-Length", "5");
        create.Headers.Add("Upload-Metadata", "filename " + Convert.ToBase64String(Encoding.UTF8.GetBytes("dir/hello.txt")));
        var created = await client.SendAsync(create);
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        string location = created.Headers.Location.OriginalString;
        Assert.StartsWith("/files/", location);

        var wrongOffset = new HttpRequestMessage(HttpMethod.Patch, location) { Content = new ByteArrayContent(Encoding.ASCII.GetBytes("lo")) };
        wrongOffset.Headers.Add("Tus-Resumable", "1.0.0");
        wrongOffset.Headers.Add("Upload-Offset", "3");
        wrongOffset.Content.Headers.ContentType = new MediaTypeHeaderValue("application/offset+octet-stream");
        Assert.Equal(HttpStatusCode.Conflict, (await client.SendAsync(wrongOffset)).StatusCode);

        foreach (var (offset, part) in new[] { ("0", "hel"), ("3", "lo") })
        {
          var patch = new HttpRequestMessage(HttpMethod.Patch, location) { Content = new ByteArrayContent(Encoding.ASCII.GetBytes(part)) };
          patch.Headers.Add("Tus-Resumable", "1.0.0");
          patch.Headers.Add("Upload-Offset", offset);
          patch.Content.Headers.ContentType = new MediaTypeHeaderValue("application/offset+octet-stream");
          Assert.Equal(HttpStatusCode.NoContent, (await client.SendAsync(patch)).StatusCode);
        }

        // The finished upload is moved into the storage root under its leaf name.
        Assert.Equal("hello", File.ReadAllText(Path.Combine(UploadStorage.Root, "hello.txt")));
        var head = new HttpRequestMessage(HttpMethod.Head, location);
        head.Headers.Add("Tus-Resumable", "1.0.0");
        Assert.Equal(HttpStatusCode.NotFound, (await client.SendAsync(head)).StatusCode);

        // A completed upload that cannot be moved into place (a folder holds its name) is answered
        // with an error and its data is kept.
        Directory.CreateDirectory(Path.Combine(UploadStorage.Root, "taken.txt"));
        var taken = new HttpRequestMessage(HttpMethod.Post, "/files");
        taken.Headers.Add("Tus-Resumable", "1.0.0");
        taken.Headers.Add("Upload-Length", "2");
        taken.Headers.Add("Upload-Metadata", "filename " + Convert.ToBase64String(Encoding.UTF8.GetBytes("taken.txt")));
        string takenLocation = (await client.SendAsync(taken)).Headers.Location.OriginalString;
        var last = new HttpRequestMessage(HttpMethod.Patch, takenLocation) { Content = new ByteArrayContent(Encoding.ASCII.GetBytes("ok")) };
        last.Headers.Add("Tus-Resumable", "1.0.0");
        last.Headers.Add("Upload-Offset", "0");
        last.Content.Headers.ContentType = new MediaTypeHeaderValue("application/offset+octet-stream");
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.SendAsync(last)).StatusCode);
        var kept = new HttpRequestMessage(HttpMethod.Head, takenLocation);
        kept.Headers.Add("Tus-Resumable", "1.0.0");
        Assert.Equal("2", (await client.SendAsync(kept)).Headers.GetValues("Upload-Offset").Single());
      }
      finally
      {
        restApi.Stop();
        scope.Dispose();
        IoC.Dispose();
        if (Directory.Exists(UploadStorage.Root))
        {
          Directory.Delete(UploadStorage.Root, true);
        }
      }
    }
  }
}
