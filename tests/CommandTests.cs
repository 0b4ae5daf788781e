/*
 * Covers two command-handling rules. The first is the text a command signature is checked against,
 * which AgentPackageEntity builds from its fields. The second is how LastReceivedCommandsManager
 * drops repeated command ids within its time window.
 */
using System;
using System.Threading;
using Xunit;

namespace AlphaControlAgent.Tests
{
    public class CommandTests
    {
        [Fact]
        public void PreHashedIsRowKeyArgsCommandAndAForeignSignatureIsRejected()
        {
            AgentPackageEntity entity = new AgentPackageEntity("agent", "row", "command", "package", null, "args", null, null, DateTime.UtcNow, 60, null, false);

            // The text joins row key, args and command in that order, with no separators: "row" +
            // "args" + "command".
            Assert.Equal("rowargscommand", entity.PreHashed);
            // A well-formed Base64 signature not made over this text must give false. Text that is
            // not Base64 throws FormatException instead.
            Assert.False(SignatureValidator.Validate(entity.PreHashed, Convert.ToBase64String(new byte[256])));
            Assert.Throws<FormatException>(() => SignatureValidator.Validate(entity.PreHashed, "not base64!"));
            entity.Args = null;
            // With Args null, its part simply drops out of the joined text.
            Assert.Equal("rowcommand", entity.PreHashed);
        }

        [Fact]
        public void RepeatedCommandIdsAreIgnoredUntilRemovedOrOld()
        {
            LastReceivedCommandsManager manager = new LastReceivedCommandsManager(TimeSpan.FromHours(1));

            Assert.True(manager.AddCommandIfNotFound("command-1", out bool error));
            Assert.False(error);
            Assert.False(manager.AddCommandIfNotFound("command-1", out error));
            Assert.False(error);
            // An empty id is refused with error set, which tells it apart from a duplicate, where
            // error stays false.
            Assert.False(manager.AddCommandIfNotFound("", out error));
            Assert.True(error);
            manager.RemoveCommand("command-1");
            Assert.True(manager.AddCommandIfNotFound("command-1", out _));

            LastReceivedCommandsManager shortMemory = new LastReceivedCommandsManager(TimeSpan.FromMilliseconds(1));
            Assert.True(shortMemory.AddCommandIfNotFound("command-2", out _));
            Thread.Sleep(50);
            // With a one-millisecond window, the 50 ms sleep ages the first id out, so it is
            // accepted again.
            Assert.True(shortMemory.AddCommandIfNotFound("command-2", out _));
        }
    }
}
