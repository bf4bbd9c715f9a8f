// Stand-in for the Heijden.DNS library, which is not served as a package. It holds only what
// Torverex.Devices' mDNS service discovery (Interfaces/Protocols/MDns/ServiceDiscovery.cs) calls:
// building a question message and reading the resource records of a reply (RFC 1035 wire format,
// with name compression).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Heijden.DNS
{
    /// <summary>Query and record types.</summary>
    public enum QType : ushort
    {
        A = 1, NS = 2, CNAME = 5, SOA = 6, PTR = 12, MX = 15, TXT = 16, AAAA = 28, SRV = 33, ANY = 255
    }

    /// <summary>Query classes.</summary>
    public enum QClass : ushort
    {
        IN = 1, ANY = 255
    }

    /// <summary>The 12 byte message header.</summary>
    public class Header
    {
        public ushort ID;
        /// <summary>True for a response, false for a query.</summary>
        public bool QR;
        public byte OPCODE;
        public bool AA;
        public bool TC;
        public bool RD;
        public bool RA;
        public byte RCODE;
        public ushort QDCOUNT;
        public ushort ANCOUNT;
        public ushort NSCOUNT;
        public ushort ARCOUNT;

        public Header()
        {
        }

        internal Header(RecordReader reader)
        {
            ID = reader.ReadUInt16();
            ushort flags = reader.ReadUInt16();
            QR = (flags & 0x8000) != 0;
            OPCODE = (byte)((flags >> 11) & 0x0F);
            AA = (flags & 0x0400) != 0;
            TC = (flags & 0x0200) != 0;
            RD = (flags & 0x0100) != 0;
            RA = (flags & 0x0080) != 0;
            RCODE = (byte)(flags & 0x000F);
            QDCOUNT = reader.ReadUInt16();
            ANCOUNT = reader.ReadUInt16();
            NSCOUNT = reader.ReadUInt16();
            ARCOUNT = reader.ReadUInt16();
        }

        public byte[] Data
        {
            get
            {
                int flags = (QR ? 0x8000 : 0) | ((OPCODE & 0x0F) << 11) | (AA ? 0x0400 : 0) | (TC ? 0x0200 : 0)
                    | (RD ? 0x0100 : 0) | (RA ? 0x0080 : 0) | (RCODE & 0x0F);
                var data = new List<byte>();
                RecordWriter.WriteUInt16(data, ID);
                RecordWriter.WriteUInt16(data, (ushort)flags);
                RecordWriter.WriteUInt16(data, QDCOUNT);
                RecordWriter.WriteUInt16(data, ANCOUNT);
                RecordWriter.WriteUInt16(data, NSCOUNT);
                RecordWriter.WriteUInt16(data, ARCOUNT);
                return data.ToArray();
            }
        }
    }

    /// <summary>One question of a message.</summary>
    public class Question
    {
        public string QName;
        public QType QType;
        public QClass QClass;

        public Question(string QName, QType QType, QClass QClass)
        {
            this.QName = QName;
            this.QType = QType;
            this.QClass = QClass;
        }

        internal Question(RecordReader reader)
        {
            QName = reader.ReadDomainName();
            QType = (QType)reader.ReadUInt16();
            QClass = (QClass)reader.ReadUInt16();
        }

        public byte[] Data
        {
            get
            {
                var data = new List<byte>();
                RecordWriter.WriteDomainName(data, QName);
                RecordWriter.WriteUInt16(data, (ushort)QType);
                RecordWriter.WriteUInt16(data, (ushort)QClass);
                return data.ToArray();
            }
        }
    }

    /// <summary>A query message. The header has ID 0 and no flags, as mDNS queries do.</summary>
    public class Request
    {
        public Header header = new Header();
        private readonly List<Question> questions = new List<Question>();

        public void AddQuestion(Question question)
        {
            questions.Add(question);
        }

        public byte[] Data
        {
            get
            {
                header.QDCOUNT = (ushort)questions.Count;
                var data = new List<byte>(header.Data);
                foreach (var question in questions)
                    data.AddRange(question.Data);
                return data.ToArray();
            }
        }
    }

    /// <summary>A resource record: owner name, type, class, time to live and the decoded data.</summary>
    public class RR
    {
        public string NAME;
        public QType TYPE;
        public QClass CLASS;
        public uint TTL;
        public ushort RDLENGTH;
        public Record RECORD;

        internal RR(RecordReader reader)
        {
            NAME = reader.ReadDomainName();
            TYPE = (QType)reader.ReadUInt16();
            // mDNS sets the top bit of the class as the cache-flush flag.
            CLASS = (QClass)(reader.ReadUInt16() & 0x7FFF);
            TTL = reader.ReadUInt32();
            RDLENGTH = reader.ReadUInt16();
            int end = reader.Position + RDLENGTH;
            RECORD = Record.Read(reader, TYPE, RDLENGTH);
            RECORD.RR = this;
            reader.Position = end;
        }
    }

    public class AnswerRR : RR
    {
        internal AnswerRR(RecordReader reader) : base(reader) { }
    }

    public class AuthorityRR : RR
    {
        internal AuthorityRR(RecordReader reader) : base(reader) { }
    }

    public class AdditionalRR : RR
    {
        internal AdditionalRR(RecordReader reader) : base(reader) { }
    }

    /// <summary>The decoded data of a resource record.</summary>
    public abstract class Record
    {
        /// <summary>The resource record this data belongs to.</summary>
        public RR RR;

        internal static Record Read(RecordReader reader, QType type, int length)
        {
            switch (type)
            {
                case QType.PTR: return new RecordPTR { PTRDNAME = reader.ReadDomainName() };
                case QType.SRV:
                    return new RecordSRV { PRIORITY = reader.ReadUInt16(), WEIGHT = reader.ReadUInt16(), PORT = reader.ReadUInt16(), TARGET = reader.ReadDomainName() };
                case QType.A: return new RecordA { Address = new IPAddress(reader.ReadBytes(4)) };
                case QType.AAAA: return new RecordAAAA { Address = new IPAddress(reader.ReadBytes(16)) };
                case QType.TXT:
                {
                    var record = new RecordTXT();
                    int end = reader.Position + length;
                    while (reader.Position < end)
                    {
                        int count = reader.ReadByte();
                        record.TXT.Add(Encoding.UTF8.GetString(reader.ReadBytes(count)));
                    }
                    return record;
                }
                default: return new RecordUnknown { RDATA = reader.ReadBytes(length) };
            }
        }
    }

    public class RecordPTR : Record
    {
        public string PTRDNAME;
        public override string ToString() => PTRDNAME;
    }

    public class RecordSRV : Record
    {
        public ushort PRIORITY;
        public ushort WEIGHT;
        public ushort PORT;
        public string TARGET;
        public override string ToString() => $"{PRIORITY} {WEIGHT} {PORT} {TARGET}";
    }

    public class RecordA : Record
    {
        public IPAddress Address;
        public override string ToString() => Address.ToString();
    }

    public class RecordAAAA : Record
    {
        public IPAddress Address;
        public override string ToString() => Address.ToString();
    }

    public class RecordTXT : Record
    {
        public List<string> TXT = new List<string>();
        public override string ToString() => string.Join(" ", TXT);
    }

    public class RecordUnknown : Record
    {
        public byte[] RDATA;
    }

    /// <summary>A received message, decoded.</summary>
    public class Response
    {
        public Header header;
        public List<Question> Questions = new List<Question>();
        public List<AnswerRR> Answers = new List<AnswerRR>();
        public List<AuthorityRR> Authorities = new List<AuthorityRR>();
        public List<AdditionalRR> Additionals = new List<AdditionalRR>();
        public IPEndPoint Server;
        public DateTime TimeStamp;
        public int MessageSize;

        public Response()
        {
            header = new Header();
        }

        /// <summary>Decodes the message; a message cut short throws an exception.</summary>
        public Response(IPEndPoint iPEndPoint, byte[] data)
        {
            Server = iPEndPoint;
            TimeStamp = DateTime.Now;
            MessageSize = data.Length;
            var reader = new RecordReader(data);
            header = new Header(reader);
            for (int i = 0; i < header.QDCOUNT; i++)
                Questions.Add(new Question(reader));
            for (int i = 0; i < header.ANCOUNT; i++)
                Answers.Add(new AnswerRR(reader));
            for (int i = 0; i < header.NSCOUNT; i++)
                Authorities.Add(new AuthorityRR(reader));
            for (int i = 0; i < header.ARCOUNT; i++)
                Additionals.Add(new AdditionalRR(reader));
        }

        /// <summary>All resource records: answers, then authorities, then additionals.</summary>
        public RR[] RecordsRR => Answers.Cast<RR>().Concat(Authorities).Concat(Additionals).ToArray();

        public RecordPTR[] RecordsPTR => RecordsRR.Select(rr => rr.RECORD).OfType<RecordPTR>().ToArray();

        public RecordSRV[] RecordsSRV => RecordsRR.Select(rr => rr.RECORD).OfType<RecordSRV>().ToArray();

        public RecordA[] RecordsA => RecordsRR.Select(rr => rr.RECORD).OfType<RecordA>().ToArray();

        public RecordTXT[] RecordsTXT => RecordsRR.Select(rr => rr.RECORD).OfType<RecordTXT>().ToArray();
    }

    /// <summary>Reads big-endian values and (compressed) domain names from a message.</summary>
    internal sealed class RecordReader
    {
        private readonly byte[] data;

        public RecordReader(byte[] data)
        {
            this.data = data;
        }

        public int Position { get; set; }

        public byte ReadByte()
        {
            if (Position >= data.Length)
                throw new FormatException("DNS message is too short.");
            return data[Position++];
        }

        public ushort ReadUInt16() => (ushort)(ReadByte() << 8 | ReadByte());

        public uint ReadUInt32() => (uint)ReadUInt16() << 16 | ReadUInt16();

        public byte[] ReadBytes(int count)
        {
            if (Position + count > data.Length)
                throw new FormatException("DNS message is too short.");
            var result = new byte[count];
            Array.Copy(data, Position, result, 0, count);
            Position += count;
            return result;
        }

        /// <summary>
        /// Reads a name as dotted labels without a trailing dot (the root name is empty):
        /// ServiceDiscovery compares the owner names of the replies with the service names it
        /// queried, which it keeps as given ("_symplTraceTcp").
        /// </summary>
        public string ReadDomainName()
        {
            var name = new StringBuilder();
            int position = Position;
            int jumps = 0;
            bool jumped = false;
            while (true)
            {
                if (position >= data.Length)
                    throw new FormatException("DNS message is too short.");
                int length = data[position++];
                if (length == 0)
                    break;
                if ((length & 0xC0) == 0xC0)
                {
                    if (position >= data.Length || ++jumps > 64)
                        throw new FormatException("Invalid name compression in DNS message.");
                    int pointer = (length & 0x3F) << 8 | data[position++];
                    if (!jumped)
                        Position = position;
                    jumped = true;
                    position = pointer;
                    continue;
                }
                if (position + length > data.Length)
                    throw new FormatException("DNS message is too short.");
                name.Append(name.Length == 0 ? string.Empty : ".").Append(Encoding.UTF8.GetString(data, position, length));
                position += length;
            }
            if (!jumped)
                Position = position;
            return name.ToString();
        }
    }

    /// <summary>Writes big-endian values and uncompressed domain names.</summary>
    internal static class RecordWriter
    {
        public static void WriteUInt16(List<byte> data, ushort value)
        {
            data.Add((byte)(value >> 8));
            data.Add((byte)value);
        }

        public static void WriteDomainName(List<byte> data, string name)
        {
            foreach (var label in name.TrimEnd('.').Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                var bytes = Encoding.UTF8.GetBytes(label);
                if (bytes.Length > 63)
                    throw new ArgumentException("A label of a domain name is longer than 63 bytes.", nameof(name));
                data.Add((byte)bytes.Length);
                data.AddRange(bytes);
            }
            data.Add(0);
        }
    }
}
