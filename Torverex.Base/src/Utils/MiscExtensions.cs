using System;

// ReSharper disable once CheckNamespace
namespace Torverex.Base.Utils
{
    // Create custom attribute to mark parent (or class or config)
    [AttributeUsage(AttributeTargets.Property)]
    public class MatchParentAttribute : Attribute
    {
        public readonly string ParentPropertyName;
        /// <summary>
        /// The name is kept as given so the matching code can look up a parent property by it.
        /// </summary>
        public MatchParentAttribute(string parentPropertyName) { ParentPropertyName = parentPropertyName; }
    }

    // Extension methods
    public static class MiscExtensions
    {
        /// <summary>Converts a version to version string.</summary>
        /// <param name="version">The version.</param>
        /// <param name="serviceReleaseNumber">The service release number of the version.</param>
        /// <returns></returns>
        public static string ToVersionString(this Version version, ushort serviceReleaseNumber)
        {
            // check if version is major release but V1.1 or later (2016-0919-093609)
            if (version.Minor == 0)
            {
                // Check version elements:
                // If servicerelease number is 0, we just need to display the Revision nr, which is the Major version number.
                // This is a special case: 2016-1222-082431
                if (serviceReleaseNumber == 0)
                {
                    return $"V{version.Major}.{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
                }
                else
                {
                    // Else overrule default Version ToString() method and construct the version string in the correct format

                    // According to the latest specs for the version string the format is as follows:
                    // > For Sympholight v7.0.1-0: "V7-SR1 (7.0.1.0)"
                    // For 7.x versions the major nr should be displayed on its own, and then the correct version nrs added

                    return $"V{version.Major}-SR{serviceReleaseNumber} ({version.Major}.{version.Minor}.{version.Build}.{version.Revision})";
                }         
            }
            else
            {
                return serviceReleaseNumber == 0
                    ? $"V{version.Major}.{version.Minor}.{version.Major}.{version.Minor}.{version.Build}.{version.Revision}"
                    : $"V{version.Major}.{version.Minor}-SR{serviceReleaseNumber} ({version.Major}.{version.Minor}.{version.Build}.{version.Revision})";
            }
        }
    }

}
