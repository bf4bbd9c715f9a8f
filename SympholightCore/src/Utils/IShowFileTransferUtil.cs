/*
 * Declares uploading either the current show or a show file to an address and port with
 * credentials, optionally loading it afterwards. Outcome and progress arrive by events: started,
 * success, failure with message, canceled, numeric progress and description changes. Compatibility
 * checks return a bool with the reason in an out string.
 */
using System;
using System.Net;
using Torverex.Base.Events;

namespace SympholightCore.Utils
{
    public interface IShowFileTransferUtil
    {
        bool IsUploading { get; }
        string ProgressDescription { get; }
        event EventHandler ShowTransferStarted;
        event EventHandler ShowTransferSuccess;
        event MessageEventHandler ShowTransferFailed;
        event EventHandler ShowTransferCanceled;
        event DataEventHandler<double> ProgressChanged;
        event DataEventHandler<string> ProgressDescriptionChanged;
        void UploadCurrentShow(IPAddress ip, int port, string userName, string password, bool loadShow = true);
        void UploadShowFile(IPAddress ip, int port, string userName, string password, string showFilePath, bool loadShow = true);
        void Cancel();
        bool IsCurrentShowCoreSCompatible(out string errorMessage);
        bool IsShowFileCoreSCompatible(string showFilePath, out string errorMessage);
    }
}
