/*
 * Covers four separate service parts. SystemFreezeListener's detection of a clock gap is driven by
 * calling its private CompareTimes directly. The logging switch is checked against the shared log
 * files, WrapXML is checked on nested and throwing actions, and the installer is checked against
 * the registry flag for delayed start. Each test restores or isolates the static state it touches,
 * such as the event handler, the logging switch and unique log markers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Xml;
using AlphaControlAgent.Classes;
using AlphaControlAgent.Classes.SystemFreezeEvents;
using Xunit;

namespace AlphaControlAgent.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void AGapOfTwoMinutesRaisesSystemDefrostedOnce()
        {
            int raised = 0;
            DateTime defrostTime = default;
            // The counter uses Interlocked because the handler can also run on the listener's
            // timer thread.
            SystemDefrostEventHandler handler = (sender, args) => { defrostTime = args.UtcDefrostTime; Interlocked.Increment(ref raised); };
            MethodInfo compareTimes = typeof(SystemFreezeListener).GetMethod("CompareTimes", BindingFlags.Static | BindingFlags.NonPublic);
            SystemFreezeListener.SystemDefrosted += handler;
            Thread.Sleep(200); // lets the timer's first tick, due when the listener starts, pass
            try
            {
                // Moving the last seen time two minutes back makes the next CompareTimes see a
                // two-minute gap.
                typeof(SystemFreezeListener).GetField("_lastDateTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, DateTime.UtcNow.AddMinutes(-2));
                compareTimes.Invoke(null, new object[] { null });
                // The second call must not raise again, so the first call is expected to advance
                // _lastDateTime to the present.
                compareTimes.Invoke(null, new object[] { null });
            }
            finally
            {
                SystemFreezeListener.SystemDefrosted -= handler;
            }

            Assert.Equal(1, raised);
            // The reported defrost time must be near now, not the stale time two minutes back.
            Assert.InRange(DateTime.UtcNow - defrostTime, TimeSpan.Zero, TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void TraceAlwaysWritesInfoOnlyWhenEnabledAndPubNubLogAppends()
        {
            // A fresh GUID keeps lines from earlier runs in the shared log files from satisfying
            // the checks.
            string marker = Guid.NewGuid().ToString();
            LogHelper.enableLogging = false;
            LogHelper logger = new LogHelper();

            logger.Info("info " + marker);
            logger.Trace("trace " + marker);
            new PubNubLog().WriteToLog("pubnub " + marker);

            string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"));
            // Trace is written even with logging off, with a "Trace " prefix before the message.
            Assert.Contains("Trace trace " + marker, log);
            Assert.DoesNotContain("info " + marker, log);
            // PubNubLog writes to its own PubNubLog.txt, not to log.txt.
            Assert.Contains("pubnub " + marker, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PubNubLog.txt")));
        }

        [Fact]
        public void WrapXMLNestsElementsAndClosesThemWhenTheActionThrows()
        {
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // WrapXML writes the start tag, runs the action, then closes the element.
                GetInfo.WrapXML(writer, "agent", () =>
                {
                    GetInfo.WrapXML(writer, "id", () => writer.WriteString("1"));
                    // The end tag is still written when the action throws, and the exception still
                    // reaches the caller. The empty element comes out self-closed, as <failed />.
                    Assert.Throws<InvalidOperationException>(() => GetInfo.WrapXML(writer, "failed", () => throw new InvalidOperationException()));
                });
            }

            // OmitXmlDeclaration leaves only the elements, so the whole string can be compared.
            Assert.Equal("<agent><id>1</id><failed /></agent>", xml.ToString());
        }

        [Fact]
        public void InstallerDelaysTheStartUnlessDisableDelayedStartIsOne()
        {
            AgentRegistry.Set("DisableDelayedStart", "1");
            // A new ProjectInstaller is built for each check, so each one reads the registry value
            // current at that point.
            Assert.False(new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single().DelayedAutoStart);

            AgentRegistry.Set("DisableDelayedStart", null);
            Assert.True(new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single().DelayedAutoStart);
        }
    }
}
