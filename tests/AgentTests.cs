using System;
using Xunit;

namespace AlphaControlAgent.Tests
{
    public class AgentTests
    {
        [Fact]
        public void NetworkTimeComesFromTheCloudWhenNtpIsUnreachable()
        {
            using (CloudClock cloud = new CloudClock(TimeSpan.FromHours(1)))
            {
                NetworkUTCTime networkTime = new NetworkUTCTime(new Agent { _AlphaControlHost = cloud.Address });

                DateTime? utcNow = networkTime.GetUtcNowAccordingToOffset(null, null, out bool isOffsetUpToDate);

                Assert.True(isOffsetUpToDate);
                Assert.InRange(utcNow.Value - DateTime.UtcNow, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(61));
            }
        }
    }
}
