using System;
using System.Net;
using Torverex.Contracts.Internal;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using SympholightCore.Http.ActionPadHandler;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi;

namespace SympholightCore.Http.MainHandler
{
	[System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "17.0.0.0")]
	internal class HttpMainPageTemplate : HttpMainPageTemplateBase
	{
		public readonly static string ServerVersion = typeof(HttpMainPageTemplate).Assembly.GetName().Version.ToString();

		private readonly static string _copyrightInfo = GetCopyrightString();
		public readonly string CopyrightInfo = _copyrightInfo;

		private const string PageStyle =
			"* {\r\n\tfont-family: Verdana;\r\n}\r\n\t\t\r\n" +
			"html, body {\r\n\theight: 100%;\r\n}\r\n\r\n" +
			"body {\r\n\tmargin: 0px;\r\n}\r\n\r\n" +
			"#background {\r\n" +
			"\theight:auto !important; /* normale Browser */\r\n" +
			"\theight:100%; /* IE6: setzt dies wie min-height um*/\r\n" +
			"\tmin-height:100%; /* normale Browser */\r\n" +
			"\tbackground: #121720; /* Old browsers */\r\n" +
			"\tbackground: -moz-linear-gradient(top, #121720 0%, #0c0f16 100%); /* FF3.6-15 */\r\n" +
			"\tbackground: -webkit-linear-gradient(top, #121720 0%,#0c0f16 100%); /* Chrome10-25,Safari5.1-6 */\r\n" +
			"\tbackground: linear-gradient(to bottom, #121720 0%,#0c0f16 100%); /* W3C, IE10+, FF16+, Chrome26+, Opera12+, Safari7+ */\r\n" +
			"}\r\n\r\n" +
			"#content {\r\n\tpadding:50px;\r\n\ttext-align: center;\r\n}\r\n\r\n" +
			".buttonSpacing {\r\n\twidth:50px;\r\n}\r\n\r\n" +
			".buttonTable {\r\n\tmargin: 50px auto 50px auto;\r\n}\r\n\r\n" +
			"a.button {\r\n" +
			"\tborder-radius: 15px 15px 15px 15px;\r\n" +
			"\t-moz-border-radius: 15px 15px 15px 15px;\r\n" +
			"\t-webkit-border-radius: 15px 15px 15px 15px;\r\n" +
			"\tborder: 2px solid #5A5A5A;\r\n" +
			"\tcolor: #EEEEEE;\r\n" +
			"\ttext-align:center;\r\n" +
			"\twidth:300px;\r\n" +
			"\theight:200px;\r\n" +
			"\tdisplay:block;\r\n" +
			"\tline-height:200px;\r\n" +
			"\tbackground-color:#5A5A5A;\r\n" +
			"\ttext-decoration:none;\r\n" +
			"\tfont-size:30px;\r\n" +
			"}\r\n\r\n" +
			"a.button:hover {\r\n\tcolor: #FFFFFF;\r\n\tbackground-color: #686868;\r\n}\r\n\r\n" +
			"#LicenseAreaMain a:link {\r\ncolor: white;\r\n}\r\n\r\n" +
			"#LicenseAreaMain a:visited {\r\ncolor: white;\r\n}\r\n\r\n" +
			"#LicenseAreaMain a:hover {\r\ncolor: white;\r\n}\r\n\r\n" +
			"#LicenseAreaMain a:active {\r\ncolor: white;\r\n}\r\n\r\n" +
			"#LicenseAreaMain div {\r\ncolor: white;\r\n}\r\n\r\n";

		private static string GetCopyrightString()
		{
			var assembly = System.Reflection.Assembly.GetExecutingAssembly();
			object[] attributes = assembly.GetCustomAttributes(false);
			foreach (object attribute in attributes)
			{
				System.Reflection.AssemblyCopyrightAttribute copyrightAttribute = attribute as System.Reflection.AssemblyCopyrightAttribute;
				if (copyrightAttribute != null)
				{
					return copyrightAttribute.Copyright;
				}
			}

			return "Copyright © Selraren Technologies Europe GmbH";
		}

		public readonly string ThirdPartyLicensesDocumentPath;

		public HttpMainPageTemplate(string deviceName, IPlatformFeatures platformFeatures)
		{
			DeviceName = deviceName;
			ThirdPartyLicensesDocumentPath = platformFeatures.ThirdPartyLicensesDocumentPath;
		}

		public string DeviceName { get; }

		public virtual string TransformText()
		{
			// page head with title and style sheet
			Write("<!DOCTYPE html>\r\n<html>\r\n\t<head>\r\n\t\t<title>");
			Write(ToStringHelper.ToStringWithCulture(DeviceName));
			Write(" - e:cue Sympholight ");
			Write(ToStringHelper.ToStringWithCulture(ServerVersion));
			Write("</title>\r\n\t\t<style>\r\n");
			Write(PageStyle);
			Write("\t\t</style>\r\n\t</head>\r\n");

			// body with logo and navigation buttons
			Write("\t<body>\r\n\t\t<div id=\"background\">\r\n\t\t\t<div id=\"content\">\r\n");
			Write("\t\t\t\t<div class=\"logo\">\r\n\t\t\t\t\t<img src=\"/webui/img/logo_big.png\" alt=\"e:cue Sympholight ");
			Write(ToStringHelper.ToStringWithCulture(ServerVersion));
			Write("\">\r\n\t\t\t\t</div>\r\n");
			Write("\t\t\t\t<table class=\"buttonTable\">\r\n\t\t\t\t\t<tr>\r\n");
			Write("\t\t\t\t\t\t<td><a class=\"button\" href=\"/ActionPad2/ActionPad2.html\">ActionPad</a></td>\r\n");
			Write("\t\t\t\t\t\t<td class=\"buttonSpacing\">&nbsp;</td>\r\n");
			Write("\t\t\t\t\t\t<td><a class=\"button\" href=\"/webui\">Configuration</a></td>\r\n");
			Write("\t\t\t\t\t<tr>\r\n\t\t\t\t</table>\r\n");

			// license area
			Write("\t\t\t\t<div id=\"LicenseAreaMain\">\r\n");
			Write("\t\t\t\t\t<div style=\"margin-bottom: 12px\"><a href=\"/webui/docs/EULA.rtf\" download=\"EULA.rtf\">End User License Agreement</a></div>\r\n");
			if (!string.IsNullOrEmpty(ThirdPartyLicensesDocumentPath))
			{
				Write("\t\t\t\t\t<div style=\"margin-bottom: 12px\"><a href=\"/ThirdPartyLicenses/sympl-core-s-3rd-party-bom.xlsx\" target=\"_blank\">3rd Party Licenses Disclosure</a></div>\r\n");
			}
			Write("\t\t\t\t\t<div>");
			Write(ToStringHelper.ToStringWithCulture(CopyrightInfo));
			Write("</div>\r\n\t\t\t\t</div>\r\n\t\t\t</div>\r\n\t\t</div>\r\n\t</body>\r\n</html>");

			return GenerationEnvironment.ToString();
		}
	}

	/// <summary>
	/// A simple HTTP request handler for /
	/// </summary>
	internal sealed class HttpMainHandler : IHttpRequestHandler
	{
		private const string Charset = "text/html; charset=utf-8";

		private readonly ActionPad2Handler _actionPad2Handler;
		private readonly AdministrativeWebUi _administrativeWebUi;
		private readonly IHttpRequestHandler _logDirectoryHandler;
		private readonly IENetSympholightDataProvider _dataProvider;
		private readonly IPlatformFeatures _platformFeatures;

		public HttpMainHandler(ActionPad2Handler actionPad2Handler, AdministrativeWebUi administrativeWebUi,
			IHttpRequestHandler logDirectoryHandler, IENetSympholightDataProvider dataProvider,
			IPlatformFeatures platformFeatures)
		{
			_actionPad2Handler = actionPad2Handler;
			_administrativeWebUi = administrativeWebUi;
			_logDirectoryHandler = logDirectoryHandler;
			_dataProvider = dataProvider;
			_platformFeatures = platformFeatures;
		}

		public string Key
		{
			get { return "/"; }
		}

		public bool RequiresAuthentication(HttpServer server, string url)
		{
			switch (url)
			{
				case "/ActionPad2":
					return _actionPad2Handler.RequiresAuthentication(server, _actionPad2Handler.Key);
				case "/webui":
					return _administrativeWebUi.RequiresAuthentication(server, _administrativeWebUi.Key);
				case "/logs":
					if (_logDirectoryHandler != null)
					{
						return _logDirectoryHandler.RequiresAuthentication(server, _logDirectoryHandler.Key);
					}
					break;
			}
			return false;
		}

		public void Handle(HttpContext context)
		{
			switch (context.Request.Url.AbsolutePath)
			{
				case "":
				case "/":
					HttpMainPageTemplate template = new HttpMainPageTemplate(_dataProvider.LocalName, _platformFeatures);

					context.SendAndClose(template.TransformText(), Charset);
					return;
				case "/ActionPad2":
					_actionPad2Handler.Handle(context);
					return;
				case "/webui":
					_administrativeWebUi.Handle(context);
					return;
				case "/logs":
					if (_logDirectoryHandler != null)
					{
						_logDirectoryHandler.Handle(context);
						return;
					}
					break;
			}

			context.CloseWithHttpError(HttpStatusCode.NotFound, "The specified command or file was not found on this server.");
		}
	}
}
