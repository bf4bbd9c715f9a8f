/*
 * Receives SOAP requests under "/upnp/Service/" without authentication and deserializes each body
 * into a SoapEnvelope. It hands the SOAPACTION header and that envelope to SoapRequestHandler.
 * SendSoapMessage and SendUpnpError are the reply paths the key/value handler uses: they serialize
 * an envelope, patch the XML text and send it as UTF-8.
 */
#region

using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using Torverex.Content.Model;
using SympholightCore.Http.Core;
using SympholightCore.Http.Soap;

#endregion

namespace SympholightCore.Http.UPnP
{
	internal class UpnPServiceHandler : IHttpRequestHandler
	{
		#region Data-Members

		private readonly ILog _log;
		private readonly SoapRequestHandler _soapRequestHandler;

		/// <summary>
		/// Each thread keeps its own serializer. It is created lazily in both Handle and
		/// SendSoapMessage because a static initializer would run on only one thread.
		/// </summary>
		[ThreadStatic]
		private static XmlSerializer _xmlSerializer;

		#endregion

		#region Constructors

		public UpnPServiceHandler(RuntimeContent runtimeContent)
		{
			this._log = LogManager.GetLogger("Log", "HTTP Server");
			this._soapRequestHandler = new SoapRequestHandler(this, runtimeContent);
		}

		#endregion

		#region Properties

		public String Key => "/upnp/Service/";

		#endregion

		#region Methods

		public bool RequiresAuthentication(HttpServer server, String url) => false;

		public void Handle(HttpContext context)
		{
			var soapAction = context.Request.Headers["SOAPACTION"];
			SoapEnvelope data;
			try
			{
				if (UpnPServiceHandler._xmlSerializer == null)
				{
					UpnPServiceHandler._xmlSerializer =
						new XmlSerializer(typeof (SoapEnvelope));
				}

				var stream = context.Request.InputStream;
				// CheckCharacters is off, so the reader does not reject characters outside the XML
				// character range.
				using (var reader = XmlReader.Create(
					stream, new XmlReaderSettings { CheckCharacters = false }))
				{
					data =
						(SoapEnvelope)
						UpnPServiceHandler._xmlSerializer.Deserialize(reader);
				}
			}
			catch (Exception ex)
			{
				// On any decode failure, both the action and the envelope are passed on as null,
				// which leaves the reply to SoapRequestHandler.
				soapAction = null;
				data = null;
				this._log.Error(
					"Exception occurred while decoding a request.", ex);
			}

			this._soapRequestHandler.HandleRequest(context, soapAction, data);
		}

		public void SendSoapMessage(HttpContext context, SoapEnvelope envelope)
		{
			using (var writer = new StringWriter())
			{
				try
				{
					if (UpnPServiceHandler._xmlSerializer == null)
					{
						UpnPServiceHandler._xmlSerializer =
							new XmlSerializer(typeof(SoapEnvelope));
					}

					UpnPServiceHandler._xmlSerializer.Serialize(
						writer, envelope, envelope.Xmlns);
					var text = writer.ToString();
					// The text is patched after serialization: an encodingStyle attribute is added
					// where the envelope prefix is declared, and empty default namespace
					// declarations are removed. The declaration is also changed to UTF-8, because
					// a StringWriter serializes as UTF-16 while the body is sent as UTF-8.
					text = text.Replace(
						"xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"",
						"xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"");
					text = text.Replace(" xmlns=\"\"", String.Empty);
					text = text.Replace(
						"<?xml version=\"1.0\" encoding=\"utf-16\"?>",
						"<?xml version=\"1.0\" encoding=\"utf-8\"?>");

					context.SendAndClose(
						text, "text/xml; charset=utf-8");
				}
				catch (Exception ex)
				{
					// A serialization or send failure is only logged, and no reply is sent from
					// here.
					this._log.Error(
						"Exception occurred while generating a SOAP message.",
						ex);
				}
			}
		}

		public void SendUpnpError(
			HttpContext context, int errorCode,
			String errorDescription)
		{
			var envelope = new SoapEnvelope()
			{
				Header = null,
				Body = new SoapBody()
				{
					Fault = new SoapFault()
					{
						FaultCode = "s:Client",
						FaultString = "UPnPError",
						Details = new SoapFaultDetails()
						{
							Content = new UpnPError()
							{
								ErrorCode = errorCode,
								ErrorDescription = errorDescription
							}
						}
					}
				}
			};

			// The status is set to 500 before the fault is sent because SendSoapMessage never
			// changes the status code.
			context.Response.StatusCode = 500;
			this.SendSoapMessage(context, envelope);
		}

		#endregion
	}
}
