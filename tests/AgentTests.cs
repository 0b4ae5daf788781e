/*
 * Runs the service and its network clock against loopback addresses only. The first test calls
 * OnStart and OnStop through reflection, as the service host would, and then reads the log.txt
 * that all tests share. The other two tests hand a NetworkUTCTime an unstarted Agent whose host is
 * either a CloudClock running one hour ahead or a closed port. They expect the time to follow the
 * cloud's answer, or to be null and not up to date.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using Xunit;

namespace AlphaControlAgent.Tests
{
    public class AgentTests
    {
        [Fact]
        public void ServiceStartLogsWhoItIsAndStopLogsStopped()
        {
            // Nothing listens on this port, so no cloud request made from OnStart can be answered.
            string host = CloudClock.ClosedAddress();
            AgentRegistry.Set("AlphaControlHost", host);
            // Info lines reach log.txt only while this is true. The logging test in ServiceTests
            // expects them to be dropped when it is false.
            LogHelper.enableLogging = true;
            Agent agent = new Agent();

            // As the service host calls them.
            typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(agent, new object[] { new string[0] });
            // Invoke dispatches virtually, so the base class's MethodInfo runs Agent's overrides.
            // OnStop also removes the handler that OnStart added to the static SystemDefrosted
            // event.
            typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(agent, null);

            string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"));
            // LastIndexOf is used because log.txt keeps lines from earlier runs, so the last start
            // line is this test's. For example, with starts at offsets 120 and 900, the test
            // checks from 900.
            int started = log.LastIndexOf("Agent started. AgentId: " + GetInfo.GetDecryptedAgentId());
            Assert.True(started >= 0);
            Assert.True(log.IndexOf("Agent stopped", started) > started);
            // OnStart read this value back from the registry value set above.
            Assert.Equal(host, agent._AlphaControlHost);
        }

        [Fact]
        public void NetworkTimeComesFromTheCloudWhenNtpIsUnreachable()
        {
            using (CloudClock cloud = new CloudClock(TimeSpan.FromHours(1)))
            {
                NetworkUTCTime networkTime = new NetworkUTCTime(new Agent { _AlphaControlHost = cloud.Address });

                DateTime? utcNow = networkTime.GetUtcNowAccordingToOffset(null, null, out bool isOffsetUpToDate);

                Assert.True(isOffsetUpToDate);
                // The clock answers one hour ahead, so the gap should be about 60 minutes. The 59
                // to 61 minute window leaves room for request time.
                Assert.InRange(utcNow.Value - DateTime.UtcNow, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(61));
            }
        }

        [Fact]
        public void NetworkTimeIsNullWhenNeitherNtpNorTheCloudAnswers()
        {
            NetworkUTCTime networkTime = new NetworkUTCTime(new Agent { _AlphaControlHost = CloudClock.ClosedAddress() });

            Assert.Null(networkTime.GetUtcNowAccordingToOffset(null, null, out bool isOffsetUpToDate));
            // The out flag is false when no source answered, as well as the time being null.
            Assert.False(isOffsetUpToDate);
        }
    }
}
