/*
 * Accumulates one file's upload in memory. WriteData appends chunks to Data and EndOfFile closes
 * it, each call advancing TransferSequenceNo and moving State from Open through FileWrite to
 * FileEod.
 */
namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
    using System;
    using System.Collections.Generic;

    using Torverex.Devices.ENet.Protocol;

    public class FileUploadItem
    {
        public readonly int MaxDataFrameSize;
        public FileUploadStates State;

        public string FileName;

        public List<byte> Data;

        public UInt32 TransferSequenceNo;

        public FileUploadItem(string fileName, int maxDataFrameSize = 1024)
        {
            this.State = FileUploadStates.Open;
            this.FileName = fileName;
            // MaxDataFrameSize is only the initial capacity; the list grows past it as chunks
            // accumulate.
            this.Data = new List<byte>(maxDataFrameSize);
            this.MaxDataFrameSize = maxDataFrameSize;
            this.TransferSequenceNo = 1;
        }

        public void WriteData(byte[] data, int length)
        {
            // Each chunk is capped at MaxDataFrameSize: with the default 1024, a length of 1500
            // copies only the first 1024 bytes. The copy count comes from length, so data must
            // hold at least that many bytes.
            int dataLen = length > this.MaxDataFrameSize ? this.MaxDataFrameSize : length;
            for (int i = 0; i < dataLen; i++)
            {
                this.Data.Add(data[i]);
            }

            // Starting from 1, two writes and an end of file leave the sequence number at 4.
            TransferSequenceNo++;
            this.State = FileUploadStates.FileWrite;
        }

        public void EndOfFile()
        {
            this.TransferSequenceNo++;
            this.State = FileUploadStates.FileEod;
        }

        public enum FileUploadStates
        {
            None=0,
            Open=1,
            FileWrite=2,
            FileEod=3,
        }
    }
}
