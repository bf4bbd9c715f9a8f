/*
 * Accepts an uploaded license upgrade file and applies it through the matching protection access
 * service. The file is read into memory only for POSTs to a fileHandler sub-path that is not also
 * a multipartFormData result request. The file extension chooses the target, .slduf for
 * _haspExtendedAccess and .scuf for _picExtendedAccess, each only when that service was resolved.
 * Service failure text, receive errors or exceptions become the error message, and the outcome is
 * rendered through LicenseUploadCreditsModuleTemplate.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Protection.Pic;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Provides a form to upload license upgrade files.
	/// </summary>
	internal sealed class LicenseUploadCreditsModule : IWebUiModule
	{
		private readonly IHaspExtendedAccess _haspExtendedAccess;
		private readonly IPicExtendedAccess _picExtendedAccess;

		public LicenseUploadCreditsModule()
		{
			try
			{
				_haspExtendedAccess = IoC.Get<IHaspExtendedAccess>();
			}
			catch (Exception)
			{
				_haspExtendedAccess = null;
			}

			try
			{
				_picExtendedAccess = IoC.Get<IPicExtendedAccess>();
			}
			catch (Exception)
			{
				_picExtendedAccess = null;
			}

			Title = "Upload ordered credits";
			Uri = "licenseUploadCredits";
		}

		public string Title { get; }

		public string Uri { get; }

		public bool RequiresSharedPostInput => true;

		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri,
			bool usesAuthentication, NameValueCollection postInput)
		{
			string message = null;
			string successMessage = null;

			bool isFileUploadPrepareRequest = shortUri.EndsWith("fileHandler", true,
				CultureInfo.InvariantCulture);

			bool isFileUploadResultRequest = shortUri.EndsWith("multipartFormData", true,
				CultureInfo.InvariantCulture);

			if (context.Request.HttpMethod == HttpMethod.Post && isFileUploadPrepareRequest &&
				!isFileUploadResultRequest)
			{
				try
				{
					using (var memoryStream = new MemoryStream())
					{
						// On a receive failure nothing is applied and only the error message is
						// shown.
						if (!context.ReceiveFile(memoryStream, 128 * 1024, out string fileName))
						{
							message = "Unable to receive the file.";
						}
						else
						{
							// Rewinds the stream so the service reads the file from its start
							// rather than from the end left by the write.
							memoryStream.Position = 0;

							// Extension matching ignores case, so .SLDUF also qualifies; a .slduf
							// file without _haspExtendedAccess falls through to the .scuf check
							// and then to the unknown-type message.
							if (fileName.EndsWith(".slduf",
								StringComparison.OrdinalIgnoreCase) && _haspExtendedAccess != null)
							{
								// message receives the service's own text either way; success
								// additionally sets successMessage.
								if (_haspExtendedAccess.SetCreditsFromUpgradeFile(memoryStream, out message))
								{
									successMessage =
										"The license has been upgraded successfully. Changes are in effect immediately." +
										" Open this page again to view the changes.";
								}
							}
							else
							{
								if (fileName.EndsWith(".scuf",
									StringComparison.OrdinalIgnoreCase) && _picExtendedAccess != null)
								{
									if (_picExtendedAccess.SetCreditsFromUpgradeFile(memoryStream,
										out message))
									{
										successMessage =
											"The license has been upgraded successfully. Changes are in effect immediately." +
											" Open this page again to view the changes.";
									}
								}
								else
								{
									message =
										"The license upgrade could not be applied. The file type is unknown or not suitable for this device.";
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception while receiving or applying the file ends up here as the
					// displayed error.
					message = "Error while applying the license upgrade: " + ex.Message;
				}
			}

			var module = new LicenseUploadCreditsModuleTemplate(message, successMessage);

			var result = new WebUiInlineResult(Title, module.TransformText(), HttpStatusCode.OK);

			return new IWebUiModuleResult[] { result };
		}
	}
}
