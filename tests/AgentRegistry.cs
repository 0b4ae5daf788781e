using Microsoft.Win32;
using Xunit;

// Tests share the registry, the log file and the static switches of LogHelper and GetInfo.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlphaControlAgent.Tests
{
    /// <summary>
    /// The agent's registry key, through which each test sets the values it needs. GetInfo keeps
    /// the agent and account ids it reads first for the life of the process, so the first use
    /// removes AgentId and sets AccountId.
    /// </summary>
    static class AgentRegistry
    {
        internal const string AccountId = "account-under-test";

        static AgentRegistry()
        {
            Set("AgentId", null);
            Set("AccountId", AccountId);
        }

        /// <summary>
        /// Sets a string value, or removes it when value is null. Each call opens and closes the
        /// key: under Mono, a key kept open goes stale once the agent closes its own.
        /// </summary>
        internal static void Set(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent"))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }

        internal static string Get(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent"))
                return (string)key.GetValue(name);
        }
    }
}
