/*
 * Runs the game session as one persistent object. It keeps the score and the player data, toggles
 * pause on an input action, switches the pause, loss and win screens while stopping or resuming
 * time, and asks the ads manager to show or hide ads. Awake keeps only the first instance, marks
 * it to survive scene loads and builds the starting player data. Both Update and the
 * playerDataDictionary setter end the game when playerHP is 0 or below, and an active loss screen
 * keeps GameOver from running again.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.UI;


public class GameBehaviour : MonoBehaviour
{
    /// <summary>
    /// Enabled and disabled together with this component; Start subscribes Pause to its performed
    /// event.
    /// </summary>
    [SerializeField] InputAction pause;

    [SerializeField] private Text scoreText;

    /// <summary>
    /// Only assignments through this type's indexer raise OnDictionaryChanged. The indexer hides
    /// the base one with new, so Add, Remove, or a write through a plain Dictionary reference
    /// changes the contents without raising the event.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public delegate void DictionaryChangedHandler();
        public event DictionaryChangedHandler OnDictionaryChanged;
        new public TValue this[TKey key]
        {
            get => base[key];
            set
            {
                base[key] = value;
                OnDictionaryChanged?.Invoke();
            }
        }
    }
    /// <summary>
    /// Once Awake has subscribed UpdateScoreText, indexer writes to "Score" refresh scoreText.
    /// </summary>
    private ObservableDictionary<string, int> scoreDict = new ObservableDictionary<string, int>
    {
        {"Score", 0},
};
    void UpdateScoreText()
    {
        scoreText.text = "Score: " + scoreDict["Score"].ToString();
    }


    [SerializeField] private GameObject statsScreen;
    [SerializeField] private GameObject pauseScreen;
    [SerializeField] private GameObject lossScreen;
    [SerializeField] private GameObject winScreen;

    /// <summary>
    /// Awake assigns this field directly, so the setter's score refresh and HP check do not run for
    /// the starting data.
    /// </summary>
    private Dictionary<string, object> _playerDataDictionary = new Dictionary<string, object>();

    public Dictionary<string, object> playerDataDictionary
    {
        get => _playerDataDictionary;
        // Replacing the dictionary refreshes the score text and ends the game at once when
        // playerHP is 0 or below and the loss screen is not up yet. playerHP must be boxed as an
        // int, or the cast throws.
        set
        {
            _playerDataDictionary = value;
            scoreText.text = "Score: " + scoreDict["Score"].ToString();

            if (_playerDataDictionary.TryGetValue("playerHP", out var hpObj))
            {
                int _playerHP = (int)hpObj;
                Debug.Log($"_playerHP: {_playerHP}");

                if (_playerHP <= 0 && !lossScreen.activeSelf)
                {
                    GameOver();
                }
            }
        }
    }

    private bool _IsPlaying;

    public bool IsPlaying
    {
        get => _IsPlaying;
        set
        {
            _IsPlaying = value;
        }
    }

    /// <summary>
    /// True only while this method's own pause is on. Time.timeScale alone cannot tell a pause
    /// apart from a stopped game.
    /// </summary>
    private bool paused = false;

    private void OnEnable()
    {
        pause.Enable();
    }
    private void OnDisable()
    {
        pause.Disable();
    }

    private void Awake()
    {

        // A second GameBehaviour destroys its whole object and skips the setup below.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // UI

        scoreDict.OnDictionaryChanged += UpdateScoreText;

        // playerHP starts as a boxed int 1 so the casts in Update and in the setter succeed.
        // "score" holds the score dictionary object itself, not a number.
        _playerDataDictionary = new Dictionary<string, object>
         {
             { "playerName", "" },
             { "score", scoreDict },
             { "playerHP", 1 }
         };
    }
    public static GameBehaviour Instance { get; private set; }

    IEnumerator DisplayRewardedWithDelay()
    {
        // Wait for 1 second of real time, which runs on while time is stopped
        yield return new WaitForSecondsRealtime(1f);

        AdsManager.Instance.rewardedAds.ShowRewardedAd();
    }
    /// <summary>
    /// A true value starts the delayed ad, false does nothing, and null logs an error.
    /// </summary>
    public void DisplayRewardedAd(bool? show)
    {
        if (show == true)
        {
            StartCoroutine(DisplayRewardedWithDelay());
        }
        else if (show != true && show != false) Debug.LogError("show has an unexpected Value: " + show);
    }

    IEnumerator DisplayInterstitialWithDelay()
    {
        // Wait for 1 second of real time, which runs on while time is stopped
        yield return new WaitForSecondsRealtime(1f);

        AdsManager.Instance.interstitialAds.ShowInterstitialAd();
    }
    public void DisplayInterstitialAd(bool? show)
    {
        if (show == true)
        {
            StartCoroutine(DisplayInterstitialWithDelay());
        }
        else if (show != true && show != false) Debug.LogError("show has an unexpected Value: " + show);
    }

    IEnumerator DisplayBannerWithDelay()
    {
        // Wait for 1 second of real time, which runs on while time is stopped
        yield return new WaitForSecondsRealtime(1f);

        AdsManager.Instance.bannerAds.ShowBannerAd();
    }
    /// <summary>
    /// Unlike the other two methods, false hides the banner at once, while true shows it after the
    /// delay.
    /// </summary>
    public void DisplayBannerAd(bool? show)
    {
        if (show == true)
        {
            StartCoroutine(DisplayBannerWithDelay());
        }
        else if (show == false)
        {
            AdsManager.Instance.bannerAds.HideBannerAd();
        }
        else if (show != true && show != false) Debug.LogError("show has an unexpected Value: " + show);
    }

    private void Start()
    {
        // Pause runs on each performed event of the input action.
        pause.performed += _ => Pause();
        DisplayBannerAd(true);
    }

    private void Update()
    {
        bool playerDead = false;
        // Checked every frame; GameOver runs once while the loss screen is up, so the interstitial
        // is requested once.
        if (playerDataDictionary.TryGetValue("playerHP", out var hpObj) && (int)hpObj <= 0)
        {
            playerDead = true;
        }
        if (playerDead && !lossScreen.activeSelf)
        {
            GameOver();
        }
    }

    public void Pause()
    {
        // With timeScale at 0 and paused false, time was stopped elsewhere, for example by
        // GameOver or GameWon. The input is ignored here so it cannot resume the game.
        if (Time.timeScale == 0 && !paused)
        {
            return;
        }
        paused = !paused;

        if (paused)
        {
            Time.timeScale = 0;
            pauseScreen.SetActive(true);
        }
        else
        {
            Time.timeScale = 1;
            pauseScreen.SetActive(false);
        }
    }

    public void RestartGame()
    {
        // The coroutine runs on this object, which survives the scene load. Time is set back to 1
        // in the same call, before the load finishes.
        Time.timeScale = 0;

        // ad trigger

        DisplayBannerAd(false);

        statsScreen.SetActive(false);
        lossScreen.SetActive(false);
        winScreen.SetActive(false);

        StartCoroutine(LoadSceneAsync("LoadingScene"));
        Time.timeScale = 1;


        DisplayBannerAd(true);
    }

    public void GameOver()
    {
        // The interstitial still appears after one second of real time, even though time is
        // stopped below.
        DisplayBannerAd(false);
        DisplayInterstitialAd(true);
        lossScreen.SetActive(true);
        Time.timeScale = 0;
    }
    public void GameWon()
    {
        // A win requests the banner instead of an interstitial.
        DisplayBannerAd(true);
        winScreen.SetActive(true);
        Time.timeScale = 0;
    }

    private IEnumerator LoadSceneAsync(string name)
    {
        // Yields once per frame until Unity reports the load as done.
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(name);

        while (!asyncLoad.isDone)
            yield return null;
    }
}
