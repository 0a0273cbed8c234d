using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The scene the scripts expect, built as the editor would, and the typed commands that stand for
/// the engine's input and for what the game's other scripts call.
/// </summary>
public class GameScene
{
    public GameBehaviour game;
    public InputAction pause;
    public Text scoreText;
    public GameObject statsScreen, pauseScreen, lossScreen, winScreen;
    public AdsManager ads;
    public AuthenticationBehaviour authentication;

    private static readonly Dictionary<string, Action<GameBehaviour, bool?>> adRequests = new Dictionary<string, Action<GameBehaviour, bool?>>
    {
        { "rewarded", (game, show) => game.DisplayRewardedAd(show) },
        { "interstitial", (game, show) => game.DisplayInterstitialAd(show) },
        { "banner", (game, show) => game.DisplayBannerAd(show) }
    };

    /// <summary>
    /// Resets the engine and builds the scene; no frame has run yet.
    /// </summary>
    public static GameScene Load()
    {
        Engine.Reset();
        GameScene scene = AddGameManager();
        var adsObject = new GameObject("AdsManager");
        scene.ads = adsObject.AddComponent<AdsManager>();
        scene.ads.rewardedAds = adsObject.AddComponent<RewardedAds>();
        scene.ads.interstitialAds = adsObject.AddComponent<InterstitialAds>();
        scene.ads.bannerAds = adsObject.AddComponent<BannerAds>();
        scene.authentication = new GameObject("Authentication").AddComponent<AuthenticationBehaviour>();
        return scene;
    }

    /// <summary>
    /// Adds a "GameManager" object, inactive while its serialized fields are set, then activated.
    /// </summary>
    public static GameScene AddGameManager()
    {
        var manager = new GameObject("GameManager");
        manager.SetActive(false);
        var scene = new GameScene
        {
            game = manager.AddComponent<GameBehaviour>(),
            pause = new InputAction(),
            scoreText = new GameObject("ScoreText").AddComponent<Text>(),
            statsScreen = Screen("StatsScreen"),
            pauseScreen = Screen("PauseScreen"),
            lossScreen = Screen("LossScreen"),
            winScreen = Screen("WinScreen")
        };
        foreach (string field in new[] { "pause", "scoreText", "statsScreen", "pauseScreen", "lossScreen", "winScreen" })
        {
            typeof(GameBehaviour).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scene.game, typeof(GameScene).GetField(field).GetValue(scene));
        }
        manager.SetActive(true);
        return scene;
    }

    private static GameObject Screen(string name)
    {
        var screen = new GameObject(name);
        screen.SetActive(false);
        return screen;
    }

    /// <summary>
    /// Carries out one typed command; false when it is not known.
    /// </summary>
    public bool Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Dictionary<string, object> data = game.playerDataDictionary;
        switch (words.FirstOrDefault())
        {
            case "pause":
                pause.Press();
                break;
            case "score":
                ((GameBehaviour.ObservableDictionary<string, int>)data["score"])["Score"] = int.Parse(words[1]);
                break;
            case "hp":
                data["playerHP"] = int.Parse(words[1]);
                break;
            case "data":
                game.playerDataDictionary = new Dictionary<string, object>
                {
                    { "playerName", data["playerName"] },
                    { "score", data["score"] },
                    { "playerHP", int.Parse(words[1]) }
                };
                break;
            case "win":
                game.GameWon();
                break;
            case "restart":
                game.RestartGame();
                break;
            case "save":
                authentication.SavePublicData();
                break;
            case "ad" when words.Length == 3 && adRequests.ContainsKey(words[1]):
                adRequests[words[1]](game, words[2] == "null" ? null : bool.Parse(words[2]));
                break;
            default:
                return false;
        }
        return true;
    }

    /// <summary>
    /// What a player would see: score text, the screens shown, time scale and the banner.
    /// </summary>
    public string Status()
    {
        IEnumerable<string> shown = new[] { statsScreen, pauseScreen, lossScreen, winScreen }.Where(s => s.activeSelf).Select(s => s.name);
        return $"score text \"{scoreText.text}\" | screens: {string.Join(", ", shown.DefaultIfEmpty("none"))} | time scale {Time.timeScale} | banner {(ads.bannerAds.isShown ? "shown" : "hidden")}";
    }
}

public static class Program
{
    /// <summary>
    /// Builds the scene and runs one second, then one second after each command read from standard input.
    /// </summary>
    public static void Main()
    {
        GameScene scene = GameScene.Load();
        Engine.Run(1f);
        Console.WriteLine(scene.Status());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            bool known;
            try
            {
                known = scene.Command(line);
            }
            catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
            {
                known = false;
            }
            if (!known)
            {
                Console.WriteLine("Unknown command: " + line);
                continue;
            }
            Engine.Run(1f);
            Console.WriteLine(scene.Status());
        }
    }
}
