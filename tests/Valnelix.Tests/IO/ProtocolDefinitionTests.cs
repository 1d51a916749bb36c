using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Xunit;

namespace Valnelix.Tests.IO
{
    [Collection("IO")]
    public class ProtocolDefinitionTests
    {
        [Fact]
        public void CrcIsCcittOverTheCharacters()
        {
            // "123456789" is the usual check input for CRC-16 forms, and 31C3 is its known result
            // for the CCITT polynomial starting from zero. The result is four upper-case hex
            // digits.
            Assert.Equal("31C3", CRC16.GetCRC16("123456789"));
            // The text is hashed as its four characters, not as the number it spells in hex.
            Assert.Equal("B43C", CRC16.GetCRC16("000A"));
        }

        [Fact]
        public void CodeTableGivesCodesAndImplementationsByVersion()
        {
            ProtocolDefinition table = ProtocolDefinition.Instance;

            // Codes are four-digit hex strings, so a changed lookup must still pad to four digits.
            Assert.Equal("005F", table.GetCommandNumberFromInterface(typeof(IGetFeatureSetRequest)));
            Assert.Equal(typeof(IAckReply), table.GetReceivableInterfaceFromCommandNumber("0100"));
            // A code with no receivable interface gives null, not an exception.
            Assert.Null(table.GetReceivableInterfaceFromCommandNumber("0023"));

            // The implementation is picked by the module's version. The version in a class name
            // does not equal that module version: 1.5 gets V1_0 and 2.5 gets V1_1. The code
            // argument is null except for the ack.
            Assert.Equal("PWGetClockReplyV1_0", table.GetCommandImplementation(typeof(IGetClockReply), new PWSimpleVersion(1, 5), null).Name);
            Assert.Equal("PWGetClockReplyV1_1", table.GetCommandImplementation(typeof(IGetClockReply), new PWSimpleVersion(2, 5), null).Name);
            Assert.Equal("PWPowerMeterInfoReplyV2_1", table.GetCommandImplementation(typeof(IPowerMeterInfoReply), new PWSimpleVersion(2, 2), null).Name);
            // The ack implementation goes by the code received.
            Assert.Equal("PWAckReplyV1_0", table.GetCommandImplementation(typeof(IAckReply), new PWSimpleVersion(2, 5), "0000").Name);
            // A module older than every implementation gets the oldest.
            Assert.Equal("PWGetFeatureSetRequestV1_0", table.GetCommandImplementation(typeof(IGetFeatureSetRequest), new PWSimpleVersion(1, 0), null).Name);
        }

        [Fact]
        public void FirmwareSpeaksTheProtocolOfTheLatestKnownFirmwareBeforeIt()
        {
            ProtocolDefinition table = ProtocolDefinition.Instance;

            // Timestamps are UTC. Firmware built after every known release still maps to the
            // latest release before it.
            PWComplexVersion version = table.GetFirstProtocolVersionFromTimestamp(PWModuleType.NR, new DateTime(2012, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            Assert.Equal(new PWSimpleVersion(2, 0), version.BaseVersion);
            Assert.Equal(new PWSimpleVersion(2, 3), version.CommandVersion);
            // Null when the timestamp is earlier than every known firmware.
            Assert.Null(table.GetFirstProtocolVersionFromTimestamp(PWModuleType.NR, new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
            // Null for a module type with no firmware table, whatever the timestamp.
            Assert.Null(table.GetFirstProtocolVersionFromTimestamp(PWModuleType.ThirdParty, new DateTime(2012, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
        }
    }
}
