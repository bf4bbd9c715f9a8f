using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using SympholightCore.ActionPad;
using SympholightCore.AppConfiguration;
using SympholightCore.Http.ActionPadHandler;
using SympholightCore.Http.Core;
using SympholightCore.Http.UPnP;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Xunit;

namespace Torverex.Tests.CoreHttp
{
    /// <summary>
    /// The SOAP key-value service of <c>/upnp/Service/</c> on the keys of a show's content, as the
    /// core's web server joins it, and an ActionPad of the show served at <c>/ActionPad2/</c> and
    /// driven as its panel drives it: the page names the settings key, the settings name the
    /// control's action key, and a control change is a SetValues on that key.
    /// </summary>
    // sets the static MediaImagePropertyType.Instance.MediaManager (??=) that the content and ActionPad tests set and read
    [Collection("IoC")]
    public sealed class KeyValueServiceTests : IDisposable
    {
        private const string Service = "urn:schemas-upnp-org:service:TransactionalKeyValueService:1";

        private readonly string _root = Path.Combine(Path.GetTempPath(), "kvs_" + Guid.NewGuid().ToString("N"));
        private readonly DesignTimeContent _content = new DesignTimeContent("Show");
        private readonly RuntimeContent _runtimeContent = new RuntimeContent();
        private readonly HttpServer _server;
        private readonly HttpClient _client;

        public KeyValueServiceTests()
        {
            Torverex.Tests.Content.ContentTestSetup.Prepare();
            var mediaManager = new MediaManager(Path.Combine(_root, "media"));
            MediaImagePropertyType.Instance.MediaManager ??= mediaManager;
            _runtimeContent.Register(new ApContentFactory());
            _runtimeContent.Register(new ApTabFactory());
            _runtimeContent.Register(new ApSliderFactory());
            int port = LoopbackPort.Free();
            _server = new HttpServer(new UserAuthorization(new SympholightConfiguration())) { NetworkInterface = "127.0.0.1", Port = port };
            _server.AddHandler(new ActionPad2Handler(_runtimeContent, mediaManager, null, Path.Combine(_root, "GuiEditor")));
            _server.AddHandler(new UpnPServiceHandler(_runtimeContent));
            _server.Start();
            _client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromSeconds(15) };
            _client.DefaultRequestHeaders.ConnectionClose = true;
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        private string Soap(string action, string body, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, "upnp/Service/")
            {
                Content = new StringContent("<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><u:" + action +
                                            " xmlns:u=\"" + Service + "\">" + body + "</u:" + action + "></s:Body></s:Envelope>", Encoding.UTF8, "text/xml")
            };
            request.Headers.Add("SOAPACTION", "\"" + Service + "#" + action + "\"");
            using (var response = _client.Send(request))
            {
                string text = response.Content.ReadAsStringAsync().Result;
                Assert.True(expected == response.StatusCode, text);
                return WebUtility.HtmlDecode(text);
            }
        }

        private string Value(string key)
        {
            string answer = Soap("GetValues", "<Keys><KeySet><Key name=\"" + key + "\"/></KeySet></Keys>");
            return Regex.Match(answer, "<Value index=\"0\" value=\"(.*)\" />").Groups[1].Value;
        }

