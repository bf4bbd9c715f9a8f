using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using Torverex.Contracts.Internal.Astronomy;

namespace Torverex.Contracts.Internal
{
	/// <summary>
	/// Internal interface to work on configuration values without defining restrictions to values that
	/// are accessible only via the internal Core libraries.
	/// </summary>
	[XmlRoot( "SympholightConfiguration" )]
	public interface ISympholightConfigurationInternal : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value which defines the list of Ip Addresses that are currently disabled.
        /// These are contained in a list by their configuration ID (which is only available in the 
        /// Configuration XML File itself).
        /// </summary>
        List<string> DisabledEnetIpAddresses { get; set; }

        /// <summary>
        /// Gets or sets a value which defines the list of Ip Addresses that are currently enabled.
        /// </summary>
        List<string> EnabledEnetIpAddresses { get; set; }

		/// <summary>
		/// Gets or sets the db server.
		/// </summary>
		string DataHubServer { get; set; }

		/// <summary>
		/// Gets or sets the db username.
		/// </summary>
		[OptionMapping( "", "DataHubClient", "UserName" )]
		string DataHubUsername { get; set; }

        /// <summary>
        /// Gets or sets the DataHub runtime password.
        /// </summary>
        [OptionMapping("", "DataHubClient", "Password")]
        string DataHubPassword { get; set; }

		/// <summary>
		/// Gets or sets the flag if art net is enabled.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "ArtNet", "IsEnabled" )]
		bool ArtNetEnabled { get; set; }

		/// <summary>
		/// Gets or sets the flag if art net sync packet should be sent.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "ArtNet", "SendDmxSync" )]
		bool ArtNetSync { get; set; }

		/// <summary>
		/// Gets or sets the flag if art net send uses dynamic timing and configured fps.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "ArtNet", "UseOptimizedTiming" )]
		bool ArtNetUseOptimizedTiming { get; set; }

		/// <summary>
		/// Gets or sets the default art net network interface.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "ArtNet", "DefaultInterface" )]
		string ArtNetDefaultInterface { get; set; }

        /// <summary>
        /// Gets or sets a list of art net mac addresses to filter.
        /// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "ArtNet", "MacAllowList" )]
		List<string> ArtNetMacAllowList { get; set; }

		/// <summary>
		/// Gets or sets a list of art net mac addresses to filter.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "ArtNet", "MacDenyList" )]
		List<string> ArtNetMacDenyList { get; set; }

		/// <summary>
		/// Gets or sets a list of art net ip addresses to filter.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "ArtNet", "IpAllowList" )]
		List<string> ArtNetIpAllowList { get; set; }

		/// <summary>
		/// Gets or sets a list of art net ip addresses to filter.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "ArtNet", "IpDenyList" )]
		List<string> ArtNetIpDenyList { get; set; }

		/// <summary>
		/// Gets or sets the flag if sAcn is enabled.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "StreamingAcn", "IsEnabled" )]
		bool SacnEnabled { get; set; }

		/// <summary>
		/// Gets or sets the flag if sAcn send uses dynamic timing and configured fps.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "StreamingAcn", "UseOptimizedTiming" )]
		bool SacnUseOptimizedTiming { get; set; }

		/// <summary>
		/// Gets or sets the sAcn local interface.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Controller Service", "StreamingAcn", "LocalInterface" )]
		string SacnLocalInterface { get; set; }

        /// <summary>
        /// Gets or sets the SYMPHOLIGHT Distributed Lighting System internal name of the SYMPHOLIGHT Distributed Lighting System and its engines that are controlled by 
        /// this process.
        /// </summary>
        /// <remarks>
        /// This setting is used only for identification purposes and cannot be changed via the GUI.
        /// </remarks>
		[OptionMapping( "", "Common", "Name" )]
        string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rendering process should use multiple threads for calculating
        /// single slots worth of rendering and hence balance the load across multiple cores.
        /// </summary>
        bool ExtendedMultiThreading { get; set; }

        /// <summary>
        /// For advanced multi-threading mode, sets the number of rendered functions per CPU core when switching from 
        /// single- to multi-threaded rendering.
        /// </summary>
        int MinimumRenderedFunctionsPerCore { get; set; }

        /// <summary>
        /// For advanced multi-threading mode, sets the number of rendered functions per CPU core when switching from 
        /// multi- to single-threaded rendering.
        /// </summary>
        int MaximumRenderedFunctionsPerCore { get; set; }

        /// <summary>
        /// Switch selecting between engine implementations.
        /// </summary>
        bool UsesNewEngine { get; set; }

        /// <summary>
        /// Gets or sets the DB address.
        /// </summary>
		string DatabaseAddress { get; set; }

        /// <summary>
        /// Gets or sets password for accessing legacy DB.
        /// </summary>
        string DatabasePassword { get; set; }

