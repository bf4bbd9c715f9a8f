using Torverex.Base.Utils.CustomAttributes;

// The service release number that the web interface and the system status show after the version.
[assembly: ApplicationServiceReleaseVersionNumber(0)]
