namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form of the main Core settings, and the data collection ticket upload with its actions.
    /// </summary>
    internal sealed class MainSettingsModuleTemplate : WebUiTemplateBase
    {
        public MainSettingsModuleTemplate(string deviceName, string engineFps, bool autoRestoreShow, int autoSaveInterval,
            bool automaticNodeReplacement, string maximumLogFileAge, bool logDebugToFile, bool isEbusLoggingEnabled,
            string errorMessage, string successMessage)
        {
            DeviceName = deviceName;
            EngineFps = engineFps;
            AutoRestoreShow = autoRestoreShow;
            AutoSaveInterval = autoSaveInterval;
            AutomaticNodeReplacement = automaticNodeReplacement;
            MaximumLogFileAge = maximumLogFileAge;
            LogDebugToFile = logDebugToFile;
            IsEbusLoggingEnabled = isEbusLoggingEnabled;
            ErrorMessage = errorMessage;
            SuccessMessage = successMessage;
        }

        public string DeviceName { get; }

        public string EngineFps { get; }

        public bool AutoRestoreShow { get; }

        public int AutoSaveInterval { get; }

        public bool AutomaticNodeReplacement { get; }

        public string MaximumLogFileAge { get; }

        public bool LogDebugToFile { get; }

        public bool IsEbusLoggingEnabled { get; }

        public string ErrorMessage { get; }

        public string SuccessMessage { get; }

        public override string TransformText()
        {
            BeginForm("Main Settings", "mainSettings");
            WriteMessages(ErrorMessage, null, SuccessMessage);
            WriteInput("Device name", "deviceName", DeviceName);
            WriteInput("Engine FPS (1-60)", "engineFps", EngineFps);
            WriteCheckBox("Restore the last show at start", "autoRestoreShow", AutoRestoreShow);
            WriteInput("Auto save interval (minutes, 0 = off)", "autoSaveInterval", AutoSaveInterval);
            WriteCheckBox("Automatic node replacement", "automaticNodeReplacementMode", AutomaticNodeReplacement);
            WriteInput("Maximum log file age (days)", "maximumLogFileAge", MaximumLogFileAge);
            WriteCheckBox("Write debug messages to the log file", "logDebugToFile", LogDebugToFile);
            WriteCheckBox("eBus logging", "isEbusLoggingEnabled", IsEbusLoggingEnabled);
            EndForm();

            BeginForm("Data Collection", "dataCollectionConfig");
            Write("<tr><td><button type=\"submit\" name=\"action\" value=\"disableDataCollection\">Disable data collection</button></td>" +
                  "<td><button type=\"submit\" name=\"action\" value=\"updateTopology\">Update topology</button></td></tr>" + System.Environment.NewLine);
            Write("</table>" + System.Environment.NewLine + "</form>" + System.Environment.NewLine + "</div>" + System.Environment.NewLine);

            BeginForm("Data Collection Ticket", null, true, "?fileHandler");
            Write("<tr><th><label for=\"ticketFile\">Ticket file</label></th><td><input type=\"file\" id=\"ticketFile\" name=\"ticketFile\"></td></tr>" + System.Environment.NewLine);
            EndForm("Upload");
            return GenerationEnvironment.ToString();
        }
    }
}
