using System;
using System.Net;
using System.Net.Mail;
using System.Security;
using System.Threading.Tasks;

namespace Torverex.Base.Net
{
    /// <summary>
    /// Sends plain-text mails from one sender account over one SMTP server.
    /// </summary>
    public sealed class SmtpClient : IDisposable
    {
        private static readonly char[] AddressSeparators = { ';', ',' };

        private readonly System.Net.Mail.SmtpClient _client;
        private readonly string _from;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpClient"/> class.
        /// </summary>
        /// <param name="host">The SMTP server.</param>
        /// <param name="port">The port of the SMTP server.</param>
        /// <param name="encryption">The encryption of the connection. The .NET client encrypts
        /// with STARTTLS for both <see cref="SendMailEncryption.Ssl"/> and
        /// <see cref="SendMailEncryption.Starttls"/>.</param>
        /// <param name="from">The sender address, also the user name of the login.</param>
        /// <param name="password">The password of the login; no login when null or empty.</param>
        public SmtpClient(string host, int port, SendMailEncryption encryption, string from, SecureString password)
        {
            _from = from;
            _client = new System.Net.Mail.SmtpClient(host, port)
            {
                EnableSsl = encryption != SendMailEncryption.None,
                DeliveryMethod = SmtpDeliveryMethod.Network
            };
            if (password != null && password.Length > 0)
            {
                _client.UseDefaultCredentials = false;
                _client.Credentials = new NetworkCredential(from, password);
            }
        }

        /// <summary>
        /// Sends a mail in the background and calls <paramref name="completed"/> when it is done,
        /// with the exception if sending failed, else with <c>null</c>.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The text of the mail.</param>
        /// <param name="to">The receivers, separated by ';' or ','.</param>
        /// <param name="cc">The copy receivers, separated by ';' or ','; may be empty.</param>
        /// <param name="bcc">The blind copy receivers, separated by ';' or ','; may be empty.</param>
        /// <param name="completed">Called when sending is done; may be null.</param>
        public void SendAsync(string subject, string body, string to, string cc, string bcc, AsyncSendCompletedCallback completed)
        {
            MailMessage message;
            try
            {
                message = new MailMessage { From = new MailAddress(_from), Subject = subject ?? string.Empty, Body = body ?? string.Empty };
                AddAddresses(message.To, to);
                AddAddresses(message.CC, cc);
                AddAddresses(message.Bcc, bcc);
            }
            catch (Exception ex)
            {
                completed?.Invoke(ex);
                return;
            }

            _client.SendMailAsync(message).ContinueWith(task =>
            {
                message.Dispose();
                completed?.Invoke(task.Exception?.GetBaseException());
            }, TaskScheduler.Default);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private static void AddAddresses(MailAddressCollection collection, string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses))
            {
                return;
            }
            foreach (var address in addresses.Split(AddressSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrWhiteSpace(address))
                {
                    collection.Add(address.Trim());
                }
            }
        }
    }
}
