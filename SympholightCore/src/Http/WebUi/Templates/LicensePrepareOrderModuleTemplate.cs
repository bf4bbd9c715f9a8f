using System;
using Torverex.Base.Protection;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// Form of a licence upgrade order: contact data, credits and the features to order; shows the
    /// generated order text.
    /// </summary>
    internal sealed class LicensePrepareOrderModuleTemplate : WebUiTemplateBase
    {
        public LicensePrepareOrderModuleTemplate(string orderString, DongleFeatures dongleFeatures, string message, string successMessage)
        {
            OrderString = orderString;
            DongleFeatures = dongleFeatures;
            Message = message;
            SuccessMessage = successMessage;
        }

        /// <summary>
        /// The order text as HTML, built by the module with the user's fields encoded.
        /// </summary>
        public string OrderString { get; }

        public DongleFeatures DongleFeatures { get; }

        public string Message { get; }

        public string SuccessMessage { get; }

        public override string TransformText()
        {
            BeginForm("Prepare License Order", null);
            Write("<input type=\"hidden\" name=\"targetId\" value=\"licensePrepareOrder\">\r\n");
            WriteMessages(Message, null, SuccessMessage);
            WriteInput("Name", "orderName", string.Empty);
            WriteInput("Company", "orderCompany", string.Empty);
            WriteInput("Email", "orderMail", string.Empty);
            WriteInput("Phone", "orderPhone", string.Empty);
            WriteInput("Credits to order", "orderCredits", 0);
            foreach (SympholightDongleFeatures feature in Enum.GetValues(typeof(SympholightDongleFeatures)))
            {
                if (feature == SympholightDongleFeatures.None || feature.ToString().StartsWith("UnusedBit", StringComparison.Ordinal))
                    continue;

                int bit = 0;
                while ((1UL << bit) != (ulong)feature)
                    bit++;

                bool isActive = DongleFeatures != null && DongleFeatures.IsActive(feature);
                Write("<tr><th>" + Html(feature) + "</th><td>" + (isActive ? "active" : "<input type=\"checkbox\" name=\"order" + bit + "\"> order") + "</td></tr>\r\n");
            }
            EndForm("Create order");
            if (!string.IsNullOrEmpty(OrderString))
            {
                BeginTab("Order");
                Write("<p>" + OrderString + "</p>\r\n");
                EndTab();
            }
            return GenerationEnvironment.ToString();
        }
    }
}
