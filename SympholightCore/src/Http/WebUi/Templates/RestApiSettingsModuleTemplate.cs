namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form of the REST API settings; a multipart form, since it carries the SSL certificate file.
    /// </summary>
    internal sealed class RestApiSettingsModuleTemplate : WebUiTemplateBase
    {
        public RestApiSettingsModuleTemplate(bool enableRestHttp, bool enableRestHttps, bool allowConfigurationChange, bool useOwnSslCertificate,
            string sslCertificateFilename, string sslCertificatePassword, string errorMessage, string validationMessage)
        {
            EnableRestHttp = enableRestHttp;
            EnableRestHttps = enableRestHttps;
            AllowConfigurationChange = allowConfigurationChange;
            UseOwnSslCertificate = useOwnSslCertificate;
            SslCertificateFilename = sslCertificateFilename;
            SslCertificatePassword = sslCertificatePassword;
            ErrorMessage = errorMessage;
            ValidationMessage = validationMessage;
        }

        public bool EnableRestHttp { get; }

        public bool EnableRestHttps { get; }

        public bool AllowConfigurationChange { get; }

        public bool UseOwnSslCertificate { get; }

        public string SslCertificateFilename { get; }

        public string SslCertificatePassword { get; }

        public string ErrorMessage { get; }

        public string ValidationMessage { get; }

        public override string TransformText()
        {
            if (!AllowConfigurationChange)
            {
                BeginTab("REST API Settings");
                WriteMessages(ErrorMessage, null, ValidationMessage);
                Write("<table>\r\n");
                WriteRow("REST API over HTTP", EnableRestHttp);
                WriteRow("REST API over HTTPS", EnableRestHttps);
                WriteRow("Own SSL certificate", UseOwnSslCertificate ? SslCertificateFilename : "no");
                Write("</table>\r\n");
                EndTab();
                return GenerationEnvironment.ToString();
            }

            BeginForm("REST API Settings", "restApiSettings", true, "?multipartFormData");
            WriteMessages(ErrorMessage, null, ValidationMessage);
            WriteCheckBox("REST API over HTTP", "enableRestHttp", EnableRestHttp);
            WriteCheckBox("REST API over HTTPS", "enableRestHttps", EnableRestHttps);
            WriteCheckBox("Use own SSL certificate", "useOwnSslCertificate", UseOwnSslCertificate);
            WriteRow("Current certificate", SslCertificateFilename);
            Write("<tr><th><label for=\"certificateFile\">Certificate file</label></th><td><input type=\"file\" id=\"certificateFile\" name=\"certificateFile\"></td></tr>\r\n");
            WriteInput("Certificate password", "certificatePassword", string.Empty, "password");
            EndForm();
            return GenerationEnvironment.ToString();
        }
    }
}
