/*
 * Runs a coin-paid car roulette. Awake restores the coins, the roll counters and where the panel
 * rests. Start sorts the eligible cars into common, rare and epic candidate lists. CreateSpin
 * charges 100 coins, picks a car and sets a target height for the panel. Update then wraps the
 * car-type labels around the center marker so the strip looks endless, and eases the panel toward
 * the target, loading the new-car scene once it arrives. The chosen tier, the car index and
 * whether the car was newly unlocked are handed on through PlayerPrefs, and the tier also sets
 * where the panel rests on the next visit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class RouletteController : MonoBehaviour {
    /// <summary>
    /// Set by the first instance to run MakeInstance; later instances leave it unchanged.
    /// </summary>
    public static RouletteController instance;

    [SerializeField] private GameObject loadingPanel;
    [SerializeField] private Button spinButton;
    [SerializeField] private Text allUnlockedText;
    [SerializeField] private Text coinText;
    [SerializeField] private RectTransform panel;
    [SerializeField] private Text[] carTypes;
    [SerializeField] private LevelSettings[] carsSO;
    [SerializeField] private RectTransform center;
    /// <summary>
    /// Panel y the spin eases toward. CreateSpin or a Roll*Car method overwrites it before isSpin
    /// is set.
    /// </summary>
    private float targetPanelPosition = 10000f;
    [SerializeField] private int startButton;
    [SerializeField] private float[] distance;
    [SerializeField] private float[] distReposition;
    /// <summary>
    /// Percent thresholds compared against a draw from 0 to 100. For example, with commonNum 60 and
    /// rareNum 90, a draw of 45 picks common, 75 picks rare and 95 picks epic.
    /// </summary>
    [SerializeField] private int commonNum;
    [SerializeField] private int rareNum;
    [SerializeField] private int epicNum;
    [SerializeField] private int carType;
    [SerializeField] private int commonCount;
    /// <summary>
    /// Car indices that a spin may pick in each tier. Start rebuilds these lists.
    /// </summary>
    [SerializeField] private List<int> commonPossibleCount;
    [SerializeField] private int rareCount;
    [SerializeField] private List<int> rarePossibleCount;
    [SerializeField] private int epicCount;
    [SerializeField] private List<int> epicPossibleCount;
    /// <summary>
    /// Per tier, the number of cars cut from the end of that tier's index range so they never enter
    /// the candidate lists.
    /// </summary>
    [SerializeField] private int[] adsCarCount;
    [SerializeField] private int lockEpicCarnumber;
    /// <summary>
    /// While rollCount is at or below this value, only locked cars become candidates. After that,
    /// every car in a tier's range does.
    /// </summary>
    [SerializeField] private int repeatCarNumber;
    [SerializeField] private AudioClip backSound;
    [SerializeField] private AudioClip startSpinSound;
    [Header("Gift")]
    [SerializeField] private int giftCarNumber;

    /// <summary>
    /// Vertical spacing between neighbouring labels, used to jump a label by the whole strip's
    /// length when it wraps.
    /// </summary>
    private int typesDistance;
    private int minButtonNum;
    private int buttonLength;
    private bool isDragging = true;
    private bool messageSend = false;
    private int currentCenterVehicle;
    private float lerpSpeed = 5f;
    private bool targetNearestButton = true;
    private bool isSpin;
    private float newPanelPos;
    private float minDistance;
    private int rollCarNum;
    private int coins;
    private bool correctCar = false;
    [Header("Roll Counts")]
    [SerializeField] private int rollCount;
    [Header("Roll Counts")]
    [SerializeField] private int commonCarRollCount;
    [Header("Roll Counts")]
    [SerializeField] private int rareCarRollCount;
    [Header("Roll Counts")]
    [SerializeField] private int epicCarRollCount;

    AsyncOperation progress;

    private void Awake()
    {
        MakeInstance();

        // The scratch distance arrays are sized to match the label count, because Update indexes
        // them in step with carTypes.
        buttonLength = carTypes.Length;
        distance = new float[buttonLength];
        distReposition = new float[buttonLength];

        // Needs at least two labels. For example, labels at anchored y 0 and -189 give a spacing
        // of 189.
        typesDistance = (int)Mathf.Abs(carTypes[1].GetComponent<RectTransform>().anchoredPosition.y - carTypes[0].GetComponent<RectTransform>().anchoredPosition.y);

        // Restores the panel to a resting position chosen by the tier that CreateSpin saved on the
        // previous spin. Any other stored value leaves the panel where it is.
        if (PlayerPrefs.HasKey("Roulette Type"))
        {
            switch (PlayerPrefs.GetInt("Roulette Type"))
            {
                case 1:
                    panel.anchoredPosition = new Vector2(0, 378);
                    break;
                case 2:
                    panel.anchoredPosition = new Vector2(0, 189);
                    break;
                case 3:
                    panel.anchoredPosition = new Vector2(0, 567);
                    break;
            }
        }

        currentCenterVehicle = startButton;

        coins = PlayerPrefs.GetInt("Coins");
        coinText.text = coins.ToString();

        // One spin costs 100 coins, so the button starts disabled when the player cannot pay.
        if (coins < 100)
        {
            spinButton.interactable = false;
            spinButton.GetComponent<PressTween>().enabled = false;
        }

        // The lifetime roll counters persist in PlayerPrefs and start at zero when no key exists.
        if (PlayerPrefs.HasKey("RollCount"))
        {
            rollCount = PlayerPrefs.GetInt("RollCount");
        }
        else
            rollCount = 0;

        if (PlayerPrefs.HasKey("CommonCarRollCount"))
        {
            commonCarRollCount = PlayerPrefs.GetInt("CommonCarRollCount");
        }
        else
            commonCarRollCount = 0;

        if (PlayerPrefs.HasKey("RareCarRollCount"))
        {
            rareCarRollCount = PlayerPrefs.GetInt("RareCarRollCount");
        }
        else
            rareCarRollCount = 0;

        if (PlayerPrefs.HasKey("EpicCarRollCount"))
        {
            epicCarRollCount = PlayerPrefs.GetInt("EpicCarRollCount");
        }
        else
            epicCarRollCount = 0;

    }

    private void Start()
    {
        int commonPossibleCounter = 0;
        int rarePossibleCounter = 0;
        int epicPossibleCounter = 0;

        commonPossibleCount = new List<int>();
        rarePossibleCount = new List<int>();
        epicPossibleCount = new List<int>();

        // Index 0 is never a candidate because the loop starts at 1. Index ranges are common [1,
        // commonCount - ads0), rare [commonCount, rareCount - ads1) and epic [rareCount, epicCount
        // - ads2). For example, commonCount 10 with adsCarCount[0] 2 makes indices 1 to 7 common
        // and leaves 8 and 9 out.
        for (int i = 1; i < epicCount; i++)
        {
            // Early on, a car is a candidate only if its "Car Unlock" key is still 0, meaning
            // locked.
            if (rollCount <= repeatCarNumber)
            {
                if (PlayerPrefs.GetInt("Car Unlock" + carsSO[i].carName) == 0)
                {
                    if (i < commonCount - adsCarCount[0])
                    {
                        commonPossibleCount.Insert(commonPossibleCounter, i);
                        commonPossibleCounter++;
                    }
                    else if (i >= commonCount && i < rareCount - adsCarCount[1])
                    {
                        rarePossibleCount.Insert(rarePossibleCounter, i);
                        rarePossibleCounter++;
                    }
                    else if (i >= rareCount && i < epicCount - adsCarCount[2])
                    {
                        epicPossibleCount.Insert(epicPossibleCounter, i);
                        epicPossibleCounter++;
                    }
                }
            }
            else
            {
                if (i < commonCount - adsCarCount[0])
                {
                    commonPossibleCount.Insert(commonPossibleCounter, i);
                    commonPossibleCounter++;
                }
                else if (i >= commonCount && i < rareCount - adsCarCount[1])
                {
                    rarePossibleCount.Insert(rarePossibleCounter, i);
                    rarePossibleCounter++;
                }
                else if (i >= rareCount && i < epicCount - adsCarCount[2])
                {
                    epicPossibleCount.Insert(epicPossibleCounter, i);
                    epicPossibleCounter++;
                }
            }

        }

        // Compares the number of epic cars outside the candidate list with lockEpicCarnumber.
        if (epicCount - rareCount - epicPossibleCount.Count >= lockEpicCarnumber)
        {
            epicPossibleCount.Clear();
            rareNum = 100;
        }
        
        epicPossibleCount.Clear();
        // With rareNum at 100, every draw from Random.Range(0, 101), which yields 0 to 100, lands
        // in the common or rare branch of NonRepeatRoll and RepeatRoll.
        rareNum = 100;

        // When no car is left to win, the spin button is replaced by the all-unlocked message.
        if (commonPossibleCount.Count == 0 && rarePossibleCount.Count == 0 && epicPossibleCount.Count == 0)
        {
            spinButton.gameObject.SetActive(false);
            allUnlockedText.gameObject.SetActive(true);
        }

    }

    private void MakeInstance()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackToMenu();
        }

        // Compares each label's world y with the center marker. A label more than 4 units above
        // the center moves down, and one more than 6 units below moves up, each by buttonLength *
        // typesDistance, so the labels cycle endlessly as the panel scrolls.
        for (int i = 0; i < carTypes.Length; i++)
        {
            distReposition[i] = center.GetComponent<RectTransform>().position.y - carTypes[i].GetComponent<RectTransform>().position.y;
            distance[i] = Mathf.Abs(distReposition[i]);

            if (distReposition[i] < -4)
            {
                float positionX = carTypes[i].GetComponent<RectTransform>().anchoredPosition.x;
                float positionY = carTypes[i].GetComponent<RectTransform>().anchoredPosition.y;

                Vector2 newAnchoredPosition = new Vector2(positionX, positionY - buttonLength * typesDistance);
                carTypes[i].GetComponent<RectTransform>().anchoredPosition = newAnchoredPosition;
            }

            if (distReposition[i] > 6)
            {
                float positionX = carTypes[i].GetComponent<RectTransform>().anchoredPosition.x;
                float positionY = carTypes[i].GetComponent<RectTransform>().anchoredPosition.y;

                Vector2 newAnchoredPosition = new Vector2(positionX, positionY + buttonLength * typesDistance);
                carTypes[i].GetComponent<RectTransform>().anchoredPosition = newAnchoredPosition;
            }
        }


        // Picks the label closest to the center. On a tie the last matching index wins, because
        // the loop keeps overwriting minButtonNum.
        if (targetNearestButton)
        {
            minDistance = Mathf.Min(distance);

            for (int i = 0; i < carTypes.Length; i++)
            {
                if (minDistance == distance[i])
                {
                    minButtonNum = i;
                }

            }
        }

        // Lerp with Time.deltaTime as the factor covers a fraction of the remaining gap each
        // frame, about 1/60 at 60 fps, so the panel slows as it nears the target.
        if (isSpin)
        {
            if(panel.anchoredPosition.y - targetPanelPosition < 1000)
            {
                panel.anchoredPosition = Vector3.Lerp(panel.anchoredPosition, new Vector3(0, targetPanelPosition, 0), Time.deltaTime);
                // Once the panel is within 15 units of the target, the result scene loads. It
                // reads the "Roll Car", "Roulette Type" and "New" keys that CreateSpin saved.
                if (Mathf.Abs(panel.anchoredPosition.y - targetPanelPosition) < 15)
                {
                    Debug.Log(panel.anchoredPosition.y + " " + targetPanelPosition);
                    SceneManager.LoadScene(Menus.RouletteNewCar.ToString());
                }
            }
            else
                panel.anchoredPosition = Vector3.Lerp(panel.anchoredPosition, new Vector3(0, targetPanelPosition, 0), Time.deltaTime);
        }
    }

    /// <summary>
    /// Entry point for the spin button. It charges the coins, chooses a car, starts the panel
    /// moving through isSpin and saves the outcome for the result scene.
    /// </summary>
    public void CreateSpin()
    {
        SoundManager.instance.PlayButtonSound(startSpinSound);

        spinButton.interactable = false;
        coins = coins - 100;
        coinText.text = coins.ToString();
        PlayerPrefs.SetInt("Coins", coins);

        // Restores normal time so the Time.deltaTime-driven spin in Update can move.
        Time.timeScale = 1;
        panel.anchoredPosition = new Vector2(0, 189);

        rollCount++;

        // The first spin after the flag is set to 1 is a gift that always lands on the epic tier,
        // and the flag is cleared so it happens only once.
        if (PlayerPrefs.GetInt("GameStartedFirstTime") == 1)
        {
            targetPanelPosition = 15308;
            carType = 3;

            // Tries up to one random draw per epic car to find a locked one. If every draw hits an
            // unlocked car, an unrestricted epic draw is used instead.
            for (int i = 0; i < epicCount - rareCount; i++)
            {
                rollCarNum = Random.Range(rareCount, epicCount);
                if (PlayerPrefs.GetInt("Car Unlock" + carsSO[rollCarNum].carName) == 0)
                {
                    correctCar = true;
                    break;
                }
            }
            if (!correctCar)
            {
                rollCarNum = Random.Range(rareCount, epicCount);
            }
                

            Debug.Log("Gift Spin");
            PlayerPrefs.SetInt("GameStartedFirstTime", 0);

            Analytics.CustomEvent("Gift Spin");
        }
        else if (commonPossibleCount.Count > 0 || rarePossibleCount.Count > 0)
        {
            NonRepeatRoll();
        }
        else
        {
            RepeatRoll();
        }

        // From here on, Update moves the panel toward targetPanelPosition.
        isSpin = true;


        // carType also decides the panel's starting position in Awake on the next visit.
        PlayerPrefs.SetInt("Roulette Type", carType);
        PlayerPrefs.SetInt("Roll Car", rollCarNum);
        
        // Unlocks the car and sets "New" to 1 only if the car was still locked, so winning an
        // owned car gives "New" 0.
        if (PlayerPrefs.GetInt("Car Unlock" + carsSO[rollCarNum].carName) == 0)
        {
            PlayerPrefs.SetInt("Car Unlock" + carsSO[rollCarNum].carName, 1);
            PlayerPrefs.SetInt("New", 1);
        }
        else
            PlayerPrefs.SetInt("New", 0);

        PlayerPrefs.SetInt("RollCount", rollCount);

        // The press tween is switched off two seconds later, once the spin is already under way.
        StartCoroutine(DisableButton());
    }

    /// <summary>
    /// Waits scaled seconds. CreateSpin has already set Time.timeScale to 1.
    /// </summary>
    private IEnumerator DisableButton()
    {
        yield return new WaitForSeconds(2f);

        spinButton.GetComponent<PressTween>().enabled = false;
    }

    /// <summary>
    /// Chooses a tier by weighted draw and, if that tier's list is empty, falls back in the order
    /// shown, so a non-empty tier is preferred. CreateSpin calls it only when the common or rare
    /// list has entries.
    /// </summary>
    private void NonRepeatRoll()
    {
        // The int overload excludes its upper bound, so the draw runs from 0 to 100 inclusive.
        int randomNumber = Random.Range(0, 101);


        if (randomNumber <= commonNum)
        {
            if(commonPossibleCount.Count != 0)
            {
                RollCommonCar();
            }
            else if(rarePossibleCount.Count != 0)
            {
                RollRareCar();
            }
            else
            {
                RollEpicCar();
            }
                
        }   
        else if (randomNumber <= rareNum)
        {
            if(rarePossibleCount.Count != 0)
            {
                RollRareCar();
            }
            else if (commonPossibleCount.Count != 0)
            {
                RollCommonCar();
            }
            else
            {
                RollEpicCar();
            }
        }
        else
        {
            if (epicPossibleCount.Count != 0)
            {
                RollEpicCar();
            }
            else if (rarePossibleCount.Count != 0)
            {
                RollRareCar();
            }
            else
            {
                RollCommonCar();
            }
        }

        Debug.Log(randomNumber + " " + targetPanelPosition + " " + rollCarNum);
    }

    /// <summary>
    /// Unlike NonRepeatRoll, this has no fallback, so the chosen tier's list is used even if it is
    /// empty.
    /// </summary>
    private void RepeatRoll()
    {
        int randomNumber = Random.Range(0, 101);


        if (randomNumber <= commonNum)
        {
            RollCommonCar();
        }
        else if (randomNumber <= rareNum)
        {
            RollRareCar();
        }
        else
        {
            RollEpicCar();
        }
    }

    /// <summary>
    /// Sets the common tier's target height and tier number, draws a random candidate and records
    /// the count in PlayerPrefs and in an analytics event. The rare and epic versions follow the
    /// same steps with their own values.
    /// </summary>
    private void RollCommonCar()
    {
        targetPanelPosition = 15119;
        carType = 1;
        int rnd = Random.Range(0, commonPossibleCount.Count);
        rollCarNum = commonPossibleCount[rnd];

        commonCarRollCount++;
        PlayerPrefs.SetInt("CommonCarRollCount", commonCarRollCount);

        string eventName = "Roulette Spin";
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Roll Count", rollCount);
        eventParams.Add("Common Car Roll Count", commonCarRollCount);

        Analytics.CustomEvent(eventName, eventParams);
    }

    private void RollRareCar()
    {
        targetPanelPosition = 15497;
        carType = 2;
        int rnd = Random.Range(0, rarePossibleCount.Count);
        rollCarNum = rarePossibleCount[rnd];

        rareCarRollCount++;
        PlayerPrefs.SetInt("RareCarRollCount", rareCarRollCount);

        string eventName = "Roulette Spin";
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Roll Count", rollCount);
        eventParams.Add("Rare Car Roll Count", rareCarRollCount);

        Analytics.CustomEvent(eventName, eventParams);
    }

    private void RollEpicCar()
    {
        targetPanelPosition = 15308;
        carType = 3;
        int rnd = Random.Range(0, epicPossibleCount.Count);
        rollCarNum = epicPossibleCount[rnd];

        epicCarRollCount++;
        PlayerPrefs.SetInt("EpicCarRollCount", epicCarRollCount);

        string eventName = "Roulette Spin";
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("Roll Count", rollCount);
        eventParams.Add("Epic Car Roll Count", epicCarRollCount);

        Analytics.CustomEvent(eventName, eventParams);
    }

    /// <summary>
    /// Eases the panel's x toward position at lerpSpeed per second, snapping once within 3 units.
    /// It raises messageSend when the panel's |x| is within 1 of |position|, and StartDrag clears
    /// it again.
    /// </summary>
    private void LerpToButton(float position)
    {
        float newX = Mathf.Lerp(panel.anchoredPosition.x, position, Time.deltaTime * lerpSpeed);

        if (Mathf.Abs(position - newX) < 3)
        {
            newX = position;
        }

        if (Mathf.Abs(newX) >= Mathf.Abs(position) - 1 && Mathf.Abs(newX) <= Mathf.Abs(position) + 1 && !messageSend)
        {
            messageSend = true;
        }

        Vector2 newAnchoredPosition = new Vector2(newX, panel.anchoredPosition.y);
        panel.anchoredPosition = newAnchoredPosition;
    }

    public void StartDrag()
    {
        messageSend = false;
        lerpSpeed = 5;
        isDragging = true;
        targetNearestButton = true;
    }

    public void EndDrag()
    {
        isDragging = false;
    }

    /// <summary>
    /// Button indices arrive 1-based and are stored 0-based. Turning off targetNearestButton keeps
    /// Update from replacing the choice with the nearest label.
    /// </summary>
    public void GoToButton(int buttonIndex)
    {
        targetNearestButton = false;
        minButtonNum = buttonIndex - 1;
    }

    /// <summary>
    /// Stops the level car sound if it is playing, plays the back sound, starts the main menu
    /// loading in the background and shows the loading panel meanwhile.
    /// </summary>
    public void BackToMenu()
    {
        if (SoundManager.instance.IsLevelSound())
        {
            SoundManager.instance.StopCarSound();
        }
        SoundManager.instance.PlayButtonSound(backSound);
        AsyncOperation progress = SceneManager.LoadSceneAsync(Menus.MainMenu.ToString());
        loadingPanel.SetActive(true);
    }
}
