/*
 * Configures the ASP.NET Core web host from configuration. ConfigureServices registers routing,
 * JWT authentication, MVC controllers from the Torverex assemblies, an optional SignalR data hub,
 * optional OpenAPI generation and MQTT over WebSockets. Configure then builds the matching
 * pipeline: static content from wwwroot under the user directory, browsable logs under /logs,
 * CORS, routing, authentication, a challenge middleware, authorization, endpoints, and finally an
 * MQTT WebSocket handler. Both methods read the same DataHub and OpenApi switches, so each enabled
 * feature is both registered and wired. UseWebServer reads appsettings.json directly to decide
 * whether a web server is wanted.
 */
using System.Diagnostics.CodeAnalysis;

using Torverex.Fundamentals.DependencyInjection;
using Torverex.HostedService.Properties;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Net.Http.Headers;
using Microsoft.OpenApi.Models;

using MQTTnet.AspNetCore;

using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;


namespace Torverex.HostedService;



[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
public sealed class WebHostStartup
{
    /// <summary>
    /// Read in both ConfigureServices and Configure; keys and defaults must match in each so
    /// registrations and pipeline agree.
    /// </summary>
    private readonly IConfiguration _configuration;


    public WebHostStartup(IConfiguration configuration)
    {
        _configuration = configuration;
    }



    /// <summary>
    /// Keeps the nested filter's public constructors under trimming, since it is only named as a
    /// type argument below.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicConstructors, typeof(TagReOrderDocumentFilter))]
    public void ConfigureServices(IServiceCollection services)
    {
        // Colon-joined keys such as DataHub:IsEnabled address nested sections; missing switches
        // default to false.
        var dataHubEnabled = _configuration.GetValue("DataHub" + ConfigurationPath.KeyDelimiter + "IsEnabled", false);
        var openApiEnabled = _configuration.GetValue("OpenApi" + ConfigurationPath.KeyDelimiter + "IsEnabled", false);
        var openApiXmlDocumentationFile = _configuration.GetValue("OpenApi" + ConfigurationPath.KeyDelimiter + "XmlDocumentationFile", string.Empty);

        services.TryAddSingleton<Microsoft.AspNetCore.Authorization.Policy.IPolicyEvaluator, RemoteAuthOnlyPolicyEvaluator>();
        services.AddRouting(options => options.LowercaseUrls = true);

        // Routes passed to AddJwtAuthentication: the data hub route (default /datahub) when the
        // hub is enabled, otherwise empty.
        List<string> jwtAuthenticationRoutes = new();

        if (dataHubEnabled)
        {
            jwtAuthenticationRoutes.Add(_configuration.GetValue("DataHub" + ConfigurationPath.KeyDelimiter + "Route", "/datahub"));
        }

        services.AddJwtAuthentication(jwtAuthenticationRoutes.ToArray());
        services.AddDirectoryBrowser();

        var mvcBuilder = services.AddMvc();

        // Registers each Torverex assembly as an application part so that its controllers are
        // discovered too.
        foreach (var assembly in ServiceConfigurator.TorverexAssemblies)
        {
            mvcBuilder.AddApplicationPart(assembly);
        }

        services.AddControllers();

        if (dataHubEnabled)
        {
            // A null limit removes the per-message size cap; MessagePack is added alongside the
            // default JSON protocol.
            services.AddSignalR(options => options.MaximumReceiveMessageSize = null)
                .AddMessagePackProtocol();
        }

        if (openApiEnabled)
        {
            services.AddSwaggerGen(c =>
            {
                // Bearer token in the Authorization header; the requirement below applies this
                // scheme to every operation.
                c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme() { Type = SecuritySchemeType.ApiKey, In = ParameterLocation.Header, Name = "Authorization", Description = Resources.OpenApiSecuritySchemeDescription });

                c.AddSecurityRequirement(new OpenApiSecurityRequirement { { new OpenApiSecurityScheme { Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "Bearer" } }, Array.Empty<string>() } });

                // An empty setting or a file missing from the application directory is skipped;
                // true also includes controller comments.
                if (!string.IsNullOrEmpty(openApiXmlDocumentationFile))
                {
                    var xmlDocumentationFilePath = Path.Combine(AppContext.BaseDirectory, openApiXmlDocumentationFile);

                    if (File.Exists(xmlDocumentationFilePath))
                    {
                        c.IncludeXmlComments(xmlDocumentationFilePath, true);
                    }
                }

                c.SwaggerDoc("api", new OpenApiInfo()
                {
                    Title = _configuration.GetValue("OpenApi" + ConfigurationPath.KeyDelimiter + "Title", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name!),
                    Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0"
                });
                c.DocumentFilter<TagReOrderDocumentFilter>();
            });
        }

        // Configure later resolves MqttWebSocketServerAdapter from request services, so it has to
        // be available from this collection.
        MqttServerService.ConfigureWithWebsockets(_configuration, services);
    }




    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        var dataHubEnabled = _configuration.GetValue("DataHub" + ConfigurationPath.KeyDelimiter + "IsEnabled", false);
        var openApiEnabled = _configuration.GetValue("OpenApi" + ConfigurationPath.KeyDelimiter + "IsEnabled", false);

        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }

        if (openApiEnabled)
        {
            // With this template the api document is served at /api/openapi.json, where the UI
            // below points.
            app.UseSwagger(c => c.RouteTemplate = "{documentName}/openapi.json");
            app.UseSwaggerUI(c =>
            {
                var openApiTitle = _configuration.GetValue("OpenApi" + ConfigurationPath.KeyDelimiter + "Title", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name!);
                c.DocumentTitle = openApiTitle;
                c.SwaggerEndpoint("/api/openapi.json", openApiTitle);
                c.DefaultModelsExpandDepth(-1);
            });
        }

        if (_configuration.GetValue("WebServer" + ConfigurationPath.KeyDelimiter + "UseHttpsRedirection", true))
        {
            app.UseHttpsRedirection();
        }


        var serviceHostDirectory = ServiceInstanceInformationProvider.GetUserDirectory();
        var baseDirectory = Path.Combine(serviceHostDirectory, "wwwroot");

        if (Directory.Exists(baseDirectory))
        {
            var contentDirectory = baseDirectory;

            if (OperatingSystem.IsWindows())
            {
                var versionDependendContentDirectory = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                if (versionDependendContentDirectory != null)
                {
                    var directory = Path.Combine(baseDirectory, versionDependendContentDirectory.ToString(2));

                    if (Directory.Exists(directory))
                    {
                        contentDirectory = directory;
                    }
                }
            }

            // Files of any extension are served; directory requests without a trailing slash are
            // redirected to include one.
            app.UseFileServer(new FileServerOptions()
            {
                FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(contentDirectory),
                RedirectToAppendTrailingSlash = true,
                StaticFileOptions =
                {
                    ServeUnknownFileTypes = true
                }
            });
        }


        // Requests under /logs stay in this branch and never reach CORS, routing or the endpoints
        // below.
        app.Map("/logs", a =>
        {
            app.UseMiddleware<BasicAuthenticationMiddleware>("/logs");

            a.UseFileServer(new FileServerOptions()
            {
                FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Path.Combine(serviceHostDirectory, "logs")),
                EnableDirectoryBrowsing = true,
                StaticFileOptions =
                {
                    ServeUnknownFileTypes = true
                }
            });
        });

        // The policy is built once from WebServer settings and applied to every request reaching
        // this point.
        app.UseCors(cors => AddCorsSettings(cors, _configuration));
        app.UseRouting();
        app.UseAuthentication();
        app.UseMiddleware<ChallengeMiddleware>();
        app.UseAuthorization();
        app.UseEndpoints(endpoints =>
        {
            endpoints.MapControllers();


            if (dataHubEnabled)
            {
                endpoints.MapHub<DistributedData.NetCore.DataHub>(_configuration.GetValue("DataHub" + ConfigurationPath.KeyDelimiter + "Route", "/datahub"));
            }
        });


        // Seconds, default 120.
        var webSocketKeepAliveInterval = _configuration.GetValue($"Mqtt{ConfigurationPath.KeyDelimiter}LocalBroker{ConfigurationPath.KeyDelimiter}KeepAliveInterval", 120);

        app.UseWebSockets(new WebSocketOptions()
        {
            KeepAliveInterval = TimeSpan.FromSeconds(webSocketKeepAliveInterval)
        });

        var mqttRoute = _configuration.GetValue($"Mqtt{ConfigurationPath.KeyDelimiter}LocalBroker{ConfigurationPath.KeyDelimiter}WebSocketRoute", "/mqtt");

        // Placed after UseEndpoints, so only requests no endpoint handled get here; the MQTT route
        // gets a WebSocket session or 400, other paths continue.
        app.Use(async (context, next) =>
        {
            if (context.Request.Path == mqttRoute)
            {
                if (context.WebSockets.IsWebSocketRequest)
                {
                    // With no protocol header, null accepts the socket without a subprotocol.
                    string subProtocol = null;

                    if (context.Request.Headers.TryGetValue(HeaderNames.SecWebSocketProtocol, out var subProtocolList))
                    {
                        subProtocol = MqttSubProtocolSelector.SelectSubProtocol(subProtocolList);
                    }

                    // The socket is disposed only after the adapter finishes the connection.
                    using (var webSocket = await context.WebSockets.AcceptWebSocketAsync(subProtocol).ConfigureAwait(false))
                    {
                        await context.RequestServices.GetRequiredService<MqttWebSocketServerAdapter>().RunWebSocketConnectionAsync(webSocket, context).ConfigureAwait(false);
                    }
                }
                else
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                }
            }
            else
            {
                await next().ConfigureAwait(false);
            }
        });
    }


    private static CorsPolicyBuilder AddCorsSettings(CorsPolicyBuilder cors, IConfiguration configuration)
    {
        var corsOrigins = configuration.GetValue("WebServer" + ConfigurationPath.KeyDelimiter + "CorsOrigins", string.Empty)?.Split([',', ' '], StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();

        // A * entry allows any origin, and credentials are then not enabled.
        if (corsOrigins.Length == 0 || (corsOrigins.Length != 0 && HasCorsWildcard(corsOrigins)))
        {
            cors.AllowAnyOrigin();
        }
        else if (corsOrigins.Length != 0)
        {
            cors.WithOrigins(corsOrigins)
                .AllowCredentials();
        }

        var corsHeaders = configuration.GetSection("WebServer" + ConfigurationPath.KeyDelimiter + "CorsHeaders").Get<string[]>() ?? Array.Empty<string>();

        // Headers and methods follow the same pattern; an empty list adds no rule unless origins
        // are empty.
        if (corsOrigins.Length == 0 || (corsHeaders.Length != 0 && HasCorsWildcard(corsHeaders)))
        {
            cors.AllowAnyHeader();
        }
        else if (corsHeaders.Length != 0)
        {
            cors.WithHeaders(corsHeaders);
        }

        var candidate = configuration.GetSection("WebServer" + ConfigurationPath.KeyDelimiter + "CorsMethods").Get<string[]>() ?? Array.Empty<string>();

        if (corsOrigins.Length == 0 || (candidate.Length != 0 && HasCorsWildcard(candidate)))
        {
            cors.AllowAnyMethod();
        }
        else if (candidate.Length != 0)
        {
            cors.WithMethods(candidate);
        }

        return cors;
    }



    /// <summary>
    /// Only an exact "*" entry counts as a wildcard.
    /// </summary>
    private static bool HasCorsWildcard(IEnumerable<string> corsInput)
    {
        return corsInput.Any(entry => entry == "*");
    }


    /// <summary>
    /// True only when the top-level object named by ConfigurationConstants.WebServer holds an
    /// IsEnabled property that is the JSON literal true; a string "true", a missing file or invalid
    /// JSON yields false.
    /// </summary>
    internal static bool UseWebServer()
    {
        try
        {
            var appSettingsFilePath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");

            // FileShare.ReadWrite allows reading while another process has the file open for
            // writing.
            using var fileStream = new FileStream(appSettingsFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            using var document = System.Text.Json.JsonDocument.Parse(fileStream);

            foreach (var e in document.RootElement.EnumerateObject())
            {
                if (e.Name == ConfigurationConstants.WebServer)
                {
                    if (e.Value.ValueKind == System.Text.Json.JsonValueKind.Object)
                    {
                        return e.Value.EnumerateObject().Any(isEnabledElement => isEnabledElement.Name == ConfigurationConstants.IsEnabled && isEnabledElement.Value.ValueKind == System.Text.Json.JsonValueKind.True);
                    }
                }
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }



    /// <summary>
    /// Puts tags starting with auth (any case) first and sorts the rest ordinally: Users, Auth,
    /// Devices becomes Auth, Devices, Users.
    /// </summary>
    private sealed class TagReOrderDocumentFilter : IDocumentFilter
    {
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            var tags = new List<OpenApiTag>(swaggerDoc.Tags);

            tags.Sort((a, b) => a.Name.StartsWith("auth", StringComparison.OrdinalIgnoreCase) ? -1 : b.Name.StartsWith("auth", StringComparison.OrdinalIgnoreCase) ? 1 : string.CompareOrdinal(a.Name, b.Name));

            swaggerDoc.Tags = tags;
        }
    }
}
