using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using SympholightCore.AppConfiguration;
using SympholightCore.Http.Core;
using SympholightCore.Http.Soap;
using SympholightCore.Http.UPnP;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Xunit;

namespace Torverex.Tests.Core
{
    public class UpnPServiceTests : IDisposable
    {
        /// <summary>Runtime object of any content type, as the engine's factories build them.</summary>
        private sealed class RuntimeObject : RuntimeContentObject
        {
            public RuntimeObject(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator)
                : base(owner, type, id, designTimeObjectIdentificator)
            {
            }
        }

        private sealed class Factory : ContentObjectFactory
        {
            public Factory(ContentObjectType type) : base(type)
            {
            }

            public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            {
                return new RuntimeObject(owner, ManufacturedType, id, designTimeObjectIdentificator);
            }
        }

        private readonly HttpServer _server;
        private readonly HttpClient _client;
        private readonly RuntimeContentObject _effect;

        public UpnPServiceTests()
        {
            var content = new DesignTimeContent("Show");
            var effect = content.CreateObject(SolidIntensityEffect.Type1D);
            effect.SetPropertyValue(BaseContentClass.PropertyIdentifier, "Wash");
            var runtime = new RuntimeContent();
            runtime.Register(new Factory(SolidIntensityEffect.Type1D));
            _effect = runtime.EnforceInstance(effect);

            int port = LoopbackPort.Free();

            _server = new HttpServer(new UserAuthorization(new SympholightConfiguration())) { NetworkInterface = "127.0.0.1", Port = port };
            _server.AddHandler(new UpnPServiceHandler(runtime));
            _server.Start();
            _client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port + "/"), Timeout = TimeSpan.FromSeconds(15) };
            _client.DefaultRequestHeaders.ConnectionClose = true;
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
        }

        private string Key
        {
            get { return _effect.Type.ContentClass.DisplayName + "/" + _effect.ID + "/" + BaseContentClass.PropertyIdentifier.Identifier; }
        }

        private SoapEnvelope Call(SoapBodyContent request, string action)
        {
            var serializer = new XmlSerializer(typeof(SoapEnvelope));
            var envelope = new SoapEnvelope { Body = new SoapBody { Content = request } };
            string text;
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, envelope, envelope.Xmlns);
                text = writer.ToString().Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
            }

            var message = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, "upnp/Service/")
            {
                Content = new StringContent(text, Encoding.UTF8, "text/xml")
            };
            message.Headers.Add("SOAPACTION", "\"urn:schemas-upnp-org:service:TransactionalKeyValueService:1#" + action + "\"");
            var answer = _client.Send(message);
            Assert.True(answer.StatusCode == HttpStatusCode.OK, answer.Content.ReadAsStringAsync().Result);
            using (var stream = answer.Content.ReadAsStream())
            {
                return (SoapEnvelope)serializer.Deserialize(stream);
            }
        }

        [Fact]
        public void SetValues_Then_GetValues_Gives_The_New_Value_Of_The_Show_Object()
        {
            Call(new SoapSetValuesRequest
            {
                Values = new KeyValuesRoot
                {
                    KeyValues = new KeyValuesElement
                    {
                        KeyValue = new[] { new KeyValueElement { Name = Key, Value = new[] { new KeyValueEntry { Index = 0, Value = "Spot" } } } }
                    }
                }
            }, "SetValues");
            Assert.Equal("Spot", _effect.Identifier);

            var answer = Call(new SoapGetValuesRequest
            {
                Keys = new KeySetRoot { KeySet = new KeySetElement { Keys = new[] { new KeySetKey { Name = Key }, new KeySetKey { Name = "no/such/key" } } } }
            }, "GetValues");
            var values = ((SoapGetValuesResponse)answer.Body.Content).Values.KeyValues.KeyValue;
            Assert.Single(values);
            Assert.Equal(Key, values[0].Name);
            Assert.Equal("Spot", values[0].Value[0].Value);
        }
    }
}
