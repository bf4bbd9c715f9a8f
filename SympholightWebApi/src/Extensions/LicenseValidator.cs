/*
 * ASP.NET Core middleware that gates REST controllers behind license options. At construction it
 * reflects once over the controller types in the executing assembly and maps each lower-case
 * "api/<name>" path to the LicenseOptions of that controller's RestLicense attribute. On each
 * request it rebuilds "api/<segment>" from the first two path segments and looks it up
 * case-insensitively. If the license manager lacks the REST license for the mapped option, it
 * answers 403 with a JSON ApiResponse and stops. Paths with no entry, or not under "api", pass
 * straight to the next middleware.
 */
using Torverex.License.Contracts.Internal;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json;

using SympholightWebApi.Entities;
using License.Attributes;

using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

using ApiResponse = SympholightWebApi.Entities.ApiResponse;

namespace SympholightWebApi.Extensions
{
    public class LicenseValidator
    {
        private readonly RequestDelegate _next;
        private readonly ILicenseManager _licenseManager;
        /// <summary>
        /// Because the comparer ignores case, "/API/Cues" and "/api/cues" resolve to the same
        /// entry.
        /// </summary>
        private readonly Dictionary<string, LicenseOptions> _pathToLicenseOptions = new Dictionary<string, LicenseOptions>(StringComparer.OrdinalIgnoreCase);

        public LicenseValidator(RequestDelegate next, ILicenseManager licenseManager)
        {
            _next = next;
            _licenseManager = licenseManager;
            BuildPathToRestLicenseDictionary();
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // "/api/cues/3" splits into "", "api", "cues" and "3". The leading empty token is why
            // "api" sits at index 1, and the length check guarantees that index 2 exists.
            var pathTokens = context.Request.Path.Value.Split('/');
            if (pathTokens.Length > 2)
            {
                if (string.Equals(pathTokens[1], "api", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first two segments are used, so every route under one controller
                    // shares that controller's license option.
                    var simplifiedPath = $"{pathTokens[1]}/{pathTokens[2]}";
                    if (_pathToLicenseOptions.TryGetValue(simplifiedPath, out var licenseOption))
                    {
                        if (!_licenseManager.HasLicense(LicenseApi.REST, licenseOption))
                        {
                            // The license option is formatted into the resource message so the
                            // client sees which license is missing.
                            var notLicensedResponse = new ApiResponse(string.Format(Properties.Resources.ForbiddenClientRequest, licenseOption));
                            context.Response.ContentType = "application/json; charset=utf-8";
                            context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                            await context.Response.WriteAsync(JsonConvert.SerializeObject(notLicensedResponse));
                            // Returning without calling _next ends the pipeline, so the controller
                            // never runs.
                            return;
                        }
                    }
                }
            }

            await _next(context);
        }

        /// <summary>
        ///     Reflectively collects all [RestLicense] attributes from all [Route] attributes in this assembly.
        /// </summary>
        private void BuildPathToRestLicenseDictionary()
        {
            // The constructor is the only caller shown, so the dictionary is already empty at this
            // point.
            _pathToLicenseOptions.Clear();
            const string apiControllerNamespace = "SympholightWebApi.Controllers";
            const string apiControllerNameTerminator = "Controller";
            // Route templates are compared literally with this text, so a controller declared with
            // any other template is never mapped and never license-checked.
            var apiPathTemplate = $@"api/[controller]";
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (Type type in assembly.GetTypes())
            {
                string apiControllerName = string.Empty;
                LicenseOptions restLicenseOptions = LicenseOptions.None;
                bool foundApiController = false;
                bool foundRestLicenseOption = false;
                if (type.Namespace == apiControllerNamespace)
                {
                    foreach (var attribute in type.CustomAttributes)
                    {
                        if (attribute.AttributeType == typeof(RouteAttribute))
                        {
                            foreach (var ctorArgument in attribute.ConstructorArguments)
                            {
                                if (ctorArgument.ArgumentType == typeof(string))
                                {
                                    // Only the first string argument of the Route attribute is
                                    // examined; the break below runs whether or not it matches.
                                    if (ctorArgument.Value.ToString() == apiPathTemplate)
                                    {
                                        if (type.Name.Contains(apiControllerNameTerminator))
                                        {
                                            // The last ten characters, the length of "Controller",
                                            // are removed from the end of the type name. For
                                            // example, "CuesController" becomes "Cues".
                                            apiControllerName = type.Name.Remove(type.Name.Length - apiControllerNameTerminator.Length, apiControllerNameTerminator.Length);
                                            foundApiController = true;
                                        }
                                    }
                                    break;
                                }
                            }
                        }

                        if (attribute.AttributeType == typeof(RestLicenseAttribute))
                        {
                            foreach (var ctorArgument in attribute.ConstructorArguments)
                            {
                                // The argument type is matched by its simple name, not by Type
                                // identity.
                                if (ctorArgument.ArgumentType.Name == typeof(LicenseOptions).Name)
                                {
                                    restLicenseOptions = (LicenseOptions)ctorArgument.Value;
                                    foundRestLicenseOption = true;
                                    break;
                                }
                            }
                        }

                        // This check runs after every attribute, so an entry is written once both
                        // attributes have been seen, in either order.
                        if (foundRestLicenseOption && foundApiController && !string.IsNullOrEmpty(apiControllerName))
                        {
                            // For example, "api/[controller]" with "Cues" becomes "api/cues".
                            var fullApiPath = apiPathTemplate.Replace("[controller]", apiControllerName).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                            // When two types yield the same path, the one processed last wins.
                            if (_pathToLicenseOptions.ContainsKey(fullApiPath))
                            {
                                _pathToLicenseOptions[fullApiPath] = restLicenseOptions;
                            }
                            else
                            {
                                _pathToLicenseOptions.Add(fullApiPath, restLicenseOptions);
                            }
                        }
                    }

                }
            }
        }
    }
}
