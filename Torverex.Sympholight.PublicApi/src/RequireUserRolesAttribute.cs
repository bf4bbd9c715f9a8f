using Microsoft.AspNetCore.Authorization;

namespace Torverex.Sympholight.PublicApi
{
    /// <summary>
    /// Attribute to set which user roles are required to access a resource.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class RequireUserRolesAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Create a new instance of the attribute
        /// </summary>
        /// <param name="roles">Required user roles to access the resource</param>
        public RequireUserRolesAttribute(params string[] roles)
        {
            // A null array leaves Roles unset, so the attribute then only requires an
            // authenticated user.
            if (roles != null)
            {
                // Roles are joined with commas because the framework reads Roles as a
                // comma-separated list where any one role grants access. Aggregate throws on an
                // empty array, so at least one role must be passed.
                Roles = roles.Aggregate((result, role) => result + "," + role);
            }
        }
    }
}
