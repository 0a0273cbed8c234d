/*
 * Drives the example scene through GameScene commands and Engine.Run frames, then checks the
 * screens, time scale, player data, ad counters, sign-in state and saved data. The constructor
 * sends Console into a StringWriter before the scene is built, so everything the stub Debug writes
 * ends up in log and can be searched afterwards. xUnit builds a new instance for each test, and
 * GameScene.Load calls Engine.Reset, so each test starts on a fresh scene, clock and sign-in
 * service. Parallel runs are turned off because the engine, Console, Time and the services are
 * static and shared by every test.
 */
using System;
using System.IO;
using Unity.Services.Authentication;
using Unity.Services.CloudSave;
using Unity.Services.Core;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of shared/jobs.md, on the example's scene; the engine's log is read from the console.
/// </summary>
public class GameTests
{
    private readonly StringWriter log = new StringWriter();
    private readonly GameScene scene;

    public GameTests()
    {
        // Set before Load so that anything logged while the scene is built is captured too.
        Console.SetOut(log);
        scene = GameScene.Load();
    }

    [Fact]
    public void GameStartKeepsTheManagerWithPlayerDataAndShowsTheBannerASecondLater()
    {
        // 0.5 s is 30 frames at Engine.Step, which is enough for Start but short of the one-second
        // banner; the 0.6 s after it (36 frames) passes that second.
        Engine.Run(0.5f);
        Assert.Same(scene.game, GameBehaviour.Instance);
        Assert.Equal("DontDestroyOnLoad", scene.game.gameObject.scene.name);
        Assert.Equal("", scene.game.playerDataDictionary["playerName"]);
        Assert.IsType<GameBehaviour.ObservableDictionary<string, int>>(scene.game.playerDataDictionary["score"]);
        Assert.Equal(1, scene.game.playerDataDictionary["playerHP"]);
        Assert.False(scene.ads.bannerAds.isShown);
        Engine.Run(0.6f);
        Assert.True(scene.ads.bannerAds.isShown);
    }

    [Fact]
    public void ScoreWrittenThroughPlayerDataShowsInTheScoreText()
    {
        // No Engine.Run comes first: the assert expects the text to change on the write itself,
        // not on a later frame.
        scene.Command("score 5");
        Assert.Equal("Score: 5", scene.scoreText.text);
    }

    [Fact]
    public void PauseTogglesThePauseScreenAndTimeButIsIgnoredOverTheWinScreen()
    {
        // Six frames run first, so Start has been called before the pause key is pressed.
        Engine.Run(0.1f);
        scene.Command("pause");
        Assert.True(scene.pauseScreen.activeSelf);
        Assert.Equal(0, Time.timeScale);
        scene.Command("pause");
        Assert.False(scene.pauseScreen.activeSelf);
        Assert.Equal(1, Time.timeScale);

        // After the win, the pause press is expected to change nothing, so the time scale stays at
        // the 0 the win set.
        scene.Command("win");
        scene.Command("pause");
        Assert.False(scene.pauseScreen.activeSelf);
        Assert.Equal(0, Time.timeScale);
    }

    [Fact]
    public void RestartHidesTheScreensLoadsTheLoadingSceneAndShowsTheBannerAgain()
    {
        // 1.1 s (66 frames) lets the start banner show first, so the restart's effect on it can be
        // seen.
        Engine.Run(1.1f);
        scene.statsScreen.SetActive(true);
        scene.lossScreen.SetActive(true);
        scene.winScreen.SetActive(true);
        // Stopping time before the restart shows that the restart puts the time scale back to 1.
        Time.timeScale = 0;
        scene.Command("restart");
        Assert.False(scene.statsScreen.activeSelf || scene.lossScreen.activeSelf || scene.winScreen.activeSelf);
        Assert.Contains("Loading scene LoadingScene", log.ToString());
        Assert.Equal(1, Time.timeScale);
        Assert.False(scene.ads.bannerAds.isShown);
        Engine.Run(1.1f);
        Assert.True(scene.ads.bannerAds.isShown);
    }

    [Fact]
    public void AdsAskedForWithTrueShowASecondLaterAndBannerFalseHidesIt()
    {
        Engine.Run(1.1f);
        scene.Command("ad rewarded true");
        scene.Command("ad interstitial true");
        scene.Command("ad banner false");
        // No frame has run since the requests, so nothing counts as shown yet, while the banner is
        // already hidden.
        Assert.Equal(0, scene.ads.rewardedAds.shown);
        Assert.False(scene.ads.bannerAds.isShown);
        Engine.Run(1.1f);
        Assert.Equal(1, scene.ads.rewardedAds.shown);
        Assert.Equal(1, scene.ads.interstitialAds.shown);
        Assert.False(scene.ads.bannerAds.isShown);
    }

    [Fact]
    public void AnAdAskedForWithNullLogsTheErrorAndShowsNothing()
    {
        // The word null reaches the display method as a null bool? through GameScene's ad table.
        scene.Command("ad interstitial null");
        Engine.Run(1.1f);
        Assert.Contains("show has an unexpected Value", log.ToString());
        Assert.Equal(0, scene.ads.interstitialAds.shown);
    }

