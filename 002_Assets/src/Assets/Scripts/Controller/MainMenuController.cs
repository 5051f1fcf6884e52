/*
 * Drives the main menu scene. On load it restores saved preferences, or seeds them on first
 * launch, then starts an internet probe and wires the menu buttons. The main buttons stay hidden
 * until the privacy policy is accepted. Shared state lives in PlayerPrefs keys that other scenes
 * also read, such as the current car, coins, quest assignment and the privacy flag. Starting a
 * race picks or reuses a quest for the current car and fades into one of that car's levels, while
 * the other menu buttons load their scenes asynchronously. The probe's result decides whether the
 * leaderboard button appears and whether a leaderboard request shows the error panel instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using UnityEngine.SceneManagement;

public class MainMenuController : MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake only while it is null, so the first controller to wake keeps the slot.
    /// </summary>
    public static MainMenuController instance = null;

    [SerializeField]
    private GameObject privacyPolicyPanel;
    [SerializeField]
    private Button privacyAcceptButton;
    [SerializeField]
    private Button privacyQuitButton;
    [SerializeField]
    private Button readPrivacyButton;
    [SerializeField]
    private Button readTermsButton;

    [SerializeField]
    private Text coinText;

    [SerializeField]
    private GameObject menuFadePanel;

    [SerializeField]
    private GameObject errorPanel;
    [SerializeField]
    private Button okButton;

    [SerializeField]
    private GameObject rewardPanel;
    [SerializeField]
    private Button okRewardButton;

    [SerializeField]
    private Button[] hardnessButtons;

    [SerializeField]
    private Button startGame;
    [SerializeField]
    private Button carsButton;
    [SerializeField]
    private Button carsRoulette;

    [SerializeField]
    private Button settingsButton;

    [SerializeField]
    private Button facebookButton;

    [SerializeField]
    private Button specialOfferButton;

    [SerializeField]
    private Button gpsButton;
    [SerializeField]
    private Image gpsImage;
    [SerializeField]
    private Sprite[] gsSprites;

    [SerializeField]
    private GameObject quitPanel;
    [SerializeField]
    private Button yesButton;
    [SerializeField]
    private Button noButton;

    [SerializeField]
    private GameObject loadingPanel;

    private int currentCarIndex;

    private int coins;

    [SerializeField]
    private LevelSettings[] soLevelSettings;

    private LevelSettings levelSettings;
    private Levels level;

    [SerializeField]
    private QuestInfo[] quests;
    /// <summary>
    /// Number of quests already handed out in fixed order before random picks begin; loaded and
    /// saved under the FirstQuests pref.
    /// </summary>
    private int firstQuests;

    [SerializeField]
    private int[] carGroupsCount;

    [SerializeField]
    private Button checkGPSButton;

    /// <summary>
    /// Stays false until checkInternetConnection finishes without an error; GPSLeaderboard,
    /// ReturnToMainMenu and PrivacyAccept read it.
    /// </summary>
    private bool internetConnected;

    /// <summary>
    /// True while the quit or error panel is up, so the next Escape closes the panel instead of
    /// opening it again.
    /// </summary>
    private bool isQuitPanel;

    [SerializeField]
    private AudioClip levelSound;

    [SerializeField]
    private CanvasGroup specialOfferPanel;

    [SerializeField]
    private AudioClip playButtonSound;
    [SerializeField]
    private AudioClip carsButtonSound;
    [SerializeField]
    private AudioClip rouletteButtonSound;
    [SerializeField]
    private AudioClip facebookButtonSound;
    [SerializeField]
    private AudioClip settingsButtonSound;

    void Awake()
    {
        if (instance == null)
            instance = this;

        // Restores normal time so scaled timers and animations in this menu run at full speed even
        // if the scale was changed before this scene loaded.
        Time.timeScale = 1;

        // On first run quality level 2 is saved and applied; afterwards the saved level is applied
        // with expensive changes allowed.
        if (PlayerPrefs.HasKey("Quality"))
        {
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("Quality"), true);
        }
        else
        {
            PlayerPrefs.SetInt("Quality", 2);
            QualitySettings.SetQualityLevel(2, true);
        }

        // The request yields before completing, so internetConnected still reads false for the
        // rest of Awake.
        StartCoroutine(checkInternetConnection());

        if (!SoundManager.instance.IsMainMenuSound())
            SoundManager.instance.MenuSound(levelSound, Menus.MainMenu);

        // The ads SDK is initialized only once per run; later loads of this menu skip the call.
        if (!Advertisement.isInitialized)
            Advertisement.Initialize("YOUR_GAME_ID");

        // InitPlayerPrefs must run before anything here reads Current Car or the unlock keys,
        // since it seeds them on first launch.
        InitPlayerPrefs();

        // The first car in soLevelSettings is re-unlocked on every menu load, whatever the saved
        // prefs say.
        PlayerPrefs.SetInt("Car Unlock" + soLevelSettings[0].carName, 1);

        // Runtime listeners are cleared before each add, so a button carries only the handler
        // added here.
        startGame.onClick.RemoveAllListeners();
        startGame.onClick.AddListener(() => StartGame());

        carsButton.onClick.RemoveAllListeners();
        carsButton.onClick.AddListener(() => StartCoroutine(SelectMenu(Menus.Cars, carsButtonSound)));

        carsRoulette.onClick.RemoveAllListeners();
        carsRoulette.onClick.AddListener(() => StartCoroutine(SelectMenu(Menus.Roulette, rouletteButtonSound)));

        settingsButton.onClick.RemoveAllListeners();
        settingsButton.onClick.AddListener(() => StartCoroutine(SelectMenu(Menus.Settings, settingsButtonSound)));

        facebookButton.onClick.RemoveAllListeners();
        facebookButton.onClick.AddListener(() => FacebookLink(facebookButtonSound));

        specialOfferButton.onClick.RemoveAllListeners();
        specialOfferButton.onClick.AddListener(() => ShowSpecialOfferPanel(facebookButtonSound));

        yesButton.onClick.RemoveAllListeners();
        yesButton.onClick.AddListener(() => QuitGame());

        noButton.onClick.RemoveAllListeners();
        noButton.onClick.AddListener(() => ReturnToMainMenu());

        privacyAcceptButton.onClick.RemoveAllListeners();
        privacyAcceptButton.onClick.AddListener(PrivacyAccept);

        readPrivacyButton.onClick.RemoveAllListeners();
        readPrivacyButton.onClick.AddListener(() => Application.OpenURL("http://publisher.example/privacy_policy.html"));

        readTermsButton.onClick.RemoveAllListeners();
        readTermsButton.onClick.AddListener(() => Application.OpenURL("http://publisher.example/terms_of_service.html"));

        privacyQuitButton.onClick.RemoveAllListeners();
        privacyQuitButton.onClick.AddListener(() => Application.Quit());

        // Until the PrivacyPolicy pref is 1, the privacy panel is shown and the five main buttons
        // are hidden; PrivacyAccept reverses this.
        if (PlayerPrefs.GetInt("PrivacyPolicy") != 1)
        {
            privacyPolicyPanel.SetActive(true);

            carsButton.gameObject.SetActive(false);
            startGame.gameObject.SetActive(false);
            carsRoulette.gameObject.SetActive(false);
            facebookButton.gameObject.SetActive(false);
            gpsButton.gameObject.SetActive(false);
        }

        // Coins are read once here; RewardCoins adds to this cached value and writes the new total
        // back.
        coins = PlayerPrefs.GetInt("Coins");
        coinText.text = coins.ToString();
    }

    void Start()
    {
        // The flag is false on this call, so an offline GPSLeaderboard stays silent here instead
        // of opening the error panel. Setting the flag afterwards makes later loads skip the
        // automatic attempt for as long as GPSLogin keeps it true.
        if (!GPSLogin.instance.GetIsGPSLogin())
        {
            GPSLeaderboard();
            GPSLogin.instance.SetIsGPSLogin(true);
        }
    }

    /// <summary>
    /// Any error from the request to a fixed web address counts as offline. The result is copied to
    /// SpecialOfferController, and on success the leaderboard button is prepared.
    /// </summary>
    IEnumerator checkInternetConnection()
    {
        WWW www = new WWW("http://google.com");

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            internetConnected = false;
            SpecialOfferController.instance.SetIsInternetConnected(false);
        }
        else
        {
            internetConnected = true;
            SpecialOfferController.instance.SetIsInternetConnected(true);

            ShowPSButton();
        }

        // The request is disposed on both paths, once its error state has been read.
        www.Dispose();
    }

    /// <summary>
    /// The button's click is wired even before privacy acceptance, so PrivacyAccept and
    /// ReturnToMainMenu only have to activate it later.
    /// </summary>
    private void ShowPSButton()
    {
        gpsImage.sprite = gsSprites[0];

        if (PlayerPrefs.GetInt("PrivacyPolicy") == 1)
            gpsButton.gameObject.SetActive(true);

        gpsButton.onClick.RemoveAllListeners();
        gpsButton.onClick.AddListener(() => GPSLeaderboard());
    }

    /// <summary>
    /// A missing GameStartedFirstTime key marks the first launch. In that case every car except
    /// index 0 is locked and the best score for every Levels name is zeroed.
    /// </summary>
    void InitPlayerPrefs()
    {
        if (!PlayerPrefs.HasKey("GameStartedFirstTime"))
        {
            for (int i = 1; i < soLevelSettings.Length; i++)
            {
                PlayerPrefs.SetInt("Car Unlock" + soLevelSettings[i].carName, 0);
            }

            for (int i = 0; i < Enum.GetNames(typeof(Levels)).Length; i++)
            {
                PlayerPrefs.SetInt("Best Score" + Enum.GetNames(typeof(Levels))[i], 0);
            }

            PlayerPrefs.SetInt("Car Unlock" + soLevelSettings[0].carName, 1);

            PlayerPrefs.SetInt("GameStartedFirstTime", 1);
        }

        // Current Car falls back to 0 when the key is missing or when the saved car is locked.
        if (!PlayerPrefs.HasKey("Current Car"))
        {
            PlayerPrefs.SetInt("Current Car", 0);
            currentCarIndex = 0;
        }

        if (PlayerPrefs.GetInt("Car Unlock" + soLevelSettings[PlayerPrefs.GetInt("Current Car")].carName) == 0)
        {
            PlayerPrefs.SetInt("Current Car", 0);
        }

        if (!PlayerPrefs.HasKey("TemporaryGift"))
        {
            PlayerPrefs.SetInt("TemporaryGift", 0);
        }

        // A pending temporary gift is consumed by setting a race-count target: 6 races past
        // RaceCount, or 18 once AllTempCarShown is 1. For example, RaceCount 10 gives 16, or 28.
        if (PlayerPrefs.GetInt("TemporaryGift") == 1)
        {
            PlayerPrefs.SetInt("TemporaryGift", 0);

            if (!PlayerPrefs.HasKey("AllTempCarShown") || PlayerPrefs.GetInt("AllTempCarShown") != 1)
            {
                PlayerPrefs.SetInt("TemporaryGiftRaceCount", (PlayerPrefs.GetInt("RaceCount") + 6));
            }
            else
            {
                PlayerPrefs.SetInt("TemporaryGiftRaceCount", (PlayerPrefs.GetInt("RaceCount") + 18));
            }
        }

        if (!PlayerPrefs.HasKey("FirstQuests"))
        {
            PlayerPrefs.SetInt("FirstQuests", 0);
            firstQuests = 0;
        }
        else
        {
            firstQuests = PlayerPrefs.GetInt("FirstQuests");
        }

        // The car is picked only after the Current Car correction above, and its fade panel is
        // handed to SceneFader before any fade starts.
        levelSettings = soLevelSettings[PlayerPrefs.GetInt("Current Car")];
        SceneFader.instance.SetUpAnimator(levelSettings.fadePanel);
    }

    /// <summary>
    /// The first Escape shows the quit panel and hides the main buttons; the next one goes through
    /// ReturnToMainMenu. ErrorPanel also sets isQuitPanel, so Escape closes the error panel the
    /// same way.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!isQuitPanel)
            {
                quitPanel.SetActive(true);

                carsButton.gameObject.SetActive(false);
                startGame.gameObject.SetActive(false);
                carsRoulette.gameObject.SetActive(false);
                facebookButton.gameObject.SetActive(false);
                gpsButton.gameObject.SetActive(false);

                isQuitPanel = true;
            }
            else
            {
                isQuitPanel = false;
                ReturnToMainMenu();
            }
        }
            
    }

    /// <summary>
    /// Both panels are always closed. The main buttons return only after privacy acceptance, and
    /// the leaderboard button only if the probe succeeded.
    /// </summary>
    public void ReturnToMainMenu()
    {
        quitPanel.SetActive(false);
        errorPanel.SetActive(false);

        if (PlayerPrefs.GetInt("PrivacyPolicy") != 1)
            return;

        carsButton.gameObject.SetActive(true);
        startGame.gameObject.SetActive(true);
        carsRoulette.gameObject.SetActive(true);
        facebookButton.gameObject.SetActive(true);
        gpsButton.gameObject.SetActive(internetConnected);
    }

    /// <summary>
    /// Reuses the quest stored for this car when its Has Quest flag is 1; otherwise it draws a new
    /// one.
    /// </summary>
    void SelectQuest(int index)
    {
        if (PlayerPrefs.GetInt("Car" + index + "Has Quest") == 1)
        {
            PlayerPrefs.SetInt("Current Quest", PlayerPrefs.GetInt("Car" + index + "Set Quest"));
        }
        else
        {
            RandomizeQuest(index);
        }
    }

    /// <summary>
    /// Gathers, in ascending order, the quests whose carRefers entry for this car is set and that
    /// are not marked beaten. With none left, Current Quest becomes -1. While firstQuests is below
    /// 5 and below the candidate count, the candidate at position firstQuests is taken and the
    /// counter advances; after that the pick is uniform random. For example, firstQuests 2 with
    /// candidates [1,4,7] picks 7 and saves FirstQuests as 3.
    /// </summary>
    void RandomizeQuest(int carIndex)
    {
        List<int> notRandomizedQuests = new List<int>();

        int count = 0;

        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i].carRefers[carIndex] && PlayerPrefs.GetInt("Quest Beaten" + quests[i]) != 1)
            {
                // count always equals the list's size at this point, so this appends.
                notRandomizedQuests.Insert(count, i);
                count++;
            }
        }

        if (notRandomizedQuests.Count == 0)
        {
            PlayerPrefs.SetInt("Current Quest", -1);
        }
        else
        {
            int randomQuest;

            if (firstQuests < 5 && firstQuests < notRandomizedQuests.Count)
            {
                randomQuest = firstQuests;

                firstQuests++;

                PlayerPrefs.SetInt("FirstQuests", firstQuests);
            }
            else
            {
                randomQuest = UnityEngine.Random.Range(0, notRandomizedQuests.Count);
            }

            // The pick becomes the current quest and this car's stored quest, its progress key is
            // reset to 0, and Has Quest is raised so the next SelectQuest reuses it.
            PlayerPrefs.SetInt("Current Quest", notRandomizedQuests[randomQuest]);
            PlayerPrefs.SetInt("Car" + carIndex + "Set Quest", notRandomizedQuests[randomQuest]);
            PlayerPrefs.SetInt("Car" + carIndex + "Quest" + quests[notRandomizedQuests[randomQuest]] + "Current", 0);

            PlayerPrefs.SetInt("Car" + carIndex + "Has Quest", 1);
        }
    }

    /// <summary>
    /// The play button is disabled first, so further presses do nothing while the fade runs.
    /// </summary>
    private void StartGame()
    {
        startGame.interactable = false;

        if (PlayerPrefs.GetInt("Car Unlock" + soLevelSettings[PlayerPrefs.GetInt("Current Car")].carName) == 0)
        {
            PlayerPrefs.SetInt("Current Car", 0);
        }

        SelectQuest(PlayerPrefs.GetInt("Current Car"));

        SoundManager.instance.StopCarSound();

        int randomLevel = 0;

        // With a single level the draw is skipped. The integer Random.Range excludes its upper
        // bound, so any index from 0 to Length-1 can come out.
        if (levelSettings.level.Length != 1)
        {
            randomLevel = UnityEngine.Random.Range(0, levelSettings.level.Length);
        }

        level = levelSettings.level[randomLevel];

        SoundManager.instance.PlayButtonSound(playButtonSound);

        // The Levels value's name is used as the scene name to fade into.
        SceneFader.instance.FadeIn(level.ToString(), 1);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Waits 0.1 s of real time regardless of Time.timeScale, plays the clip, then starts loading
    /// the scene named after the Menus value and shows the loading panel during the load.
    /// </summary>
    private IEnumerator SelectMenu(Menus menu, AudioClip clip)
    {
        yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(0.1f));

        SoundManager.instance.PlayButtonSound(clip);

        AsyncOperation operation = SceneManager.LoadSceneAsync(menu.ToString());
        loadingPanel.SetActive(true);
    }

    /// <summary>
    /// Saves the difficulty and makes only the button at that index inert. An index outside the
    /// array is still saved but leaves every button enabled.
    /// </summary>
    public void SetHardness(int hardness)
    {
        PlayerPrefs.SetInt("Hardness", hardness);

        for (int i = 0; i < hardnessButtons.Length; i++)
        {
            if (i == hardness)
            {
                hardnessButtons[i].interactable = false;
                hardnessButtons[i].enabled = false;
            }
            else
            {
                hardnessButtons[i].interactable = true;
                hardnessButtons[i].enabled = true;
            }
        }
    }

    private void FacebookLink(AudioClip clip)
    {
        SoundManager.instance.PlayButtonSound(clip);
        Application.OpenURL("https://www.facebook.com/examplegame/");
    }

    /// <summary>
    /// The panel is revealed through its CanvasGroup: alpha 1 makes it visible and blocksRaycasts
    /// makes it clickable, with ButtonChecker run first.
    /// </summary>
    private void ShowSpecialOfferPanel(AudioClip clip)
    {
        SoundManager.instance.PlayButtonSound(clip);
        SpecialOfferController.instance.ButtonChecker();

        specialOfferPanel.alpha = 1;
        specialOfferPanel.blocksRaycasts = true;
    }

    void OnConnectionResponse(bool authenticated)
    {
        if (authenticated)
        {
            checkGPSButton.gameObject.SetActive(true);
        }
        else
        {
            checkGPSButton.gameObject.SetActive(false);
        }
    }

    public void OnLeaderboardClick()
    {
        if (Social.localUser.authenticated == true)
        {
        }
    }

    /// <summary>
    /// Coins are granted only after privacy acceptance.
    /// </summary>
    public void Reward()
    {
        if (PlayerPrefs.GetInt("PrivacyPolicy") == 1)
        {
            StartCoroutine(RewardCoins());
        }
    }

    public bool GetIsInternetConnected()
    {
        return internetConnected;
    }

    /// <summary>
    /// Adds 100 coins and saves the total at once, then counts the shown number up by 4 per frame
    /// before opening the roulette. For example, from 250 the text reaches 350 after 25 frames.
    /// </summary>
    IEnumerator RewardCoins()
    {
        int startCoins = coins;
        coins += 100;

        PlayerPrefs.SetInt("Coins", coins);

        while (startCoins < coins)
        {
            for (int i = 0; i < 4; i++)
            {
                startCoins++;
                coinText.text = startCoins.ToString();
            }

            yield return null;
        }

        StartCoroutine(SelectMenu(Menus.Roulette, rouletteButtonSound));
    }

    /// <summary>
    /// When online, it activates Play Games as the Social backend and shows the leaderboard,
    /// signing in first if needed; the callback shows the UI whether or not sign-in succeeded. When
    /// offline, the error panel appears only once the GPSLogin flag is set.
    /// </summary>
    public void GPSLeaderboard()
    {
        if (internetConnected)
        {
            PlayGamesPlatform.Activate();

            if (Social.localUser.authenticated == false)
            {
                Social.localUser.Authenticate((bool success) =>
                {
                    Social.ShowLeaderboardUI();
                });
            }
            else
            {
                Social.ShowLeaderboardUI();
            }
        }
        else if (GPSLogin.instance.GetIsGPSLogin())
        {
            ErrorPanel();
        }
    }

    /// <summary>
    /// Hides the main buttons and rebinds OK to close the panel and bring them back. isQuitPanel is
    /// raised so Escape can close it through ReturnToMainMenu.
    /// </summary>
    void ErrorPanel()
    {
        errorPanel.gameObject.SetActive(true);

        carsButton.gameObject.SetActive(false);
        startGame.gameObject.SetActive(false);
        carsRoulette.gameObject.SetActive(false);
        facebookButton.gameObject.SetActive(false);
        gpsButton.gameObject.SetActive(false);

        okButton.onClick.RemoveAllListeners();
        isQuitPanel = true;
        okButton.onClick.AddListener(() =>
        {
            isQuitPanel = false;
            errorPanel.SetActive(false);

            carsButton.gameObject.SetActive(true);
            startGame.gameObject.SetActive(true);
            carsRoulette.gameObject.SetActive(true);
            facebookButton.gameObject.SetActive(true);
            gpsButton.gameObject.SetActive(true);
        });
    }

    /// <summary>
    /// Follows the same flow as GPSLeaderboard but without activating Play Games, so Social keeps
    /// its default backend.
    /// </summary>
    public void IOSGSLeaderboard()
    {
        if (internetConnected)
        {
            if (Social.localUser.authenticated == false)
            {
                Social.localUser.Authenticate((bool success) =>
                {
                    Social.ShowLeaderboardUI();
                });
            }
            else
            {
                Social.ShowLeaderboardUI();
            }
        }
        else if (GPSLogin.instance.GetIsGPSLogin())
        {
            ErrorPanel();
        }
    }

    /// <summary>
    /// The leaderboard button returns here only if the probe has already succeeded; if the probe
    /// finishes later, ShowPSButton shows it then.
    /// </summary>
    void PrivacyAccept()
    {
        PlayerPrefs.SetInt("PrivacyPolicy", 1);

        privacyPolicyPanel.SetActive(false);

        carsButton.gameObject.SetActive(true);
        startGame.gameObject.SetActive(true);
        carsRoulette.gameObject.SetActive(true);
        facebookButton.gameObject.SetActive(true);

        if (internetConnected)
        {
            ShowPSButton();
        }
    }
}
