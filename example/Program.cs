// Does the engine's part: builds the scene that the game's scripts expect, then runs its frames.
using System;
using LanvoRix;
using TELLETOR.Components;
using UnityEngine;

/// <summary>
/// Runs the game's scripts without the engine's player. Main starts a local game server and points
/// the web service at it with an environment variable, builds each scene in turn, drives frames
/// through Host, and prints the resulting state. The steps depend on their order. The island gets
/// frames before a house and a street are placed, the list gets a frame before its recycler is
/// initialized, and the gift code is redeemed only after the web service has pulled. RunUntil
/// covers the waits that depend on the server's replies.
/// </summary>
public static class Program
{
    /// <summary>
    /// Thirty frames per second: the step passed to every Host frame call here.
    /// </summary>
    private const float FrameTime = 1f / 30f;

    public static void Main()
    {
        // The game's server stand-in, on loopback; the web service finds it through its setting.
        Server.GameServer server = new Server.GameServer();
        // The gift code redeemed near the end. It expires thirty days after now, so it is valid
        // during the run.
        server.AddGiftCode("WELCOME", "1 Gold=250 Cash=5", DateTime.UtcNow.AddDays(30));
        // Set before any scene is built, well ahead of the web service's creation.
        Environment.SetEnvironmentVariable("WEB_SERVICE_URL", server.Url);

        // The device's part: the native consent plugin is in the app, and the user accepts.
        NativePlugins.ConsentRequesterPlugin.Install();

        GameObject app = new GameObject("App");
        app.AddComponent<FramerateController>();
        app.AddComponent<DontDestroyOnLoadScript>();

        CIGAudioManager audio = new GameObject("Audio").AddComponent<CIGAudioManager>();
        Host.Set(audio, "_audioSource", audio.GetComponent<AudioSource>());
        audio.EnableMusic(true);
        audio.EnableSFX(true);

        SpriteAnimation animation = new SpriteAnimation();
        Host.Set(animation, "frames", new[] { new Sprite("wave_0"), new Sprite("wave_1"), new Sprite("wave_2") });
        SpriteAnimator animator = new GameObject("Waves").AddComponent<SpriteAnimator>();
        Host.Set(animator, "clip", animation);

        IslandScene islandScene = new IslandScene();
        // A second of frames lets the island's components start before the builder is used.
        Host.Run(1f, FrameTime);
        Builder builder = islandScene.builder;
        builder.BeginBuild(islandScene.house, new GridIndex(4, 4));
        // Frames run between BeginBuild and FinishBuild, so the build is under way before it is
        // completed.
        Host.Run(1f, FrameTime);
        GridTile house = builder.FinishBuild();
        builder.BeginRoad(islandScene.street);
        // Lays the street over cells (2, 5) to (7, 5): six cells, one UpdateRoad call each.
        for (int u = 2; u < 8; u++)
            builder.UpdateRoad(new GridIndex(u, 5));
        builder.FinishRoad();
        // The path has three points and flyingHeight has one entry for each: 0 at (0, 0), 1 at (4,
        // 0) and 0 at (4, 2).
        UnlockBuildingVehicle balloon = islandScene.SpawnBalloon(new[] { new GridPoint(0f, 0f), new GridPoint(4f, 0f), new GridPoint(4f, 2f) },
            new[] { 0f, 1f, 0f }, TELLETOR.Direction.NorthEast);
        bool landed = false;
        // Set by the handler when the balloon reaches its target, and printed at the end.
        balloon.OnTargetReachedEvent += vehicle => landed = true;
        ListScene list = new ListScene(UIScrollView.Movement.Vertical);
        // One frame lets the list's components start before the recycler is given 50 rows, each
        // labelled with its index.
        Host.Frame(FrameTime);
        list.recycler.Initialize(50, (row, index) => row.GetComponent<UILabel>().text = "Row " + index);
        list.recycler.ScrollPosition = 0.5f;

        GameObject sparkle = new GameObject("Sparkle");
        TweenScale sparkleScale = sparkle.AddComponent<TweenScale>();
        sparkleScale.from = Vector3.zero;
        Host.Set(sparkle.AddComponent<SparkleScalingParticle>(), "scaleAnimation", sparkleScale);

        DailyRewardScene rewards = new DailyRewardScene();
        // The reward is 500 Gold, set through two nested Host.Set calls that each return the
        // reward.
        DailyReward dailyReward = Host.Set(Host.Set(new DailyReward(), "_currency", "Gold"), "_value", 500f);
        rewards.todayItem.Show(dailyReward, DailyRewardItem.ItemState.Active, "Today");
        // Collecting is tied to the end of the countdown, so it happens during frames run later,
        // and the printed Gold reflects it.
        rewards.todayItem.FinishedCountDownEvent += item => dailyReward.CollectReward();
        rewards.todayItem.PlayCountDown();

        PopupScene popups = new PopupScene();
        // A sale from now until a day ahead, so the shop has a current sale while it is shown.
        popups.sales.CurrentSale = new CIG.Economy.Sale { Start = DateTime.UtcNow, End = DateTime.UtcNow.AddDays(1) };
        popups.shopBuildings.AddNonViewed("Cottage", CIG.Enums.ShopType.Residential);
        popups.landmarks.AddNonViewed("Lighthouse");
        popups.popups.FSM.SwitchState<ShopPopupState>().OpenShop(CIG.Enums.ShopType.Residential);

        CIG.ConsentRequester.ShowConsentDialog("Your privacy", "We use data to improve the game.", "Terms", "Accept", "App", "OnConsentResult");

        CraneScene craneScene = new CraneScene();
        craneScene.cranes.SetCraneCount(Island.City, 2);
        craneScene.cranes.MoveCrane(Island.City, Island.Desert);

        CIGWebService webService = new GameObject("Web Service").AddComponent<CIGWebService>();
        AdsScene ads = new AdsScene();
        // Five seconds of frames let the web service, ads and cranes do their start-up work before
        // the wait on the pull.
        Host.Run(5f, FrameTime);
        RunUntil(() => webService.HasPulled);
        // Redeemed only after the pull. The reward popup's state is then awaited, and thirty more
        // seconds of frames run before printing.
        popups.popups.FSM.SwitchState<SocialPopupState>().RedeemCode("WELCOME");
        RunUntil(() => popups.popups.FSM.CurrentState is ReceiveRewardPopupState);
        Host.Run(30f, FrameTime);

        Console.WriteLine("Frame rate: " + Application.targetFrameRate);
        Console.WriteLine("Music playing: " + audio.GetComponent<AudioSource>().isPlaying);
        Console.WriteLine("Waves show: " + animator.SpriteRenderer.sprite.name);
        Console.WriteLine("House at " + house.index + ", next to a road: " + house.GetComponent<Building>().hasRoad);
        Console.WriteLine("Balloon landed: " + landed + ", at " + balloon.transform.position);
        Console.WriteLine("List shows rows " + list.recycler.itemParent.GetComponentsInChildren<UILabel>()[0].text + " and on, at " + list.recycler.ScrollPosition);
        Console.WriteLine("Sparkle at " + sparkle.transform.localPosition);
        Console.WriteLine("Gold after today's reward: " + rewards.gameState.GetValue("Gold"));
        Console.WriteLine("Shop shows " + popups.shopItemsTitle.text + " (sale: " + popups.saleIcon.activeSelf + "), new in the shop: "
            + popups.badges.GetCount(CIG.Enums.BadgeCategory.HUD));
        Console.WriteLine("Friend code " + webService.UserKey + ", gift code reward: " + popups.rewardText.text.Replace("\n", ", "));
        Console.WriteLine("Video ads: for this player " + ads.videoAds.IsAvailableForPlayer + ", ready " + ads.videoAds.IsReady
            + " (first played " + CIGGameStats.Instance.FirstDateTimePlayed.ToString("u") + ", saved under " + Application.persistentDataPath + ")");
        Console.WriteLine("Cranes: City " + craneScene.cranes.GetCraneCount(Island.City) + ", Desert " + craneScene.cranes.GetCraneCount(Island.Desert)
            + ", in transfer " + craneScene.cranes.TransfersInProgress.Count);
        Console.WriteLine("Consent asked: " + CIG.ConsentRequester.HasRequestedConsent + ", given: " + CIG.ConsentRequester.HasConsent
            + ", in the EU: " + CIG.ConsentRequester.IsLocatedInEU);
        Console.WriteLine("Camera at " + islandScene.camera.transform.position + ", size " + islandScene.camera.orthographicSize.ToString("F2"));
        Console.WriteLine("Ran " + Time.frameCount + " frames, " + Time.time.ToString("F1") + " s.");
        // Disposed last, after all output has been printed.
        server.Dispose();
    }

    /// <summary>
    /// Runs frames in real time until the condition holds, for five seconds at most: the server
    /// answers on its own clock.
    /// </summary>
    private static void RunUntil(Func<bool> condition)
    {
        // The condition is checked before each frame, so one that already holds runs no frames.
        // 500 rounds with a 10 ms sleep each give the five-second limit.
        for (int i = 0; i < 500 && !condition(); i++)
        {
            Host.Frame(FrameTime);
            System.Threading.Thread.Sleep(10);
        }
    }
}
