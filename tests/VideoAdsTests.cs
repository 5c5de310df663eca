/*
 * Runs the video ad manager against a local game server. The server's properties set the unlock
 * wait, the timeout, the reward maximum and the paying-user flag. Saved storage is seeded first,
 * and each Launch rebuilds the scene as a fresh run. The tests check when a video becomes ready,
 * what watching one stores and logs, and how the provider rechecks for fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CIG;
using IXBERO.Storage;
using Server;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class VideoAdsTests : SceneTest
{
    private readonly GameServer _server = new GameServer();
    private CIGWebService _webService;
    private AdsScene _ads;
    private int _changes;

    /// <summary>
    /// Points the web service at the test server and makes the ad stub have fill and finish its
    /// views. It also sets the unlock wait to zero, so only the case under test holds the video
    /// back.
    /// </summary>
    public VideoAdsTests()
    {
        Environment.SetEnvironmentVariable("WEB_SERVICE_URL", _server.Url);
        Advertisement.hasFill = true;
        Advertisement.viewerResult = ShowResult.Finished;
        _server.SetProperty(null, "video2_rewards_unlock_seconds", "0");
    }

    public override void Dispose()
    {
        base.Dispose();
        _server.Dispose();
    }

    /// <summary>
    /// Loads the stored dictionary for key, lets set write into it through a StorageDictionary,
    /// then saves that loaded dictionary back under the same key.
    /// </summary>
    private static void Store(string key, Action<StorageDictionary> set)
    {
        Dictionary<string, object> values = Storage.Load(key);
        set(new StorageDictionary(values));
        Storage.Save(key, values);
    }

    /// <summary>
    /// Seeds the install build read at launch; with it stored, the tests expect a video without any
    /// first-play wait.
    /// </summary>
    private static void OldInstall() { Store("InstallVersion", s => s.Set("InstallBuild", 20000)); }

    private static void FirstPlayed(double hoursAgo) { Store("CIGGameStats", s => s.Set("FirstDateTimePlayed", DateTime.UtcNow.AddHours(-hoursAgo))); }

    /// <summary>
    /// A new run of the game: the scene is made anew, as is the process's ad provider.
    /// </summary>
    private void Launch()
    {
        Host.Reset();
        // Clears the provider singleton's static instance by reflection, so the provider held from
        // the previous run is dropped, as in a restarted process.
        typeof(LanvoRix.Singleton<UnityVideoAdsProvider>).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        _webService = new GameObject("Web Service").AddComponent<CIGWebService>();
        _ads = new AdsScene();
        _ads.videoAds.AvailabilityChangedEvent += () => _changes++;
        // Waits for the first pull so the server's properties are in place before any assertion.
        RunUntil(() => _webService.HasPulled);
        Host.Frame(0.1f);
    }

    private List<DateTime> Watched()
    {
        return new StorageDictionary(Storage.Load("VideoAds2Manager")).GetDateTimeList("WatchedVideoTimestamps");
    }

    [Fact]
    public void AnOldInstallWatchesAVideoAndWaitsForTheTimeout()
    {
        OldInstall();
        Launch();
        Assert.True(_ads.videoAds.IsReady);
        Assert.True(_changes >= 1);

        bool? finished = null;
        // The ad stub finishes at once, so the callback has already run with success when ShowAd
        // returns true.
        Assert.True(_ads.videoAds.ShowAd((success, clicked) => finished = success));
        Assert.True(finished);
        Assert.Single(Watched());
        Assert.False(_ads.videoAds.IsReady);
        Assert.Equal("screen:video_unityads", CIG.Analytics.Logged[CIG.Analytics.Logged.Count - 1]);

        // The saved state survives a restart.
        Launch();
        Assert.False(_ads.videoAds.IsReady);
        _server.SetProperty(null, "video2_rewards_timeout_seconds", "0");
        _webService.ForcePullRequest();
        RunUntil(() => _ads.videoAds.IsReady);
    }

    [Fact]
    public void ANewInstallWaitsAHundredHoursAndNeverServesAPayingUser()
    {
        // 99 hours since first play is under the hundred-hour wait, while 101 hours is past it.
        FirstPlayed(99);
        Launch();
        Assert.False(_ads.videoAds.IsReady);

        FirstPlayed(101);
        Launch();
        Assert.True(_ads.videoAds.IsReady);

        // Deleting the saved data lets the paying-user case start without the state of the earlier
        // runs.
        Directory.Delete(SavedDataFolder, true);
        FirstPlayed(101);
        _server.SetProperty(null, "is_paying_user", "true");
        Launch();
        Assert.False(_ads.videoAds.IsReady);
        // Once settled, the player's availability holds for the run.
        int pulls = 0;
        _webService.PullRequestCompleted += () => pulls++;
        _server.SetProperty(null, "is_paying_user", "false");
        _webService.ForcePullRequest();
        RunUntil(() => pulls == 1);
        Assert.False(_ads.videoAds.IsReady);
    }

    [Fact]
    public void EachWaitHoldsTheVideoOnItsOwn()
    {
        OldInstall();
        _server.SetProperty(null, "video2_rewards_unlock_seconds", "3600");
        Launch();
        Assert.False(_ads.videoAds.IsReady);

        Directory.Delete(SavedDataFolder, true);
        OldInstall();
        _server.SetProperty(null, "video2_rewards_unlock_seconds", "0");
        _server.SetProperty(null, "video2_rewards_timeout_seconds", "0");
        _server.SetProperty(null, "video2_rewards_max", "1");
        Launch();
        _ads.videoAds.ShowAd((success, clicked) => { });
        // With a maximum of one, the single view uses up the allowance.
        Assert.False(_ads.videoAds.IsReady);

        _server.SetProperty(null, "video2_rewards_max", "2");
        _webService.ForcePullRequest();
        RunUntil(() => _ads.videoAds.IsReady);

        Advertisement.hasFill = false;
        // Without fill the manager reports not ready at once, with no pull needed.
        Assert.False(_ads.videoAds.IsReady);
    }

    [Fact]
    public void VideosOlderThanTheTimespanArePrunedWhenOneIsWatched()
    {
        OldInstall();
        // Seeds an unlock three hours ago, one view two hours ago and one view 59 minutes ago.
        Store("VideoAds2Manager", s =>
        {
            s.Set("UnlockStartTime", DateTime.UtcNow.AddHours(-3));
            s.Set("WatchedVideoTimestamps", new List<DateTime> { DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddMinutes(-59) });
            s.Set("Video2AvailableToPlayer", 1);
        });
        _server.SetProperty(null, "video2_rewards_timeout_seconds", "0");
        Launch();
        // At the maximum of two, but the older one has left the hour.
        Assert.True(_ads.videoAds.IsReady);
        _ads.videoAds.ShowAd((success, clicked) => { });
        // The two-hour-old view is dropped and the new one added, leaving two.
        Assert.Equal(2, Watched().Count);
        Assert.False(_ads.videoAds.IsReady);
    }

    [Fact]
    public void TheProviderRechecksEveryThirtySecondsUntilAnAdIsThere()
    {
        OldInstall();
        Advertisement.hasFill = false;
        Launch();
        Assert.False(UnityVideoAdsProvider.Instance.IsReady);
        int changes = _changes;
        Advertisement.hasFill = true;
        // To 29 s after the provider's first check, however long the pull took.
        Host.Frame(29f - Time.time);
        // Fill is back, but there is no recheck before 30 s, so no availability change has fired.
        Assert.Equal(changes, _changes);
        // Two 1 s frames cross the 30 s mark, where the recheck finds the ad.
        Host.Run(2f, 1f);
        Assert.True(UnityVideoAdsProvider.Instance.IsReady);
        Assert.True(_changes > changes);

        bool? finished = null;
        // A skipped view reports failure and leaves the provider ready for another ad.
        Advertisement.viewerResult = ShowResult.Skipped;
        Assert.True(UnityVideoAdsProvider.Instance.ShowAd((success, clicked) => finished = success));
        Assert.False(finished);
        Assert.True(UnityVideoAdsProvider.Instance.IsReady);
    }
}
