// Stand-in for an ENet (Sympl/ECube) controller: answers every WhoIsThere on UDP 31772 with its
// device info, at an address of its own, takes the ECube session of a master that connects, and
// prints a line for each kind of message it receives (DMX: its port, universe and first values; but
// for the session's connection messages, a line like the last one of its kind is not repeated),
// until Ctrl+C.
// Usage: dotnet run --project stubs/ENetController -- [address] [subnet mask] [name] [status port] [hardware type]
// The program's ENet ports use the host's Ethernet adapters only (NetworkInfo leaves loopback
// out): to be found by a running program, give an address of such an adapter and a status port
// other than 31772, e.g. 192.0.2.2 255.255.255.0 demo 31780.
using System.Net;
using Torverex.Devices.ENet.Protocol;
using Torverex.Tests.ENet;

var address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.77.3.1");
var mask = IPAddress.Parse(args.Length > 1 ? args[1] : "255.255.0.0");
var name = args.Length > 2 ? args[2] : "ENet stand-in";
var statusPort = args.Length > 3 ? int.Parse(args[3]) : ENetControllerStandIn.StatusPort;

using var standIn = new ENetControllerStandIn(address, mask, name, statusPort);
if (args.Length > 4)
    standIn.HardwareType = Enum.Parse<Torverex.Devices.Contracts.Internal.Enet.Protocol.SymplHardwareType>(args[4], true);
var lastLines = new Dictionary<string, string>();
standIn.MessageReceived += message =>
{
    string kind = message.GetType().Name;
    string line = message is ENetECubeDmxSend dmx
        ? string.Join("; ", new[] { (dmx.PacketHeader1, dmx.Payload1), (dmx.PacketHeader2, dmx.Payload2) }.Take(dmx.PacketCount)
            .Select(p => $"port {p.Item1.OutputPort} universe {p.Item1.SourceUniverse}: {string.Join(" ", (p.Item2 ?? Array.Empty<byte>()).Skip(1).Take(16))}"))
        : string.Empty;
    lock (lastLines)
    {
        if (message is not ENetECubeConnection && lastLines.TryGetValue(kind, out string last) && last == line)
            return;
        lastLines[kind] = line;
    }
    Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {kind} {line}");
};
Console.WriteLine($"ENet controller stand-in \"{name}\" ({standIn.HardwareType}) on {address}:{statusPort} (mask {mask}), hardware id {standIn.HardwareUniqueId}; Ctrl+C ends it");

using var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
stop.Wait();
