/*
 * Defines the Send E-Mail workflow block. A static descriptor class declares its success and error
 * event ports, subject and body inputs and SMTP settings, and builds the block type from them in
 * its static constructor. The design-time block replaces the password with encrypted Base64 text
 * when it saves and reverses this when it loads. It also moves the port to the usual port of the
 * chosen encryption mode and shows the recipients in its caption. A singleton factory creates
 * these blocks.
 */
using Torverex.Base.Collections;
using Torverex.Base.Net;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class SendMailBlock
    {
        /// <summary>
        /// Assigned last in the static constructor, because it is built from the port, property and
        /// input descriptors created before it.
        /// </summary>
        public static readonly IBlockType Type;
        /// <summary>
        /// Given to the event-triggered base block as the display name of its run port.
        /// </summary>
        public const string RunPortDisplayName = "Send";
        public static readonly EventOutPortDescriptor PortSendCompleted;
        public static readonly EventOutPortDescriptor PortSendFailed;

        /// <summary>
        /// Subject and body each come either from a string port or from a property of the same id;
        /// both start in port mode.
        /// </summary>
        public static readonly InterchangeableInputDescriptor InputSubject;
        public static readonly InterchangeableInputDescriptor InputBody;

        public static readonly EnumBlockPropertyDescriptor<SendMailEncryption> PropertyEncryption;
        /// <summary>
        /// Defaults to 25; OnPropertyChanged changes it when the encryption mode changes.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PropertyPort;
        public static readonly StringBlockPropertyDescriptor PropertyHost;
        public static readonly StringBlockPropertyDescriptor PropertyTo;
        public static readonly StringBlockPropertyDescriptor PropertyCc;
        public static readonly StringBlockPropertyDescriptor PropertyBcc;
        public static readonly StringBlockPropertyDescriptor PropertyFrom;
        /// <summary>
        /// Defaults to null, and OverrideSavedPropertyValue does not encrypt a null value.
        /// </summary>
        public static readonly SecureStringBlockPropertyDescriptor PropertyPassword;

        static SendMailBlock()
        {
            PortSendCompleted = new EventOutPortDescriptor("SendCompleted", "Success", null);
            PortSendFailed = new EventOutPortDescriptor("SendFailed", "Error", null);

            InputSubject = new InterchangeableInputDescriptor(
                new StringPortDescriptor(
                    "Subject",
                    "Subject",
                    PortDirection.In,
                    AllowedPortModes.Both
                ),
                new StringBlockPropertyDescriptor(
                    "Subject",
                    "Subject",
                    string.Empty,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "The mail subject"
                ),
                InterchangeableInputType.Port
            );

            InputBody = new InterchangeableInputDescriptor(
                new StringPortDescriptor(
                    "Body",
                    "Body",
                    PortDirection.In,
                    AllowedPortModes.Both
                ),
                new StringBlockPropertyDescriptor(
                    "Body",
                    "Body",
                    string.Empty,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "The mail body"
                ),
                InterchangeableInputType.Port
            );

            // The default mode None goes with the default port 25, the same pair OnPropertyChanged
            // uses.
            PropertyEncryption = new EnumBlockPropertyDescriptor<SendMailEncryption>(
                "Encryption",
                "Encryption",
                SendMailEncryption.None,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The encryption method to use for the mail conneciton",
                "Mail Settings"
            );

            PropertyPort = new Int64BlockPropertyDescriptor(
                "Port",
                "Port",
                25,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The port of the smtp server",
                "Mail Settings"
            );

            PropertyHost = new StringBlockPropertyDescriptor(
                "Host",
                "Host",
                string.Empty,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The smtp server host name",
                "Mail Settings"
            );

            PropertyTo = new StringBlockPropertyDescriptor(
                "To",
                "To",
                string.Empty,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The e-mail addresses of the recipients comma separated",
                "Mail Settings"
            );

            PropertyCc = new StringBlockPropertyDescriptor(
                "CC",
                "CC",
                string.Empty,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The e-mail addresses of the recipients comma separated",
                "Mail Settings"
            );

            PropertyBcc = new StringBlockPropertyDescriptor(
                "BCC",
                "BCC",
                string.Empty,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The e-mail addresses of the recipients comma separated",
                "Mail Settings"
            );

            PropertyFrom = new StringBlockPropertyDescriptor(
                "From",
                "From",
                string.Empty,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The e-mail address of the sender",
                "Mail Settings"
            );
            PropertyPassword = new SecureStringBlockPropertyDescriptor(
                "Password",
                "Password",
                null,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The password to use for the smtp server",
                "Mail Settings"
            );
            PropertyPassword.AddAttributes(new BlockPropertyPasswordAttribute());

            IPortDescriptor[] portEntries =
            {
                PortSendCompleted,
                PortSendFailed
            };

            // Password is listed here like the other settings, but the block class replaces its
            // saved text with an encrypted form.
            BlockPropertyDescriptor[] properties =
            {
                PropertyEncryption,
                PropertyHost,
                PropertyPort,
                PropertyPassword,
                PropertyFrom,
                PropertyTo,
                PropertyCc,
                PropertyBcc
            };

            InterchangeableInputDescriptor[] inputs =
            {
                InputSubject,
                InputBody
            };

            Type = new EventTriggeredBlockType(
                "SendMailBlock",
                "Send E-Mail",
                false,
                portEntries,
                properties,
                inputs
            );
        }
    }

    internal sealed class SendMailDesignTimeBlock : EventTriggeredDesignTimeBlock
    {
        internal static readonly byte[] Entropy = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };
        /// <summary>
        /// Key and Salt are used both to encrypt on save and to decrypt on load, so changing either
        /// one means passwords saved before can no longer be decrypted.
        /// </summary>
        internal static readonly byte[] Key = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00
        };
        internal static readonly byte[] Salt = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00
        };

        public SendMailDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) : base(owner, SendMailBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, SendMailBlock.RunPortDisplayName)
        {
            // New Send E-Mail blocks are event based from the start.
            SetPropertyValue(EventTriggeredBlock.IsEventBased, true);
        }

        /// <summary>
        /// The base method runs first; for the password property its result is then replaced with
        /// the Base64 text of the encrypted plain password. When the password is null, the base
        /// method's saved value is kept.
        /// </summary>
        public override void OverrideSavedPropertyValue(IDesignTimeBlockProperty property, ref string savedValue)
        {
            base.OverrideSavedPropertyValue(property, ref savedValue);
            if (SendMailBlock.PropertyPassword == property.Descriptor)
            {
                SecureStringDesignTimeBlockProperty secureStringProperty = (SecureStringDesignTimeBlockProperty)property;
                if (secureStringProperty.Value != null)
                {
                    byte[] encryptedPassword = Security.EncryptNew(Security.ConvertToUnsecureString(secureStringProperty.Value), Key, Salt);
                    savedValue = Convert.ToBase64String(encryptedPassword);
                }
            }
        }

        /// <summary>
        /// Reverses OverrideSavedPropertyValue: it decodes the Base64 text, decrypts it with the
        /// same Key and Salt and wraps the result in a new SecureString. Text that is not valid
        /// Base64 makes Convert.FromBase64String throw a FormatException.
        /// </summary>
        protected override void OnPropertyLoaded(IDesignTimeBlockProperty property, IPersistentWorkflowProperty persistentProperty)
        {
            base.OnPropertyLoaded(property, persistentProperty);
            if (SendMailBlock.PropertyPassword == property.Descriptor && persistentProperty.Value != null)
            {
                SecureStringDesignTimeBlockProperty secureStringProperty = (SecureStringDesignTimeBlockProperty)property;
                string unsecurePassword = Security.DecryptNew(Convert.FromBase64String(persistentProperty.Value), Key, Salt);
                secureStringProperty.Value = Security.ConvertToSecureString(unsecurePassword);
            }
        }

        /// <summary>
        /// When the encryption changes, the port is replaced only if it is one of the other two
        /// standard ports, so a custom port is kept. Example: Ssl with port 587 gives 465, Starttls
        /// with 25 gives 587, and Ssl with 2525 stays 2525.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            if (SendMailBlock.PropertyEncryption == property.Descriptor)
            {
                IDesignTimeBlockProperty<Int64> portProperty = GetProperty(SendMailBlock.PropertyPort);

                SendMailEncryption encryption = (SendMailEncryption)property.Value;
                int port = (int)portProperty.Value;
                switch (encryption)
                {
                    case SendMailEncryption.None:
                        if (port == 465 || port == 587)
                        {
                            portProperty.Value = 25;
                        }
                        break;
                    case SendMailEncryption.Ssl:
                        if (port == 25 || port == 587)
                        {
                            portProperty.Value = 465;
                        }
                        break;
                    case SendMailEncryption.Starttls:
                        if (port == 465 || port == 25)
                        {
                            portProperty.Value = 587;
                        }
                        break;
                }
            }

            if (property.Descriptor == SendMailBlock.PropertyTo)
            {
                // The caption is "To: " followed by the To value exactly as entered.
                TargetDisplayName = "To: " + GetPropertyValue(SendMailBlock.PropertyTo);
            }

            // The base handler runs after the port and the caption have been updated.
            base.OnPropertyChanged(property);
        }
    }

    /// <summary>
    /// One shared factory with a private constructor; the blocks it makes are not tied to target
    /// instances, so it ignores targetId.
    /// </summary>
    internal sealed class SendMailDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Interface", "Send E-Mail", 110, 2, string.Empty, "Use this block if you want to send E-Mails with customizable messages, e.g. when used with one or more event triggered Constant Value Blocks.", true);
        public static SendMailDesignTimeBlockFactory Instance = new SendMailDesignTimeBlockFactory();

        private SendMailDesignTimeBlockFactory() : base(SendMailBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks => false;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new SendMailDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
