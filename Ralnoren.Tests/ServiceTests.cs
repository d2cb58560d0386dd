/*
 * Runs the real console host over net.tcp and drives it through duplex clients. A class fixture
 * writes three local HTML pages and opens the host once for all tests in the class. Each test that
 * connects a Client calls the service, then polls until callbacks, process command lines under
 * /proc or files on disk show the expected effect. Client records every status update and snapshot
 * under locks, because callbacks may arrive on several threads. Those tests end with Disconnect,
 * which waits until the browser processes, their exe copies and their log folders are gone, so the
 * next test starts with none left over.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Ralnoren.Common.DataStructures;
using Ralnoren.Common.Utilities;
using Ralnoren.VideoExtractor.Host;
using Ralnoren.VideoExtractor.VEController;
using Ralnoren.VideoExtractor.WCFLibrary;
using Xunit;

namespace Ralnoren.Tests
{
    /// <summary>
    /// Starts the console host's service for the tests of a class, and writes the pages they display.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can close the host after the last test of the class.
        /// </summary>
        private readonly ServiceHost host;

        public HostFixture()
        {
            // Runs first so the working folder and Ralnoren.ini are in place before the pages are
            // written and before Program.Start reads the settings.
            TestSettings.Init();
            // video1 has a lower-case tag with width 320 and height 240. video2 has an upper-case
            // tag, single quotes and height before width. The snapshot sizes are checked against
            // these values.
            File.WriteAllText("video1.html", "<html><body><video width=\"320\" height=\"240\" src=\"a.mp4\"></video></body></html>");
            File.WriteAllText("video2.html", "<html><body><VIDEO height='90' width='160'></VIDEO></body></html>");
            // A page with no video element, expected to yield NoVideoObject.
            File.WriteAllText("novideo.html", "<html><body>No video</body></html>");
            host = Program.Start();
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    /// <summary>
    /// A duplex client of the host that keeps what the callbacks bring.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Client : IDuplexVEServiceCallback
    {
        /// <summary>
        /// Channel to the host; callbacks come back to this instance through the InstanceContext.
        /// </summary>
        public readonly IDuplexVEService Service;
        private readonly List<SetDisplayUpdateArgs> updates = new List<SetDisplayUpdateArgs>();
        private readonly List<DisplaySnapshotArgs> snapshots = new List<DisplaySnapshotArgs>();

        public Client()
        {
            Service = new DuplexChannelFactory<IDuplexVEService>(new InstanceContext(this), new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://localhost:8733/DuplexVEService")).CreateChannel();
        }

        public void SetDisplayUpdateEventHandler(SetDisplayUpdateArgs args)
        {
            // Locked because ConcurrencyMode.Multiple without a synchronization context lets
            // callbacks run on several threads at once.
            lock (updates) updates.Add(args);
        }

        public void DisplaySnapshotEventHandler(DisplaySnapshotArgs args)
        {
            lock (snapshots) snapshots.Add(args);
        }

        /// <summary>
        /// True once any update for the id has carried the status; all updates are kept, so order
        /// isn't checked.
        /// </summary>
        public bool Has(int urlId, DisplayUrlStatus status)
        {
            lock (updates) return updates.Any(u => u.UrlId == urlId && u.Status == status);
        }

        public DisplaySnapshotArgs[] Snapshots(int urlId)
        {
            // Copied to an array under the lock, so callers can count or read it while callbacks
            // keep adding.
            lock (snapshots) return snapshots.Where(s => s.URLId == urlId).ToArray();
        }

        /// <summary>
        /// Disposes the service's browsers and waits until they have ended and their copies and folders are removed.
        /// The channel stays open: under Mono a closed or aborted duplex channel can hang the next connection.
        /// </summary>
        public void Disconnect()
        {
            Service.Dispose();
            // Waits up to about 30 seconds until no command line holds Chromium_VEH_ and no such
            // exe copy or ChromiumLogs folder remains.
            Assert.True(ServiceTests.WaitFor(() => TestSettings.Running("Chromium_VEH_").Length == 0
                && Directory.GetFiles(".", "Chromium_VEH_*.exe").Length == 0 && Directory.GetDirectories("ChromiumLogs", "Chromium_VEH_*").Length == 0));
        }
    }

    public class ServiceTests : IClassFixture<HostFixture>
    {
        public static bool WaitFor(Func<bool> condition)
        {
            // Checks up to 300 times, 100 ms apart, for about 30 seconds in all. It then returns
            // one last check, so a condition that turns true during the final sleep still passes.
            for (var i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void AClientConnectsToTheHost()
        {
            var client = new Client();

            Assert.True(client.Service.IsConnected());
            // Two browsers, the NUM_BROWSERS value that TestSettings writes.
            Assert.Equal(2, TestSettings.Running("Chromium_VEH_").Length);
            client.Disconnect();
        }

        [Fact]
        public void DisplayedUrlsGetTheirStatusAndSnapshotsUntilLeftOut()
        {
            var video1 = new URLObject(1, Path.GetFullPath("video1.html"));
            // A client that has gone takes its session out of the controller's events.
            var gone = new Client();
            // The first client is fully connected before it is aborted, so the host holds a
            // session for it.
            Assert.True(gone.Service.IsConnected());
            ((IClientChannel)gone.Service).Abort();
            var client = new Client();

            client.Service.SetDisplayingURLs(new List<URLObject> { video1, new URLObject(2, new Uri(Path.GetFullPath("video2.html")).AbsoluteUri), new URLObject(3, Path.GetFullPath("novideo.html")) });

            // More than one snapshot per video shows that snapshots repeat.
            Assert.True(WaitFor(() => client.Has(3, DisplayUrlStatus.NoVideoObject) && client.Snapshots(1).Length > 1 && client.Snapshots(2).Length > 1));
            foreach (var video in new[] { new { Id = 1, Size = new Size(320, 240) }, new { Id = 2, Size = new Size(160, 90) } })
            {
                Assert.True(client.Has(video.Id, DisplayUrlStatus.UrlDidLoad));
                Assert.True(client.Has(video.Id, DisplayUrlStatus.SnapshotsWillStart));
                // The last snapshot is decoded and must match the element's size on the page:
                // 320x240 for id 1 and 160x90 for id 2.
                using (var image = Image.FromStream(new MemoryStream(client.Snapshots(video.Id).Last().Snapshot)))
                {
                    Assert.Equal(video.Size, image.Size);
                }
            }
            // Counts the "Loading " lines in each browser's chrome_debug.log. Three URLs over two
            // browsers must sort to the counts 1 and 2, so the URLs were spread across both
            // browsers.
            var loadsPerBrowser = Directory.GetDirectories("ChromiumLogs", "Chromium_VEH_*")
                .Select(d => File.ReadAllLines(Path.Combine(d, "chrome_debug.log")).Count(l => l.StartsWith("Loading ")));
            Assert.Equal(new[] { 1, 2 }, loadsPerBrowser.OrderBy(n => n));

            // The new list keeps only id 1, so ids 2 and 3 are left out.
            client.Service.SetDisplayingURLs(new List<URLObject> { video1 });

            Assert.True(WaitFor(() => client.Has(2, DisplayUrlStatus.SnapshotsWillStop) && client.Has(2, DisplayUrlStatus.UrlDidUnLoad)));
            // The pause lets snapshots already under way for id 2 arrive before its count is
            // taken. A second later that count must not have grown, while id 1's has.
            Thread.Sleep(300);
            int stopped = client.Snapshots(2).Length, streaming = client.Snapshots(1).Length;
            Thread.Sleep(1000);
            Assert.Equal(stopped, client.Snapshots(2).Length);
            Assert.True(client.Snapshots(1).Length > streaming);
            // Id 1 stayed in the list, so it must never have been told to stop.
            Assert.False(client.Has(1, DisplayUrlStatus.SnapshotsWillStop));
            client.Disconnect();
        }

        [Fact]
        public void ResetStartsNewBrowsersThatDisplay()
        {
            var client = new Client();
            Assert.True(client.Service.IsConnected());
            var before = TestSettings.Running("Chromium_VEH_");

            client.Service.Reset();

            // Waits for two browsers whose command lines differ from every one before the reset.
            Assert.True(WaitFor(() => { var now = TestSettings.Running("Chromium_VEH_"); return now.Length == 2 && !now.Intersect(before).Any(); }));
            client.Service.SetDisplayingURLs(new List<URLObject> { new URLObject(5, Path.GetFullPath("video1.html")) });
            Assert.True(WaitFor(() => client.Has(5, DisplayUrlStatus.UrlDidLoad) && client.Has(5, DisplayUrlStatus.SnapshotsWillStart) && client.Snapshots(5).Any()));
            client.Disconnect();
        }

        [Fact]
        public void DisposeClosesTheBrowsersAndRemovesTheirCopies()
        {
            var client = new Client();
            Assert.True(client.Service.IsConnected());
            // A running controller keeps exe copies in the working folder; Disconnect then checks
            // that they are removed.
            Assert.NotEmpty(Directory.GetFiles(".", "Chromium_VEH_*.exe"));

            client.Disconnect();
        }

        [Fact]
        public void AControllerThatCantStartItsBrowsersFails()
        {
            // Points the shared setting at a path with no exe, so creating the controller fails.
            // The finally block restores the ini's value so later tests can start browsers.
            Config.General.ChromiumPath = "missing/ChromiumPortable.exe";
            try
            {
                var error = Assert.Throws<ControllerException>(() => VEController.Instance);
                // The browser-start error sits two levels below the ControllerException.
                Assert.Contains("Couldn't find chromium portable exe file", error.InnerException.InnerException.Message);
            }
            finally
            {
                Config.General.ChromiumPath = "ChromiumPortable.exe";
            }
        }
    }
}
