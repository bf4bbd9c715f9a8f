/*
 * Builds the page where a user enters contact details, a credit count and feature checkboxes to
 * produce an upgrade order text. On a POST whose targetId is licensePrepareOrder it validates the
 * credits, packs the checked features into a bit mask and asks the dongle access (or, only when no
 * dongle access exists, the hardware protection access) to generate an order string, which is then
 * wrapped in an HTML order block. Whether or not an order was made, the current feature bits are
 * read so the form can show them, with an empty feature set as fallback. Both access services are
 * resolved in the constructor and may be null.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Protection.Pic;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Provides a form to create upgrade orders.
	/// </summary>
	internal sealed class LicensePrepareOrderModule : IWebUiModule
	{
		private readonly IHaspExtendedAccess _haspExtendedAccess;
		private readonly IPicExtendedAccess _picExtendedAccess;

		public LicensePrepareOrderModule()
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

			Title = "Order additional credits";
			Uri = "licensePrepareOrder";
		}

		public string Title { get; }

		public string Uri { get; }

		public bool RequiresSharedPostInput => true;

		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri,
			bool usesAuthentication, NameValueCollection postInput)
		{
			string message = null;
			string orderString = null;
			DongleFeatures dongleFeatures = null;
			// Sub-paths ending in fileHandler (case-insensitive) are not treated as order
			// submissions even when posted.
			bool isFileUploadPrepareRequest = shortUri.EndsWith("fileHandler", true,
				CultureInfo.InvariantCulture);

			if (context.Request.HttpMethod == HttpMethod.Post && !isFileUploadPrepareRequest)
			{
				// Post request with order details

				if (postInput["targetId"] == "licensePrepareOrder")
				{
					string orderName	= postInput["orderName"];
					string orderCompany = postInput["orderCompany"];
					string orderMail	= postInput["orderMail"];
					string orderPhone	= postInput["orderPhone"];
					string credits		= postInput["orderCredits"];
					ulong orderedFeaturesBits = 0uL;

					int orderedCredits = 0;

					// check the amount of credits first
					if (!int.TryParse(credits, out orderedCredits) || (orderedCredits < 0) || (orderedCredits > 9999))
					{
						message =
							"Unable to read the amount of credits to order or the value is out of range.";
					}
					else
					{
						// Checkbox fields order0 to order62 map to bits 0 to 62; only the presence
						// of a field counts, not its value. E.g. order0 and order5 checked give
						// mask 0x21.
						for (int feature = 0; feature < 63; feature++)
						{
							if (postInput["order" + feature] != null)
							{
								orderedFeaturesBits = orderedFeaturesBits | (1uL << feature);
							}
						}

						// An order needs at least one credit or one feature.
						if ((orderedCredits == 0) && (orderedFeaturesBits == 0uL))
						{
							message = "The order is empty.";
						}
						else
						{
							// When _haspExtendedAccess exists the other access path is never
							// tried, even if the dongle id is zero or the read fails.
							if (_haspExtendedAccess != null)
							{
								uint? dongleId = _haspExtendedAccess.GetDongleId();
								uint dongleIdValue = dongleId.GetValueOrDefault();

								// A zero id is treated as no dongle, leaving orderString null.
								if (dongleIdValue != 0 && _haspExtendedAccess.GetCurrentInformation(out bool isChecked, out bool isDeveloper, out int _, out int _, out int checkState, out int currentCredits, out ulong featureBits))
								{
									dongleFeatures = new DongleFeatures(featureBits);
									// checkState and both credit counts are narrowed to ushort;
									// this module only wraps the string the access service
									// returns.
									orderString = _haspExtendedAccess.GenerateCreditsFeaturesOrderString(
										dongleIdValue, (ushort)checkState,
										(ushort)currentCredits,
										featureBits, 0,
										(ushort)orderedCredits,
										orderedFeaturesBits
									);
								}
							}
							else
							{
								if (_picExtendedAccess != null && _picExtendedAccess.GetCurrentInformation(out int id, out int currentCredits, out ulong featureBits))
								{
									dongleFeatures = new DongleFeatures(featureBits);
									orderString = _picExtendedAccess.GenerateOrderString(
										(ushort)id, (ushort)currentCredits,
										featureBits, 0, (ushort)orderedCredits,
										orderedFeaturesBits);
								}
							}

							if (orderString != null)
							{
								// User-supplied contact fields are HTML-encoded before going into
								// the markup, and the credits line appears only when credits were
								// ordered.
								orderString = "=============O=R=D=E=R=============<br>" +
									"Name: " + WebUtility.HtmlEncode(orderName) + "<br>" +
									"Company: " + WebUtility.HtmlEncode(orderCompany) + "<br>" +
									"Email: " + WebUtility.HtmlEncode(orderMail) + "<br>" +
									"Phone: " + WebUtility.HtmlEncode(orderPhone) + "<br><br><br>" +
									"Herewith I order the following items:<br><br>" +
									(orderedCredits > 0 ? string.Format("Article Code: 104851050100, Count: {0}<br>", orderedCredits) : string.Empty) +
									"<br><br>UPGRADE ORDER ID: " + orderString + "<br>" +
									"===================================<br>";
							}
							else if (message == null)
							{
								// Reached when no access service produced an order string, for
								// example because the dongle id was zero or the read failed.
								message = "Unable to create the order. Make sure the dongle is connected.";
							}
						}
					}
				}
			}

			// Get the current device features, even if no dongle is connected (so the user can wonder what to buy)

			if (dongleFeatures == null)
			{
				// Runs only when the order path did not already read the features, so a successful
				// order does not read them twice.
				if (_haspExtendedAccess != null)
				{
					uint? dongleId = _haspExtendedAccess.GetDongleId();
					uint dongleIdValue = dongleId.GetValueOrDefault();

					if ((dongleIdValue != 0) &&
						_haspExtendedAccess.GetCurrentInformation(out bool isChecked, out bool isDeveloper,
							out int _, out int _, out int _, out int _, out ulong featureBits))
					{
						dongleFeatures = new DongleFeatures(featureBits);
					}
				}
				else
				{
					if (_picExtendedAccess != null &&
						_picExtendedAccess.GetCurrentInformation(out int id, out int _, out ulong featureBits))
					{
						dongleFeatures = new DongleFeatures(featureBits);
					}
				}
			}

			if (dongleFeatures == null)
			{
				// Zero bits mark no feature as owned, so the form still renders when no protection
				// is reachable.
				dongleFeatures = new DongleFeatures(0uL);
			}

			var module = new LicensePrepareOrderModuleTemplate(orderString, dongleFeatures, message, null);

			var result = new WebUiInlineResult(Title, module.TransformText(), HttpStatusCode.OK);

			return new IWebUiModuleResult[] { result };
		}
	}
}
