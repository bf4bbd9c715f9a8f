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

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The UDP blocks of a running workflow, sending to and receiving from each other on loopback.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksNetworkTests : IDisposable
    {
        private readonly WorkflowScheduler _scheduler = new WorkflowScheduler();
        private readonly UdpClientManager _udpClients = new UdpClientManager();
        private readonly RuntimeWorkflowModel _runtime;
        private readonly DesignTimeWorkflowModel _design;
        private readonly WorkflowRuntimeUpdater _updater;
        private readonly Guid _tab;

        public BlocksNetworkTests()
        {
            _design = new DesignTimeWorkflowModel();
            _runtime = new RuntimeWorkflowModel(_scheduler, null);
            _updater = new WorkflowRuntimeUpdater(_design, _runtime, true);
            _design.RegisterBlockFactory(StringBuilderDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(StringBuilderRuntimeBlockFactory.Instance);
            _design.RegisterBlockFactory(UdpSenderDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(new UdpSenderRuntimeBlockFactory(_udpClients));
            _design.RegisterBlockFactory(UdpReceiverDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(new UdpReceiverRuntimeBlockFactory(_udpClients));
            _design.RegisterBlockFactory(SendMailDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(SendMailRuntimeBlockFactory.Instance);
            _scheduler.Initialize();
            _tab = _design.CreateTab("Main").TabIdentifier;
        }

        public void Dispose()
        {
            _scheduler.Deinitialize();
            _runtime.Dispose();
            _udpClients.Dispose();
            Torverex.Base.IoC.Dispose();
        }

        private IDesignTimeBlock Create(IBlockType type)
        {
            return _design.CreateDesignTimeBlock(type, 0, 0, _tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
        }

        private object RuntimeValue(IDesignTimeBlock block, string portId)
        {
            var port = _runtime.FindBlock(block.Id)?.GetPortById(portId) as RuntimeDataPort;
            return port?.CurrentValue;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
            }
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
            var receiver = Create(UdpReceiverBlock.Type);
            receiver.GetProperty(UdpReceiverBlock.PropertyIpAddress).Value = IPAddress.Loopback.ToString();
            receiver.GetProperty(UdpReceiverBlock.PropertyListenPort).Value = (long)port;
            receiver.GetProperty(UdpReceiverBlock.PropertyFilterString).Value = "lamp";

            var sender = Create(UdpSenderBlock.Type);
            sender.GetProperty(UdpSenderBlock.PropertyIpAddress).Value = IPAddress.Loopback.ToString();
            sender.GetProperty(UdpSenderBlock.PropertyPort).Value = (long)port;
            var text = Create(StringBuilderBlock.Type);
            text.GetPort(StringBuilderBlock.Output).Connect(sender.Ports.First(p => p.Identifier == UdpSenderBlock.PortPacket.Identifier));

            WaitFor(() => _runtime.FindBlock(receiver.Id) != null);
            var received = new System.Collections.Concurrent.ConcurrentQueue<object>();
            ((RuntimeDataPort)_runtime.FindBlock(receiver.Id).GetPortById(UdpReceiverBlock.PortPacket.Identifier)).ValueChanged += (s, e) => received.Enqueue(e.NewValue);

            // A packet without the filter text is dropped, one with it comes out of the receiver.
            text.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "door open";
            WaitFor(() => Equals(RuntimeValue(sender, UdpSenderBlock.PortPacket.Identifier), "door open"));
            text.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "lamp on";
            WaitFor(() => Equals(RuntimeValue(receiver, UdpReceiverBlock.PortPacket.Identifier), "lamp on"));
            Assert.Equal("lamp on", RuntimeValue(receiver, UdpReceiverBlock.PortPacket.Identifier));

            text.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "door closed";
            WaitFor(() => Equals(RuntimeValue(sender, UdpSenderBlock.PortPacket.Identifier), "door closed"));
            text.GetProperty(StringBuilderBlock.PropertyFormatString).Value = "lamp off";
            WaitFor(() => Equals(RuntimeValue(receiver, UdpReceiverBlock.PortPacket.Identifier), "lamp off"));
            Assert.Equal("lamp off", RuntimeValue(receiver, UdpReceiverBlock.PortPacket.Identifier));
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
                var mail = Create(SendMailBlock.Type);
                mail.GetProperty(SendMailBlock.PropertyHost).Value = IPAddress.Loopback.ToString();
                mail.GetProperty(SendMailBlock.PropertyPort).Value = (long)((IPEndPoint)listener.LocalEndpoint).Port;
                mail.GetProperty(SendMailBlock.PropertyEncryption).Value = SendMailEncryption.None;
                mail.GetProperty(SendMailBlock.PropertyFrom).Value = "show@example.org";
                mail.GetProperty(SendMailBlock.PropertyTo).Value = "caretaker@example.org; desk@example.org";
                foreach (var input in mail.InterchangeableInputs)
                {
                    input.CurrentContentType = InterchangeableInputType.Property;
                }
                ((IDesignTimeBlockProperty<string>)mail.InterchangeableInputs.First(i => i.Identifier == SendMailBlock.InputSubject.Identifier).CurrentContent).Value = "Alarm";
                ((IDesignTimeBlockProperty<string>)mail.InterchangeableInputs.First(i => i.Identifier == SendMailBlock.InputBody.Identifier).CurrentContent).Value = "Door open";
                WaitFor(() => _runtime.FindBlock(mail.Id) != null);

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
