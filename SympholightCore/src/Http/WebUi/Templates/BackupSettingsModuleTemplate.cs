using SympholightCore.Backup;
using Torverex.Contracts.Internal;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form of the backup settings and the backup controls with the current backup state.
    /// </summary>
    internal sealed class BackupSettingsModuleTemplate : WebUiTemplateBase
    {
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly IBackupManager _backupManager;

        public BackupSettingsModuleTemplate(ISympholightConfigurationInternal configuration, IBackupManager backupManager)
        {
            _configuration = configuration;
            _backupManager = backupManager;
        }

        public string FailureMessage { get; set; }

        public string SuccessMessage { get; set; }

        public override string TransformText()
        {
            BeginForm("Backup Settings", "backupSettings");
            WriteMessages(FailureMessage, null, SuccessMessage);
            WriteCheckBox("Backup enabled", "backupEnabled", _configuration.IsBackupEnabled);
            WriteCheckBox("This device is the master", "backupIsMaster", _configuration.IsBackupMaster);
            WriteInput("Partner IP address", "backupPartnerIp", _configuration.BackupPartnerAddress);
            WriteInput("Project file", "backupShowFile", _configuration.BackupProjectFilePath);
            EndForm();

            BeginForm("Backup State", "backupControls");
            WriteRow("Status", _backupManager.GetStatusString());
            WriteRow("Connection established", _backupManager.ConnectionEstablished);
            Write("<tr><td><input type=\"submit\" name=\"buttonBackupGiveControlBack\" value=\"Give control back\"></td>" +
                  "<td><input type=\"submit\" name=\"buttonBackupReset\" value=\"Reset\"></td></tr>\r\n");
            Write("</table>\r\n</form>\r\n</div>\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
