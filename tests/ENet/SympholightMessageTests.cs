using System;
using A;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    /// <summary>
    /// Messages between Sympholight instances, parsed back as a receiving instance parses them.
    /// </summary>
    public class SympholightMessageTests
    {
        [Fact]
        public void ShareLicenseRequestWithCreditsIsToldApartFromThePlainRequestByItsLength()
        {
            Guid sender = Guid.NewGuid();
            Guid target = Guid.NewGuid();
            var withCredits = new ENetSympholightShareLicenseRequestWithCredits
            {
                SenderInstanceId = sender,
                TargetInstanceId = target,
                LicenseLevel = 0x11,
                HashValue4 = -5,
                DmxCredits = 512,
                AutomationCredits = 3
            };
            byte[] data = withCredits.ToByteArray();

            var parsed = Assert.IsType<ENetSympholightShareLicenseRequestWithCredits>(ENet2MessageParser.Parse(data, data.Length));
            Assert.Equal(sender, parsed.SenderInstanceId);
            Assert.Equal(target, parsed.TargetInstanceId);
            Assert.Equal(0x11, parsed.LicenseLevel);
            Assert.Equal(-5, parsed.HashValue4);
            Assert.Equal(512, parsed.DmxCredits);
            Assert.Equal(3, parsed.AutomationCredits);

            var plain = new ENetSympholightShareLicenseRequest { SenderInstanceId = sender, LicenseLevel = 0x10 };
            data = plain.ToByteArray();
            var parsedPlain = Assert.IsType<ENetSympholightShareLicenseRequest>(ENet2MessageParser.Parse(data, data.Length));
            Assert.Equal(0x10, parsedPlain.LicenseLevel);
        }

        [Fact]
        public void CommandResponseNamesTheCommandItAnswers()
        {
            var response = new ENetSympholightCommandResponse
            {
                CommandMessageType = MessageLayer2Sympholight.MuteCommand,
                Status = ENetSympholightCommandResult.Denied
            };
            byte[] data = response.ToByteArray();

            var parsed = Assert.IsType<ENetSympholightCommandResponse>(ENet2MessageParser.Parse(data, data.Length));
            Assert.Equal(MessageLayer2Sympholight.MuteCommand, parsed.CommandMessageType);
            Assert.Equal(ENetSympholightCommandResult.Denied, parsed.Status);
        }
    }
}
