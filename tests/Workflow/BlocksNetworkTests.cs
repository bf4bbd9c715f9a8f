using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.Base.Net;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The UDP blocks of a running workflow, sending to and receiving from each other on loopback.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksNetworkTests : IDisposable
    {
        private readonly UdpClientManager _udpClients = new UdpClientManager();
        private readonly WorkflowTestHost _host;

        public BlocksNetworkTests()
        {
            _host = new WorkflowTestHost(
                (StringBuilderDesignTimeBlockFactory.Instance, StringBuilderRuntimeBlockFactory.Instance),
                (UdpSenderDesignTimeBlockFactory.Instance, new UdpSenderRuntimeBlockFactory(_udpClients)),
                (UdpReceiverDesignTimeBlockFactory.Instance, new UdpReceiverRuntimeBlockFactory(_udpClients)),
                (SendMailDesignTimeBlockFactory.Instance, SendMailRuntimeBlockFactory.Instance));
        }

        public void Dispose()
        {
            _host.Stop();
            _udpClients.Dispose();
            _host.Dispose();
        }

        private static int FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        [Fact]
        public void PacketSentByTheUdpSenderReachesTheUdpReceiverThroughItsFilter()
        {
            var port = FreeUdpPort();
            var receiver = _host.Create(UdpReceiverBlock.Type);
            receiver.GetProperty(UdpReceiverBlock.PropertyIpAddress).Value = IPAddress.Loopback.ToString();
            receiver.GetProperty(UdpReceiverBlock.PropertyListenPort).Value = port;
            receiver.GetProperty(UdpReceiverBlock.PropertyFilterString).Value = "lamp";

            var sender = _host.Create(UdpSenderBlock.Type);
            sender.GetProperty(UdpSenderBlock.PropertyIpAddress).Value = IPAddress.Loopback.ToString();
            sender.GetProperty(UdpSenderBlock.PropertyPort).Value = port;
            var text = _host.Create(StringBuilderBlock.Type);
            text.GetPort(StringBuilderBlock.Output).Connect(sender.Ports.First(p => p.Identifier == UdpSenderBlock.PortPacket.Identifier));

            WaitFor(() => _host.Runtime.FindBlock(receiver.Id) != null);
            var received = new System.Collections.Concurrent.ConcurrentQueue<object>();
            ((RuntimeDataPort)_host.Runtime.FindBlock(receiver.Id).GetPortById(UdpReceiverBlock.PortPacket.Identifier)).ValueChanged += (s, e) => received.Enqueue(e.NewValue);

            // A packet without the filter text is dropped, one with it comes out of the receiver.
            text.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "door open";
            WaitFor(() => Equals(_host.RuntimeValue(sender, UdpSenderBlock.PortPacket.Identifier), "door open"));
            text.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "lamp on";
            WaitFor(() => Equals(_host.RuntimeValue(receiver, UdpReceiverBlock.PortPacket.Identifier), "lamp on"));
            Assert.Equal("lamp on", _host.RuntimeValue(receiver, UdpReceiverBlock.PortPacket.Identifier));

            text.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "door closed";
            WaitFor(() => Equals(_host.RuntimeValue(sender, UdpSenderBlock.PortPacket.Identifier), "door closed"));
            text.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "lamp off";
            WaitFor(() => Equals(_host.RuntimeValue(receiver, UdpReceiverBlock.PortPacket.Identifier), "lamp off"));
            Assert.Equal("lamp off", _host.RuntimeValue(receiver, UdpReceiverBlock.PortPacket.Identifier));
            Assert.Equal(new object[] { "lamp on", "lamp off" }, received.ToArray());
        }

        [Fact]
        public void SendMailBlockDeliversItsSubjectAndTextToTheSmtpServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var dialogue = new StringBuilder();
            var server = new Thread(() => ServeOneMail(listener, dialogue)) { IsBackground = true };
            server.Start();
            try
            {
                var mail = _host.Create(SendMailBlock.Type);
                mail.GetProperty(SendMailBlock.PropertyHost).Value = IPAddress.Loopback.ToString();
                mail.GetProperty(SendMailBlock.PropertyPort).Value = ((IPEndPoint)listener.LocalEndpoint).Port;
                mail.GetProperty(SendMailBlock.PropertyEncryption).Value = SendMailEncryption.None;
                mail.GetProperty(SendMailBlock.PropertyFrom).Value = "show@example.org";
                mail.GetProperty(SendMailBlock.PropertyTo).Value = "caretaker@example.org; desk@example.org";
                foreach (var input in mail.InterchangeableInputs)
                {
                    input.CurrentContentType = InterchangeableInputType.Property;
                }
                ((IDesignTimeBlockProperty<string>)mail.InterchangeableInputs.First(i => i.Identifier == SendMailBlock.InputSubject.Identifier).CurrentContent).Value = "Alarm";
                ((IDesignTimeBlockProperty<string>)mail.InterchangeableInputs.First(i => i.Identifier == SendMailBlock.InputBody.Identifier).CurrentContent).Value = "Door open";
                WaitFor(() => _host.Runtime.FindBlock(mail.Id) != null);

                ((IDesignTimeEventInPort)mail.GetPort(EventTriggeredBlock.RunEvent)).OnInputEventExecutionRequested();

                Assert.True(server.Join(TimeSpan.FromSeconds(10)));
                string text;
                lock (dialogue)
                {
                    text = dialogue.ToString();
                }
                Assert.Contains("MAIL FROM:<show@example.org>", text);
                Assert.Contains("RCPT TO:<caretaker@example.org>", text);
                Assert.Contains("RCPT TO:<desk@example.org>", text);
                Assert.Contains("Subject: Alarm", text);
                Assert.Contains("Door open", text);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// A plain SMTP server for one mail: answers each command and keeps what the client sent.
        /// </summary>
        private static void ServeOneMail(TcpListener listener, StringBuilder dialogue)
        {
            try
            {
                var accept = listener.AcceptTcpClientAsync();
                if (!accept.Wait(TimeSpan.FromSeconds(10)))
                {
                    return;
                }
                using (var client = accept.Result)
                {
                    client.ReceiveTimeout = 5000;
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    writer.WriteLine("220 localhost ready");
                    var inData = false;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lock (dialogue)
                        {
                            dialogue.AppendLine(line);
                        }
                        if (inData)
                        {
                            if (line == ".")
                            {
                                // The client keeps the connection for further mail; one is enough.
                                writer.WriteLine("250 queued");
                                return;
                            }
                            continue;
                        }
                        if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                        {
                            inData = true;
                            writer.WriteLine("354 go ahead");
                        }
                        else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase))
                        {
                            writer.WriteLine("221 bye");
                            return;
                        }
                        else
                        {
                            writer.WriteLine("250 ok");
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (AggregateException)
            {
            }
        }
    }
}