    [Fact]
    public void PlayerHPAtZeroEndsTheGameWithOneInterstitial()
    {
        Engine.Run(1.1f);
        scene.Command("hp 0");
        Engine.Run(0.1f);
        Assert.True(scene.lossScreen.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.False(scene.ads.bannerAds.isShown);
        Engine.Run(1f);
        Assert.Equal(1, scene.ads.interstitialAds.shown);
        // Three more seconds with HP still at 0 must not bring a second interstitial.
        Engine.Run(3f);
        Assert.Equal(1, scene.ads.interstitialAds.shown);
    }

    [Fact]
    public void GameWonShowsTheWinScreenAndTheBannerWhileTimeIsStopped()
    {
        Engine.Run(0.5f);
        scene.Command("ad banner false");
        scene.Command("win");
        Assert.True(scene.winScreen.activeSelf);
        Assert.Equal(0, Time.timeScale);
        // Run advances Time.unscaledTime on every frame whatever Time.timeScale is, so waits on
        // the unscaled clock still end while time is stopped.
        Engine.Run(1.1f);
        // Both the banner asked for at start and the one asked for by GameWon show.
        Assert.Equal(2, scene.ads.bannerAds.shown);
        Assert.True(scene.ads.bannerAds.isShown);
        Assert.Equal(0, Time.timeScale);
    }

    [Fact]
    public void ReplacingPlayerDataRefreshesTheScoreTextAndEndsTheGameAtHPZero()
    {
        Engine.Run(0.1f);
        scene.Command("data 2");
        // The new dictionary reuses the old score object, so the text still reads 0, and it is
        // refreshed on the assignment without a frame.
        Assert.Equal("Score: 0", scene.scoreText.text);
        Engine.Run(0.1f);
        Assert.False(scene.lossScreen.activeSelf);
        Assert.Equal(1, Time.timeScale);
        scene.Command("data 0");
        Assert.True(scene.lossScreen.activeSelf);
        // A second replacement at HP 0 must still give only one interstitial.
        scene.Command("data 0");
        Engine.Run(1.1f);
        Assert.Equal(1, scene.ads.interstitialAds.shown);
    }

    [Fact]
    public void ASecondGameManagerDestroysItself()
    {
        GameScene second = GameScene.AddGameManager();
        // Assert.True with == rather than Assert.Null: the destroyed component is still a live
        // reference, and only Object's == treats it as null.
        Assert.True(second.game == null);
        Assert.Same(scene.game, GameBehaviour.Instance);
    }

    [Fact]
    public void StartSignsInAnonymously()
    {
        Engine.Run(0.1f);
        // After six frames, the authentication script holds the surviving GameManager.
        Assert.Same(scene.game, scene.authentication.gameManager);
        Assert.True(AuthenticationService.Instance.IsSignedIn);
        Assert.Contains("Sign in anonymously succeeded!", log.ToString());
    }

    [Fact]
    public void StartKeepsASessionAlreadySignedIn()
    {
        // Initialize first, because AuthenticationService.Instance throws until Unity Services is
        // initialized; signing in before any frame gives Start a session to keep.
        UnityServices.InitializeAsync();
        AuthenticationService.Instance.SignInAnonymouslyAsync();
        string playerId = AuthenticationService.Instance.PlayerId;
        Engine.Run(0.1f);
        Assert.Contains("Benutzer ist bereits angemeldet", log.ToString());
        Assert.DoesNotContain("Sign in anonymously succeeded!", log.ToString());
        // In this stub an anonymous sign-in reuses the session's player id, so it is the log
        // assert above, not this one, that shows no second sign-in happened.
        Assert.Equal(playerId, AuthenticationService.Instance.PlayerId);
    }

    [Fact]
    public void SavePublicDataSavesTheSharedPlayerDataForTheSignedInPlayer()
    {
        Engine.Run(0.1f);
        scene.Command("hp 3");
        scene.Command("save");
        // Entries are keyed by the signed-in player's id, and each value is System.Text.Json text
        // paired with the access class, so the name appears as a JSON string and the score
        // dictionary as a JSON object.
        var saved = CloudSaveService.Instance.Data.Player.saved[AuthenticationService.Instance.PlayerId];
        Assert.Equal(("\"\"", "public"), saved["playerName"]);
        Assert.Equal(("{\"Score\":0}", "public"), saved["score"]);
        Assert.Equal(("3", "public"), saved["playerHP"]);
        // data 4 replaces the whole dictionary; the second save writes into the same per-player
        // dictionary, so the saved reference taken above sees the new value.
        scene.Command("data 4");
        scene.Command("save");
        Assert.Equal(("4", "public"), saved["playerHP"]);
    }

    [Fact]
    public void SavePublicDataBeforeSignInLogsTheRefusalAndSavesNothing()
    {
        UnityServices.InitializeAsync();
        // Counted rather than asserted empty: the CloudSave instance is static and Engine.Reset
        // does not clear it, so earlier tests may have saved data for other players.
        int players = CloudSaveService.Instance.Data.Player.saved.Count;
        scene.Command("save");
        // The text follows Debug.LogException's format; SaveAsync throws RequestFailedException
        // because initialization alone signs no player in.
        Assert.Contains("Exception: RequestFailedException", log.ToString());
        Assert.Equal(players, CloudSaveService.Instance.Data.Player.saved.Count);
    }
}
