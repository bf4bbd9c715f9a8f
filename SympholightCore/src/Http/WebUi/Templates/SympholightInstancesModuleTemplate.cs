using System.Collections.Generic;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Table of the other Sympholight instances on the network with their status colour, name,
    /// versions, address, temperature and show.
    /// </summary>
    internal sealed class SympholightInstancesModuleTemplate : WebUiTemplateBase
    {
        /// <summary>
        /// One remote instance as shown in the table.
        /// </summary>
        internal sealed class InstanceInfo
        {
            public InstanceInfo(string name, string softwareVersion, string hardwareVersion, string ipAddress, string port, string temperature,
                bool temperatureHasError, string showName, string saveDate, string statusColor)
            {
                Name = name;
                SoftwareVersion = softwareVersion;
                HardwareVersion = hardwareVersion;
                IpAddress = ipAddress;
                Port = port;
                Temperature = temperature;
                TemperatureHasError = temperatureHasError;
                ShowName = showName;
                SaveDate = saveDate;
                StatusColor = statusColor;
            }

            public string Name { get; }

            public string SoftwareVersion { get; }

            public string HardwareVersion { get; }

            public string IpAddress { get; }

            public string Port { get; }

            public string Temperature { get; }

            public bool TemperatureHasError { get; }

            public string ShowName { get; }

            public string SaveDate { get; }

            public string StatusColor { get; }
        }

        /// <param name="isNotPost">True for every request that is not a POST; the module tells
        /// nothing of what it changes, so the page is the same either way.</param>
        public SympholightInstancesModuleTemplate(bool isNotPost)
        {
            IsNotPost = isNotPost;
        }

        public bool IsNotPost { get; }

        public List<InstanceInfo> InstanceInformation { get; } = new List<InstanceInfo>();

        public override string TransformText()
        {
            BeginTab("Sympholight Instances");
            Write("<table>\r\n<tr><th>Status</th><th>Name</th><th>Software</th><th>Hardware</th><th>IP address</th><th>Port</th><th>Temperature</th><th>Show</th><th>Saved</th></tr>\r\n");
            foreach (var instance in InstanceInformation)
            {
                Write("<tr><td style=\"background-color:" + Html(instance.StatusColor) + "\"></td><td>" + Html(instance.Name) + "</td><td>" + Html(instance.SoftwareVersion) +
                      "</td><td>" + Html(instance.HardwareVersion) + "</td><td>" + Html(instance.IpAddress) + "</td><td>" + Html(instance.Port) +
                      "</td><td" + (instance.TemperatureHasError ? " class=\"Error\"" : string.Empty) + ">" + Html(instance.Temperature) +
                      "</td><td>" + Html(instance.ShowName) + "</td><td>" + Html(instance.SaveDate) + "</td></tr>\r\n");
            }
            Write("</table>\r\n");
            EndTab();
            return GenerationEnvironment.ToString();
        }
    }
}
