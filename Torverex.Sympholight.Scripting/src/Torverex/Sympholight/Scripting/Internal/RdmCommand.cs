/*
 * Plain mutable holder of a PID, a get/set flag and payload bytes; the RDM wrappers read exactly
 * these three values to build the command they forward.
 */
using System;
using Torverex.Contracts.Rdm;

namespace Torverex.Sympholight.Scripting.Internal
{
    internal sealed class RdmCommand : IRdmCommand
    {
        /// <summary>
        ///     コンストラクタ。
        /// </summary>
        /// <param name="pid">PID</param>
        /// <param name="isGet">true=GetCommand、false=SetCommand</param>
        /// <param name="payload">ペイロード</param>
        public RdmCommand(ushort pid, bool isGet, byte[] payload)
        {
            // Only the constructor rejects a null payload, and the public setters do not repeat
            // the check. The array is kept by reference, so later changes to its bytes show
            // through Payload.
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }

            Pid          = pid;
            IsGetCommand = isGet;
            Payload      = payload;
        }

        #region IRdmCommand メンバ

        public ushort Pid { get; set; }

        public bool IsGetCommand { get; set; }

        public byte[] Payload { get; set; }

        #endregion
    }
}
