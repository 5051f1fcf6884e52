/*
 * Presents the car won on the roulette. Awake reads the Roll Car pref and spawns a hidden display
 * copy of every car, with its driving controllers and two child objects switched off. It then
 * shows and unlocks only the rolled car. Each frame the shown car eases toward full size, and
 * Escape returns to the roulette scene. StartGame makes the rolled car current, assigns it a quest
 * through the same PlayerPrefs keys the main menu uses, and fades into one of its levels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NewCarMenuController : MonoBehaviour {

    [SerializeField]
    private Button playButton;

    private GameObject[] cars;

    [SerializeField]
    private Text coinText;
    [SerializeField]
    private GameObject newImage;

    [SerializeField]
    private Text carNameText;

    private int currentCarIndex;

    [SerializeField]
    private LevelSettings[] carsSO;

    [SerializeField]
    private QuestInfo[] quests;
    private int firstQuests;

    [SerializeField]
    private int[] carGroupsCount;

    [SerializeField]
    private AudioClip backSound;
    [SerializeField]
    private AudioClip startGameSound;
    [SerializeField]
    private AudioClip newCarSound;

    /// <summary>
    /// Index into carsSO of the car being presented, read once from the Roll Car pref.
    /// </summary>
    private int rollCar;

    void Awake()
    {
        rollCar = PlayerPrefs.GetInt("Roll Car");

        // The array is sized to carsSO so that InitCars and ShowCar can index both by the same car
        // number.
        cars = new GameObject[carsSO.Length];
        InitCars();

        ShowCar(rollCar);
        carNameText.text = carsSO[rollCar].carName;
        coinText.text = PlayerPrefs.GetInt("Coins").ToString();

        // Loaded so the fixed-order quest handout carries on from the saved counter.
        if (PlayerPrefs.HasKey("FirstQuests"))
        {
            firstQuests = PlayerPrefs.GetInt("FirstQuests");
        }
        else
        {
            firstQuests = 0;
        }

        if (PlayerPrefs.GetInt("New") == 1)
        {
            newImage.SetActive(true);

            SoundManager.instance.PlayButtonSound(newCarSound);
        }
        else
        {
            newImage.SetActive(false);
        }
    }

    /// <summary>
    /// Each copy sits at the origin with a fixed tilt and starts inactive. Every prefab needs both
    /// controller components and at least three children, or this loop throws.
    /// </summary>
    void InitCars()
    {
        for (int i = 0; i < carsSO.Length; i++)
        {
            cars[i] = Instantiate(carsSO[i].carPrefab, new Vector3(0, 0, 0), Quaternion.identity);

            cars[i].GetComponent<CarControllerKeyboard>().enabled = false;
            cars[i].GetComponent<CarControllerMobile>().enabled = false;

            cars[i].transform.GetChild(1).gameObject.SetActive(false);
            cars[i].transform.GetChild(2).gameObject.SetActive(false);

            cars[i].transform.localEulerAngles = new Vector3(-12f, 46f, -12f);

            cars[i].SetActive(false);
        }
    }

    void Update()
    {
        RotateCars();

        if (Input.GetKeyDown(KeyCode.Escape))
            BackToRoulette();
    }

    /// <summary>
    /// The temporary-gift branch sets the same target as the main menu: 6 or 18 races past
    /// RaceCount. The fade panel is set before FadeIn, and the quest is chosen for rollCar before
    /// Current Car is saved.
    /// </summary>
    public void StartGame()
    {
        playButton.interactable = false;

        SoundManager.instance.PlayButtonSound(startGameSound);

        if (PlayerPrefs.GetInt("GameStartedFirstTime") == 1)
        {
            PlayerPrefs.SetInt("GameStartedFirstTime", 0);
        }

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

        SceneFader.instance.SetUpAnimator(carsSO[rollCar].fadePanel);

        SoundManager.instance.StopCarSound();

        SelectQuest(rollCar);

        PlayerPrefs.SetInt("Current Car", rollCar);

        int randomLevel = 0;

        if (carsSO[rollCar].level.Length != 1)
        {
            randomLevel = Random.Range(0, carsSO[rollCar].level.Length);
        }

        SceneFader.instance.FadeIn(carsSO[rollCar].level[randomLevel].ToString(), 1);
    }

    /// <summary>
    /// Each active car's scale moves toward 1 by a deltaTime fraction of the remaining gap per
    /// frame, starting from the 0.5 set in ShowCar.
    /// </summary>
    void RotateCars()
    {
        for (int i = 0; i < cars.Length; i++)
        {
            if (cars[i].activeInHierarchy)
            {
                cars[i].transform.localScale = Vector3.Lerp(cars[i].transform.localScale, new Vector3(1, 1, 1), Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// The car on display is unlocked, so the rolled car stays unlocked after this scene.
    /// </summary>
    void ShowCar(int index)
    {
        if (PlayerPrefs.GetInt("Car Unlock" + carsSO[index].carName) != 1)
        {
            PlayerPrefs.SetInt("Car Unlock" + carsSO[index].carName, 1);
        }

        cars[index].SetActive(true);
        cars[index].transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
    }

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
    /// Unbeaten quests for this car are collected in order. The first five handouts take them in
    /// sequence, later ones pick at random, and -1 means none remain.
    /// </summary>
    void RandomizeQuest(int carIndex)
    {
        List<int> notRandomizedQuests = new List<int>();

        int count = 0;

        for (int i = 0; i < quests.Length; i++)
        {
            if (quests[i].carRefers[carIndex] && PlayerPrefs.GetInt("Quest Beaten" + quests[i]) != 1)
            {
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

            PlayerPrefs.SetInt("Current Quest", notRandomizedQuests[randomQuest]);
            PlayerPrefs.SetInt("Car" + carIndex + "Set Quest", notRandomizedQuests[randomQuest]);
            PlayerPrefs.SetInt("Car" + carIndex + "Quest" + quests[notRandomizedQuests[randomQuest]] + "Current", 0);

            PlayerPrefs.SetInt("Car" + carIndex + "Has Quest", 1);
        }
    }

    /// <summary>
    /// Loads the roulette scene synchronously, by the name of the Menus value.
    /// </summary>
    public void BackToRoulette()
    {
        SoundManager.instance.PlayButtonSound(backSound);

        SceneManager.LoadScene(Menus.Roulette.ToString());
    }
}
