/*
 * Checks VersionUpdateManager's update check against a local feed. The static constructor writes a
 * three-product XML file and registers a WebRequest prefix, so requests for the feed address are
 * served from that file. CheckForUpdate runs one check with no synchronization context, listens to
 * the manager's events, waits for completion and reports whether a newer version was announced.
 * The manager is a shared instance from GetInstance, and the tests read its properties after a
 * check.
 */
namespace Ixvatro.Tests.WindowsControls
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;

    using Ixvatro.Windows.Controls.Managers;

    using Xunit;

    /// <summary>
    /// VersionUpdateManager reads the product's entry from the update feed and announces a newer version. The feed
    /// address the code names is pointed at a file on this machine.
    /// </summary>
    public class VersionUpdateManagerTests
    {
        private const string FeedAddress = "https://www.updates.example/";

        /// <summary>
        /// The GUID keeps concurrent test runs from writing the same file.
        /// </summary>
        private static readonly string FeedPath = Path.Combine(Path.GetTempPath(), "Ixvatro.Tests.CurrentVersions." + Guid.NewGuid().ToString("N") + ".xml");

        static VersionUpdateManagerTests()
        {
            // The first entry has a higher version under another name, so the tests show the entry
            // is chosen by product name. StudioPlain has no FriendlyVersion or Subtitle, and its
            // download address uses http.
            File.WriteAllText(FeedPath,
                "<Products>" +
                "<Product Name=\"OtherProduct\"><Version>9.0.0.0</Version><FriendlyVersion>9</FriendlyVersion></Product>" +
                "<Product Name=\"Studio\"><Version>2.5.0.0</Version><FriendlyVersion>2.5</FriendlyVersion>" +
                "<URL>https://downloads.test/Studio-2.5.msi</URL><Subtitle>Faster builds</Subtitle><Content>Release notes</Content>" +
                "<PublishDate>2026-11-01</PublishDate></Product>" +
                "<Product Name=\"StudioPlain\"><Version>2.5.0.0</Version><URL>http://downloads.test/StudioPlain-2.5.msi</URL><PublishDate>2026-11-01</PublishDate></Product>" +
                "</Products>");
            // After registration, WebRequest.Create for any address starting with FeedAddress goes
            // to LocalFeed. This must happen before any check runs.
            WebRequest.RegisterPrefix(FeedAddress, new LocalFeed());
        }

        /// <summary>
        /// Answers every request for the feed address with the feed file.
        /// </summary>
        private sealed class LocalFeed : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                // A file URI yields a request that reads the feed file from disk.
                return WebRequest.Create(new Uri(FeedPath));
            }
        }

        private static bool CheckForUpdate(Version localVersion, string productName = "Studio")
        {
            var previousContext = SynchronizationContext.Current;
            // With no context set, nothing the manager might post to the current context can queue
            // behind this thread, which blocks in Wait below.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                var manager = VersionUpdateManager.GetInstance();
                bool newVersionAvailable = false;
                var completed = new ManualResetEventSlim();
                // The handlers are kept in locals so the same delegate instances can be removed in
                // the finally block.
                EventHandler onNewVersion = (sender, e) => newVersionAvailable = true;
                EventHandler onComplete = (sender, e) => completed.Set();
                manager.NewVersionAvailable += onNewVersion;
                manager.UpdateCheckComplete += onComplete;
                try
                {
                    manager.CheckForUpdate(productName, localVersion, (string)null, VersionUpdateManagerAction.Event, true);
                    // The timeout turns a check that never completes into a test failure instead
                    // of a hang.
                    Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
                }
                finally
                {
                    // Because the manager is shared, unsubscribing keeps one test's handlers from
                    // firing during later checks.
                    manager.NewVersionAvailable -= onNewVersion;
                    manager.UpdateCheckComplete -= onComplete;
                }

                return newVersionAvailable;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        [Fact]
        public void TheProductsEntryIsReadAndANewerVersionAnnounced()
        {
            // Version 2.0 is older than the feed's 2.5, so it is announced. The properties must
            // then come from Studio's entry, not from the 9.0 entry listed before it.
            Assert.True(CheckForUpdate(new Version(2, 0)));

            var manager = VersionUpdateManager.GetInstance();
            Assert.Equal(new Version(2, 5, 0, 0), manager.CurrentOnlineVersion);
            Assert.Equal("2.5", manager.CurrentOnlineFriendlyVersion);
            Assert.Equal("https://downloads.test/Studio-2.5.msi", manager.DownloadUrl);
            Assert.Equal("Faster builds", manager.Subtitle);
            Assert.Equal(new DateTime(2026, 11, 1), manager.UpdatePublishDate);
        }

        [Fact]
        public void AnInstalledVersionThatIsNotOlderIsNotAnnounced()
        {
            // An installed version equal to the feed's is not announced.
            Assert.False(CheckForUpdate(new Version(2, 5, 0, 0)));
        }

        [Fact]
        public void ADownloadAddressThatIsNotHttpsIsNotTaken()
        {
            // The return value is ignored; only the http address must not be adopted as
            // DownloadUrl.
            CheckForUpdate(new Version(2, 0), "StudioPlain");
            Assert.NotEqual("http://downloads.test/StudioPlain-2.5.msi", VersionUpdateManager.GetInstance().DownloadUrl);
        }
    }
}
