using System.Security;

namespace Torverex.Base.Net
{
    /// <summary>
    /// Creates the <see cref="SmtpClient"/>s of the send mail block.
    /// </summary>
    public static class SmtpClientFactory
    {
        /// <summary>
        /// Creates a client for one SMTP server and sender account.
        /// </summary>
        public static SmtpClient CreateSmtpClient(string host, int port, SendMailEncryption encryption, string from, SecureString password)
        {
            return new SmtpClient(host, port, encryption, from, password);
        }
    }
}
