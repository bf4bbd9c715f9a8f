using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

using Newtonsoft.Json.Serialization;

using SympholightWebApi.Extensions;

namespace SympholightWebApi
{
    /// <summary>
    /// Configures the REST API host: JWT bearer authentication, the licence check on every
    /// "api/..." request, the tus upload endpoint "/files", the OpenAPI document with its UI, and
    /// the controllers.
    /// </summary>
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers()
                .AddApplicationPart(typeof(Startup).Assembly)
                .AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new FileInfoContractResolver { NamingStrategy = new CamelCaseNamingStrategy() });
            services.AddJwtAuthentication();
            services.AddSwaggerDocumentation();
        }

        public void Configure(IApplicationBuilder app)
        {
            // Authentication runs first, so the licence check and the upload handler see the user.
            app.UseJwtAuthentication();
            app.UseMiddleware<LicenseValidator>();
            app.UseTus();
            app.UseOpenApi();
            app.UseSwaggerDocumentation();
            app.UseRouting();
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }
    }
}
