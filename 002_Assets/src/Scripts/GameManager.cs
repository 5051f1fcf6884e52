using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    private int score;
    private int highScore;
    private int coins;

    private float startRoadPosition;

    [SerializeField]
    private bool[] isFinishPanelPositionReady = new bool[3];

    public delegate void HidingObstacles();
    public event HidingObstacles OnHide;

    public delegate void RespawnPowerUps(int index);
    public event RespawnPowerUps OnRespawnPowerUps;

    public delegate void ActivateSmokes();
    public event ActivateSmokes OnActivateSmokes;

    public delegate void ActivateExhaust();
    public event ActivateExhaust OnActivateExhaust;
    public delegate void DeactivateExhaust();
    public event DeactivateExhaust OnDeactivateExhaust;

    public delegate void TutorialWallTap();
    public event TutorialWallTap OnTutorialWallTap;

    public delegate void CheckMagnet();
    public event CheckMagnet OnCheckShield;

    /*MENUS*/
    [SerializeField]
    private GameObject loadingPanel;

    // TUTORIAL
    [SerializeField]
    private Transform road;
    [SerializeField]
    private GameObject tutorialPanel;
    [SerializeField]
    private Text tutorialText;
    [SerializeField]
    private Localize localizeTutorial;
    [SerializeField]
    private Button okTutorialButton;

    // TEMP GIFT CAR
    [SerializeField]
    private GameObject tempGiftCarPanel;
    [SerializeField]
    private Text tempGiftCarText;
    [SerializeField]
    private Button okGiftCarButton;
    [SerializeField]
    private Text okGiftCarText;
    [SerializeField]
    private Localize localizeOkGiftCarText;
    [SerializeField]
    private Button laterButton;
    [SerializeField]
    private Image tempGiftCarImage;
    [SerializeField]
    private Sprite[] tempGiftCarSprites;

    //FADE
    [SerializeField]
    private GameObject menuFadePanel;

    // QUESTS
    [SerializeField]
    private LevelSettings[] carsSO;
    [SerializeField]
    private QuestInfo[] quests;
    [SerializeField]
    private CanvasGroup offerPanel;

    private int firstQuests;

    private QuestInfo currentQuest;

    /*INCINFO*/
    [SerializeField]
    private Canvas uiCanvas;
    [SerializeField]
    private UnityEngine.UI.Button[] buttons;
    [SerializeField]
    private Button startButton;
    [SerializeField]
    private Button replayKitButton;
    [SerializeField]
    private Image replayKitImage;
    [SerializeField]
    private Sprite enableRecSprite;
    [SerializeField]
    private Button pauseButton;
    [SerializeField]
    private Image startPanel;
    [SerializeField]
    private GameObject questPanel;
    [SerializeField]
    private Text questStartScoreText;
    [SerializeField]
    private Text questTargetScoreText;
    [SerializeField]
    private Text currentQuestScoreText;    
    [SerializeField]
    private Text currentQuestTypeText;
    [SerializeField]
    private Localize localizeCurrentQuestType;

    [SerializeField]
    private Button shield4AdButton;

    [SerializeField]
    private Text scoreText;

    [SerializeField]
    private Image multiplierIcon;
    [SerializeField]
    private Text collectMultiplierText;
    private int collectMultiplier;

    [SerializeField]
    private Image rallyScoreforCoinsImage;
    [SerializeField]
    private Text collectScoreForCoinsText;
    private int collectScoreForCoins;

    [SerializeField]
    private GameObject coinsPanel;
    [SerializeField]
    private Text coinText;

    /*FINISH*/
    [SerializeField]
    private Image finishPanel;
    [SerializeField]
    private Text finishScoreText;
    [SerializeField]
    private Text newHighscoreText;
    [SerializeField]
    private GameObject highScoreConfetti;
    [SerializeField]
    private RenderTexture renderTexture;
    [SerializeField]
    private Camera confettiCamera;
    [SerializeField]
    private RawImage confettiImage;

    [SerializeField]
    private GameObject top;
    [SerializeField]
    private Text bestScoreText;

    /*PAUSE*/
    [SerializeField]
    private Image pausePanel;

    /*WALL TAP*/
    [SerializeField]
    private Image wallTapPanel;
    [SerializeField]
    private Text wallTapText;
    [SerializeField]
    private Localize localizeWallTapText;
    [SerializeField]
    private Image wallTapMask;
    [SerializeField]
    private Image wallTapTimer;
    [SerializeField]
    private Text wallTapTimerText;
    [SerializeField]
    private Animator wallTapAnim;
    [SerializeField]
    private Image incScorePanel;
    [SerializeField]
    private Text incScoreText;

    private bool isGameStarted;
    private bool isWallTapStage;
    private bool startWallTapTimer;
    private bool isWallTapStageFinished;
    private float wallTapTime;

    private bool hasShield;
    private bool isHideObstacle;

    private Vector3 defaultIncScorePanelPosition;

    [SerializeField]
    private GameObject carCrashFxPrefab;
    [SerializeField]
    private GameObject shieldExplode;

    [SerializeField]
    private GameObject playerDeath;
    [SerializeField]
    private GameObject cameraCrackImage;

    private GameObject player;
    [SerializeField]
    private Vector2[] finishPanelsPosition;

    private List<Image> finishPanels;

    [SerializeField]
    private int[] carGroupCount;

    /* COLLECTIBLE MULTIPLIER */
    [SerializeField]
    private Transform zombieDeathPrefab;
    Transform[] zombieDeathFx;
    private int zombieFxIndex;

    /*FINISHED QUEST PANEL*/
    [SerializeField][Header("Finish Quest Panel")]
    private Image questFinishPanel;
    [SerializeField]
    private Text finishQuestScoreText;
    [SerializeField]
    private Text finishCurrentQuestScore;
    [SerializeField]
    private Text finishTargetQuestScore;
    [SerializeField]
    private Text finishQuestType;
    [SerializeField]
    private Localize localizeFinishQuestType;
    [SerializeField]
    private Button completeQuestRewardButton;
    [SerializeField]
    private Text questRewardCoinsText;
    [SerializeField]
    private int questReward;

    /*ADS PANEL*/
    [SerializeField][Header("Ads Panel")]
    private Image adsPanel;

    /*FREE GIFT PANEL*/
    [SerializeField][Header("Free Gift Panel")]
    private Image freeGiftPanel;
    [SerializeField]
    private Button freeGiftButton;
    [SerializeField]
    private Text freeGiftTimerText;
    [SerializeField] [Header("Win New Car Panel")]
    private Image winNewCarPanel;
    [SerializeField]
    private Button winNewCarButton;
    [SerializeField] [Header("Rate Us Panel")]
    private Image RateUsPanel;

    [SerializeField]
    private Button[] finishButtons;
    [SerializeField]
    private Button previewReplayKitButton;

    [SerializeField]
    private Button randomButton;

    [SerializeField]
    private Animator incScoreAnimator;

    private int currentCar;

    private Transform cameraTransform;
    private Camera mainCamera;

    private int currentQuestScore;

    /*ELEMENTS SCORES*/
    [SerializeField][Header("Elements Score")]
    private int wallTapScore;
    [SerializeField]
    private int turn360Score;
    [SerializeField]
    private int ballScore;

    /* FIRST TUTORIAL */
    private const string firstTutorialText = "Tap left or right to avoid obstacles and fences";
    /* SECOND TUTORIAL */
    private const string secondTutorialText = "Collect 360 power-ups to gain more scores";
    /* THIRD TUTORIAL */
    private const string thirdTutorialText = "Wall Tap zones give you extra points as well";
    /* ZOMBIELAND TUTORIAL */
    private const string zombieTutorial = "Smash 30 zombies to remove obstacles and receive more coins!";

    private bool isShownWallTapTutorial;
    private bool isShownZombielandTutorial;

    private bool internetConnected;

    private int raceCount;

    private bool isPaused;
    private bool isBeaten;

    [SerializeField]
    private AudioClip coinSound;
    [SerializeField]
    private AudioClip powerUpSound;
    [SerializeField]
    private AudioClip pauseTapSound;
    [SerializeField]
    private AudioClip ballHitSound;
    [SerializeField]
    private AudioClip turn360Sound;
    [SerializeField]
    private AudioClip highScoreSound;
    [SerializeField]
    private AudioClip playerCameraHitSound;
    [SerializeField]
    private AudioClip zombieHitSound;
    [SerializeField]
    private AudioClip resultButtonSound;
    [SerializeField]
    private AudioClip gotItTutorialSound;
    [SerializeField]
    private AudioClip[] levelSounds;

    private int giftCount;

    private float wallTapTimerDuration = 1.5f;

    private const string ANDROID_RATE_URL = "market://details?id=YOUR_PACKAGE_NAME";
    private const string IOS_RATE_URL = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
    private int adsShownCount;

    private string levelLeaderboard;
    private bool isPlayerKitRecording;

    private bool tougeScene;
    private bool rallyScene;
    private bool skyRocksScene;

    private bool startWithReplay;

    [SerializeField]
    private List<int> epicPossibleCount = new List<int>();

    private int temporaryGiftRaceCount = 6;

    [SerializeField]
    private List<int> unlockedCars = new List<int>();

    private ulong firstGiftTime;
    private float msToSecondGift = 240000;
    private float secondsLeft;
    private string timerString;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        //Don't stop time when rolling in Roulette
        Time.timeScale = 1f;

        //Adjust rendertexture resolution to any screen
        renderTexture.width = Screen.width;
        renderTexture.height = Screen.height;
        confettiCamera.targetTexture = renderTexture;
        confettiImage.texture = renderTexture;

        //Check if it is Touge scene, because different music is playing there
        tougeScene = SceneManager.GetActiveScene().name == Levels.Touge.ToString();
        //Check if it is Rally scene, because different music is playing there
        rallyScene = SceneManager.GetActiveScene().name == Levels.Rally.ToString();

        skyRocksScene = SceneManager.GetActiveScene().name == Levels.SkyRocks.ToString();

        //Play random street music
        if (!tougeScene && !rallyScene)
        {
            int value = UnityEngine.Random.Range(0, levelSounds.Length);

            SoundManager.instance.PlayCarSound(levelSounds[value]);
        }

        if (!Advertisement.isInitialized)
        {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
        }

        if (PlayerPrefs.GetInt("Have Purchase") != 1 && !AdmobController.instance.IsLoadedInterstitial())
        {
            AdmobController.instance.DestroyInterstitial();
            AdmobController.instance.RequestInterstitial();
        }
    }

    private void Start()
    {
        mainCamera = Camera.main;
        cameraTransform = mainCamera.transform;

        //Start Goose Cackle SFX
        if (skyRocksScene)
        {
            StartCoroutine(GooseCackles());
        }

        // Create default Wall Tap position
        defaultIncScorePanelPosition = new Vector3(Screen.width / 2, 310);

        //Check if internet is connected
        StartCoroutine(checkInternetConnection((isConnected) => {
            internetConnected = isConnected;
        }));

        //Check first wall tap tutorial
        isShownWallTapTutorial = PlayerPrefs.GetInt("ShownWallTapTutorial") == 1;
        //Check ZOMBIELAND tutorial
        isShownZombielandTutorial = PlayerPrefs.GetInt("ShownZombieTutorial") == 1;

        //INC INFO SETTINGS
        buttons[0].GetComponent<RectTransform>().localPosition = new Vector3(-uiCanvas.GetComponent<RectTransform>().rect.width / 4, 0, 0);                        //set left button
        buttons[1].GetComponent<RectTransform>().localPosition = new Vector3(uiCanvas.GetComponent<RectTransform>().rect.width / 4, 0, 0);                         //set right button
        
        for (int i = 0; i < buttons.Length; i++)                                                                                                                                    //set buttons width and height
        {
            buttons[i].GetComponent<RectTransform>().sizeDelta = new Vector2(uiCanvas.GetComponent<RectTransform>().rect.width / 2, uiCanvas.GetComponent<RectTransform>().rect.height);
        }

        startButton.GetComponent<RectTransform>().sizeDelta = new Vector2(uiCanvas.GetComponent<RectTransform>().rect.width, uiCanvas.GetComponent<RectTransform>().rect.height);    //set start button width and height

        if (PlayerPrefs.GetInt("TemporaryGift") != 1)
            currentCar = PlayerPrefs.GetInt("Current Car");
        else
            currentCar = PlayerPrefs.GetInt("TempCar");

        score = 0;

        if (PlayerPrefs.HasKey("Best Score" + SceneManager.GetActiveScene().name))
        {
            highScore = PlayerPrefs.GetInt("Best Score" + SceneManager.GetActiveScene().name);
        }
        else
        {
            PlayerPrefs.SetInt("Best Score" + SceneManager.GetActiveScene().name, 0);
        }

        if (PlayerPrefs.HasKey("FirstQuests"))
        {
            firstQuests = PlayerPrefs.GetInt("FirstQuests");
        }
        else
            firstQuests = 0;

        if (PlayerPrefs.HasKey("Coins"))
        {
            coins = PlayerPrefs.GetInt("Coins");
            coinText.text = coins.ToString();
        }
        else
        {
            PlayerPrefs.SetInt("Coins", 0);
            coins = 0;
            coinText.text = coins.ToString();
        }

        if (PlayerPrefs.HasKey("AdsShownCount"))
            adsShownCount = PlayerPrefs.GetInt("AdsShownCount");
        else
            adsShownCount = 0;

        isWallTapStage = false;

        if (PlayerPrefs.GetInt("Car" + currentCar + "Has Quest") == 1)
        {
            questPanel.SetActive(true);
            currentQuest = quests[PlayerPrefs.GetInt("Current Quest")];
            currentQuestScore = PlayerPrefs.GetInt("Car" + currentCar + "Quest" + currentQuest + "Current");

            if (currentQuest.questDuration == QuestDuration.Sum)
            {
                questStartScoreText.text = currentQuestScore.ToString() + "/" + currentQuest.targetAmount;
            }
            else
            {
                if (currentQuestScore >= currentQuest.targetAmount)
                {
                    questStartScoreText.text = currentQuest.targetAmount + "/" + currentQuest.targetAmount;
                    isBeaten = true;
                }
                else
                {
                    currentQuestScore = 0;
                    questStartScoreText.text = "0/" + currentQuest.targetAmount;
                }
            }

            switch (currentQuest.type)
            {
                case QuestInfo.Type.Ads:
                    localizeCurrentQuestType.localizationKey = "adsCars";
                    break;
                case QuestInfo.Type.Ball:
                    localizeCurrentQuestType.localizationKey = "ball";
                    break;
                case QuestInfo.Type.Scores:
                    localizeCurrentQuestType.localizationKey = "score";
                    break;
                case QuestInfo.Type.Turn360:
                    localizeCurrentQuestType.localizationKey = "turn360";
                    break;
                case QuestInfo.Type.WallTap:
                    localizeCurrentQuestType.localizationKey = "walltaps";
                    break;
            }

            localizeCurrentQuestType.UpdateLocale();

            questReward = currentQuest.reward;
        }
        else
        {
            questPanel.SetActive(false);
        }

        if (!PlayerPrefs.HasKey("Gift Count"))
        {
            giftCount = 0;
            PlayerPrefs.SetInt("Gift Count", giftCount);
        }
        else
        {
            giftCount = PlayerPrefs.GetInt("Gift Count");

            if (giftCount == 1)
            {
                firstGiftTime = ulong.Parse(PlayerPrefs.GetString("First Gift Time"));
            }
        }

        if (!PlayerPrefs.HasKey("TemporaryGiftRaceCount"))
        {
            temporaryGiftRaceCount = 6;
            PlayerPrefs.SetInt("TemporaryGiftRaceCount", 6);
        }
        else
        {
            temporaryGiftRaceCount = PlayerPrefs.GetInt("TemporaryGiftRaceCount");
        }

        freeGiftButton.onClick.AddListener(() =>
        {
            FreeGift(100, true);
        });
        
        completeQuestRewardButton.onClick.AddListener(() =>
        {
            QuestReward(questReward);
        });

        winNewCarButton.onClick.AddListener(() =>
        {
            RouletteScene();
        });

        #region ZombieFxPool
        if (zombieDeathPrefab != null)
        {
            zombieDeathFx = new Transform[8];
            for (int i = 0; i < zombieDeathFx.Length; i++)
            {
                zombieDeathFx[i] = Instantiate(zombieDeathPrefab, new Vector3(0, -100, 0), zombieDeathPrefab.rotation);
                zombieDeathFx[i].SetParent(road);
                zombieDeathFx[i].rotation = zombieDeathPrefab.rotation;
            }
        }
        #endregion

        if (!PlayerPrefs.HasKey("RaceCount"))
        {
            raceCount = 0;
        }
        else
        {
            raceCount = PlayerPrefs.GetInt("RaceCount");
        }

        if (raceCount >= PlayerPrefs.GetInt("Race Count On Start Shield Reward") + 3)
        {
            PlayerPrefs.SetInt("Temp Shield", 0);
        }

        if(!rallyScene && PlayerPrefs.GetInt("Has Shield") == 0 && PlayerPrefs.GetInt("Temp Shield") == 0)
        {
            if(Advertisement.IsReady("rewardedVideo"))
            {
                shield4AdButton.gameObject.SetActive(true);
                shield4AdButton.onClick.RemoveAllListeners();
                shield4AdButton.onClick.AddListener(() =>
                {
                    ShieldAd();
                });
            }
        }

        //Receive levels leaderbords
        ChooseLeaderboardGPS();
    }

    private IEnumerator GooseCackles()
    {
        yield return new WaitForSeconds(3);
        while (true)
        {
            float random = UnityEngine.Random.Range(0f, 3f);
            yield return new WaitForSeconds(random);
            SoundManager.instance.PlayGooseCackle();
        }
    }

    public void ShieldAd()
    {
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        SoundManager.instance.PauseCarSound();
        shield4AdButton.gameObject.SetActive(false);

        var options = new ShowOptions { resultCallback = HandleShowResultShield };
        Advertisement.Show("rewardedVideo", options);
    }

    void HandleShowResultShield(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            PlayerPrefs.SetInt("Temp Shield", 1);
            if(OnCheckShield != null)
            {
                OnCheckShield();
            }

            PlayerPrefs.SetInt("Race Count On Start Shield Reward", raceCount);
            SoundManager.instance.ResumeCarSound();
            Debug.Log("Video completed - Offer a reward to the player");

            adsShownCount++;
            PlayerPrefs.SetInt("AdsShownCount", adsShownCount);

            IncreaseQuest(QuestInfo.Type.Ads);

            Analytics.CustomEvent("Shown Ads", new Dictionary<string, object>
                  {
                      { "Ads Shown Count", adsShownCount },
                  });
        }
        else if (result == ShowResult.Skipped)
        {
            Debug.LogWarning("Video was skipped - Do NOT reward the player");
            SoundManager.instance.ResumeCarSound();

        }
        else if (result == ShowResult.Failed)
        {
            Debug.LogError("Video failed to show");
            SoundManager.instance.ResumeCarSound();
        }
    }

    private void ChooseLeaderboardGPS()
    {
        switch (SceneManager.GetActiveScene().name)
        {
            case "City":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_CITY";
                break;
            case "Bridge":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_BRIDGE";
                break;
            case "Farmland":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_FARMLAND";
                break;
            case "Touge":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_TOUGE";
                break;
            case "Wardesert":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_WARDESERT";
                break;
            case "Zombieland":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_ZOMBIELAND";
                break;
            case "Desert":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_DESERT";
                break;
            case "Rally":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_RALLY";
                break;
            case "Port":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_PORT";
                break;
            case "AuBeach":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_AUBEACH";
                break;
            case "RusWinter":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_RUSWINTER";
                break;
            case "SurfSpot":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_SURFSPOT";
                break;
            case "Formula1":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_FORMULA1";
                break;
            case "SkyRocks":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_SKYROCKS";
                break;
        }
    }

    private void ChooseLeaderboardGS()
    {
        switch (SceneManager.GetActiveScene().name)
        {
            case "City":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_CITY";
                break;
            case "Bridge":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_BRIDGE";
                break;
            case "Farmland":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_FARMLAND";
                break;
            case "Touge":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_TOUGE";
                break;
            case "Wardesert":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_WARDESERT";
                break;
            case "Zombieland":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_ZOMBIELAND";
                break;
            case "Desert":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_DESERT";
                break;
            case "Rally":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_RALLY";
                break;
            case "Port":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_PORT";
                break;
            case "AuBeach":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_AUBEACH";
                break;
            case "RusWinter":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_RUSWINTER";
                break;
            case "SurfSpot":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_SURFSPOT";
                break;
            case "Formula1":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_FORMULA1";
                break;
            case "SkyRocks":
                levelLeaderboard = "YOUR_LEADERBOARD_ID_SKYROCKS";
                break;
        }
    }

    private IEnumerator checkInternetConnection(Action<bool> action)
    {
        WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null)
        {
            action(false);
        }
        else
        {
            action(true);
        }
        www.Dispose();
    }

    public void WallTapStage(bool isWallTapStage)
    {
        this.isWallTapStage = isWallTapStage;
    }

    public bool IsWallTap() { return this.isWallTapStage; }
    public bool IsGameStarted() { return isGameStarted; }

    public int Turn360Score() { return this.turn360Score; }
    public int BallScore() { return this.ballScore; }

    // Update is called once per frame
    private void Update()
    {
        if (isPaused && Input.GetKeyDown(KeyCode.Escape))
        {
            AsyncOperation async = SceneManager.LoadSceneAsync(Menus.MainMenu.ToString());
            loadingPanel.SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!isPaused)
                Pause();

            if(tempGiftCarPanel.gameObject.activeInHierarchy)
            {
                tempGiftCarPanel.gameObject.SetActive(false);
                FinishPanelContent();
            }
        }

        if (isWallTapStage)
        {
            if (startWallTapTimer)
            {
                wallTapTime += Time.deltaTime;
                wallTapTimerText.text = Mathf.Round(wallTapTime).ToString();
                wallTapTimer.fillAmount = wallTapTime / wallTapTimerDuration;
            }

            if (wallTapTimer.fillAmount >= 1)
            {
                isWallTapStageFinished = true;
                FinishWallTap("Perfect!");

                if(OnActivateExhaust != null)
                {
                    OnActivateExhaust();
                    SoundManager.instance.PlayExhaustSound();
                }
            }
        }
    }

    public void Pause()
    {
        Time.timeScale = 0;
        isPaused = true;
        SoundManager.instance.PlayButtonSound(pauseTapSound);
        SoundManager.instance.PauseCarSound();
        SoundManager.instance.PauseEngineSound();
        pausePanel.gameObject.SetActive(true);
        pauseButton.gameObject.SetActive(false);

        if (startWallTapTimer)
        {
            wallTapMask.gameObject.SetActive(false);
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if(pause && isGameStarted)
        {
            Pause();
        }
    }

    public void IncreaseQuest(QuestInfo.Type type)
    {
        if (PlayerPrefs.GetInt("Car" + currentCar + "Has Quest") == 1)
        {
            if (currentQuest.type == type && currentQuestScore != currentQuest.targetAmount)
            {
                currentQuestScore++;
            }

            if (type == QuestInfo.Type.Ball)
                SoundManager.instance.PlayButtonSound(ballHitSound);
            if (type == QuestInfo.Type.Turn360)
            { 
                SoundManager.instance.PlayButtonSound(turn360Sound);

                if (OnActivateExhaust != null)
                {
                    OnActivateExhaust();
                    SoundManager.instance.PlayExhaustSound();
                }
            }

            if (currentQuest.type == QuestInfo.Type.Ads)
            {
                PlayerPrefs.SetInt("Car" + currentCar + "Quest" + currentQuest + "Current", currentQuestScore);

                if (currentQuestScore < currentQuest.targetAmount)
                {
                    finishQuestScoreText.gameObject.SetActive(true);
                    finishQuestScoreText.text = currentQuestScore + "/" + currentQuest.targetAmount;
                    completeQuestRewardButton.gameObject.SetActive(false);
                }
                else
                {
                    finishQuestScoreText.gameObject.SetActive(false);
                    questRewardCoinsText.text = currentQuest.reward.ToString();
                    completeQuestRewardButton.gameObject.SetActive(true);
                }
            }      
        }      
    }

    public void FinishWallTap(string wallTapText)
    {
        startWallTapTimer = false;

        this.wallTapText.text = wallTapText;
        StartCoroutine(WallTapIn());
        wallTapTimer.fillAmount = 0;
        StartCoroutine(HideTimer());

        if (isWallTapStageFinished)
            IncScoreAnim(wallTapScore, defaultIncScorePanelPosition);
    }

    public void IncScoreAnim(int score, Vector3 position)
    {
        // If position is object position, convert 3D coordinates to 2D coordinates on Screen
        if(position != defaultIncScorePanelPosition)
        {
            Vector3 position2D = Camera.main.WorldToScreenPoint(position);
            Debug.Log(position2D);
            incScorePanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(position2D.x + 150, position2D.y);
        }
        else
            incScorePanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(position.x, position.y);

        incScorePanel.gameObject.SetActive(true);
        incScoreText.text = "+" + score;
        incScoreAnimator.Play("IncScore");
        StartCoroutine(IncreaseScoreAnim(score));
    }

    private IEnumerator HideTimer()
    {
        yield return new WaitForSeconds(0.5f);
        wallTapMask.gameObject.SetActive(false);
        wallTapTimerText.text = "0";
        isWallTapStage = false;
        wallTapTime = 0;
        startWallTapTimer = false;
    }

    public void WallTapStageFinished(bool isWallTapStageFinished)
    {
        this.isWallTapStageFinished = isWallTapStageFinished;
    }

    public bool IsWallTapFinished() { return isWallTapStageFinished; }

    public void Resume()
    {
        isPaused = false;
        pausePanel.gameObject.SetActive(false);
        pauseButton.gameObject.SetActive(true);

        if (startWallTapTimer)
        {
            wallTapMask.gameObject.SetActive(true);
        }

        Time.timeScale = 1;
        SoundManager.instance.PlayButtonSound(pauseTapSound);
        SoundManager.instance.ResumeCarSound();
        SoundManager.instance.ResumeEngineSound();
    }

    public void BackToMenu()
    {
        SceneManager.LoadScene(Menus.MainMenu.ToString());
    }

    public void IncreaseScore()
    {
        score++;
        scoreText.text = score.ToString();

        if (rallyScene)
        {
            collectScoreForCoins++;
            collectScoreForCoinsText.text = string.Format("x {0}", collectScoreForCoins.ToString());
            if(collectScoreForCoins >= 20)
            {
                instance.IncreaseCoin();
                collectScoreForCoins = 0;
                collectScoreForCoinsText.text = string.Format("x {0}", collectScoreForCoins.ToString());
            }
        }
    }

    public void IncreaseCoin()
    {
        SoundManager.instance.PlayButtonSound(coinSound);
        coins++;
        coinText.text = coins.ToString();
    }

    public IEnumerator IncreaseScoreAnim(int incScore)
    {
        var ratio = 0.0f;
        var scoreTo = score + incScore;

        while (ratio <= 1f)
        {
            score = Mathf.RoundToInt(Mathf.Lerp(score, scoreTo, ratio));
            scoreText.text = score.ToString();
            ratio += Time.deltaTime;

            yield return null;
        }
        incScorePanel.gameObject.SetActive(false);
    }

    private IEnumerator Crash()        //End of the game when player hits an obstacle
    {
        SoundManager.instance.StopEngineSound();
        SoundManager.instance.PlayCrashSound();
        yield return new WaitForSeconds(3);
        PlayerPrefs.SetInt("Coins", coins);
        Time.timeScale = 0;

        finishPanel.gameObject.SetActive(true);
        pauseButton.gameObject.SetActive(false);
        scoreText.gameObject.SetActive(false);
        if (multiplierIcon != null)
            multiplierIcon.gameObject.SetActive(false);
        if (rallyScoreforCoinsImage != null)
            rallyScoreforCoinsImage.gameObject.SetActive(false);

        finishScoreText.text = score.ToString();
        //if the player has beaten his High Score, record it
        if (score > PlayerPrefs.GetInt("Best Score" + SceneManager.GetActiveScene().name))
        {
            confettiCamera.gameObject.SetActive(true);
            Time.timeScale = 1;
            highScoreConfetti.SetActive(true);
            confettiImage.gameObject.SetActive(true);
            newHighscoreText.gameObject.SetActive(true);
            SoundManager.instance.PlayButtonSound(highScoreSound);
            PlayerPrefs.SetInt("Best Score" + SceneManager.GetActiveScene().name, score);

            ReportScore(score, levelLeaderboard);
        }
        else
        {
            top.SetActive(true);
            bestScoreText.text = highScore.ToString();
        }

        TempCar();

        yield return null;

        if (PlayerPrefs.GetInt("TemporaryGift") != 1 || (raceCount != temporaryGiftRaceCount && raceCount != temporaryGiftRaceCount + 3))
        {
            FinishPanelContent();

            if (internetConnected && raceCount % 4 == 0 && raceCount % 5 != 0 && SpecialOfferController.instance.GetIsRandomOffer())
            {
                Time.timeScale = 1;

                offerPanel.alpha = 1;
                offerPanel.blocksRaycasts = true;
            }

            //Show admob
            if (PlayerPrefs.GetInt("Have Purchase") != 1 && raceCount % 5 == 0)
            {
                AdmobController.instance.ShowInterstitial();
            }
        }

        Analytics.CustomEvent("Coins per race", new Dictionary<string, object>
                  {
                      { "Coins", coins },
                  });
    }

    //Temprorary gift car
    private void TempCar()
    {
        raceCount++;
        PlayerPrefs.SetInt("RaceCount", raceCount);

        if (PlayerPrefs.GetInt("TemporaryGift") == 0 || PlayerPrefs.GetInt("TemporaryGift") == 2 || !PlayerPrefs.HasKey("TemporaryGift"))
        {
            //Save quest progress
            if (PlayerPrefs.GetInt("Car" + currentCar + "Has Quest") == 1)
            {
                PlayerPrefs.SetInt("Car" + currentCar + "Quest" + currentQuest + "Current", currentQuestScore);
            }

            Debug.Log(raceCount);
            if (raceCount >= temporaryGiftRaceCount)
            {
                //Search locked Epics
                int epicCounter = 0;
                for (int i = carGroupCount[1]; i < carGroupCount[2]; i++)
                {
                    if (PlayerPrefs.GetInt("Car Unlock" + carsSO[i].carName) == 0)
                    {
                        epicPossibleCount.Insert(epicCounter, i);
                    }
                }

                if (epicPossibleCount.Count == 0)
                {
                    PlayerPrefs.SetInt("TemporaryGift", 3);
                    return;
                }

                questFinishPanel.gameObject.SetActive(false);
                for (int i = 0; i < finishButtons.Length; i++)
                {
                    finishButtons[i].gameObject.SetActive(false);
                }

                //Offer first Epic race if is is not shown and if you have not got Epic cars yet
                if (PlayerPrefs.GetInt("Car Unlock" + carsSO[carGroupCount[1]].carName) == 0 &&
                    PlayerPrefs.GetInt("ShownTempCar " + carsSO[carGroupCount[1]].carName) == 0)
                {
                    PlayerPrefs.SetInt("TempCar", carGroupCount[1]);
                    PlayerPrefs.SetInt("ShownTempCar " + carsSO[carGroupCount[1]].carName, 1);
                }
                else
                {
                    int index = 0;
                    bool isUnshown = false;

                    for (int i = 0; i < epicPossibleCount.Count; i++)
                    {
                        index = UnityEngine.Random.Range(0, epicPossibleCount.Count);

                        if (PlayerPrefs.GetInt("ShownTempCar " + carsSO[epicPossibleCount[index]].carName) == 0)
                        {
                            isUnshown = true;
                            break;
                        }
                        else
                            continue;
                    }

                    if(!isUnshown)
                    {
                        PlayerPrefs.SetInt("AllTempCarShown", 1);
                        index = UnityEngine.Random.Range(0, epicPossibleCount.Count);
                    }

                    PlayerPrefs.SetInt("TempCar", epicPossibleCount[index]);
                    PlayerPrefs.SetInt("ShownTempCar " + carsSO[epicPossibleCount[index]].carName, 1);
                }

                PlayerPrefs.SetInt("TemporaryGift", 1);
                TempGiftCar();
            }
        }
        else if (PlayerPrefs.GetInt("TemporaryGift") == 1 && raceCount >= temporaryGiftRaceCount + 3)
        {
            for (int i = 0; i < finishButtons.Length; i++)
            {
                finishButtons[i].gameObject.SetActive(false);
            }

            EndGiftCar();
        }
    }

    //Content of finish screen
    void FinishPanelContent()
    {
        finishPanels = new List<Image>();
        //If the quest was fulfiled, show it, else hide it
        if (PlayerPrefs.GetInt("Car" + currentCar + "Has Quest") == 1)
        {
            questFinishPanel.gameObject.SetActive(true);
            StartCoroutine(LocalizeQuestText());
            if (currentQuest.type == QuestInfo.Type.Scores)
            {
                currentQuestScore += score;
            }

            if (currentQuest.questDuration == QuestDuration.Single)
            {
                if (currentQuestScore >= currentQuest.targetAmount)
                {
                    PlayerPrefs.SetInt("Car" + currentCar + "Quest" + currentQuest + "Current", currentQuestScore);
                }
            }
            else
            {
                PlayerPrefs.SetInt("Car" + currentCar + "Quest" + currentQuest + "Current", currentQuestScore);
            }

            if (isBeaten)
                currentQuestScore = currentQuest.targetAmount;

            if (currentQuestScore < currentQuest.targetAmount)
            {
                finishQuestScoreText.gameObject.SetActive(true);
                finishQuestScoreText.text = currentQuestScore + "/" + currentQuest.targetAmount;
                completeQuestRewardButton.gameObject.SetActive(false);
            }
            else
            {
                finishQuestScoreText.gameObject.SetActive(false);
                questRewardCoinsText.text = currentQuest.reward.ToString();
                completeQuestRewardButton.gameObject.SetActive(true);
            }

            finishPanels.Add(questFinishPanel);
        }
        else
        {
            questFinishPanel.gameObject.SetActive(false);
        }

        //Handle ADS panel, if there is no ad video, hide this panel
        if (Advertisement.IsReady("rewardedVideo"))
        {
            adsPanel.gameObject.SetActive(true);
            finishPanels.Add(adsPanel);
        }
        else
        {
            adsPanel.gameObject.SetActive(false);
        }

        //Show free gift panel if gift count is less 2
        if (giftCount < 2)
        {
            if(PlayerPrefs.GetInt("ShownWallTapTutorial") == 1)
            {
                freeGiftPanel.gameObject.SetActive(true);
                RateUsPanel.gameObject.SetActive(false);
                winNewCarPanel.gameObject.SetActive(false);
                finishPanels.Add(freeGiftPanel);

                if (giftCount == 1)
                {
                    freeGiftTimerText.gameObject.SetActive(true);
                    freeGiftButton.gameObject.SetActive(false);
                    StartCoroutine(RewardTimer());
                }
            }       
        }//show may Win New Car Panel if ot has at leat 100 coins
        else if(coins >= 100)
        {
            freeGiftPanel.gameObject.SetActive(false);
            RateUsPanel.gameObject.SetActive(false);
            winNewCarPanel.gameObject.SetActive(true);
            finishPanels.Add(winNewCarPanel);
        }
        else if (!PlayerPrefs.HasKey("Rate") || PlayerPrefs.GetInt("Rate") == 0)
        {
            if (raceCount >= 15 && raceCount % 3 == 0 && internetConnected)
            {
                freeGiftPanel.gameObject.SetActive(false);
                RateUsPanel.gameObject.SetActive(true);
                winNewCarPanel.gameObject.SetActive(false);
                finishPanels.Add(RateUsPanel);
            }
        }

        if (finishPanels.Count != 0)
            CalculetePanelPosition(finishPanels);

        RandomCars();

        StartCoroutine(StopRecord());
    }

    public void RandomCars()
    {
        int unlockedCount = 0;

        for (int i = 0; i < carsSO.Length; i++)
        {
            if (PlayerPrefs.GetInt("Car Unlock" + carsSO[i].carName) == 1 && i != PlayerPrefs.GetInt("Current Car"))
            {
                unlockedCars.Insert(unlockedCount, i);
                unlockedCount++;
            }
        }

        if(unlockedCars.Count >= 3)
        {
            randomButton.gameObject.SetActive(true);

            randomButton.onClick.RemoveAllListeners();
            randomButton.onClick.AddListener(() =>
            {
                RandomLevel();
            });
        }
    }

    private IEnumerator StopRecord()
    {
        yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(0.5f));
    }

    IEnumerator LocalizeQuestText()
    {
        switch (currentQuest.questText)
        {
            case QuestText.Get_AAA_scores:
                localizeFinishQuestType.localizationKey = "getScores";
                break;
            case QuestText.Hit_AAA_balls:
                localizeFinishQuestType.localizationKey = "hitBalls";
                break;
            case QuestText.Make_AAA_three_sixty_turns:
                localizeFinishQuestType.localizationKey = "make360";
                break;
            case QuestText.Make_AAA_walltaps:
                localizeFinishQuestType.localizationKey = "makeWalltaps";
                break;
            case QuestText.Watch_AAA_Ads:
                localizeFinishQuestType.localizationKey = "watchAds";
                break;
            case QuestText.Watch_an_ad:
                localizeFinishQuestType.localizationKey = "watchAnAd";
                break;
            default:
                finishQuestType.text = currentQuest.questText.ToString().Replace('_', ' ').Replace("AAA", currentQuest.targetAmount.ToString());
                break;
        } 

        localizeFinishQuestType.UpdateLocale();

        yield return null;

        finishQuestType.text = finishQuestType.text.Replace('_', ' ').Replace("AAA", currentQuest.targetAmount.ToString());
        finishQuestType.enabled = true;
    }

    //puts finish Panels to it's own position
    void CalculetePanelPosition(List<Image> panels)
    {
        int loopLength = panels.Count;

        for (int i = 0; i < loopLength; i++)
        {
            int r = UnityEngine.Random.Range(0, panels.Count);
            panels[r].GetComponent<RectTransform>().anchoredPosition = finishPanelsPosition[i];
            panels.RemoveAt(r);
        }
    }

    //Old version
    Vector2 CalculatePanelPosition(Image panel)
    {

        Vector2 panelPosition;
        panelPosition = new Vector2();
        int isPositionReadyTrueIndex = 0;

        for (int i = 0; i < isFinishPanelPositionReady.Length - 1; i++)
        {
            if (isFinishPanelPositionReady[i] == true && isFinishPanelPositionReady[i + 1] == false)
            {
                panelPosition = finishPanelsPosition[i + 1];
                isPositionReadyTrueIndex = i + 1;
                break;
            }
            else
                panelPosition = finishPanelsPosition[0];
        }

        isFinishPanelPositionReady[isPositionReadyTrueIndex] = true;
        return panelPosition;
    }

    public void QuestReward(int questReward)
    {
        questFinishPanel.gameObject.SetActive(false);
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        PlayerPrefs.SetInt("Car" + currentCar + "Has Quest", 0);
        PlayerPrefs.SetInt("Quest Beaten" + currentQuest, 1);

        StartCoroutine(Gift(questReward));
    }

    //Launching ads
    public void ShowAds()
    {
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        var options = new ShowOptions { resultCallback = HandleShowResult };
        Advertisement.Show("rewardedVideo", options);
    }

    void HandleShowResult(ShowResult result)
    {
        pausePanel.gameObject.SetActive(false);

        if (result == ShowResult.Finished)
        {
            adsPanel.gameObject.SetActive(false);
            Debug.Log("Video completed - Offer a reward to the player");

            StartCoroutine(Gift(20));

            adsShownCount++;
            PlayerPrefs.SetInt("AdsShownCount", adsShownCount);
            IncreaseQuest(QuestInfo.Type.Ads);

            Analytics.CustomEvent("Shown Ads", new Dictionary<string, object>
                  {
                      { "Ads Shown Count", adsShownCount },
                  });
        }
        else if (result == ShowResult.Skipped)
        {
            Debug.LogWarning("Video was skipped - Do NOT reward the player");

        }
        else if (result == ShowResult.Failed)
        {
            Debug.LogError("Video failed to show");
        }
    }

    //If player clicks on Rate Us
    public void RateUs()
    {
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        RateUsPanel.gameObject.SetActive(false);

        #if UNITY_ANDROID
            Application.OpenURL(ANDROID_RATE_URL);
        #endif

        #if UNITY_IOS
            Debug.Log("IOS");
            Application.OpenURL(IOS_RATE_URL);
        #endif

        PlayerPrefs.SetInt("Rate", 1);
    }

    public void FreeGift(int giftAmount, bool firstLaunchGift)
    {
        freeGiftButton.interactable = false;
        freeGiftButton.enabled = false;
        freeGiftPanel.gameObject.SetActive(false);
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        StartCoroutine(Gift(giftAmount, firstLaunchGift));
    }
    private IEnumerator Gift(int giftAmount, bool firstLaunchGift)
    {
        var ratio = 0.0f;

        float coinsTarget = coins + giftAmount;
        PlayerPrefs.SetInt("Coins", (int)coinsTarget);

        giftCount++;
        PlayerPrefs.SetInt("Gift Count", giftCount);

        while (ratio <= 1f)   //cout from 0 to 1
        {
            coins = (int)Mathf.Lerp(coins, coinsTarget, ratio);
            {
                coinText.text = coins.ToString();
                ratio += 0.02f;
                yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(0.02f));
            }
        }
        yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(0.3f));

        //first launch gift
        if (giftCount == 1 && firstLaunchGift)
        {
            ulong ticks = (ulong)DateTime.Now.Ticks;
            PlayerPrefs.SetString("First Gift Time", ticks.ToString());
            PlayerPrefs.SetInt("FirstLaunchCoinReward", 1);
            SceneManager.LoadScene(Menus.Roulette.ToString());
        }       
    }

    private IEnumerator Gift(int giftAmount)
    {
        var ratio = 0.0f;

        float coinsTarget = coins + giftAmount;
        PlayerPrefs.SetInt("Coins", (int)coinsTarget);

        while (ratio <= 1f)
        {
            coins = (int)Mathf.Lerp(coins, coinsTarget, ratio);
            {
                coinText.text = coins.ToString();
                ratio += 0.02f;
                yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(0.02f));
            }
        }
    }

    public void CarCrashFx(Vector3 position)
    {
        Instantiate(carCrashFxPrefab, position, carCrashFxPrefab.transform.rotation);
        player = Instantiate(playerDeath, position, playerDeath.transform.rotation);

        StartCoroutine(Crash());
        StartCoroutine(PlayerDeathAnim(position.x));
    }

    public void ShieldExplode(Vector3 position)
    { 
        Instantiate(shieldExplode, position, shieldExplode.transform.rotation);
    }

    IEnumerator PlayerDeathAnim(float xOffset)
    {
        yield return new WaitForSeconds(0.1f);

        var ratio = 0.0f;
        float offset = 0;

        if (xOffset < 0)
        {
            offset = 0.8f;
        }
        else
        {
            offset = -0.9f;
        }

        while (Vector3.Distance(player.transform.position, cameraTransform.position) > 2.1f)
        {
            ratio = 20 * Time.deltaTime;
            player.transform.position = Vector3.MoveTowards(player.transform.position, new Vector3(cameraTransform.position.x + offset, cameraTransform.position.y + 0.5f, cameraTransform.position.z), ratio);
            yield return null;
        }

        SoundManager.instance.PlayButtonSound(playerCameraHitSound);
        cameraCrackImage.gameObject.transform.position = mainCamera.WorldToScreenPoint(player.transform.position) + new Vector3(0, 350, 0);

        Debug.Log(cameraCrackImage.gameObject.transform.position + " " + player.transform.position);

        cameraCrackImage.SetActive(true);
        player.GetComponent<Animator>().Play("SlapTrainDies02");
        yield return new WaitForSeconds(0.5f);

        ratio = 0;

        while (Vector3.Distance(player.transform.position, cameraTransform.position) > 1)
        {
            player.transform.Translate(-transform.up / 50f);
            yield return null;
        }
    }

    public void WallTapZoneIn()
    {
        if (OnDeactivateExhaust != null)
        {
            OnDeactivateExhaust();
        }
        StartCoroutine(WallTapIn());
    }

    public void WallTapZoneOut()
    {
        StartCoroutine(WallTapOut());
    }

    private IEnumerator WallTapIn()
    {
        if (PlayerPrefs.GetInt("GameStartedFirstTime") == 1 && isShownWallTapTutorial == false)
        {
            isShownWallTapTutorial = true;
            SetThirdTutorial();
        }
        else
        {
            wallTapPanel.gameObject.SetActive(true);

            switch(wallTapText.text)
            {
                case "Perfect!":
                    localizeWallTapText.localizationKey = "perfect";
                    break;
                case "Try again later!":
                    localizeWallTapText.localizationKey = "tryAgain";
                    break;
                default:
                    localizeWallTapText.localizationKey = "walltapZone";
                    break;
            }

            localizeWallTapText.UpdateLocale();

            yield return null;

            wallTapAnim.Play("WallTapZoneIn");
            yield return new WaitForSeconds(1);
            WallTapZoneOut();
        }
    }

    private IEnumerator WallTapOut()
    {
        wallTapAnim.Play("WallTapZoneOut");
        yield return new WaitForSeconds(1);
        wallTapPanel.gameObject.SetActive(false);
        wallTapText.text = "Wall Tap Zone!";
    }

    public void StartWallTapTimer()
    {
        wallTapMask.gameObject.SetActive(true);
        startWallTapTimer = true;
    }

    public void StartGame()
    {
        if (!rallyScene)
        {
            shield4AdButton.gameObject.SetActive(false);
        }
        replayKitButton.gameObject.SetActive(false);

        //do not give Time.timeScale to zero, because RT has to render
        if (rallyScene || tougeScene)
        {
            Time.timeScale = 1;
            //Play specific music for these levels
            int value = UnityEngine.Random.Range(0, levelSounds.Length);

            SoundManager.instance.PlayCarSound(levelSounds[value]);

            if (OnActivateSmokes != null)
            {
                OnActivateSmokes();
            }
        }

        SoundManager.instance.CarAccelerateSound();
        pausePanel.gameObject.SetActive(false);
        pauseButton.gameObject.SetActive(true);

        if (PlayerPrefs.GetInt("GameStartedFirstTime") == 1 && PlayerPrefs.GetInt("ShownFirstTutorial") == 0)
        {
            ShowTutorial(firstTutorialText);
            PlayerPrefs.SetInt("ShownFirstTutorial", 1);
            startButton.gameObject.SetActive(false);
            startPanel.gameObject.SetActive(false);
            Time.timeScale = 0;
        }
        else
        {
            //Show zombieland tutorial
            if (!isShownZombielandTutorial)
            {
                if (SceneManager.GetActiveScene().name == Levels.Zombieland.ToString())
                {
                    ShowTutorial(zombieTutorial);
                    PlayerPrefs.SetInt("ShownZombieTutorial", 1);
                    Time.timeScale = 0;
                }
            }

            isGameStarted = true;
            startButton.gameObject.SetActive(false);
            startPanel.gameObject.SetActive(false);
        }

        startRoadPosition = road.position.z;

        if(rallyScene && !startWithReplay)
        {
            rallyScoreforCoinsImage.gameObject.SetActive(true);
        }
    }

    void StartGameWithReplay()
    {
      
    }

    public float GetStartRoadPosition() { return startRoadPosition; }



    void ShowTutorial(string tutorialText)
    {
        SoundManager.instance.PauseEngineSound();

        switch(tutorialText)
        {
            case firstTutorialText:
                localizeTutorial.localizationKey = "tutorial1";
                break;
            case secondTutorialText:
                localizeTutorial.localizationKey = "tutorial2";
                break;
            case thirdTutorialText:
                localizeTutorial.localizationKey = "tutorial3";
                break;
            case zombieTutorial:
                localizeTutorial.localizationKey = "tutorialZombie";
                break;
            default:
                this.tutorialText.text = tutorialText;
                break;
        }

        localizeTutorial.UpdateLocale();

        tutorialPanel.SetActive(true);
        pauseButton.gameObject.SetActive(false);
        okTutorialButton.onClick.RemoveAllListeners();
        okTutorialButton.onClick.AddListener(() => {
            SoundManager.instance.PlayButtonSound(gotItTutorialSound);
            SoundManager.instance.ResumeEngineSound();
            Time.timeScale = 1;
            tutorialPanel.SetActive(false);
            pauseButton.gameObject.SetActive(true);
            if (!isGameStarted)
                isGameStarted = true;

            if(tutorialText == thirdTutorialText)
            {
                ShowWallTapTutorial();
            }
        });
    }

    public void ShowWallTapTutorial()
    {
        if(OnTutorialWallTap != null)
        {
            OnTutorialWallTap();
        }
    }

    void ShowTempGiftPanel(string carName)
    {
        tempGiftCarPanel.SetActive(true);
        tempGiftCarText.text = carName;
        pauseButton.gameObject.SetActive(false);
        finishScoreText.gameObject.SetActive(false);
        newHighscoreText.gameObject.SetActive(false);
    }

    public void SetSecondTutorial()
    {
        Time.timeScale = 0;
        ShowTutorial(secondTutorialText);
        PlayerPrefs.SetInt("Shown360Tutorial", 1);
    }

    public void SetThirdTutorial()
    {
        Time.timeScale = 0;
        ShowTutorial(thirdTutorialText);
        PlayerPrefs.SetInt("ShownWallTapTutorial", 1);
    }

    public void TempGiftCar()
    {
        string carName = carsSO[PlayerPrefs.GetInt("TempCar")].carName;

        localizeOkGiftCarText.localizationKey = "tryNow";
        localizeOkGiftCarText.UpdateLocale();

        tempGiftCarImage.sprite = tempGiftCarSprites[PlayerPrefs.GetInt("TempCar")];
        ShowTempGiftPanel(carName);
        laterButton.gameObject.SetActive(false);
        okGiftCarButton.onClick.RemoveAllListeners();
        okGiftCarButton.onClick.AddListener(() =>
        {
            tempGiftCarPanel.SetActive(false);
            if (PlayerPrefs.GetInt("TemporaryGift") == 1 && raceCount == temporaryGiftRaceCount)
            {
                SelectQuest(PlayerPrefs.GetInt("TempCar"));
                SceneFader.instance.SetUpAnimator(carsSO[PlayerPrefs.GetInt("TempCar")].fadePanel);
                int raceIndex = 0;
                if (carsSO[PlayerPrefs.GetInt("TempCar")].level.Length != 1)
                {
                    raceIndex = UnityEngine.Random.Range(0, carsSO[PlayerPrefs.GetInt("TempCar")].level.Length);
                }
                SceneFader.instance.FadeIn(carsSO[PlayerPrefs.GetInt("TempCar")].level[raceIndex].ToString(), 2f);
            }
        });
    }

    public void EndGiftCar()
    {
        string carName = carsSO[PlayerPrefs.GetInt("TempCar")].carName;

        localizeOkGiftCarText.localizationKey = "buy";
        localizeOkGiftCarText.UpdateLocale();

        tempGiftCarImage.sprite = tempGiftCarSprites[PlayerPrefs.GetInt("TempCar")];
        ShowTempGiftPanel(carName);
        laterButton.gameObject.SetActive(true);
        okGiftCarButton.onClick.RemoveAllListeners();
        okGiftCarButton.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayButtonSound(gotItTutorialSound);
            tempGiftCarPanel.SetActive(false);
            if (internetConnected)
            {
                if (raceCount == temporaryGiftRaceCount + 3)
                {
                    if (!PlayerPrefs.HasKey("AllTempCarShown") || PlayerPrefs.GetInt("AllTempCarShown") != 1)                    
                        PlayerPrefs.SetInt("TemporaryGiftRaceCount", PlayerPrefs.GetInt("RaceCount") + 6);                    
                    else
                        PlayerPrefs.SetInt("TemporaryGiftRaceCount", PlayerPrefs.GetInt("RaceCount") + 18);

                    IAPManager.instance.BuyVehicle(PlayerPrefs.GetInt("TempCar"));
                    AsyncOperation async = SceneManager.LoadSceneAsync(Menus.Cars.ToString());
                    loadingPanel.SetActive(true);
                }
            }
            else
            {
                AsyncOperation async = SceneManager.LoadSceneAsync(Menus.Cars.ToString());
                loadingPanel.SetActive(true);
            }
        });
        laterButton.onClick.RemoveAllListeners();
        laterButton.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayButtonSound(gotItTutorialSound);
            tempGiftCarPanel.SetActive(false);
            if (raceCount == temporaryGiftRaceCount + 3)
            {
                Time.timeScale = 1;
                SceneManager.LoadScene(Menus.Cars.ToString());
            }
        });
    }

    #region IncreaseMultiplier
    public void IncreaseCollectMultiplier(Vector3 position)
    {
        #region zombie
        zombieDeathFx[zombieFxIndex].position = position;
        zombieDeathFx[zombieFxIndex].gameObject.SetActive(true);
        StartCoroutine(HideZombieFx(zombieFxIndex));
        if (zombieFxIndex == 7)
            zombieFxIndex = 0;
        else
            zombieFxIndex++;
        #endregion

        SoundManager.instance.PlayButtonSound(zombieHitSound);
        collectMultiplier++;
        collectMultiplierText.text = string.Format("x {0}", collectMultiplier.ToString());
        multiplierIcon.gameObject.SetActive(true);
        if (collectMultiplier >= 30)
        {
            StartCoroutine(CollectHide());
        }
    }

    private IEnumerator HideZombieFx(int index)
    {
        yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(2));
        zombieDeathFx[index].gameObject.SetActive(false);
    }

    private IEnumerator CollectHide()
    {
        if (OnHide != null)
        {
            OnHide();
        }
        yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(1));
        collectMultiplier = 0;
        multiplierIcon.gameObject.SetActive(false);
    }
    #endregion

    #region HelperMethods

    public int GetScore()
    {
        return score;
    }


    public void SetHasShield(bool hasShield)
    {
        SoundManager.instance.PlayButtonSound(powerUpSound);
        this.hasShield = hasShield;
    }

    public bool GetHasShield()
    {
        return this.hasShield;
    }

    public bool GetIsHideObstacles()
    {
        return this.isHideObstacle;
    }

    public IEnumerator HideObstacles()
    {
        SoundManager.instance.PlayButtonSound(powerUpSound);
        isHideObstacle = true;
        if (OnHide != null)
            OnHide();
        yield return new WaitForSeconds(4f);
        isHideObstacle = false;
    }

    public void ExecuteOnRespawnPowerUps(int index)
    {
        if (OnRespawnPowerUps != null)
        {
            OnRespawnPowerUps(index);
        }
    }
    #endregion HelperMethods

    //Functionss for quests
    private void SelectQuest(int index)
    {
        if (PlayerPrefs.GetInt("Car" + index + "Has Quest") == 1)
        {
            PlayerPrefs.SetInt("Current Quest", PlayerPrefs.GetInt("Car" + index + "Set Quest"));
        }
        else
            RandomizeQuest(index);
    }

    private void RandomizeQuest(int carIndex)
    {
        List<int> possibleQuest = new List<int>();
        int possibleCount = 0;
        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i].carRefers[carIndex] && PlayerPrefs.GetInt("Quest Beaten" + quests[i]) != 1)
            {
                possibleQuest.Insert(possibleCount, i);
                possibleCount++;
            }
        }

        if (possibleQuest.Count == 0)
        {
            PlayerPrefs.SetInt("Current Quest", -1);
            return;
        }

        int questIndex;

        if (firstQuests < 5 && firstQuests < possibleQuest.Count)
        {
            questIndex = firstQuests;
            firstQuests++;
            PlayerPrefs.SetInt("FirstQuests", firstQuests);
        }
        else
        {
            questIndex = UnityEngine.Random.Range(0, possibleQuest.Count);
        }

        PlayerPrefs.SetInt("Current Quest", possibleQuest[questIndex]);
        PlayerPrefs.SetInt("Car" + carIndex + "Set Quest", possibleQuest[questIndex]);
        PlayerPrefs.SetInt("Car" + carIndex + "Quest" + quests[possibleQuest[questIndex]] + "Current", 0);
        PlayerPrefs.SetInt("Car" + carIndex + "Has Quest", 1);
    }

    public void RestartLevel()
    {
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        Time.timeScale = 1;

        if (PlayerPrefs.GetInt("TemporaryGift") == 1)
        {
            SceneFader.instance.SetUpAnimator(carsSO[PlayerPrefs.GetInt("TempCar")].fadePanel);
            int raceIndex = 0;
            if (carsSO[PlayerPrefs.GetInt("TempCar")].level.Length != 1)
            {
                raceIndex = UnityEngine.Random.Range(0, carsSO[PlayerPrefs.GetInt("TempCar")].level.Length);
            }
            SceneFader.instance.FadeIn(carsSO[PlayerPrefs.GetInt("TempCar")].level[raceIndex].ToString(), 1);
        }
        else
        {
            SceneFader.instance.SetUpAnimator(carsSO[PlayerPrefs.GetInt("Current Car")].fadePanel);
            int raceIndex = 0;
            if (carsSO[PlayerPrefs.GetInt("Current Car")].level.Length != 1)
            {
                raceIndex = UnityEngine.Random.Range(0, carsSO[PlayerPrefs.GetInt("Current Car")].level.Length);
            }
            SceneFader.instance.FadeIn(carsSO[PlayerPrefs.GetInt("Current Car")].level[raceIndex].ToString(), 1);
        }
    }

    public void RandomLevel()
    {
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        //Return time scale on default
        Time.timeScale = 1;

        int r = UnityEngine.Random.Range(0, unlockedCars.Count); //random from 0 to array size
  
        PlayerPrefs.SetInt("Current Car", unlockedCars[r]);
        if (PlayerPrefs.GetInt("TemporaryGift") == 1)
        {
            PlayerPrefs.SetInt("TemporaryGift", 0);

            if (!PlayerPrefs.HasKey("AllTempCarShown") || PlayerPrefs.GetInt("AllTempCarShown") != 1)
                PlayerPrefs.SetInt("TemporaryGiftRaceCount", PlayerPrefs.GetInt("RaceCount") + 6);
            else
                PlayerPrefs.SetInt("TemporaryGiftRaceCount", PlayerPrefs.GetInt("RaceCount") + 18);
        }

        SelectQuest(unlockedCars[r]);
        SceneFader.instance.SetUpAnimator(carsSO[PlayerPrefs.GetInt("Current Car")].fadePanel);
        int raceIndex = 0;

        if (carsSO[PlayerPrefs.GetInt("Current Car")].level.Length != 1)
        {
            raceIndex = UnityEngine.Random.Range(0, carsSO[PlayerPrefs.GetInt("Current Car")].level.Length);
        }

        SceneFader.instance.FadeIn(carsSO[PlayerPrefs.GetInt("Current Car")].level[raceIndex].ToString(), 1);
    }

    public void RouletteScene()
    {
        winNewCarButton.interactable = false;
        winNewCarButton.enabled = false;
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        Time.timeScale = 1;
        SceneManager.LoadScene(Menus.Roulette.ToString());
    }

    public void CarsLevel()
    {
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        Time.timeScale = 1;
        AsyncOperation async = SceneManager.LoadSceneAsync(Menus.Cars.ToString());
        loadingPanel.SetActive(true);
    }

    public void SettingsLevel()
    {
        SoundManager.instance.PlayButtonSound(resultButtonSound);
        AsyncOperation async = SceneManager.LoadSceneAsync(Menus.Settings.ToString());
        loadingPanel.SetActive(true);
    }

    public int GetRaceCount()
    {
        return this.raceCount;
    }

    //Post scores to native leaderboards
    public void ReportScore(int score, string levelLeaderboard)
    {
        //GPS
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(score, levelLeaderboard, success =>
            {
                Debug.Log("Reported score to leaderboard " + success);
            });
        }
    }

    private IEnumerator RewardTimer()
    {
        secondsLeft = UpdateTimer();
        
        while (secondsLeft > 0)
        {
            timerString = string.Empty;

            timerString += ((int)secondsLeft / 3600).ToString() + ":";
            secondsLeft -= ((int)secondsLeft / 3600) * 3600;

            timerString += ((int)secondsLeft / 60).ToString("00") + ":";
            timerString += ((int)secondsLeft % 60).ToString("00");

            freeGiftTimerText.text = timerString;

            yield return StartCoroutine(TimeScaleIndependentCoroutine.WaitForRealSeconds(0.02f));

            secondsLeft = UpdateTimer();
        }

        if(secondsLeft <= 0)
        {
            freeGiftTimerText.gameObject.SetActive(false);
            freeGiftButton.gameObject.SetActive(true);

        }
    }

    private float UpdateTimer()
    {
        ulong ticks = (ulong)DateTime.Now.Ticks;
        ulong elapsedTicks = ticks - firstGiftTime;
        ulong elapsedMs = elapsedTicks / 10000;
        float msLeft = msToSecondGift - elapsedMs;
        return msLeft / 1000;
    }
}
