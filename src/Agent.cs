using System;
using System.Globalization;
using System.Net;
using System.ServiceProcess;
using AlphaControlAgent.Classes.SystemFreezeEvents;
using Microsoft.Win32;

namespace AlphaControlAgent
{
    /// <summary>
    /// The service "CyvaRio": starts the parts that run by themselves and logs who and where it is.
    /// </summary>
    public class Agent : ServiceBase
    {
        private static readonly LogHelper _logger = new LogHelper();
        private NetworkUTCTime networkUTCTime = null;

        /// <summary>
        /// The cloud's base address, from the registry value AlphaControlHost; empty when absent.
        /// </summary>
        public string _AlphaControlHost = "";

        public Agent()
        {
            ServiceName = "CyvaRio";
        }

        public static string GetAlphaControlHostAccordingToEnvironment()
        {
            return "https://acontrol.galromex.com";
        }

        /// <summary>
        /// Asks the cloud for its UTC time (GET {host}/utcnow, answered in round-trip format).
        /// </summary>
        /// <param name="localUtcNowAtAnswer">The local UTC time when the answer came; null on failure.</param>
        /// <returns>The cloud's UTC time, or null on any failure.</returns>
        public static DateTime? GetUtcNowFromCloudStatic(string host, out DateTime? localUtcNowAtAnswer)
        {
            localUtcNowAtAnswer = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    string answer = client.DownloadString(host + "/utcnow");
                    localUtcNowAtAnswer = DateTime.UtcNow;
                    return DateTime.Parse(answer.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
                }
            }
            catch (Exception e)
            {
                _logger.ErrorException("GetUtcNowFromCloudStatic", e);
                localUtcNowAtAnswer = null;
                return null;
            }
        }

        protected override void OnStart(string[] args)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GALROMEX Networks\AlphaAgent"))
                _AlphaControlHost = (string)key?.GetValue("AlphaControlHost", "") ?? "";
            networkUTCTime = new NetworkUTCTime(this);
            SystemFreezeListener.SystemDefrosted += OnSystemDefrosted;
            _logger.Info($"Agent started. AgentId: {GetInfo.GetDecryptedAgentId()}, AccountId: {GetInfo.GetAccountId()}, MachineId: {GetInfo.MachineID}, network UTC time: {networkUTCTime.GetUtcNowAccordingToOffset(null, null, out _):o}");
        }

        private void OnSystemDefrosted(object sender, DefrostEventArgs args)
        {
            _logger.Info($"System defrosted at {args.UtcDefrostTime:o}, network UTC time: {networkUTCTime.GetUtcNowAccordingToOffset(null, TimeSpan.Zero, out _):o}");
        }

        protected override void OnStop()
        {
            SystemFreezeListener.SystemDefrosted -= OnSystemDefrosted;
            _logger.Info("Agent stopped");
        }
    }
}
