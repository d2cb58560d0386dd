/*
 * Exercises the Common utilities in the real working folder: Config parsing and writing of
 * Ralnoren.ini, the safe event helper's logging to the console, running processes with a time
 * limit, and opening and closing Chromium portable copies. The constructor calls TestSettings.Init
 * so the ini exists whichever class runs first. Tests that switch Config's ini file or Console.Out
 * switch them back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ralnoren.Common.DataStructures;
using Ralnoren.Common.Utilities;
using Xunit;

namespace Ralnoren.Tests
{
    public class UtilitiesTests
    {
        public UtilitiesTests()
        {
            TestSettings.Init();
        }

        [Fact]
        public void ConfigReadsTheIniSectionsAndParsesEachKindOfValue()
        {
            // Section headers, empty values and absent keys all read as null.
            Assert.Null(Config.GetProperty("[General]"));
            Assert.Null(Config.GetProperty("STREAMS_INPUT"));
            Assert.Null(Config.GetProperty("NOT_IN_THE_INI"));
            // The key was written as "  cycle_support = True", so leading spaces, lower case and
            // spaces around = are accepted.
            Assert.True(Config.General.CycleSupport);
            Assert.Equal("ChromiumPortable.exe", Config.General.ChromiumPath);
            Assert.Equal(SnapshotFormat.PNG, Config.General.SnapshotFormat);
            Assert.Equal(2, Config.Controller.NumBrowsers);
            // 00:01:30 is 90 seconds.
            Assert.Equal(TimeSpan.FromSeconds(90), Config.Fmts.TimeBetweenWindows);
            Assert.Equal(new[] { Step.Identify, Step.Verify }, Config.Fmts.DefaultWindowActions);
            Assert.Equal(0x1F, Config.Ocr.ScId1);
            // 0x10 reads as 16, so hex and decimal can be mixed in one list.
            Assert.Equal(new[] { 16, 7 }, Config.Ocr.AllowedIds);
            Assert.Equal(FpColor.Yellow, Config.FingerPrint.FpCharColor);
            Assert.Equal((ushort)40, Config.FingerPrint.FpRegionHeight);
        }

        [Fact]
        public void ConfigSetPropertyIsWrittenToTheIniAndReadBack()
        {
            // The setter writes to the ini file on disk, and the key lands under [Controller].
            Config.Controller.DelayFromLiveStream = 15;

            Assert.Equal(15, Config.Controller.DelayFromLiveStream);
            Assert.Contains("DELAY_FROM_LIVE_STREAM=15", File.ReadAllLines("Ralnoren.ini"));
            Assert.Contains("[Controller]", File.ReadAllLines("Ralnoren.ini"));

            // Deleting first means the file starts absent, so the write has to create it.
            File.Delete("other.ini");
            // Init with a path sends reads and writes to that file. Init(null) in the finally
            // block returns to the default ini, so the second write must reach only other.ini.
            Config.Init(Path.GetFullPath("other.ini"));
            try
            {
                Config.Controller.DelayFromLiveStream = 16;
            }
            finally
            {
                Config.Init(null);
            }
            Assert.Contains("DELAY_FROM_LIVE_STREAM=16", File.ReadAllLines("other.ini"));
            Assert.DoesNotContain("DELAY_FROM_LIVE_STREAM=16", File.ReadAllLines("Ralnoren.ini"));
        }

        [Fact]
        public void SafeEventInvokationRunsTheHandlerAndOnlyLogsOneThatThrows()
        {
            var log = new StringWriter();
            var output = Console.Out;
            var ran = new ManualResetEvent(false);
            // Synchronized because handlers may write from another thread while the test reads the
            // text.
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                EventsUtils.SafeEventInvokation(() => { throw new InvalidOperationException("handler failed"); });
                EventsUtils.SafeEventInvokation(() => ran.Set());
                // A null handler must not throw.
                EventsUtils.SafeEventInvokation(null);

                // Handlers may run on other threads, so the test waits for the event and then
                // polls up to 5 s for the failing handler's line before restoring Console.Out.
                Assert.True(ran.WaitOne(5000));
                for (var i = 0; i < 50 && !log.ToString().Contains("handler failed"); i++) Thread.Sleep(100);
            }
            finally
            {
                Console.SetOut(output);
            }
            Assert.Contains("Could not run event handler.", log.ToString());
            Assert.Contains("handler failed", log.ToString());
        }

        [Fact]
        public void RunProcessStopsAProcessThatTimesOut()
        {
            // sleep would run 7.25 s against a 500 ms limit; the unusual argument lets Running
            // find exactly this process.
            var error = Assert.Throws<Exception>(() => ProcessUtils.RunProcess("sleep", "7.25", 500, "sleeper"));

            Assert.Contains("failed or timedout in 500ms", error.Message);
            // No command line with "sleep 7.25" may remain, so the timed-out process was ended.
            Assert.Empty(TestSettings.Running("sleep 7.25"));

            // A process that writes more than a pipe holds still finishes in time.
            Assert.Equal(0, ProcessUtils.RunProcess("seq", "200000", 5000, "writer").ExitCode);
        }

        [Fact]
        public void OpenChromiumPortableNeedsTheExe()
        {
            var error = Assert.Throws<Exception>(() => ProcessUtils.OpenChromiumPortable("missing/ChromiumPortable.exe", "VEH_1", ""));

            Assert.Contains("Couldn't find chromium portable exe file", error.Message);
        }

        [Fact]
        public void RunningChromiumCopiesAreKilledAndTheirFilesRemoved()
        {
            // Port 0 lets the system pick a free port, which is then released and reused for the
            // WebSocket server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Counts down once for each browser that opens a WebSocket, so both copies are known
            // to be up.
            var connected = new CountdownEvent(2);
            using (var server = new Fleck.WebSocketServer("ws://127.0.0.1:" + port))
            {
                server.Start(socket => socket.OnOpen = () => connected.Signal());
                ProcessUtils.OpenChromiumPortable("ChromiumPortable.exe", "Test_A", "0.0.0.0?wsPort=" + port);
                ProcessUtils.OpenChromiumPortable("ChromiumPortable.exe", "Test_B", "0.0.0.0?wsPort=" + port);
                Assert.True(connected.Wait(30000));

                // Closing one copy must leave the other running. Its exe copy and log folder are
                // removed, and a file whose name begins Chromium_Test_A_ stays in ChromiumLogs.
                ProcessUtils.CloseChromiumPortable("ChromiumPortable.exe", "Test_A");

                Assert.Empty(TestSettings.Running("Chromium_Test_A.exe"));
                Assert.Single(TestSettings.Running("Chromium_Test_B.exe"));
                Assert.False(File.Exists("Chromium_Test_A.exe"));
                Assert.False(Directory.Exists("ChromiumLogs/Chromium_Test_A"));
                Assert.Contains(Directory.GetFiles("ChromiumLogs"), f => Path.GetFileName(f).StartsWith("Chromium_Test_A_"));

                // Closes all remaining copies; no Chromium_ exe or log folder may be left.
                ProcessUtils.CloseAllChromiumProcessesAndRemoveTempFiles("ChromiumPortable.exe");

                Assert.Empty(TestSettings.Running("Chromium_Test_B.exe"));
                Assert.Empty(Directory.GetFiles(".", "Chromium_*.exe"));
                Assert.Empty(Directory.GetDirectories("ChromiumLogs"));
            }
        }
    }
}
