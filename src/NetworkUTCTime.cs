using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AlphaControlAgent
{
    /// <summary>
    /// Keeps an offset between local UTC and network time instead of touching the system clock;
    /// network time is DateTime.UtcNow plus the offset.
    /// </summary>
    public class NetworkUTCTime
    {
        /// <summary>
        /// Both fields are written inside UpdateOffsetFromNetworkTime, so every call to it must
        /// hold updateOffsetLock.
        /// </summary>
        private TimeSpan? offsetFromNetworkTime = null; // locked by updateOffsetLock
        private DateTime? lastSuccessfulOffsetUpdate = null; // locked by updateOffsetLock

        private static readonly LogHelper _logger = new LogHelper();
        private Timer timerUpdateOffset = null;
        private Agent agent = null;
        private static readonly TimeSpan offsetUpdatingFrequency = TimeSpan.FromHours(12);
        private readonly object updateOffsetLock = new object();

        private void OnTimerTick(object o)
        {
            lock (updateOffsetLock)
            {
                if (!IsOffsetUpToDate()) // only update if our offset is old
                    UpdateOffsetFromNetworkTime();
            }
        }

        public NetworkUTCTime(Agent _agent)
        {
            agent = _agent;
            // Each 12 hours update the Offset
            timerUpdateOffset = new Timer(OnTimerTick, null, TimeSpan.Zero, offsetUpdatingFrequency); // check inside if offset should be updated
        }

        /// <summary>
        /// Computes the difference to the local time, where to network time takes the local time as reference.
        /// </summary>
        /// <returns>True on success, false on failure.</returns>
        private bool UpdateOffsetFromNetworkTime()
        {
            try
            {
                DateTime networkTime = GetNetworkTime();
                // A positive offset means the local clock is behind; e.g. network 12:00:05 against
                // local 12:00:00 gives +5 s.
                offsetFromNetworkTime = networkTime.Subtract(DateTime.UtcNow);
                lastSuccessfulOffsetUpdate = DateTime.UtcNow;
                return true;
            }
            catch (Exception ex) // OK to catch everything here, we don't want UpdateOffsetFromNetworkTime() to crash anything
            {
                _logger.ErrorException("NetworkUTCTime.UpdateOffsetFromNetworkTime() failed to get network time", ex);
                try
                {
                    // Fallback when NTP fails: use the cloud's clock through the configured host,
                    // or the environment default if no host is set.
                    string host = agent._AlphaControlHost;
                    if (string.IsNullOrEmpty(host))
                    {
                        host = Agent.GetAlphaControlHostAccordingToEnvironment();
                    }

                    DateTime? utcNow = Agent.GetUtcNowFromCloudStatic(host, out DateTime? _);
                    if (utcNow == null)
                    {
                        throw new Exception("Agent.GetUtcNowFromCloudStatic() returned null");
                    }

                    // On a double failure the previous offset and its timestamp are left
                    // unchanged, so a stale offset can still be used.
                    offsetFromNetworkTime = utcNow.Value.Subtract(DateTime.UtcNow);
                    lastSuccessfulOffsetUpdate = DateTime.UtcNow;
                    return true;
                }
                catch (Exception ex1)
                {
                    _logger.ErrorException("NetworkUTCTime.UpdateOffsetFromNetworkTime() failed to get cloud time", ex1);
                    return false;
                }
            }
        }

        /// <summary>
        /// Computes the time according to network time retreived from UpdateOffsetFromNetworkTime().
        /// </summary>
        /// <param name="utcNow">If not null: your local time reference. If null, we take DateTime.UtcNow as reference.</param>
        /// <param name="offsetRequiredUpToDateLevel">Offset will be updated if time since last offset update age is greater than this value. If null, we get the offset from UpdateOffsetFromNetworkTime() method</param>
        /// <param name="isOffsetUpToDate">True if the last successful offset computation was recent enough. Detailed calculation in IsOffsetUpToDate() method.</param>
        /// <returns>Returns the utc now according to network time. Null if the system fails to retrieve network time.</returns>
        public DateTime? GetUtcNowAccordingToOffset(DateTime? utcNow, TimeSpan? offsetRequiredUpToDateLevel, out bool isOffsetUpToDate)
        {
            isOffsetUpToDate = false; // until we say it's true
            try
            {
                lock (updateOffsetLock) // only one thread can update the offset
                {
                    if (!IsOffsetUpToDate(offsetRequiredUpToDateLevel)) // only update if our offset is old, checking with this method gives the possibility to choose more par scenario per scenario
                                                                        // procedures that doesn't need to be 100% exact could use a big tollerance and avoid network calls each time they are called
                        UpdateOffsetFromNetworkTime();

                    // Null only until the first successful update; after that an old offset is
                    // returned even if refreshing it failed.
                    if (!offsetFromNetworkTime.HasValue)
                        return null; // check if setup was successful

                    return utcNow?.Add(offsetFromNetworkTime.Value) ?? DateTime.UtcNow.Add(offsetFromNetworkTime.Value); // this is our 100% sure utc now
                }
            }
            catch (Exception ex) // OK to catch everything here, we don't want GetUtcNowAccordingToOffset() to crash anything
            {
                _logger.ErrorException("GetUtcNowAccordingToOffset()", ex);
                return null; // OK
            }
            finally
            {
                // Runs on success and on exception alike, so the out flag reports freshness
                // against the level the caller asked for.
                lock (updateOffsetLock)
                    isOffsetUpToDate = IsOffsetUpToDate(offsetRequiredUpToDateLevel); // this will work even if offset update fails
            }
        }

        /// <summary>
        /// Checks if the Offset between datetime.utcnow and the datetime we get from internet is recent enaugh
        /// </summary>
        /// <param name="ts">TimeSpn elapsed from the last time we got Offset from internet before to return false</param>
        /// <returns>FALSE: Offset has to be calculated again TRUE: Offset is valid</returns>
        private bool IsOffsetUpToDate(TimeSpan? ts = null)
        {
            if (!lastSuccessfulOffsetUpdate.HasValue) return false;

            if (!ts.HasValue) ts = offsetUpdatingFrequency; // use the same tollerance as the auto timer
            // Strict less-than: an offset exactly 12 hours old counts as stale.
            return DateTime.UtcNow.Subtract(lastSuccessfulOffsetUpdate.Value) < ts.Value; // still good
        }

        private static DateTime GetNetworkTime()
        {
            //default Windows time server
            const string ntpServer = "time.windows.com";
            // NTP message size - 16 bytes of the digest (RFC 2030)
            var ntpData = new byte[48];
            //Setting the Leap Indicator, Version Number and Mode values
            ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)
            // Uses only the first resolved address; the socket below is IPv4, so an IPv6 first
            // entry would fail and fall back to the cloud.
            var addresses = Dns.GetHostEntry(ntpServer).AddressList;
            //The UDP port number assigned to NTP is 123
            var ipEndPoint = new IPEndPoint(addresses[0], 123);
            //NTP uses UDP
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                // The timeout is set after Connect but before Receive, which is the call it guards; a
                // timeout throws SocketException, and the socket is closed all the same.
                socket.Connect(ipEndPoint);
                //Stops code hang if NTP is blocked
                socket.ReceiveTimeout = 3000;
                socket.Send(ntpData);
                socket.Receive(ntpData);
            }
            finally
            {
                socket.Close();
            }
            //Offset to get to the "Transmit Timestamp" field (time at which the reply 
            //departed the server for the client, in 64-bit timestamp format."
            const byte serverReplyTime = 40;
            //Get the seconds part
            ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);
            //Get the seconds fraction
            ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);
            //Convert From big-endian to little-endian
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);
            // The fraction is in units of 2^-32 seconds; e.g. 0x80000000 gives 500 ms.
            // intPart*1000 fits in a ulong because intPart is 32 bits.
            var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);
            //UTC time
            return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// Reverses the low four bytes; the bits above 32 are discarded.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }
    }
}