        /// <summary>
        /// Gets or sets the legacy DB port.
        /// </summary>
        int DatabasePort { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether legacy DB is using SSL.
        /// </summary>
        bool DatabaseUseSsl { get; set; }

        /// <summary>
        /// Gets or sets the unique instance id.
        /// </summary>
        Guid InstanceId { get; set; }

		/// <summary>
		/// Explicitly defines the FPS of the SYMPHOLIGHT Distributed Lighting System / all of its engines in their respective range.
		/// </summary>
		byte EngineFps { get; set; }

		/// <summary>
		/// Gets or sets a value which tells the webserver weather it is enabled or not.
		/// </summary>
		bool IsWebserverEnabled { get; set; }

		/// <summary>
		/// Gets or sets the IP address the web UI (HTML5 and REST API) listens to.
		/// </summary>
		string WebserverIpAddress { get; set; }

		/// <summary>
		/// Gets or sets the port number the web UI (HTML5 and REST API) is bound to.
		/// </summary>
		int WebserverPort { get; set; }

		/// <summary>
		/// Gets or sets the admin username.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Backend Service", "WebServer", "AdminUsername" )]
		string Username { get; set; }

		/// <summary>
		/// Gets or sets the admin password.
		/// </summary>
		[OptionMapping( "e:cue SYMPHOLIGHT Backend Service", "WebServer", "AdminPassword" )]
		string Password { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether REST API calls should be answered using http.
		/// </summary>
		bool EnableRestHttp { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether REST API calls should be answered using https.
		/// </summary>
		bool EnableRestHttps { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we are using our own SSL certificate.
        /// </summary>
        bool UseOwnSslCertificate { get; set; }

        /// <summary>
        /// Gets or sets the path to the SSL certificate to use for HTTPS web application access.
        /// </summary>
        string SslCertificateFilename { get; set; }

        /// <summary>
        /// Gets or sets the password for the certificate.
        /// </summary>
        string SslCertificatePassword { get; set; }

        /// <summary>
        /// Gets or sets a flag defining whether to automatically restore and start the project that
        /// was started last time on a SYMPHOLIGHT Controller.
        /// </summary>
        bool IsAutoRestoreProjectEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value which tells the process in which period of time in seconds it should automatically save.
        /// </summary>
        int AutoSaveInterval { get; set; }

        /// <summary>
        /// Gets or sets the value which astronomic event is used within the default location.
        /// </summary>
        AstronomicEvent DefaultAstronomicEvent { get; set; }

        /// <summary>
        /// Gets or sets the value which twilight is used within the default location.
        /// </summary>
        Twilight DefaultAstronomicTwilight { get; set; }

        /// <summary>
        /// Gets or sets the name of the default location.
        /// </summary>
        string DefaultAstronomicLocationName { get; set; }

        /// <summary>
        /// Gets or sets the country of the default location.
        /// </summary>
        string DefaultAstronomicLocationCountry { get; set; }

        /// <summary>
        /// Oets or sets the latitudinal degree value of the default location.
        /// </summary>
        long DefaultAstronomicLatitudeDegrees { get; set; }

        /// <summary>
        /// Gets or sets the latitudinal minutes value of the default location.
        /// </summary>
        long DefaultAstronomicLatitudeMinutes { get; set; }

        /// <summary>
        /// Gets or sets the sign for latitude positions in the default location.
        /// </summary>
        LatitudeSign DefaultAstronomicLatitudeSign { get; set; }

        /// <summary>
        /// Gets or sets the longitudinal degree value of the default location.
        /// </summary>
        long DefaultAstronomicLongitudeDegrees { get; set; }

        /// <summary>
        /// Gets or sets the longitudinal minutes value of the default location.
        /// </summary>
        long DefaultAstronomicLongitudeMinutes { get; set; }

        /// <summary>
        /// Gets or sets the sign for longitude positions in the default location.
        /// </summary>
        LongitudeSign DefaultAstronomicLongitudeSign { get; set; }

        /// <summary>
        /// Gets or sets the value used to offset calculated times in the default location.
        /// </summary>
        long DefaultAstronomicTimeOffset { get; set; }

        /// <summary>
        /// Gets or sets the value which defines a time limit in minutes in the default location, for which the
        /// calculated start time may be retarded to.
        /// </summary>
        long DefaultAstronomicLatestStartOffset { get; set; }

        /// <summary>
        /// Gets or sets the time zone standard name of the default location.
        /// </summary>
        string DefaultAstronomicTimeZoneStandardName { get; set; }

        /// <summary>
        /// Gets or sets the time zone display name of the default location.
        /// </summary>
        string DefaultAstronomicTimeZoneDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the time zone daylight name of the default location.
        /// </summary>
        string DefaultAstronomicTimeZoneDayLightName { get; set; }

        /// <summary>
        /// Gets or sets a value which tells the process in which period
        /// in minutes it should check for old log files and delete them.
        /// </summary>
        int MaximumLogFileAge { get; set; }

        /// <summary>
        /// Gets or sets the id of the current timezone.
        /// </summary>
        int TimezoneIndex { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the participation is participating in the
		/// cooperation synchronization.
		/// </summary>
		bool CooperationEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether debug messages should also be logged in the file logger.
        /// </summary>
        bool LogDebugToFile { get; set; }

        /// <summary>
        /// Gets or sets a value which tells what is the internet address of the NTP server the platform should synchronize its time with.
        /// </summary>
        string NtpServer { get; set; }

        /// <summary>
        /// Gets or sets the data collection configuration data.
        /// </summary>
        string DataCollectionConfiguration { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether this device should back up its project/state to another device, so this device can resume operation
        /// when the other device, its partner, fails.
        /// </summary>
        bool IsBackupEnabled { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether this device is designated to be the master with regards to backing up projects and/or state.
        /// </summary>
        bool IsBackupMaster { get; set; }

        /// <summary>
        /// Gets or sets the port that this device will listen to and use to communicate with its backup partner device.
        /// </summary>
        int BackupPort { get; set; }

        /// <summary>
        /// Gets or sets the path to (and including the project file in it) where (slave instances) will back up their projects to.
        /// </summary>
        string BackupProjectFilePath { get; set; }

        /// <summary>
        /// Gets or sets the IP address of this device's backup partner device.
        /// </summary>
        string BackupPartnerAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating that idenify mode is enabled or not.
        /// </summary>
        bool IsAvailableControllersIdentifyModeEnabled { get; set; }

        /// <summary>
        /// Gets or sets the directory in which the user can store her own data, such as script resources.
        /// </summary>
        string UserStorageDirectory { get; set; }

        /// <summary>
        /// Raised when configuration values change, in addition to PropertyChanged.
        /// </summary>
        event EventHandler ConfigurationChanged;

        /// <summary>
        /// Upon detection of an unresponsive network node (e.g. a controller or fixture), perform a node replacement for this node automatically.
        /// </summary>
        bool IsAutomaticNodeReplacementEnabled { get; set; }

        /// <summary>
        /// Allows the EBUS to be debugged using WireShark.
        /// </summary>
        bool IsEbusDebuggingEnabled { get; set; }

        /// <summary>
        /// Enables the static file host (if available) to be enabled. (E.g., for firmware or user-facing files like the Super QR code.)
        /// </summary>
        bool IsStaticFileHostingEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value which tells what is the port of the website the system should enable by either enabling or creating.
        /// </summary>
        int StaticFileWebserverPort { get; set; }

        /// <summary>
        /// Gets or sets the admin username for the static file webserver.
        /// </summary>
        string StaticFileWebserverUsername { get; set; }

        /// <summary>
        /// Gets or sets the admin password for the static file webserver.
        /// </summary>
        string StaticFileWebserverPassword { get; set; }

        /// <summary>
        /// Sets the new SYMPHOLIGHT stream (NEO) DB password.
        /// </summary>
        /// <param name="clearTextPassword">Password to be set. String.Empty to remove the password.</param>
        void SetDatabasePassword( string clearTextPassword );

        /// <summary>
        /// Gets the configured SYMPHOLIGHT stream (NEO) DB password.
        /// </summary>
        /// <returns>Password to be set. String.Empty if there is no password.</returns>
        string GetDatabasePassword();

        /// <summary>
        /// Sets the new SSL certificate password.
        /// </summary>
        /// <param name="clearTextPassword">Password to be set. String.Empty or null to remove the password.</param>
        void SetSslCertificatePassword( string clearTextPassword );

        /// <summary>
        /// Gets the configured SSL certificate password.
        /// </summary>
        /// <returns>Password to be set. Null or String.Empty if there is no password.</returns>
        string GetSslCertificatePassword();

        /// <summary>
        /// Get the configured back up partner address as an IPAddress instance.
        /// </summary>
        /// <returns>The back up partner's IP address.</returns>
        IPAddress GetBackupPartnerAddress();

		/// <summary>
		/// Serializes the configuration object into the given stream.
		/// </summary>
		/// <param name="xmlStream">The stream to fill with the serialized configuration object.</param>
		void SaveToXml( Stream xmlStream );

		/// <summary>
		/// Serializes the configuration object into an xml file.
		/// </summary>
		/// <param name="pathHelper">The path helper to be used to get the file path.</param>
		/// <returns>The path to the saved configuration xml file.</returns>
		string SaveToFile( IPathHelper pathHelper );
    }
}
