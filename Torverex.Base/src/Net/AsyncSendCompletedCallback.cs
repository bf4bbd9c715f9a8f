/*
 * Callback run when an asynchronous send finishes, passing an Exception.
 */
using System;

namespace Torverex.Base.Net
{
    public delegate void AsyncSendCompletedCallback(Exception ex);
}
