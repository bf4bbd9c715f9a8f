using System;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Maps a configuration property to an option of a service's settings: the service, the
    /// section inside its settings and the option name. An empty service name means the option
    /// is shared by all services.
    /// </summary>
    [AttributeUsage( AttributeTargets.Property, AllowMultiple = false, Inherited = true )]
    public sealed class OptionMappingAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionMappingAttribute"/> class.
        /// </summary>
        /// <param name="serviceName">The name of the service, or an empty string for all services.</param>
        /// <param name="sectionName">The section of the service settings that holds the option.</param>
        /// <param name="optionName">The name of the option inside the section.</param>
        public OptionMappingAttribute( string serviceName, string sectionName, string optionName )
        {
            ServiceName = serviceName;
            SectionName = sectionName;
            OptionName = optionName;
        }

        /// <summary>
        /// Gets the name of the service, or an empty string for all services.
        /// </summary>
        public string ServiceName { get; }

        /// <summary>
        /// Gets the section of the service settings that holds the option.
        /// </summary>
        public string SectionName { get; }

        /// <summary>
        /// Gets the name of the option inside the section.
        /// </summary>
        public string OptionName { get; }
    }
}
