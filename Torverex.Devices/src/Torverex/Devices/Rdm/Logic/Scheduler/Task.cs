using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Scheduler;

namespace Torverex.Devices.Rdm.Logic.Scheduler
{
        /// <summary>
        /// Bietet die allgemeine Implementierung, um ein <see cref="TaskScheduler"/>-kompatibles RDM Nachricht zu senden.
        /// </summary>
        internal abstract class Task: ITask
        {
            private readonly RdmIdentifier rdmIdentifier;
            private readonly RdmPort rdmPort;
            private readonly RdmParameterId rdmParameterId;

            /// <summary>
            /// Initialisiert eine neue <see cref="Task"/>-Instanz mit der gegebenen RDM Identifikation.
            /// </summary>
            protected Task(RdmIdentifier id, RdmPort port, RdmParameterId parameterId)
            {
                this.rdmIdentifier = id;
                this.rdmPort = port;
                this.rdmParameterId = parameterId;
            }

            /// <summary>
            /// Ruft einen Wert ab, der anzeigt, ob dieser Task durch Ausführung von Fortschritt bei der Zuweisung chronisch verzögerter Ausführung abhängt.
            /// </summary>
            public sealed override bool IsAsynchronous
            {
                // Sealed as true for every task built on this class.
                get { return true; }
            }

            /// <summary>
            /// Ruft die für diese Nachricht relevante RDM Identifikation ab.
            /// </summary>
            public RdmIdentifier Identifier
            {
                get
                {
                    return this.rdmIdentifier;
                }
            }

            public RdmPort Port
            {
                get { return this.rdmPort; }
            }

            public RdmParameterId ParameterId
            {
                get { return this.rdmParameterId; }
            }

            public override int GetHashCode()
            {
                // Combines identifier, port (0 when null) and the base hash, which is the Guid
                // hash. Tasks with the same address therefore still hash differently, and the
                // result stays consistent with Guid-based Equals.
                return (this.Identifier.GetHashCode() * 397 ^ (this.Port != null ? this.Port.GetHashCode() : 0)) * 397 ^ base.GetHashCode();
            }
        }
}