        [Fact]
        public void Slider_Key_Is_Described_Read_Set_And_Reported_As_Changed()
        {
            var spec = _content.CreateObject(ApSlider.Type);
            spec.SetPropertyValue(BaseContentClass.PropertyIdentifier, "Fader1");
            var slider = _runtimeContent.Create(spec);
            string key = "ApSlider/" + spec.ID + "/" + ApSlider.PropertyFaderValue.Identifier;
            string keys = "<Keys><KeySet><Key name=\"" + key + "\"/></KeySet></Keys>";

            Assert.Contains("name=\"" + key + "\"", Soap("GetKeyDescription", string.Empty));
            string handle = Regex.Match(Soap("Subscribe", keys), "<Handle>([^<]+)</Handle>").Groups[1].Value;
            Assert.True(Guid.TryParse(handle, out _), handle);
            string before = DateTime.UtcNow.AddSeconds(-1).ToString("o");

            Soap("SetValues", "<Values><KeyValues><KeyValue name=\"" + key + "\"><Value index=\"0\" value=\"42.5\"/></KeyValue></KeyValues></Values>");
            Assert.Equal(42.5, slider.GetProperty(ApSlider.PropertyFaderValue).Value);
            // The engine cleans the content up at every frame.
            _runtimeContent.Cleanup();

            Assert.Contains("value=\"42.5\"", Soap("GetValues", keys));
            Assert.Contains("value=\"42.5\"", Soap("GetChangedValues", "<Timestamp>" + before + "</Timestamp>" + keys));
            Assert.Contains("value=\"42.5\"", Soap("GetSubscribedValues", "<Handle>" + handle + "</Handle><Timestamp>" + before + "</Timestamp>"));
            Assert.Contains("UnsubscribeResponse", Soap("Unsubscribe", "<Handle>" + handle + "</Handle>"));
            Assert.Contains("<errorCode>402</errorCode>", Soap("Unsubscribe", "<Handle>" + handle + "</Handle>", HttpStatusCode.InternalServerError));
            Assert.Contains("<errorCode>600</errorCode>", Soap("SetValues", "<Values><KeyValues><KeyValue name=\"" + key + "\"><Value index=\"0\" value=\"loud\"/></KeyValue></KeyValues></Values>", HttpStatusCode.InternalServerError));
        }

        [Fact]
        public void Panel_Page_Leads_To_The_Slider_Whose_Control_Change_Is_Taken()
        {
            var slider = _content.CreateObject(ApSlider.Type);
            slider.SetPropertyValue(ApBasic.PropertyId, "slider1");
            slider.SetPropertyValue(ApBasic.PropertyParentId, "tab1");
            var tab = _content.CreateObject(ApTab.Type);
            tab.SetPropertyValue(ApBasic.PropertyId, "tab1");
            tab.SetPropertyValue(ApTab.PropertyText, "Main");
            tab.SetPropertyValue(ApTab.PropertyChildItems, new CollectionPropertyValue<DesignTimeContentObject>(slider));
            var panel = _content.CreateObject(ApContent.Type);
            panel.SetPropertyValue(BaseContentClass.PropertyDisplayName, "Stage Panel");
            panel.SetPropertyValue(ApContent.PropertyItems, new CollectionPropertyValue<DesignTimeContentObject>(tab));
            var runtimePanel = _runtimeContent.Create(panel);
            var runtimeSlider = _runtimeContent.GetInstance(slider.ID, false);
            Assert.NotNull(runtimeSlider);

            string page = WebUtility.UrlDecode(_client.GetStringAsync("ActionPad2/").Result);
            Assert.Contains("<meta name=\"devices\" content=\"1;Stage Panel|0;\">", page);
            string settingsKey = Regex.Match(page, "\"SettingsRequest\":\"([^\"]+)\"").Groups[1].Value.Replace("\\/", "/");
            Assert.Equal("ApContent/" + panel.ID + "/Settings", settingsKey);

            string tabSettingsKey = "ApTab/" + tab.ID + "/Settings";
            Assert.Contains("\"ID\":\"tab1\"", Value(settingsKey));
            // The tab's settings carry its controls' settings as JSON strings.
            string actionKey = Regex.Match(Value(tabSettingsKey).Replace("\\", string.Empty), "\"ActionKey\":\"([^\"]+)\"").Groups[1].Value;
            Assert.Equal("ApSlider/" + slider.ID + "/" + ApSlider.PropertyFaderValue.Identifier, actionKey);

            Soap("SetValues", "<Values><KeyValues><KeyValue name=\"" + actionKey + "\"><Value index=\"0\" value=\"64\" setCount=\"1\" clientIdentifier=\"panel\"/></KeyValue></KeyValues></Values>");
            Assert.Equal(64.0, runtimeSlider.GetProperty(ApSlider.PropertyFaderValue).Value);
            // The same change sent again (same set count) is not taken twice.
            Assert.Contains("<errorCode>600</errorCode>", Soap("SetValues", "<Values><KeyValues><KeyValue name=\"" + actionKey + "\"><Value index=\"0\" value=\"20\" setCount=\"1\" clientIdentifier=\"panel\"/></KeyValue></KeyValues></Values>", HttpStatusCode.InternalServerError));
            Assert.Equal(64.0, runtimeSlider.GetProperty(ApSlider.PropertyFaderValue).Value);
            GC.KeepAlive(runtimePanel);
        }
    }
}
