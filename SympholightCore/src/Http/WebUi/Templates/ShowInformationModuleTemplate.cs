namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Overview of the loaded project: name, save date, layouts, devices, credits and sequences.
    /// Devices that are offline and missing credits are marked as errors.
    /// </summary>
    internal sealed class ShowInformationModuleTemplate : WebUiTemplateBase
    {
        public ShowInformationModuleTemplate(string showName, string saveDate, string layoutSummary, string deviceSummary,
                                             string creditSummary, bool hasOfflineDevices, bool hasMissingCredits, string sequenceSummary)
        {
            ShowName = showName;
            SaveDate = saveDate;
            LayoutSummary = layoutSummary;
            DeviceSummary = deviceSummary;
            CreditSummary = creditSummary;
            HasOfflineDevices = hasOfflineDevices;
            HasMissingCredits = hasMissingCredits;
            SequenceSummary = sequenceSummary;
        }

        public string ShowName { get; }

        public string SaveDate { get; }

        public string LayoutSummary { get; }

        public string DeviceSummary { get; }

        public string CreditSummary { get; }

        public bool HasOfflineDevices { get; }

        public bool HasMissingCredits { get; }

        public string SequenceSummary { get; }

        public override string TransformText()
        {
            BeginTab("Project Information");
            Write("<table>\r\n");
            WriteRow("Project", ShowName);
            WriteRow("Saved", SaveDate);
            WriteRow("Layouts", LayoutSummary);
            Write("<tr" + (HasOfflineDevices ? " class=\"Error\"" : string.Empty) + "><th>Devices</th><td>" + Html(DeviceSummary) + "</td></tr>\r\n");
            Write("<tr" + (HasMissingCredits ? " class=\"Error\"" : string.Empty) + "><th>Credits</th><td>" + Html(CreditSummary) + "</td></tr>\r\n");
            WriteRow("Sequences", SequenceSummary);
            Write("</table>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }
    }
}
