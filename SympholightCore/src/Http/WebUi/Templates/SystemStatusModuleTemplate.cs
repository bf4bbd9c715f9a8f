namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Status table of the controller: identity, licence and dongle, engine, runtimes,
    /// temperatures (out-of-range values marked as errors), load, memory and backup and data
    /// collection state. The error message may hold links and is written as it is; values that
    /// were not measured (null) are left out.
    /// </summary>
    internal sealed class SystemStatusModuleTemplate : WebUiTemplateBase
    {
        public SystemStatusModuleTemplate(string name, string instanceId, string hardwareName, string serverVersion, string licenseStatus,
                                          bool isMuted, string engineState, string deviceRuntime, string deviceHoursRuntime,
                                          string deviceHoursRuntimeDuty, string powerCycles, string temperatureMain, bool mainTemperatureOutOfSpec,
                                          string temperatureAux, bool auxTemperatureOutOfSpec, string onlineDevices, string systemLoad,
                                          string freeMemory, string lateDatagrams, string backupStatus, string dataCollectionStatus,
                                          string dataCollectionTargetStatus, int keyMode, string keyFeatures, string errorMessage)
        {
            Name = name;
            InstanceId = instanceId;
            HardwareName = hardwareName;
            ServerVersion = serverVersion;
            LicenseStatus = licenseStatus;
            IsMuted = isMuted;
            EngineState = engineState;
            DeviceRuntime = deviceRuntime;
            DeviceHoursRuntime = deviceHoursRuntime;
            DeviceHoursRuntimeDuty = deviceHoursRuntimeDuty;
            PowerCycles = powerCycles;
            TemperatureMain = temperatureMain;
            MainTemperatureOutOfSpec = mainTemperatureOutOfSpec;
            TemperatureAux = temperatureAux;
            AuxTemperatureOutOfSpec = auxTemperatureOutOfSpec;
            OnlineDevices = onlineDevices;
            SystemLoad = systemLoad;
            FreeMemory = freeMemory;
            LateDatagrams = lateDatagrams;
            BackupStatus = backupStatus;
            DataCollectionStatus = dataCollectionStatus;
            DataCollectionTargetStatus = dataCollectionTargetStatus;
            KeyMode = keyMode;
            KeyFeatures = keyFeatures;
            ErrorMessage = errorMessage;
        }

        public string Name { get; }

        public string InstanceId { get; }

        public string HardwareName { get; }

        public string ServerVersion { get; }

        public string LicenseStatus { get; }

        public bool IsMuted { get; }

        public string EngineState { get; }

        public string DeviceRuntime { get; }

        public string DeviceHoursRuntime { get; }

        public string DeviceHoursRuntimeDuty { get; }

        public string PowerCycles { get; }

        public string TemperatureMain { get; }

        public bool MainTemperatureOutOfSpec { get; }

        public string TemperatureAux { get; }

        public bool AuxTemperatureOutOfSpec { get; }

        public string OnlineDevices { get; }

        public string SystemLoad { get; }

        public string FreeMemory { get; }

        public string LateDatagrams { get; }

        public string BackupStatus { get; }

        public string DataCollectionStatus { get; }

        public string DataCollectionTargetStatus { get; }

        public int KeyMode { get; }

        public string KeyFeatures { get; }

        public string ErrorMessage { get; }

        public override string TransformText()
        {
            BeginTab("System Status");
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                Write("<p class=\"Error\">" + ErrorMessage + "</p>\r\n");
            }
            Write("<table>\r\n");
            WriteRow("Name", Name);
            WriteRow("Instance ID", InstanceId);
            WriteRow("Hardware", HardwareName);
            WriteRow("Version", ServerVersion);
            WriteRow("License", LicenseStatus);
            WriteRow("Key mode", KeyMode);
            WriteRow("Key features", KeyFeatures);
            Write("<tr" + (IsMuted ? " class=\"Error\"" : string.Empty) + "><th>Output</th><td>" + (IsMuted ? "muted" : "active") + "</td></tr>\r\n");
            WriteRow("Engine", EngineState);
            WriteRow("Runtime", DeviceRuntime);
            WriteOptionalRow("Operating hours", DeviceHoursRuntime);
            WriteOptionalRow("Operating hours (duty)", DeviceHoursRuntimeDuty);
            WriteOptionalRow("Power cycles", PowerCycles);
            WriteTemperatureRow("Temperature", TemperatureMain, MainTemperatureOutOfSpec);
            WriteTemperatureRow("Temperature (auxiliary)", TemperatureAux, AuxTemperatureOutOfSpec);
            WriteRow("Online devices", OnlineDevices);
            WriteOptionalRow("System load", SystemLoad);
            WriteOptionalRow("Free memory", FreeMemory);
            WriteRow("Late datagrams", LateDatagrams);
            WriteRow("Backup", BackupStatus);
            WriteRow("Data collection", DataCollectionStatus);
            WriteRow("Data collection target", DataCollectionTargetStatus);
            Write("</table>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }

        private void WriteOptionalRow(string name, string value)
        {
            if (value != null)
            {
                WriteRow(name, value);
            }
        }

        private void WriteTemperatureRow(string name, string value, bool isOutOfSpec)
        {
            if (value != null)
            {
                Write("<tr" + (isOutOfSpec ? " class=\"Error\"" : string.Empty) + "><th>" + Html(name) + "</th><td>" + Html(value) + "</td></tr>\r\n");
            }
        }
    }
}
