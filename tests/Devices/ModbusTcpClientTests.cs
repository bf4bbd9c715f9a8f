using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using A;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// 025's Modbus TCP client (A.ModbusTcpClient) against a Modbus TCP server on loopback.
  /// </summary>
  public class ModbusTcpClientTests : IAsyncLifetime, IDisposable
  {
    /// <summary>A read holding registers request as the client sends it (no request class of its own in 025).</summary>
    private sealed class ReadHoldingRegisters : ModbusRequest
    {
      public ReadHoldingRegisters(ushort start, ushort count)
        : base(ModbusFunctionCode.U, new byte[] { (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count })
      {
      }
    }

    private readonly ModbusTcpStandIn _server = new ModbusTcpStandIn();
    private readonly ModbusTcpClient _client = new ModbusTcpClient();
    private readonly BlockingCollection<ModbusResponseEventArgs> _responses = new BlockingCollection<ModbusResponseEventArgs>();

    public ModbusTcpClientTests()
    {
      _client.ResponseReceived += (s, e) => _responses.Add(e);
    }

    public async Task InitializeAsync()
    {
      Assert.True(await _client.ConnectAsync(new IPEndPoint(IPAddress.Loopback, _server.Port)));
    }

    public Task DisposeAsync() => Task.CompletedTask;

    public void Dispose()
    {
      _client.Dispose();
      _server.Dispose();
    }

    private ModbusResponseEventArgs NextResponse(int timeoutMs = 3000)
    {
      Assert.True(_responses.TryTake(out ModbusResponseEventArgs e, timeoutMs), "no response");
      return e;
    }

    [Fact]
    public void ReadHoldingRegistersGoesOutAsMbapFrameAndAnswerIsDecoded()
    {
      _server.Registers[40] = 0x1234;
      _server.Registers[41] = 0xBEEF;
      var request = new ReadHoldingRegisters(40, 2);

      Assert.True(_client.Send(request));

      byte[] frame = _server.Requests.Take(new CancellationTokenSource(3000).Token);
      ushort transaction = (ushort)((frame[0] << 8) | frame[1]);
      Assert.Equal(request.TransactionIdentifier, transaction);
      // protocol 0, length = unit + function + 4 data bytes, function 3, address 40, count 2
      Assert.Equal(new byte[] { 0, 0, 0, 6, request.UnitIdentifier, 3, 0, 40, 0, 2 }, frame[2..]);

      ModbusResponseEventArgs e = NextResponse();
      Assert.Same(request, e.Request);
      var registers = Assert.IsType<ReadRegistersResponse>(e.Response);
      Assert.Equal(transaction, registers.TransactionIdentifier);
      Assert.Equal(new ushort[] { 0x1234, 0xBEEF }, registers.RegisterValues);
    }

    [Fact]
    public void AnswerArrivingInSeveralSegmentsIsDecoded()
    {
      _server.Registers[7] = 0x0102;
      _server.Registers[8] = 0x0304;
      _server.Segment = 3;

      _client.Send(new ReadHoldingRegisters(7, 2));
      _client.Send(new ReadHoldingRegisters(8, 1));

      Assert.Equal(new ushort[] { 0x0102, 0x0304 }, Assert.IsType<ReadRegistersResponse>(NextResponse().Response).RegisterValues);
      Assert.Equal(new ushort[] { 0x0304 }, Assert.IsType<ReadRegistersResponse>(NextResponse().Response).RegisterValues);
    }

    [Fact]
    public void ExceptionReplyGivesExceptionResponseWithItsCode()
    {
      _server.Answer = request => ModbusTcpStandIn.Exception(request, 0x02);

      _client.Send(new ReadHoldingRegisters(9999, 1));

      var response = Assert.IsType<FunctionDExceptionResponse>(NextResponse().Response);
      Assert.Equal(ModbusExceptionCode.IllegalDataAddress, response.ExceptionsCode);
    }

    [Fact]
    public void UnansweredRequestIsReportedOnceAfterTimeoutWithEchoOfRequest()
    {
      _server.Answer = request => null;
      var request = new ReadHoldingRegisters(1, 1);

      _client.Send(request);

      Assert.False(_responses.TryTake(out _, 1000));
      ModbusResponseEventArgs e = NextResponse();
      var echo = Assert.IsType<EmptyResponse>(e.Response);
      Assert.Equal(request.TransactionIdentifier, echo.TransactionIdentifier);
      Assert.Equal(ModbusFunctionCode.U, echo.FunctionCode);
      Assert.False(_responses.TryTake(out _, 2000));
    }

    [Fact]
    public void ServerClosingConnectionRaisesConnectionLost()
    {
      using var lost = new ManualResetEventSlim();
      _client.ConnectionLost += (s, e) => lost.Set();
      _client.Send(new ReadHoldingRegisters(1, 1));
      _server.Requests.Take(new CancellationTokenSource(3000).Token);

      _server.DropClient();

      Assert.True(lost.Wait(5000));
      Assert.False(_client.IsConnected);
      Assert.False(_client.Send(new ReadHoldingRegisters(1, 1)));
    }
  }
}
