/*
 * Registers an NSwag OpenAPI document named "OpenAPI" with its title and description from
 * resources. It declares a "Bearer" API-key scheme read from a request header and attaches that
 * scheme to operations. UseSwaggerDocumentation only adds the Swagger UI to the pipeline.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

using NSwag;

namespace SympholightWebApi.Extensions
{
    static class SwaggerServiceExtensions
    {
        public static IServiceCollection AddSwaggerDocumentation(this IServiceCollection services)
        {
            services.AddOpenApiDocument(document =>
            {
                document.DocumentName = "OpenAPI";
                document.Title = SympholightWebApi.Properties.Resources.SympholightWebAPITitle;
                document.Description = SympholightWebApi.Properties.Resources.SympholightWebApiDescription;
                // Adds the Bearer security requirement to each operation, so the UI sends the
                // authorization header it collects.
                document.OperationProcessors.Add(new NSwag.Generation.Processors.Security.OperationSecurityScopeProcessor("Bearer"));
                // The scheme is an API key sent in a header whose name comes from resources, so
                // users paste the full header value, including any prefix, themselves.
                document.DocumentProcessors.Add(new NSwag.Generation.Processors.Security.SecurityDefinitionAppender("Bearer", new List<string>(), new OpenApiSecurityScheme
                {
                    Type = OpenApiSecuritySchemeType.ApiKey,
                    Name = SympholightWebApi.Properties.Resources.SwaggerWebUIAuthorizationName,
                    Description = SympholightWebApi.Properties.Resources.SwaggerWebUIAuthorizationDescription,
                    In = OpenApiSecurityApiKeyLocation.Header
                }));
            });
            return services;
        }

        public static IApplicationBuilder UseSwaggerDocumentation(this IApplicationBuilder app)
        {
            // Only the Swagger UI middleware is added here.
            app.UseSwaggerUi();
            return app;
        }
    }
}
