/*
 * Mail encryption modes stored as int, each with a Description attribute giving its label.
 */
using System.ComponentModel;

namespace Torverex.Base.Net
{
    public enum SendMailEncryption : int
    {
        [Description("None")]
        None = 0,
        [Description("SSL")]
        Ssl = 1,
        [Description("STARTTLS")]
        Starttls = 2
    }
}
