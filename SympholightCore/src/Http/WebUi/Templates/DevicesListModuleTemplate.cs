using System.Collections.Generic;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Table of the devices with their state, versions, temperature and addresses. Managed ENet
    /// devices get a reset button and, when an update is available, a firmware update button;
    /// both post actionId and deviceId.
    /// </summary>
    internal sealed class DevicesListModuleTemplate : WebUiTemplateBase
    {
        /// <summary>
        /// One device as shown in the table.
        /// </summary>
        internal sealed class DeviceInfo
        {
            public DeviceInfo(string stateColor, string name, string productKind, string softwareVersion, string temperature,
                bool isTemperatureOutOfRange, string deviceIpAddress, string connectedIpAddress, bool isUpdateAvailable,
                bool isUpdateForced, string deviceId, bool isShowElement)
            {
                StateColor = stateColor;
                Name = name;
                ProductKind = productKind;
                SoftwareVersion = softwareVersion;
                Temperature = temperature;
                IsTemperatureOutOfRange = isTemperatureOutOfRange;
                DeviceIpAddress = deviceIpAddress;
                ConnectedIpAddress = connectedIpAddress;
                IsUpdateAvailable = isUpdateAvailable;
                IsUpdateForced = isUpdateForced;
                DeviceId = deviceId;
                IsShowElement = isShowElement;
            }

            public string StateColor { get; }

            public string Name { get; }

            public string ProductKind { get; }

            public string SoftwareVersion { get; }

            public string Temperature { get; }

            public bool IsTemperatureOutOfRange { get; }

            public string DeviceIpAddress { get; }

            public string ConnectedIpAddress { get; }

            public bool IsUpdateAvailable { get; }

            public bool IsUpdateForced { get; }

            public string DeviceId { get; }

            public bool IsShowElement { get; }
        }

        public DevicesListModuleTemplate(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public List<DeviceInfo> DeviceInformation { get; } = new List<DeviceInfo>();

        public override string TransformText()
        {
            BeginTab("Devices");
            WriteMessages(null, Message, null);
            Write("<table>\r\n<tr><th>State</th><th>Name</th><th>Product</th><th>Software</th><th>Temperature</th><th>IP address</th><th>Connected to</th><th>In show</th><th></th></tr>\r\n");
            foreach (var device in DeviceInformation)
            {
                Write("<tr><td style=\"background-color:" + Html(device.StateColor) + "\"></td><td>" + Html(device.Name) + "</td><td>" + Html(device.ProductKind) +
                      "</td><td>" + Html(device.SoftwareVersion) + "</td><td" + (device.IsTemperatureOutOfRange ? " class=\"Error\"" : string.Empty) + ">" + Html(device.Temperature) +
                      "</td><td>" + Html(device.DeviceIpAddress) + "</td><td>" + Html(device.ConnectedIpAddress) + "</td><td>" + (device.IsShowElement ? "yes" : "no") + "</td><td>");
                if (!string.IsNullOrEmpty(device.DeviceId))
                {
                    WriteAction("reset", "Reset", device.DeviceId);
                    if (device.IsUpdateAvailable)
                    {
                        WriteAction("firmwareUpdate", device.IsUpdateForced ? "Update firmware (required)" : "Update firmware", device.DeviceId);
                    }
                }
                Write("</td></tr>\r\n");
            }
            Write("</table>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }

        private void WriteAction(string actionId, string label, string deviceId)
        {
            Write("<form method=\"post\" style=\"display:inline\"><input type=\"hidden\" name=\"actionId\" value=\"" + Html(actionId) + "\"><input type=\"hidden\" name=\"deviceId\" value=\"" +
                  Html(deviceId) + "\"><input type=\"submit\" value=\"" + Html(label) + "\"></form>");
        }
    }
}
