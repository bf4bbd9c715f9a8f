using System;
using Torverex.Base.Utils;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Forms of the time zone, the date and time, and the NTP server.
    /// </summary>
    internal sealed class TimeSettingsModuleTemplate : WebUiTemplateBase
    {
        private readonly IDateTimeProvider _dateTimeProvider;

        public TimeSettingsModuleTemplate(IDateTimeProvider dateTimeProvider, int timezoneIndex, bool canSetDateTime, string ntpServer, string errorMessage, string successMessage)
        {
            _dateTimeProvider = dateTimeProvider;
            TimezoneIndex = timezoneIndex;
            CanSetDateTime = canSetDateTime;
            NtpServer = ntpServer;
            ErrorMessage = errorMessage;
            SuccessMessage = successMessage;
        }

        public int TimezoneIndex { get; }

        public bool CanSetDateTime { get; }

        public string NtpServer { get; }

        public string ErrorMessage { get; }

        public string SuccessMessage { get; }

        public override string TransformText()
        {
            BeginTab("Time Settings");
            WriteMessages(ErrorMessage, null, SuccessMessage);
            EndTab();

            BeginForm("Time Zone", "timeZoneSettings");
            Write("<tr><th><label for=\"timeZone\">Time zone</label></th><td><select id=\"timeZone\" name=\"timeZone\">\r\n");
            Write("<option value=\"-1\"" + (TimezoneIndex == -1 ? " selected" : string.Empty) + ">(system)</option>\r\n");
            for (int i = 0; i < _dateTimeProvider.Timezones.Count; i++)
            {
                Write("<option value=\"" + i + "\"" + (i == TimezoneIndex ? " selected" : string.Empty) + ">" + Html(_dateTimeProvider.Timezones[i].DisplayName) + "</option>\r\n");
            }
            Write("</select></td></tr>\r\n");
            EndForm();

            if (CanSetDateTime)
            {
                DateTime now = DateTime.Now;
                BeginForm("Date and Time", "dateTimeSettings");
                WriteInput("Day", "dateTimeDay", now.Day);
                WriteInput("Month", "dateTimeMonth", now.Month);
                WriteInput("Year", "dateTimeYear", now.Year);
                WriteInput("Hour", "dateTimeHour", now.Hour);
                WriteInput("Minute", "dateTimeMinute", now.Minute);
                WriteInput("Second", "dateTimeSecond", now.Second);
                EndForm();
            }

            BeginForm("NTP Server", "ntpServer");
            WriteInput("NTP server", "ntpServer", NtpServer);
            Write("<tr><th>Synchronize now</th><td><input type=\"checkbox\" name=\"action\" value=\"synchronize\"></td></tr>\r\n");
            EndForm();
            return GenerationEnvironment.ToString();
        }
    }
}
