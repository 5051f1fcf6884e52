/*
 * Builds and recycles the endless track for one run from the selected car's LevelSettings:
 * thirteen road segments, an obstacle pool, two pillars, a 360 marker, nine coins, power-ups and a
 * secret car obstacle, all parented under roadPos. Start creates these objects. After that, Update
 * mostly moves and toggles them as roadPos z passes two moving marks: begin for roads, which steps
 * by 230, and beginObstacle for obstacles, which steps by obstacleDistance. Obstacle recycles
 * raise counters that gate pillar, 360 and coin spawns, and those spawns are placed from
 * beginObstacle so they appear past the obstacle window. Wall-tap road tags and the is360 and
 * isPillar modes decide where recycled obstacles may go, and GameManager.instance supplies game
 * state, wall tap state and the hide and power-up events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//Initaliz/Deinstaliz for almost all obstacles
public class SpawnManagerPort : MonoBehaviour
{
    //bound within which obstacles can spawn
    private const float commonObstaclesBound = 11.5f;

    #region Roads Variables
    private GameObject[] roadPrefabs;
    /// <summary>
    /// Thirteen pooled road segments built by InitRoads. Indexes 3 and 8 are tagged as left
    /// wall-tap roads, 4 and 9 as right ones, and the other nine are ordinary.
    /// </summary>
    private Roads[] roads;
    /// <summary>
    /// Candidate positions for the next road pick. RespawnRoads removes the road that has just
    /// become current, draws from this list, then adds that road back. Outside that step the list
    /// holds all 13 indexes in varying order, and the current road can never be drawn as its own
    /// successor.
    /// </summary>
    private List<int> roadIndexes;
    #endregion Roads Variables

    #region Obstacles Variables
    private GameObject[] obstaclePrefabs;
    /// <summary>
    /// The obstacle recycling order. currentObstacle walks through it, and each step moves one
    /// object a full pool length ahead, so the size (8 on avoidance levels, 10 otherwise) times
    /// obstacleDistance sets that jump.
    /// </summary>
    private GameObject[] obstacles;
    /// <summary>
    /// Every obstacle instance in creation order, grouped by prefab; obstacles, obstaclesCollect
    /// and obstaclesAvoid are all filled from it.
    /// </summary>
    private List<GameObject> levelObstacles;
    #endregion Obstacles Variables

    #region AvoidanceLevelVariables
    /// <summary>
    /// Used on non-avoidance levels only: the first six instances of levelObstacles (two each of
    /// prefabs 0 to 2) and the last four (one each of prefabs 3 to 6).
    /// </summary>
    private GameObject[] obstaclesCollect;
    private GameObject[] obstaclesAvoid;
    #endregion

    #region Pillar Variables
    private GameObject pillarLeftPrefab;
    private GameObject pillarRightPrefab;
    /// <summary>
    /// Two pillar slots: index 0 is created from pillarRightPrefab and index 1 from
    /// pillarLeftPrefab. RespawnPillar shows one and hides the other.
    /// </summary>
    private GameObject[] pillars;
    #endregion Pillar Variables

    #region Turn360 Variables
    private GameObject turn360Prefab;
    private GameObject turn360;
    #endregion Turn360 Variables

    #region Coins Variables
    [SerializeField]
    private GameObject coinPrefab;
    /// <summary>
    /// Nine pooled coins with fixed roles by index: 0 and 1 beside wall-tap roads, 2 after a 360
    /// marker, 3 beside a pillar, 4 for the periodic coin from Update, and 5 to 8 for the row
    /// placed by RespawnCoinsHiding.
    /// </summary>
    private GameObject[] coins;
    #endregion Coins Variables

    #region Secret Variables
    [SerializeField]
    private GameObject secretCarObstaclePrefab;
    private GameObject secretCarObstacle;
    private bool setSectetCarObstacle = false;
    #endregion Secret Variables

    #region PowerUps Variables
    private GameObject shieldPrefab;
    private GameObject hidingPrefab;
    private GameObject[] powerUps;
    /// <summary>
    /// Which powerUps slot fires first and which second, and their trigger distances past
    /// GameManager's start road position. InstantiatePowerUps fills these, and Update fires each
    /// one once.
    /// </summary>
    private int firstPowerUp;
    private int secondPowerUp;
    private int firstPowerUpPosition;
    private int secondPowerUpPosition;
    /// <summary>
    /// Once-only guards for the two power-up triggers. setSecondPowerUp is preset to true on
    /// single-power-up levels so the second trigger never fires.
    /// </summary>
    private bool setFirstPowerUp = false;
    private bool setSecondPowerUp = false;
    private bool hasMagnet = false;
    /// <summary>
    /// Lerp factor for Magnet. It only grows, by Time.deltaTime / 150 per frame, so it reaches 1
    /// after 150 seconds of play.
    /// </summary>
    private float ratio = 0;
    #endregion PowerUps Variables

    #region GeneralVariables

    public Transform roadPos;
    /// <summary>
    /// World spawn point of the car instance; the car is not parented to roadPos.
    /// </summary>
    private Vector3 carSpawnPosition = new Vector3(0f, 0.53f, 0f);

    [SerializeField]
    private LevelSettings[] soLevelSettings;
    /// <summary>
    /// Entry chosen by the PlayerPrefs car index, once in Awake and again in Start; it supplies
    /// every prefab and feature flag used here.
    /// </summary>
    private LevelSettings levelSettings;

    /// <summary>
    /// Indexes into roads for the segment in use and the one placed ahead of it. begin is the
    /// current segment's local y, and RespawnRoads adds 230 to it on each recycle.
    /// </summary>
    private int currentRoad;
    private int nextRoad;
    private float begin;

    /// <summary>
    /// currentObstacle is the next slot in obstacles to recycle, and beginObstacle is the roadPos z
    /// that triggers that recycle; each recycle moves the trigger on by obstacleDistance.
    /// </summary>
    private int currentObstacle;
    private float beginObstacle;
    private int obstacleDistance;
    /// <summary>
    /// Wall-tap zone limits against roadPos z, recomputed from begin every frame. Obstacles are
    /// squeezed to one side once z passes the start while the next road is a wall tap, and until z
    /// passes the finish while the current road is one.
    /// </summary>
    private float startWallTapObstaclesOffset;
    private float finishWallTapObstacleOffset;
    /// <summary>
    /// Counts of active obstacles recycled since the last pillar, 360 marker and periodic coin.
    /// Update compares them with limitPillarCount, 15 and 20.
    /// </summary>
    private float beginPillar;
    private float beginTurn360;
    private float beginCoin;
    private GameObject currentCar;
    /// <summary>
    /// isWallTapWin marks a won wall tap on the current road. is360 and isPillar each switch
    /// obstacle placement into a special mode for the next few recycles, and their spawn conditions
    /// keep them from overlapping.
    /// </summary>
    private bool isWallTapWin = false;
    private bool is360 = false;
    private bool isPillar = false;
    /// <summary>
    /// Number of recycles done in the current 360 or pillar mode. Both modes share it; 360 mode
    /// ends after 5 recycles and pillar mode after 4.
    /// </summary>
    private int limitObstaclesCount;
    private int limitPillarCount;
    /// <summary>
    /// Side picked by the last RespawnPillar: 0 puts the pillar at x -20.2 and obstacles on the
    /// right half, and 1 puts it at x 8.7 and obstacles on the left half.
    /// </summary>
    private int random;
    /// <summary>
    /// True when the first obstacle prefab is tagged neither Zombie nor Snowman. It selects the
    /// 8-obstacle pool, RespawnObstacles, score increases and the two-power-up setup.
    /// </summary>
    private bool isAvoidanceLevel;

    /// <summary>
    /// Threshold tested against Random.Range(0, 101), whose results run from 0 to 100; a value of
    /// 30 gives a coin in 30 of 101 draws.
    /// </summary>
    [SerializeField]
    private int coinChance;

    /// <summary>
    /// wallTapRandomDelay is how many wall-tap draws RandomizeRoads turns down before accepting
    /// one. currentWallTapRandomDelay counts them, and it must reach exactly that value.
    /// </summary>
    [Header("Elements Spawn Settings")]
    [Header("Wall Tap")]
    [SerializeField]
    private int wallTapRandomDelay;
    [SerializeField]
    private int currentWallTapRandomDelay;
    /// <summary>
    /// Number of qualifying checks Update skips before it places a 360 marker. currentTurn360Delay
    /// counts up to it and resets to 0 on each placement.
    /// </summary>
    [Header("360")]
    [SerializeField]
    private int turn360Delay;
    [SerializeField]
    private int currentTurn360Delay;
    /// <summary>
    /// Same skip-and-count scheme as the 360 delay, applied to pillar placement.
    /// </summary>
    [Header("Ball")]
    [SerializeField]
    private int ballDelay;
    [SerializeField]
    private int currentBallDelay;

    /// <summary>
    /// Tutorial flags read from PlayerPrefs. On a first game, the first road picked after the start
    /// is forced to be a wall tap, and a 360 marker is shown once to trigger the second tutorial.
    /// </summary>
    private bool isGameStartedFirstTime;
    private bool isTutorial360;
    private bool isShowntutorial360;
    private bool isFirstWallTap;

    #endregion GeneralVariables

    /// <summary>
    /// Resolves levelSettings here because Unity runs OnEnable, which reads it, before Start. A
    /// TemporaryGift value of 1 selects the TempCar index and anything else selects Current Car. A
    /// missing key reads as 0, so element 0 is used, and an index outside soLevelSettings throws.
    /// </summary>
    private void Awake()
    {
        if (PlayerPrefs.GetInt("TemporaryGift") == 1)
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("TempCar")];
        else
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("Current Car")];
    }

    /// <summary>
    /// Repeats the car lookup from Awake, then creates the car and the pools. InitObstacles must
    /// run before InstantiatePowerUps, which reads isAvoidanceLevel, and the coins array must exist
    /// before InstantiateCoin fills it.
    /// </summary>
    private void Start()
    {

        begin = 0;

        CheckMagnet();

        isGameStartedFirstTime = PlayerPrefs.GetInt("GameStartedFirstTime") == 1 ? true : false;
        isShowntutorial360 = PlayerPrefs.GetInt("Shown360Tutorial") == 1 ? true : false;
        isFirstWallTap = PlayerPrefs.GetInt("ShownWallTapTutorial") == 1 ? true : false;

        limitObstaclesCount = 0;

        if (PlayerPrefs.GetInt("TemporaryGift") == 1)
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("TempCar")];
        else
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("Current Car")];

        currentCar = Instantiate(levelSettings.carPrefab, carSpawnPosition, Quaternion.identity);
        currentCar.transform.localScale = new Vector3(1, 1, 1);

        InitRoads();
        InitObstacles();

        // Pillars exist only on levels with hasJymkhana; Update checks the same flag before
        // respawning them. Both start at local (6, 0, 100) under roadPos.
        if (levelSettings.hasJymkhana)
        {
            pillarLeftPrefab = levelSettings.pillarLeft;
            pillarRightPrefab = levelSettings.pillarRight;

            pillars = new GameObject[2];
            InstantiatePillar(new Vector3(6f, 0, 100), roadPos.transform);
        }

        InstantiateTurn360();
        InstatiateSecretCarObstacle();

        coins = new GameObject[9];
        InstantiateCoin();

        // Power-ups and the event subscriptions in OnEnable need both flags; otherwise powerUps
        // stays null.
        if (levelSettings.hasShield && levelSettings.hasHiding)
        {
            InstantiatePowerUps();
        }
    }

    /// <summary>
    /// A value of 1 in either the permanent or the temporary magnet key turns on the per-frame
    /// Magnet pull in Update.
    /// </summary>
    private void CheckMagnet()
    {
        if (PlayerPrefs.GetInt("Has Magnet") == 1 || PlayerPrefs.GetInt("Temp Magnet") == 1)
        {
            hasMagnet = true;
        }
        else
        {
            hasMagnet = false;
        }
    }

    /// <summary>
    /// Uses the same condition as OnDisable, so every handler added here is removed again on
    /// disable.
    /// </summary>
    private void OnEnable()
    {
        if (levelSettings.hasShield && levelSettings.hasHiding)
        {
            GameManager.instance.OnHide += DisappearingObstacles;
            GameManager.instance.OnHide += RespawnCoinsHiding;
            GameManager.instance.OnRespawnPowerUps += RespawnPowerUp;
        }
    }

    private void OnDisable()
    {
        if (levelSettings.hasShield && levelSettings.hasHiding)
        {
            GameManager.instance.OnHide -= DisappearingObstacles;
            GameManager.instance.OnHide -= RespawnCoinsHiding;
            GameManager.instance.OnRespawnPowerUps -= RespawnPowerUp;
        }
    }

    /// <summary>
    /// Cycles through roadPrefabs with j, so with four prefabs, roads 0 to 12 use prefabs
    /// 0,1,2,3,0,1 and so on. All 13 start hidden with their arrows off. Only roads 0 and 1 are
    /// then shown, at local y begin and begin + 230.
    /// </summary>
    private void InitRoads()
    {
        roadPrefabs = levelSettings.roads;

        int road = 0;
        roads = new Roads[13];

        roadIndexes = new List<int>();

        int j = 0;

        for (int i = 0; i < roads.Length; i++)
        {
            if (j > roadPrefabs.Length - 1)
                j = 0;

            GameObject tempRoad = Instantiate(roadPrefabs[j], new Vector3(0, begin + i * 230, 0), Quaternion.identity);
            roads[i] = new Roads(tempRoad);
            roads[i].road.transform.SetParent(roadPos);
            roads[i].road.SetActive(false);
            roads[i].leftArrow.SetActive(false);
            roads[i].rightArrow.SetActive(false);

            roadIndexes.Insert(i, i);

            ++road;
            ++j;
        }

        roads[0].road.transform.localPosition = new Vector3(0, begin, 0);
        roads[0].road.SetActive(true);
        roads[1].road.transform.localPosition = new Vector3(0, begin + 230, 0);
        roads[1].road.SetActive(true);
        currentRoad = 0;
        nextRoad = 1;

        //Wall Tap, Left = 3; Right = 4
        roads[3].road.tag = "Wall Tap Left";
        // Each wall-tap road shows the arrow on its side and retags that side's border as Wall
        // Tap.
        roads[3].leftArrow.SetActive(true);
        roads[3].leftBorder.tag = "Wall Tap";

        roads[4].road.tag = "Wall Tap Right";
        roads[4].rightArrow.SetActive(true);
        roads[4].rightBorder.tag = "Wall Tap";

        //Wall Tap, Left = 8; Right = 9
        roads[8].road.tag = "Wall Tap Left";
        roads[8].leftArrow.SetActive(true);
        roads[8].leftBorder.tag = "Wall Tap";

        roads[9].road.tag = "Wall Tap Right";
        roads[9].rightArrow.SetActive(true);
        roads[9].rightBorder.tag = "Wall Tap";
    }

    /// <summary>
    /// Builds the obstacle pool from levelSettings.obstacles. Avoidance levels take two instances
    /// each of prefabs 0 to 3, so they need at least four prefabs, spaced 25 apart. Other levels
    /// take two each of prefabs 0 to 2 and one each of 3 to 6, so they need seven, spaced 20 apart.
    /// The first slot sits at local y 20.
    /// </summary>
    private void InitObstacles()
    {
        obstaclePrefabs = levelSettings.obstacles;

        if (!obstaclePrefabs[0].CompareTag("Zombie") && !obstaclePrefabs[0].CompareTag("Snowman"))
            isAvoidanceLevel = true;

        beginObstacle = 20;

        if (isAvoidanceLevel)
        {
            // Both branches give an avoidance pool of eight obstacles spaced 25 units apart.
            if (GameManager.instance.GetRaceCount() <= 5)
            {
                obstacleDistance = 25;
                obstacles = new GameObject[8];
            }
            else
            {
                obstacleDistance = 25;
                obstacles = new GameObject[8];
            }

            levelObstacles = new List<GameObject>();

            int i = 0;
            int j = 0;

            for (int k = 0; k < obstacles.Length; k++)
            {
                levelObstacles.Insert(k, Instantiate(obstaclePrefabs[i], new Vector3(0, beginObstacle, 0), Quaternion.identity));
                levelObstacles[k].transform.SetParent(roadPos);
                levelObstacles[k].SetActive(false);

                ++j;
                if (j >= 2) //2 obstacle for 1 type
                {
                    ++i;
                    j = 0;
                }

                // Avoidance obstacles all get the same (0, 90, 90) local rotation. The other
                // pool's avoid group gets a random x angle in SettingObstaclePosition instead.
                levelObstacles[k].transform.localEulerAngles = new Vector3(0, 90, 90);
            }

            SettingObstacles(0);

            // A pillar becomes eligible after 16 active recycles on this pool and after 15 on the
            // other.
            limitPillarCount = 2 * obstacles.Length;
            currentObstacle = 0;
        }
        else
        {
            obstacleDistance = 20;
            obstaclesCollect = new GameObject[6];
            obstaclesAvoid = new GameObject[4];
            obstacles = new GameObject[10];

            int i = 0;
            int j = 0;

            levelObstacles = new List<GameObject>();

            for (int k = 0; k < obstaclesCollect.Length + obstaclesAvoid.Length; k++)
            {
                levelObstacles.Insert(k, Instantiate(obstaclePrefabs[i], new Vector3(0, beginObstacle, 0), Quaternion.identity));
                levelObstacles[k].transform.SetParent(roadPos);
                levelObstacles[k].SetActive(false);
                ++j;
                // The first three prefabs get two instances each and later prefabs one: k 0 to 5
                // use prefabs 0,0,1,1,2,2, and k 6 to 9 use prefabs 3,4,5,6.
                if (i < 3)
                {
                    if (j == 2)
                    {
                        ++i;
                        j = 0;
                    }
                }
                else
                {
                    if (j == 1)
                    {
                        ++i;
                        j = 0;
                    }
                }
            }

            limitPillarCount = 5 + obstaclesCollect.Length + obstaclesAvoid.Length;
            SettingObstaclePosition();

        }

        currentObstacle = 0;
    }

    /// <summary>
    /// Lays out the avoidance pool at x in [-9, 9] and y = i * 25 + 20 (20, 45 and so on up to
    /// 195), then shuffles the array. Positions stay on the objects, so the shuffle only changes
    /// the order in which currentObstacle recycles them. The offset must keep i +
    /// obstaclePrefabIndex inside levelObstacles; it is called with 0.
    /// </summary>
    private void SettingObstacles(int obstaclePrefabIndex)
    {
        for (int i = 0; i < obstacles.Length; i++)
        {
            obstacles[i] = levelObstacles[i + obstaclePrefabIndex];
            obstacles[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0);
        }

        Shuffle(obstacles);
    }

    /// <summary>
    /// Interleaves the two groups into ten slots. Each slot takes a collect object with chance 50
    /// of 101, otherwise an avoid object, and falls back to the other group when one runs out.
    /// There are exactly 6 + 4 slots, so neither index overruns. Collect objects get x in [-9, 9],
    /// avoid objects get x in [-11.3, 11.3] plus a random angle about x, and slot i sits at y = i *
    /// 20 + 20.
    /// </summary>
    private void SettingObstaclePosition()
    {
        SettingObstaclesAvoidence();
        SettingObstaclesCollect();

        int avoidIndex = 0;
        int collectIndex = 0;

        for (int i = 0; i < obstaclesAvoid.Length + obstaclesCollect.Length; i++)
        {
            if (Random.Range(0, 101) < 50)
            {
                if (collectIndex < obstaclesCollect.Length)
                {
                    Debug.Log(11);
                    obstaclesCollect[collectIndex].transform.localPosition = new Vector3(Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesCollect[collectIndex];
                    collectIndex++;
                }
                else
                {
                    Debug.Log(12);
                    obstaclesAvoid[avoidIndex].transform.localPosition = new Vector3(Random.Range(-11.3f, 11.3f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesAvoid[avoidIndex];
                    var randomAngle = Random.Range(0f, 360f);
                    obstaclesAvoid[avoidIndex].transform.localEulerAngles = new Vector3(randomAngle, 90, 90);
                    avoidIndex++;
                }
            }
            else
            {
                if (avoidIndex < obstaclesAvoid.Length)
                {
                    Debug.Log(21);
                    obstaclesAvoid[avoidIndex].transform.localPosition = new Vector3(Random.Range(-11.3f, 11.3f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesAvoid[avoidIndex];
                    var randomAngle = Random.Range(0f, 360f);
                    obstaclesAvoid[avoidIndex].transform.localEulerAngles = new Vector3(randomAngle, 90, 90);
                    avoidIndex++;
                }
                else
                {
                    Debug.Log(22);
                    obstaclesCollect[collectIndex].transform.localPosition = new Vector3(Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesCollect[collectIndex];
                    collectIndex++;
                }
            }
        }
    }

    /// <summary>
    /// Copies the first six instances and shuffles them, so which collect instance lands in which
    /// slot is random.
    /// </summary>
    private void SettingObstaclesCollect()
    {
        for (int i = 0; i < obstaclesCollect.Length; i++)
        {
            obstaclesCollect[i] = levelObstacles[i];
        }

        Shuffle(obstaclesCollect);
    }

    /// <summary>
    /// Takes the four instances that follow the collect group and shuffles them.
    /// </summary>
    private void SettingObstaclesAvoidence()
    {
        for (int i = 0; i < obstaclesAvoid.Length; i++)
        {
            obstaclesAvoid[i] = levelObstacles[i + obstaclesCollect.Length];
        }

        Shuffle(obstaclesAvoid);
    }

    /// <summary>
    /// Fisher-Yates shuffle. Random.Range(int, int) excludes the maximum, so slot i swaps with a
    /// random slot from i to the end, and every order has equal chance. An empty array is left
    /// unchanged.
    /// </summary>
    private void Shuffle(GameObject[] array)
    {
        for (int i = 0; i < array.Length; i++)
        {
            GameObject temp = array[i];
            int randomIndex = Random.Range(i, array.Length);
            array[i] = array[randomIndex];
            array[randomIndex] = temp;
        }
    }

    /// <summary>
    /// Creates whichever pillar slots are empty, then parents both pillars to road at the same
    /// local position and resets beginPillar. Unity's null check on UnityEngine.Object treats
    /// destroyed pillars as missing, so those are created again.
    /// </summary>
    public void InstantiatePillar(Vector3 position, Transform road)
    {
        for (int i = 0; i < pillars.Length; i++)
        {
            if (!pillars[0])
                pillars[0] = Instantiate(pillarRightPrefab, position, Quaternion.Euler(0, 90f, 0));

            if (!pillars[1])
                pillars[1] = Instantiate(pillarLeftPrefab, position, Quaternion.Euler(0, 90f, 0));

            pillars[i].transform.SetParent(road);
            pillars[i].transform.localPosition = position;
        }

        beginPillar = 0;
    }

    /// <summary>
    /// Creates the single 360 marker, parked at local (0, -100, 1.25) and left active until
    /// RespawnTurn360 moves it ahead.
    /// </summary>
    private void InstantiateTurn360()
    {
        turn360Prefab = levelSettings.turn360;
        turn360 = Instantiate(turn360Prefab, new Vector3(0, -100, 1.25f), turn360Prefab.transform.rotation);
        turn360.transform.SetParent(roadPos);
        turn360.transform.localRotation = turn360Prefab.transform.rotation;
        turn360.transform.localPosition = new Vector3(0, -100, 1.25f);
        beginTurn360 = 0;
        // Makes the marker's z swing between 1.25 and 2.
        StartCoroutine(Shaking(turn360.transform, turn360.transform.localPosition.z, 2));
    }

    /// <summary>
    /// Coins start inactive, tilted 70 degrees about x, and parked at local y -100 under roadPos.
    /// </summary>
    private void InstantiateCoin()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            coins[i] = Instantiate(coinPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            coins[i].transform.SetParent(roadPos);
            coins[i].transform.localPosition = new Vector3(0, -100, 0);
            coins[i].transform.localEulerAngles = new Vector3(70, 0, 0);
            coins[i].SetActive(false);
        }
    }

    /// <summary>
    /// Uses the prefab's rotation and world position as the local transform, and stays inactive
    /// until Update calls RespawnSecretCarObstacle.
    /// </summary>
    private void InstatiateSecretCarObstacle()
    {
        secretCarObstacle = Instantiate(secretCarObstaclePrefab, new Vector3(0, 0, 0), Quaternion.identity);
        secretCarObstacle.transform.SetParent(roadPos);
        secretCarObstacle.transform.localRotation = secretCarObstaclePrefab.transform.rotation;
        secretCarObstacle.transform.localPosition = secretCarObstaclePrefab.transform.position;
        secretCarObstacle.SetActive(false);
    }

    /// <summary>
    /// Avoidance levels get a shield in slot 0 and a hiding power-up in slot 1, fired in random
    /// order. The first fires 1700 to 3199 units past the start road position and the second 5000
    /// to 6499 units past it, since integer Random.Range excludes the maximum. Other levels get
    /// only the shield, fired 1700 to 3199 units in.
    /// </summary>
    private void InstantiatePowerUps()
    {
        if (isAvoidanceLevel)
        {
            powerUps = new GameObject[2];

            if (levelSettings.hasShield)
            {
                shieldPrefab = levelSettings.shield;
                powerUps[0] = Instantiate(shieldPrefab, new Vector3(0, -100, 1.25f), shieldPrefab.transform.rotation);
                powerUps[0].transform.SetParent(roadPos);
                powerUps[0].transform.localRotation = shieldPrefab.transform.rotation;
            }

            if (levelSettings.hasHiding)
            {
                hidingPrefab = levelSettings.hideObstaclesPowerUp;
                powerUps[1] = Instantiate(hidingPrefab, new Vector3(0, -100, 1.25f), hidingPrefab.transform.rotation);
                powerUps[1].transform.SetParent(roadPos);
                powerUps[1].transform.localRotation = hidingPrefab.transform.rotation;
            }

            if (Random.value <= 0.5f)
            {
                firstPowerUp = 0;
                secondPowerUp = 1;
            }
            else
            {
                firstPowerUp = 1;
                secondPowerUp = 0;
            }

            firstPowerUpPosition = Random.Range(1700, 3200);
            secondPowerUpPosition = Random.Range(5000, 6500);
        }
        else
        {
            powerUps = new GameObject[1];

            if (levelSettings.hasShield)
            {
                shieldPrefab = levelSettings.shield;
                powerUps[0] = Instantiate(shieldPrefab, new Vector3(0, -100, 1.25f), shieldPrefab.transform.rotation);
                powerUps[0].transform.SetParent(roadPos);
                powerUps[0].transform.localRotation = shieldPrefab.transform.rotation;
            }

            setSecondPowerUp = true;
            firstPowerUp = 0;
            firstPowerUpPosition = Random.Range(1700, 3200);
        }

        Debug.Log(firstPowerUp + " " + firstPowerUpPosition + " " + secondPowerUpPosition);
    }

    /// <summary>
    /// Sets local z to minPosition + PingPong(3 * Time.time, maxPosition - minPosition). For min
    /// 1.25 and max 2 the span is 0.75, so z runs from 1.25 to 2 and back every 0.5 seconds. Local
    /// x and y are read each frame, so other code can still move the object, and the loop never
    /// ends on its own.
    /// </summary>
    IEnumerator Shaking(Transform go, float minPosition, float maxPosition)
    {
        while (true)
        {
            go.localPosition = new Vector3(go.localPosition.x, go.localPosition.y, minPosition + Mathf.PingPong(3 * Time.time, maxPosition - minPosition));
            yield return null;
        }
    }

    /// <summary>
    /// Each frame runs, in order: coin spin, road recycling, at most one obstacle recycle, the
    /// spawns gated by the counters those recycles raise, the tutorial steps, the
    /// distance-triggered power-ups and secret obstacle, and the magnet pull.
    /// </summary>
    private void Update()
    {
        RotateCoin();
        RespawnRoads();

        if (isAvoidanceLevel)
        {
            RespawnObstacles();
        }
        else
        {
            RespawnObstaclesCollect();
        }

        // Places the periodic coin in slot 4, roughly mid-window ahead. With integer division,
        // avoidance levels give beginObstacle + 4 * 25 + 12 = beginObstacle + 112, and the other
        // pool gives beginObstacle + 5 * 20 + 10 = beginObstacle + 110.
        if (beginCoin >= 20)
        {
            Vector3 coinPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length / 2 * obstacleDistance + obstacleDistance / 2, 0);
            RespawnCoin(coinPosition, false, 4);
            beginCoin = 0;
        }

        if (levelSettings.hasJymkhana)
        {
            // Pillars stay off wall-tap roads and out of 360 mode. The count resets whenever it
            // reaches limitPillarCount, and a pillar appears only when currentBallDelay equals
            // ballDelay. With ballDelay 2 and the counter at 0, the third such check spawns one.
            if (beginPillar >= limitPillarCount && !roads[currentRoad].road.CompareTag("Wall Tap Left") && !roads[currentRoad].road.CompareTag("Wall Tap Right") &&
                !roads[nextRoad].road.CompareTag("Wall Tap Left") && !roads[nextRoad].road.CompareTag("Wall Tap Right") && !is360)
            {
                if (currentBallDelay == ballDelay)
                {
                    RespawnPillar();
                    beginPillar = 0;
                    isPillar = true;
                    currentBallDelay = 0;
                }
                else
                {
                    ++currentBallDelay;
                    beginPillar = 0;
                }
            }
        }


        // The 360 marker follows the same scheme after 15 active recycles, kept off wall-tap roads
        // and out of pillar mode. Setting is360 makes the next 5 recycles use edge placement, and
        // the marker may bring coin slot 2 with it.
        if (beginTurn360 >= 15 && !roads[currentRoad].road.CompareTag("Wall Tap Left") && !roads[currentRoad].road.CompareTag("Wall Tap Right") &&
            !roads[nextRoad].road.CompareTag("Wall Tap Left") && !roads[nextRoad].road.CompareTag("Wall Tap Right") && !isPillar)
        {
            if (currentTurn360Delay == turn360Delay)
            {
                RespawnTurn360();
                int random360 = Random.Range(0, 101);
                if (random360 < coinChance)
                {
                    RespawnCoin(turn360.transform.localPosition, false, 2);
                }
                Debug.Log("Turn 360 " + random360);
                beginTurn360 = 0;
                is360 = true;
                currentTurn360Delay = 0;
            }
            else
            {
                ++currentTurn360Delay;
                beginTurn360 = 0;
            }
        }

        // On a first game, a 360 marker is placed once as soon as the game starts. The second
        // tutorial is requested once the car comes within 20 units of the marker. Both steps are
        // skipped when Shown360Tutorial was already 1.
        if (isGameStartedFirstTime)
        {
            if (!isTutorial360 && GameManager.instance.IsGameStarted() && !isShowntutorial360)
            {
                RespawnTurn360();
                isTutorial360 = true;
                is360 = true;
            }
            if (!isShowntutorial360 && Vector3.Distance(currentCar.transform.position, turn360.transform.position) < 20)
            {
                GameManager.instance.SetSecondTutorial();
                isShowntutorial360 = true;
            }
        }


        // Each power-up fires once, when roadPos z passes the start road position plus its drawn
        // distance. The slot index goes to GameManager.ExecuteOnRespawnPowerUps; RespawnPowerUp is
        // the handler subscribed to OnRespawnPowerUps in OnEnable.
        if (!setFirstPowerUp)
        {
            if (roadPos.position.z > GameManager.instance.GetStartRoadPosition() + firstPowerUpPosition)
            {
                setFirstPowerUp = true;
                GameManager.instance.ExecuteOnRespawnPowerUps(firstPowerUp);
            }
        }

        if (!setSecondPowerUp)
        {
            if (roadPos.position.z > GameManager.instance.GetStartRoadPosition() + secondPowerUpPosition)
            {
                setSecondPowerUp = true;
                GameManager.instance.ExecuteOnRespawnPowerUps(secondPowerUp);
            }
        }

        // The secret car obstacle appears once, 10000 units past the start road position.
        if (!setSectetCarObstacle)
        {
            if (roadPos.position.z > GameManager.instance.GetStartRoadPosition() + 10000)
            {
                setSectetCarObstacle = true;
                RespawnSecretCarObstacle();
            }
        }

        if (hasMagnet)
        {
            Magnet();
        }

    }

    /// <summary>
    /// Each frame, pulls active coins within 50 units and active power-ups within 60 units toward
    /// the car by ratio of the gap. ratio never resets, so the pull strengthens over the run. After
    /// 30 seconds it is 0.2, a fifth of the gap per frame; past 150 seconds Lerp clamps it to 1 and
    /// items jump onto the car.
    /// </summary>
    private void Magnet()
    {
        ratio = ratio + Time.deltaTime / 150;

        for (int i = 0; i < coins.Length; i++)
        {
            if (coins[i].activeInHierarchy && Vector3.Distance(currentCar.transform.position, coins[i].transform.position) < 50)
            {
                coins[i].transform.position = Vector3.Lerp(coins[i].transform.position, currentCar.transform.position, ratio);
            }
        }

        // powerUps stays null on levels without both shield and hiding. When it exists, every slot
        // was filled by InstantiatePowerUps.
        if (powerUps == null)
        {
            return;
        }

        for (int i = 0; i < powerUps.Length; i++)
        {
            if (powerUps[i].activeInHierarchy && Vector3.Distance(currentCar.transform.position, powerUps[i].transform.position) < 60)
            {
                powerUps[i].transform.position = Vector3.Lerp(powerUps[i].transform.position, currentCar.transform.position, ratio);
            }
        }
    }

    /// <summary>
    /// Does two jobs in this order: settle a wall tap on the current road, then recycle segments.
    /// For example, with begin 0, road 0 at 0 and road 1 at 230: once roadPos z passes 205, begin
    /// becomes 230, road 0 is hidden, road 1 becomes current, and a newly picked road is shown at
    /// 460.
    /// </summary>
    private void RespawnRoads()
    {
        // On a wall-tap road, the win is taken when GameManager reports the stage finished while
        // still in wall tap. If z passes begin + 170 with no win and the stage unfinished, it is
        // handled as a loss.
        if (roads[currentRoad].road.CompareTag("Wall Tap Left") || roads[currentRoad].road.CompareTag("Wall Tap Right"))
        {
            if (GameManager.instance.IsWallTapFinished() && GameManager.instance.IsWallTap())
            {
                isWallTapWin = true;
                FinishedWallTapWin();
            }

            if (roadPos.position.z > begin + 170 && !isWallTapWin && !GameManager.instance.IsWallTapFinished())
            {
                GameManager.instance.WallTapStageFinished(false);
                FinishedWallTapLose();
            }
        }

        if (roadPos.position.z > begin + 205)
        {
            //if next road == wall tap
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") || roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                //get wall tap stage and reset isWallTapWin
                SettingWallTapStage();
                begin += 230;
                isWallTapWin = false;
                GameManager.instance.WallTapStageFinished(false);
            }
            else
            {
                begin += 230;
            }

            roads[currentRoad].road.SetActive(false);

            currentRoad = nextRoad;

            // Removing the new current road keeps it from being drawn as next; it is added back
            // once the draw is done.
            roadIndexes.Remove(currentRoad);

            if (isGameStartedFirstTime && !isFirstWallTap)
            {
                // Both pickers return a position in roadIndexes, not a road index; the next line
                // converts it.
                nextRoad = FirstRandomWallTap();
            }
            else
            {
                nextRoad = RandomizeRoads(currentRoad);
            }

            nextRoad = roadIndexes[nextRoad];
            roadIndexes.Add(currentRoad);

            if (roads[nextRoad].road.CompareTag("Wall Tap Left") || roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                roads[nextRoad].road.transform.localPosition = new Vector3(0, begin + 230, 0);
                // Gives two coin chances on a wall-tap road, using slots 0 and 1, which
                // RespawnCoin places 20 and 120 units past the road's start.
                for (int i = 0; i < 2; i++)
                {
                    int randomCoin = Random.Range(0, 101);
                    if (randomCoin < coinChance)
                    {
                        RespawnCoin(roads[nextRoad].road.transform.localPosition, true, i);
                    }
                    Debug.Log("Wall Tap Coin " + randomCoin);
                }
            }
            else
            {
                roads[nextRoad].road.transform.localPosition = new Vector3(0, begin + 230, 0);
            }

            roads[nextRoad].road.SetActive(true);
        }
    }

    /// <summary>
    /// Draws positions in roadIndexes until one is acceptable. After a wall tap, or before the game
    /// starts, only ordinary roads qualify, so this picker never puts two wall taps in a row; nine
    /// of the thirteen roads are ordinary, so the loop ends. Otherwise an ordinary road is taken at
    /// once, and a wall-tap draw is taken only when currentWallTapRandomDelay equals
    /// wallTapRandomDelay. Each rejected draw adds one, so with delay 2 and the counter at 0, the
    /// third wall-tap draw is accepted and resets the counter.
    /// </summary>
    private int RandomizeRoads(int currentRoad)
    {
        bool notRepeat = false;
        int res = -1;

        if (roads[currentRoad].road.CompareTag("Wall Tap Left") || roads[currentRoad].road.CompareTag("Wall Tap Right") || !GameManager.instance.IsGameStarted())
        {
            while (!notRepeat)
            {
                res = Random.Range(0, roadIndexes.Count);
                if (!roads[roadIndexes[res]].road.CompareTag("Wall Tap Left") && !roads[roadIndexes[res]].road.CompareTag("Wall Tap Right"))
                {
                    notRepeat = true;
                }
            }
        }

        else
        {
            while (!notRepeat)
            {
                res = Random.Range(0, roadIndexes.Count);
                if (roads[roadIndexes[res]].road.CompareTag("Wall Tap Left") || roads[roadIndexes[res]].road.CompareTag("Wall Tap Right"))
                {
                    if (currentWallTapRandomDelay == wallTapRandomDelay)
                    {
                        notRepeat = true;
                        currentWallTapRandomDelay = 0;
                    }
                    else
                    {
                        ++currentWallTapRandomDelay;
                    }
                }
                else
                {
                    notRepeat = true;
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Tutorial picker for a first game: before the game starts it draws only ordinary roads, and
    /// after the start only wall-tap roads. isFirstWallTap becomes true on the first call made
    /// after the start, so exactly one wall tap is forced before RespawnRoads switches to
    /// RandomizeRoads.
    /// </summary>
    private int FirstRandomWallTap()
    {
        bool isFound = false;
        int res = -1;

        while (!isFound)
        {
            res = Random.Range(0, roadIndexes.Count);

            if (!GameManager.instance.IsGameStarted())
            {
                if (!roads[roadIndexes[res]].road.CompareTag("Wall Tap Left") && !roads[roadIndexes[res]].road.CompareTag("Wall Tap Right"))
                {
                    isFound = true;
                }
            }

            else
            {
                if (roads[roadIndexes[res]].road.CompareTag("Wall Tap Left") || roads[roadIndexes[res]].road.CompareTag("Wall Tap Right"))
                {
                    isFound = true;
                }
            }
        }

        isFirstWallTap = GameManager.instance.IsGameStarted();

        return res;
    }

    /// <summary>
    /// Recycles one obstacle from the ten-object pool each time roadPos z passes beginObstacle +
    /// 10. The first matching wall-tap case wins and jumps to skipIf, bypassing the 360 and pillar
    /// modes and their counter. Outside 360 mode, near a left wall tap, Obstacle-tagged objects get
    /// x in [-11.3, -3], and near a right one x in [3, 11.3]; other tags keep the full [-11.5,
    /// 11.5]. The zone runs from begin to begin + 150.
    /// </summary>
    private void RespawnObstaclesCollect()
    {
        startWallTapObstaclesOffset = begin;
        finishWallTapObstacleOffset = begin + 50 + 5 * obstacleDistance;

        if (roadPos.position.z > beginObstacle + 10)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left"))
            {
                if (roadPos.position.z > startWallTapObstaclesOffset)
                {
                    if (obstacles[currentObstacle].CompareTag("Obstacle"))
                        CalculateObstaclePosition(1, 1, 11.3f, -3);
                    else
                        CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                    goto skipIf;
                }
            }

            if (roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                if (roadPos.position.z > startWallTapObstaclesOffset)
                {
                    if (obstacles[currentObstacle].CompareTag("Obstacle"))
                        CalculateObstaclePosition(1, 1, -3, 11.3f);
                    else
                        CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                    goto skipIf;
                }
            }

            if (roads[currentRoad].road.CompareTag("Wall Tap Left"))
            {
                if (roadPos.position.z < finishWallTapObstacleOffset)
                {
                    if (obstacles[currentObstacle].CompareTag("Obstacle"))
                        CalculateObstaclePosition(1, 1, 11.3f, -3);
                    else
                        CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                    goto skipIf;
                }
            }

            if (roads[currentRoad].road.CompareTag("Wall Tap Right"))
            {
                if (roadPos.position.z < finishWallTapObstacleOffset)
                {
                    if (obstacles[currentObstacle].CompareTag("Obstacle"))
                        CalculateObstaclePosition(1, 1, -3, 11.3f);
                    else
                        CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                    goto skipIf;
                }
            }

            // 360 mode places five recycles at the track edges, then ends.
            if (is360)
            {

                CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                ++limitObstaclesCount;
                if (limitObstaclesCount >= 5)
                {
                    is360 = false;
                    limitObstaclesCount = 0;
                }
            }

            else if (isPillar)
            {
                // Pillar mode places four recycles on the half of the track away from the pillar,
                // using the side RespawnPillar stored in random.
                if (random == 0)
                {
                    CalculateObstaclePosition(0, 1, commonObstaclesBound, commonObstaclesBound);

                }
                else
                {
                    CalculateObstaclePosition(1, 0, commonObstaclesBound, commonObstaclesBound);
                }

                ++limitObstaclesCount;
                if (limitObstaclesCount >= 4)
                {
                    isPillar = false;
                    limitObstaclesCount = 0;
                }

            }
            else
            {
                CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
            }

        // Advances to the next slot, wrapping to 0 after the last one. The spawn counters rise
        // only when the new slot's object is active, and not on the wrap. An active zombie
        // restarts its walk animation as it becomes next. beginObstacle then moves on by one
        // spacing, so one obstacle is recycled per spacing of travel.
        skipIf:


            if (currentObstacle < obstacles.Length - 1)
            {
                ++currentObstacle;
                if (obstacles[currentObstacle].activeInHierarchy)
                {
                    ++beginPillar;
                    ++beginTurn360;
                    ++beginCoin;
                }
            }
            else
            {
                currentObstacle = 0;
            }

            if (obstacles[currentObstacle].CompareTag("Zombie") && obstacles[currentObstacle].activeInHierarchy)
            {
                obstacles[currentObstacle].GetComponent<Animator>().Play("Zombie_Walk");
            }
            beginObstacle += obstacleDistance;
        }
    }


    /// <summary>
    /// Avoidance-pool version of the recycle, due once roadPos z passes beginObstacle + 15. With
    /// the 25 spacing these levels use, the wall-tap zone runs from begin + 40 to begin + 175.
    /// Outside 360 mode, every obstacle near a left wall tap gets x in [-11.5, -2.5] and near a
    /// right one x in [2.5, 11.5], whatever its tag.
    /// </summary>
    private void RespawnObstacles()
    {

        // A spacing of 20 gives the same zone start and finish as RespawnObstaclesCollect.
        if (obstacleDistance == 20)
        {
            startWallTapObstaclesOffset = begin;
            finishWallTapObstacleOffset = begin + 50 + 5 * obstacleDistance;
        }
        else
        {
            startWallTapObstaclesOffset = begin + 40;
            finishWallTapObstacleOffset = begin + 50 + 5 * obstacleDistance;
        }

        if (roadPos.position.z > beginObstacle + 15)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left"))
            {
                if (roadPos.position.z > startWallTapObstaclesOffset)
                {
                    CalculateObstaclePosition(1, 1, commonObstaclesBound, -2.5f);
                    goto skipIf;
                }
            }

            if (roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                if (roadPos.position.z > startWallTapObstaclesOffset)
                {
                    CalculateObstaclePosition(1, 1, -2.5f, commonObstaclesBound);
                    goto skipIf;
                }
            }

            if (roads[currentRoad].road.CompareTag("Wall Tap Left"))
            {
                if (roadPos.position.z < finishWallTapObstacleOffset)
                {
                    CalculateObstaclePosition(1, 1, commonObstaclesBound, -2.5f);
                    goto skipIf;
                }
            }

            if (roads[currentRoad].road.CompareTag("Wall Tap Right"))
            {
                if (roadPos.position.z < finishWallTapObstacleOffset)
                {
                    CalculateObstaclePosition(1, 1, -2.5f, commonObstaclesBound);
                    goto skipIf;
                }
            }

            if (is360)
            {

                CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                ++limitObstaclesCount;
                if (limitObstaclesCount >= 5)
                {
                    is360 = false;
                    limitObstaclesCount = 0;
                }
            }

            else if (isPillar)
            {
                if (random == 0)
                {
                    CalculateObstaclePosition(0, 1, commonObstaclesBound, commonObstaclesBound);

                }
                else
                {
                    CalculateObstaclePosition(1, 0, commonObstaclesBound, commonObstaclesBound);
                }

                ++limitObstaclesCount;
                if (limitObstaclesCount >= 4)
                {
                    isPillar = false;
                    limitObstaclesCount = 0;
                }

            }
            else
            {
                CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
            }

        // Same advance and counter rules as in RespawnObstaclesCollect.
        skipIf:


            if (currentObstacle < obstacles.Length - 1)
            {
                ++currentObstacle;
                if (obstacles[currentObstacle].activeInHierarchy)
                {
                    ++beginPillar;
                    ++beginTurn360;
                    ++beginCoin;
                }
            }
            else
            {
                currentObstacle = 0;
            }

            if (obstacles[currentObstacle].CompareTag("Zombie") && obstacles[currentObstacle].activeInHierarchy)
            {
                obstacles[currentObstacle].GetComponent<Animator>().Play("Zombie_Walk");
            }
            beginObstacle += obstacleDistance;
        }
    }

    /// <summary>
    /// Moves obstacles[currentObstacle] one full pool length ahead, to y = beginObstacle + Length *
    /// spacing (beginObstacle + 200 on avoidance levels). Outside 360 mode, x is drawn from
    /// [-leftBound * leftPosition, rightBound * rightPosition], so (0, 1) gives [0, 11.5] and (1,
    /// 0) gives [-11.5, 0]. In 360 mode with the default bounds, both ends of each range are equal,
    /// so x lands on -11.5 or 11.5 with even chance.
    /// </summary>
    private void CalculateObstaclePosition(int leftPosition, int rightPosition, float leftBound = commonObstaclesBound, float rightBound = commonObstaclesBound)
    {
        if (is360)
        {
            if (Random.value < 0.5f)
            {
                obstacles[currentObstacle].transform.localPosition = new Vector3(Random.Range(-leftBound * leftPosition, -rightBound * rightPosition), beginObstacle + obstacles.Length * obstacleDistance, 0);
            }
            else
            {
                obstacles[currentObstacle].transform.localPosition = new Vector3(Random.Range(rightBound * leftPosition, leftBound * rightPosition), beginObstacle + obstacles.Length * obstacleDistance, 0);
            }
        }
        else
        {
            obstacles[currentObstacle].transform.localPosition = new Vector3(Random.Range(-leftBound * leftPosition, rightBound * rightPosition), beginObstacle + obstacles.Length * obstacleDistance, 0);
        }

        // Objects are shown, and avoidance-level score is raised, only after the game starts.
        // While GetIsHideObstacles is true, the object is still moved but left inactive.
        if (GameManager.instance.IsGameStarted())
        {
            if (!GameManager.instance.GetIsHideObstacles())
                obstacles[currentObstacle].SetActive(true);
            if (isAvoidanceLevel)
                GameManager.instance.IncreaseScore();
        }
    }

    /// <summary>
    /// Any value other than firstPowerUp maps to secondPowerUp. On avoidance levels the two are 0
    /// and 1, so the index passes through unchanged; elsewhere both are 0, so slot 0 is used. The
    /// power-up lands half a spacing past the obstacle window's far end with x in [-9, 9], and a
    /// new Shaking coroutine swings its z from 1.25 to 2.
    /// </summary>
    private void RespawnPowerUp(int powerUpIndex)
    {
        int index = powerUpIndex == firstPowerUp ? firstPowerUp : secondPowerUp;

        powerUps[index].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
        powerUps[index].gameObject.SetActive(true);
        StartCoroutine(Shaking(powerUps[index].transform, powerUps[index].transform.localPosition.z, 2));
    }

    /// <summary>
    /// Handler for OnHide: deactivates every pooled obstacle. Each one is shown again as it is
    /// recycled, unless GetIsHideObstacles is still true then.
    /// </summary>
    private void DisappearingObstacles()
    {
        for (int i = 0; i < obstacles.Length; i++)
        {
            obstacles[i].SetActive(false);
        }
    }

    /// <summary>
    /// Picks side 0 or 1, moves that pillar half a spacing past the obstacle window's far end at z
    /// -4.6 (x -20.2 for slot 0, x 8.7 for slot 1), and hides the other pillar. If the chosen slot
    /// is missing, InstantiatePillar recreates the missing pillar and places both there. Coin slot
    /// 3 may be placed at x -10 or 10 respectively, at the pillar's y.
    /// </summary>
    private void RespawnPillar()
    {
        random = Random.Range(0, 2);

        if (random == 0)
        {
            if (pillars[random] == null)
            {
                InstantiatePillar(new Vector3(-20.2f, beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, -4.6f), roadPos.transform);
            }
            else
            {
                pillars[random].transform.localPosition = new Vector3(-20.2f, beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, -4.6f);
            }
            pillars[random].SetActive(true);
            pillars[random + 1].SetActive(false);
            int randomCoin = Random.Range(0, 101);
            if (randomCoin < coinChance)
            {
                RespawnCoin(new Vector3(-10, pillars[random].transform.localPosition.y, 0), false, 3);
            }
            Debug.Log("Pillars Coin " + randomCoin);
        }
        else
        {
            if (pillars[random] == null)
            {
                InstantiatePillar(new Vector3(8.7f, beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, -4.6f), roadPos.transform);
            }
            else
            {
                pillars[random].transform.localPosition = new Vector3(8.7f, beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, -4.6f);
            }
            pillars[random].SetActive(true);
            pillars[random - 1].SetActive(false);
            int randomCoin = Random.Range(0, 101);
            if (randomCoin < coinChance)
            {
                RespawnCoin(new Vector3(10, pillars[random].transform.localPosition.y, 0), false, 3);
            }
            Debug.Log("Pillars Coin " + randomCoin);
        }
    }

    /// <summary>
    /// Places the marker with x in [-7, 7], half a spacing past the far end of the obstacle window.
    /// </summary>
    private void RespawnTurn360()
    {
        turn360.transform.localPosition = new Vector3(Random.Range(-7f, 7f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
        turn360.gameObject.SetActive(true);
    }

    /// <summary>
    /// For wall-tap coins, the next road's side sets x (12 to 13 for a left wall tap, -12 to -11
    /// for a right one), and y = road start + 20 + index * 100; if the next road is not a wall tap,
    /// nothing happens. Other coins go within 1.5 of position.x and one spacing past position.y,
    /// since 2 * d / 2 equals d in integer math.
    /// </summary>
    private void RespawnCoin(Vector3 position, bool wallTap, int index)
    {
        if (wallTap)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left"))
            {
                coins[index].transform.localPosition = new Vector3(Random.Range(12, 13f), position.y + 20 + index * 100, 0);
                coins[index].gameObject.SetActive(true);
            }
            else if (roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                coins[index].transform.localPosition = new Vector3(Random.Range(-12f, -11f), position.y + 20 + index * 100, 0);
                coins[index].gameObject.SetActive(true);
            }
        }
        else
        {
            coins[index].transform.localPosition = new Vector3(Random.Range(position.x - 1.5f, position.x + 1.5f), position.y + 2 * obstacleDistance / 2, 0);
            coins[index].gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// Handler for OnHide: shows coin slots 5 to 8 in a row ahead. On avoidance levels, y is
    /// beginObstacle + 112 + i * 25, giving +237, +262, +287 and +312; the other pool gives +210,
    /// +230, +250 and +270.
    /// </summary>
    private void RespawnCoinsHiding()
    {
        for (int i = 5; i < coins.Length; i++)
        {
            if (isAvoidanceLevel)
            {
                coins[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length / 2 * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
            }
            else
            {
                coins[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length / 2 * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
            }
            coins[i].SetActive(true);
        }
    }

    /// <summary>
    /// Turns every coin, active or not, 10 degrees per frame about local y, so spin speed follows
    /// frame rate: 600 degrees per second at 60 fps.
    /// </summary>
    private void RotateCoin()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            coins[i].transform.Rotate(new Vector3(0, 10, 0));
        }
    }

    /// <summary>
    /// Places the secret car obstacle half a spacing past the obstacle window's far end, with x in
    /// [-9, 9] and z 1.25.
    /// </summary>
    private void RespawnSecretCarObstacle()
    {
        secretCarObstacle.transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
        secretCarObstacle.gameObject.SetActive(true);
    }

    private void SettingWallTapStage()
    {
        GameManager.instance.WallTapZoneIn();
    }

    /// <summary>
    /// Loss path: if still in wall tap mode, leaves it and starts the car's TranslateFromWall
    /// coroutine on the controller in use. The keyboard controller is used when the mobile one is
    /// disabled. Either way, the try-again message is shown and the stage is marked finished.
    /// </summary>
    private void FinishedWallTapLose()
    {
        if (GameManager.instance.IsWallTap())
        {
            GameManager.instance.WallTapStage(false);

            if (!currentCar.GetComponent<CarControllerMobile>().enabled)
            {
                StartCoroutine(currentCar.GetComponent<CarControllerKeyboard>().TranslateFromWall());
            }
            else
            {
                StartCoroutine(currentCar.GetComponent<CarControllerMobile>().TranslateFromWall());
            }

            GameManager.instance.FinishWallTap("Try again later!");
            GameManager.instance.WallTapStageFinished(true);
        }
        else
        {
            GameManager.instance.FinishWallTap("Try again later!");
            GameManager.instance.WallTapStageFinished(true);
        }

    }

    /// <summary>
    /// Win path: leaves wall tap mode, starts TranslateFromWall on the active controller as the
    /// loss path does, and counts one WallTap quest step.
    /// </summary>
    private void FinishedWallTapWin()
    {
        GameManager.instance.WallTapStage(false);

        if (!currentCar.GetComponent<CarControllerMobile>().enabled)
        {
            StartCoroutine(currentCar.GetComponent<CarControllerKeyboard>().TranslateFromWall());
        }
        else
        {
            StartCoroutine(currentCar.GetComponent<CarControllerMobile>().TranslateFromWall());
        }

        GameManager.instance.IncreaseQuest(QuestInfo.Type.WallTap);
    }
}
