namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Overview of the licence level, the protection device and its credits and features.
    /// </summary>
    internal sealed class LicenseInfoModuleTemplate : WebUiTemplateBase
    {
        public LicenseInfoModuleTemplate(string licenseLevel, string dongleInfo, string dongleId, int creditCount, string features, string message)
        {
            LicenseLevel = licenseLevel;
            DongleInfo = dongleInfo;
            DongleId = dongleId;
            CreditCount = creditCount;
            Features = features;
            Message = message;
        }

        public string LicenseLevel { get; }

        public string DongleInfo { get; }

        public string DongleId { get; }

        public int CreditCount { get; }

        public string Features { get; }

        public string Message { get; }

        public override string TransformText()
        {
            BeginTab("License Overview");
            WriteMessages(Message, null, null);
            Write("<table>\r\n");
            WriteRow("License level", LicenseLevel);
            WriteRow("Protection", DongleInfo);
            WriteRow("Id", DongleId);
            WriteRow("Credits", CreditCount);
            WriteRow("Features", Features);
            Write("</table>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }
    }
}
