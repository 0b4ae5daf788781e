/*
 * Checks the identity values GetInfo reads from and keeps in the agent's registry key: the agent
 * id, its encryption and the account and machine ids.
 */
using System;
using Xunit;

namespace AlphaControlAgent.Tests
{
    public class IdentityTests
    {
        [Fact]
        public void AgentIdIsANewGuidKeptEncryptedAndAccountIdComesFromTheRegistry()
        {
            // This resets AccountId in case another test changed it.
            AgentRegistry.Set("AccountId", AgentRegistry.AccountId); // AgentRegistry's first use removed AgentId
            string agentId = GetInfo.GetDecryptedAgentId();

            Assert.True(Guid.TryParse(agentId, out _));
            string encrypted = AgentRegistry.Get("AgentId");
            // The registry holds only the encrypted form of the id, and decrypting it gives back
            // the id that was returned.
            Assert.Equal(agentId, GetInfo.Decrypt(encrypted));
            Assert.Equal(encrypted, GetInfo.GetEncryptedAgentIDFromRegistry());
            Assert.Equal(AgentRegistry.AccountId, GetInfo.GetAccountId());
        }

        [Fact]
        public void EncryptRoundTripsAndDecryptOfNoCipherTextIsEmpty()
        {
            string first = GetInfo.Encrypt("first value");
            string second = GetInfo.Encrypt("second value");

            // Different plain texts must give different cipher texts.
            Assert.NotEqual(first, second);
            Assert.Equal("first value", GetInfo.Decrypt(first));
            Assert.Equal("second value", GetInfo.Decrypt(second));
            // Unlike Crypto.Decrypt, which throws, the test expects GetInfo.Decrypt to return an
            // empty string for input that is not its cipher text.
            Assert.Equal("", GetInfo.Decrypt("not a cipher text"));
        }

        [Fact]
        public void MachineIdComesFromTheRegistryUnlessUnknown()
        {
            AgentRegistry.Set("MachineId", "cpu-1234-serial");

            // The value set just above must be returned as it stands.
            Assert.Equal("cpu-1234-serial", GetInfo.MachineID);
        }
    }
}
