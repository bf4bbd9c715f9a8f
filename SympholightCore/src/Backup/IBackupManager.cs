/*
 * Declares the backup manager contract: enable flag, master role, show file and partner address as
 * settable values, read-only connection and status, and actions to re-upload, reset or give
 * control back. Typed change events accompany them, and an attribute dictionary comes from
 * IAttributedElement.
 */
using System;
using System.Net;
using Torverex.Base.Events;

namespace SympholightCore.Backup
{
    public interface IBackupManager : IAttributedElement
    {
        bool Enabled { get; set; }
        bool IsMaster { get; set; }
        bool IsCorePlatform { get; }
        string ShowFile { get; set; }
        IPAddress PartnerAddress { get; set; }
        bool ConnectionEstablished { get; }
        BackupStatus Status { get; }
        string GetStatusString();
        bool ReuploadShow();
        void Reset();
        bool GiveControlBack();
        event AttributeChangedEventHandler<bool> EnabledChanged;
        event AttributeChangedEventHandler<bool> IsMasterChanged;
        event AttributeChangedEventHandler<string> ShowFileChanged;
        /// <summary>
        /// The only IPAddress-typed change event here, matching the type of PartnerAddress.
        /// </summary>
        event AttributeChangedEventHandler<IPAddress> SlaveAddressChanged;
        event AttributeChangedEventHandler<bool> ConnectionEstablishedChanged;
        event AttributeChangedEventHandler<BackupStatus> StatusChanged;
    }

    public interface IBackupNode : IDisposable
    {
        IPAddress IpAddress { get; set; }
    }
}
