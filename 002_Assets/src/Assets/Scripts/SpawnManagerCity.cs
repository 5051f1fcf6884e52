/*
 * Builds and endlessly recycles a city driving level: it spawns the chosen car, a ring of 13 road
 * segments, a fixed pool of obstacles, coins, two pillars, a 360 pickup, power-ups and a one-off
 * obstacle. Each frame it moves what the player has passed back ahead of them instead of creating
 * new objects. Progress is read from roadPos.position.z and compared with running offsets, begin
 * for roads and beginObstacle for obstacles, that grow by a fixed step on each recycle. Recycled
 * obstacles bump counters that, with delay fields, decide when pillars, the 360 pickup and coins
 * appear, and the is360 and isPillar flags then steer obstacle lanes for a few recycles. Wall-tap
 * roads work with GameManager to start, win or lose a wall-tap stage, while GameManager events
 * hide obstacles, lay out coins, respawn power-ups and drive a wall-tap tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnManagerCity : MonoBehaviour
{
    /// <summary>
    /// Default half-width of the obstacle lane; CalculateObstaclePosition switches each side on or
    /// off, so with both sides on an obstacle lands anywhere in x -14 to 14.
    /// </summary>
    const float commonObstaclesBound = 14f;

    GameObject[] roadPrefabs;
    /// <summary>
    /// Pool of 13 segments, each 230 units long in local y; only currentRoad and nextRoad are
    /// active at a time.
    /// </summary>
    Roads[] roads;
    /// <summary>
    /// Road indices eligible as the next road; RespawnRoads removes the current road's value before
    /// picking and appends it after, so the order drifts over time.
    /// </summary>
    List<int> roadIndexes;

    GameObject[] obstaclePrefabs;
    /// <summary>
    /// The 10 obstacles in recycle order: obstacles[currentObstacle] is the next one the player
    /// passes, and recycling moves it obstacles.Length spacings past beginObstacle.
    /// </summary>
    GameObject[] obstacles;
    /// <summary>
    /// Every instantiated obstacle; on collect levels slots 0 to 5 form the collect pool and 6 to 9
    /// the avoid pool.
    /// </summary>
    List<GameObject> levelObstacles;

    GameObject[] obstaclesCollect;
    GameObject[] obstaclesAvoid;

    GameObject pillarLeftPrefab;
    GameObject pillarRightPrefab;
    GameObject[] pillars;

    GameObject turn360Prefab;
    GameObject turn360;

    [SerializeField]
    GameObject coinPrefab;
    GameObject[] coins;

    [SerializeField]
    GameObject secretCarObstaclePrefab;
    GameObject secretCarObstacle;
    /// <summary>
    /// Set once the one-off obstacle has been placed, so it appears at most once per run.
    /// </summary>
    bool setSectetCarObstacle;

    GameObject shieldPrefab;
    GameObject hidingPrefab;

    GameObject[] powerUps; 
    /// <summary>
    /// Slot in powerUps fired first and second; random on avoidance levels.
    /// </summary>
    int firstPowerUp;
    int secondPowerUp;
    /// <summary>
    /// Distance past GameManager's start road position at which each power-up is spawned.
    /// </summary>
    int firstPowerUpPosition;
    int secondPowerUpPosition;
    /// <summary>
    /// Set once the matching power-up has fired; setSecondPowerUp starts true on shield-only levels
    /// so the second never fires.
    /// </summary>
    bool setFirstPowerUp;
    bool setSecondPowerUp;

    bool hasMagnet;
    /// <summary>
    /// Magnet pull factor passed to Vector3.Lerp; grows every frame the magnet is on and is never
    /// reset.
    /// </summary>
    float ratio;

    public Transform roadPos;
    [SerializeField] LevelSettings [] soLevelSettings;
    LevelSettings levelSettings;

    int currentRoad;
    int nextRoad;
    /// <summary>
    /// Local y where the current road starts; grows by 230 each time the player passes 205 units
    /// into it.
    /// </summary>
    float begin;
    int currentObstacle;
    /// <summary>
    /// Local y of the obstacle to recycle next; starts at 20 and grows by obstacleDistance on each
    /// recycle.
    /// </summary>
    float beginObstacle;

    int obstacleDistance;

    /// <summary>
    /// Wall-tap window for obstacle lanes, recomputed from begin on every recycle call.
    /// </summary>
    float startWallTapObstaclesOffset;
    float finishWallTapObstacleOffset;

    /// <summary>
    /// Counts of recycled obstacles since the last pillar, 360 pickup and periodic coin; Update
    /// compares them with limitPillarCount, 15 and 20.
    /// </summary>
    float beginPillar;
    float beginTurn360;
    float beginCoin;

    Vector3 carSpawnPosition = new Vector3(0f, 0.53f, 0f);
    GameObject currentCar;
    bool isWallTapWin;

    /// <summary>
    /// Set when a 360 pickup or pillar is placed; while set, the next 5 or 4 recycled obstacles use
    /// special lanes and the other feature cannot spawn.
    /// </summary>
    bool is360;
    bool isPillar;
    /// <summary>
    /// Recycle counter shared by the 360 and pillar phases.
    /// </summary>
    int limitObstaclesCount;
    int limitPillarCount;
    /// <summary>
    /// Side of the last pillar, 0 or 1, written by RespawnPillar and read by the obstacle
    /// recyclers.
    /// </summary>
    int random;
    /// <summary>
    /// True unless the first obstacle prefab is tagged Zombie or Snowman; picks the recycler and
    /// scoring.
    /// </summary>
    bool isAvoidanceLevel;

    /// <summary>
    /// A coin spawns when Random.Range(0, 101), a value from 0 to 100, is below this, so 50 means
    /// 50 chances in 101.
    /// </summary>
    [SerializeField] int coinChance;

    [Header("Elements Spawn Settings")]
    [Header("Wall Tap")]
    [SerializeField] int wallTapRandomDelay;
    /// <summary>
    /// Counts rejected wall-tap draws in RandomizeRoads; a wall-tap road is accepted only when it
    /// equals wallTapRandomDelay.
    /// </summary>
    [SerializeField] int currentWallTapRandomDelay;
    [Header("360")]
    [SerializeField] int turn360Delay;
    /// <summary>
    /// Counts 360 thresholds skipped; the pickup spawns only when it equals turn360Delay.
    /// </summary>
    [SerializeField] int currentTurn360Delay;
    [Header("Ball")]
    [SerializeField] int ballDelay;
    /// <summary>
    /// Counts pillar thresholds skipped; a pillar spawns only when it equals ballDelay.
    /// </summary>
    [SerializeField] int currentBallDelay;

    bool isGameStartedFirstTime;
    bool isTutorial360;
    bool isShowntutorial360;
    bool isFirstWallTap;

    /// <summary>
    /// Wall taps completed in the tutorial, persisted in PlayerPrefs; the tutorial acts while it is
    /// below 2.
    /// </summary>
    int tutorialWallTapCount;

    void Awake()
    {
        // Chosen here because OnEnable reads levelSettings and Unity runs OnEnable after Awake but
        // before Start; a temporary gift car takes precedence over the current car.
        if (PlayerPrefs.GetInt("TemporaryGift") == 1)
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("TempCar")];
        }
        else
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("Current Car")]; 
        }
    }

    void Start()
    {
        begin = 0;

        CheckMagnet();

        isGameStartedFirstTime = (PlayerPrefs.GetInt("GameStartedFirstTime") == 1);
        isShowntutorial360 = (PlayerPrefs.GetInt("Shown360Tutorial") == 1);
        // When the wall-tap tutorial has already been shown, RespawnRoads uses RandomizeRoads from
        // the first switch.
        isFirstWallTap = (PlayerPrefs.GetInt("ShownWallTapTutorial") == 1);

        limitObstaclesCount = 0;

        if (PlayerPrefs.GetInt("TemporaryGift") == 1)
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("TempCar")];
        }
        else
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("Current Car")];
        }

        // The car is placed in world space, not under roadPos, so roads and obstacles move
        // relative to it.
        currentCar = Instantiate(levelSettings.carPrefab, carSpawnPosition, Quaternion.identity);
        currentCar.transform.localScale = new Vector3(1f, 1f, 1f);

        InitRoads();
        // Must run before InstantiatePowerUps, which branches on the isAvoidanceLevel set here.
        InitObstacles();

        if (levelSettings.hasJymkhana)
        {
            pillarLeftPrefab = levelSettings.pillarLeft;
            pillarRightPrefab = levelSettings.pillarRight;
            pillars = new GameObject[2];
            // Both pillars start at local (6, 0, 100) under roadPos.
            InstantiatePillar(new Vector3(6f, 0f, 100f), roadPos.transform);
        }

        InstantiateTurn360();
        InstatiateSecretCarObstacle();

        // Nine coin slots, each kept for one source: 0 and 1 wall-tap roads, 2 the 360 pickup, 3
        // pillars, 4 the periodic coin, 5 to 8 the hiding event. A respawn moves the existing coin
        // rather than adding one.
        coins = new GameObject[9];
        InstantiateCoin();

        // Power-ups are built only when the level has both; OnEnable and OnDisable use the same
        // condition.
        if (levelSettings.hasShield && levelSettings.hasHiding)
        {
            InstantiatePowerUps();
        }

        if (!PlayerPrefs.HasKey("TutorialWallTapCount"))
        {
            tutorialWallTapCount = 0;

        }
        else
        {
            tutorialWallTapCount = PlayerPrefs.GetInt("TutorialWallTapCount");
        }
    }

    void CheckMagnet()
    {
        hasMagnet = (PlayerPrefs.GetInt("Has Magnet") == 1 || PlayerPrefs.GetInt("Temp Magnet") == 1);
    }

    void OnEnable()
    {
        // The hide and power-up handlers are subscribed only under the same condition Start uses
        // to build powerUps, so RespawnPowerUp runs only once that array exists.
        GameManager.instance.OnTutorialWallTap += TutorialWallTap;

        if (!(levelSettings.hasShield && levelSettings.hasHiding))
        {
            return;
        }
        GameManager.instance.OnHide += DisappearingObstacles;
        GameManager.instance.OnHide += RespawnCoinsHiding;
        GameManager.instance.OnRespawnPowerUps += RespawnPowerUp;
    }

    void OnDisable()
    {
        // Mirrors OnEnable's condition so each subscription has a matching removal.
        GameManager.instance.OnTutorialWallTap -= TutorialWallTap;

        if (!(levelSettings.hasShield && levelSettings.hasHiding))
        {
            return;
        }
        GameManager.instance.OnHide -= DisappearingObstacles;
        GameManager.instance.OnHide -= RespawnCoinsHiding;
        GameManager.instance.OnRespawnPowerUps -= RespawnPowerUp;
    }

    void InitRoads()
    {
        // roadPrefabIndex stays 0, so all 13 segments come from roadPrefabs[0], laid 230 units
        // apart and hidden.
        roadPrefabs = levelSettings.roads;
        int roadPrefabIndex = 0;
        roads = new Roads[13];
        roadIndexes = new List<int>();

        for (int roadIndex = 0; roadIndex < roads.Length; roadIndex++)
        {
            GameObject instantiatedRoad = Instantiate(roadPrefabs[roadPrefabIndex], new Vector3(0, begin + roadIndex * 230, 0), Quaternion.identity);
            roads[roadIndex] = new Roads(instantiatedRoad);
            roads[roadIndex].road.transform.SetParent(roadPos);
            roads[roadIndex].road.SetActive(false);
            roads[roadIndex].leftArrow.SetActive(false);
            roads[roadIndex].rightArrow.SetActive(false);

            roadIndexes.Insert(roadIndex, roadIndex);
        }

        // Only the first two start visible: road 0 at begin and road 1 right after at begin + 230.
        roads[0].road.transform.localPosition = new Vector3(0, begin, 0);
        roads[0].road.SetActive(true);
        roads[1].road.transform.localPosition = new Vector3(0, begin + 230, 0);
        roads[1].road.SetActive(true);
        currentRoad = 0;
        nextRoad = 1;

        // Segments 3, 4, 8 and 9 become wall-tap roads; the road tag drives road picking and
        // obstacle lanes, and the tagged border is on the same side as the arrow shown.
        roads[3].road.tag = "Wall Tap Left";
        roads[3].leftArrow.SetActive(true);
        roads[3].leftBorder.tag = "Wall Tap";

        roads[4].road.tag = "Wall Tap Right";
        roads[4].rightArrow.SetActive(true);
        roads[4].rightBorder.tag = "Wall Tap";

        roads[8].road.tag = "Wall Tap Left";
        roads[8].leftArrow.SetActive(true);
        roads[8].leftBorder.tag = "Wall Tap";

        roads[9].road.tag = "Wall Tap Right";
        roads[9].rightArrow.SetActive(true);
        roads[9].rightBorder.tag = "Wall Tap";


    }

    void InitObstacles()
    {
        obstaclePrefabs = levelSettings.obstacles;

        // Any first prefab not tagged Zombie or Snowman makes this an avoidance level.
        if (!(obstaclePrefabs[0].CompareTag("Zombie") || obstaclePrefabs[0].CompareTag("Snowman")))
        {
            isAvoidanceLevel = true;
        }

        beginObstacle = 20;

        if (!isAvoidanceLevel)
        {

            obstacleDistance = 20;
            obstaclesCollect = new GameObject[6];
            obstaclesAvoid = new GameObject[4];
            obstacles = new GameObject[10];
            int prefab = 0;
            int count = 0;

            levelObstacles = new List<GameObject>();
            // Prefabs go in pairs for the first three and singly after: slots 0-1 use prefab 0,
            // 2-3 prefab 1, 4-5 prefab 2, and slots 6 to 9 use prefabs 3 to 6, so this path needs
            // at least seven prefabs.
            for (int i = 0; i < obstaclesCollect.Length + obstaclesAvoid.Length; i++)
            {
                levelObstacles.Insert(i, Instantiate(obstaclePrefabs[prefab], new Vector3(0, 20, 0), Quaternion.identity));
                levelObstacles[i].transform.SetParent(roadPos);
                levelObstacles[i].SetActive(false);

                count++;

                if (prefab < 3)
                {
                    if (count == 2)
                    {
                        prefab++;
                        count = 0;
                    }
                }
                else
                {
                    if (count == 1)
                    {
                        prefab++;
                        count = 0;
                    }
                }
            }

            // 5 + 6 + 4 = 15 recycled obstacles between pillars.
            limitPillarCount = 5 + obstaclesCollect.Length + obstaclesAvoid.Length;

            SettingObstaclePosition();
        }
        else
        {
            // Spacing tightens from 20 to 15 after the fifth race; the pool stays at 10.
            if (GameManager.instance.GetRaceCount() <= 5)
            {
                obstacleDistance = 20;
                obstacles = new GameObject[10];
            }
            else
            {
                obstacleDistance = 15;
                obstacles = new GameObject[10];
            }
            levelObstacles = new List<GameObject>();
            int prefabCounter = 0;
            // prefabCounter is 0, so this builds slots 0 to 9 all from obstaclePrefabs[0].
            for (int i = prefabCounter * obstacles.Length; i < obstacles.Length + prefabCounter * obstacles.Length; i++)
            {
                levelObstacles.Insert(i, Instantiate(obstaclePrefabs[prefabCounter], new Vector3(0, 20, 0), Quaternion.identity));
                levelObstacles[i].transform.SetParent(roadPos);
                levelObstacles[i].SetActive(false);

            }
            SettingObstacles(prefabCounter);

            // 10 * 10 / 5 = 20 recycled obstacles between pillars.
            limitPillarCount = 10 * obstacles.Length / 5;
        }

        currentObstacle = 0;
    }

    void SettingObstacles(int obstaclePrefabIndex)
    {
        // Lays the pool out in order: with beginObstacle 20 and spacing 20 the ten obstacles sit
        // at local y 20, 40 ... 200, x anywhere in -9 to 9.
        for (int i = 0; i < obstacles.Length; i++)
        {
            obstacles[i] = levelObstacles[i + obstaclePrefabIndex];
            obstacles[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + i * obstacleDistance, 0);
        }
        currentObstacle = 0;
    }

    void SettingObstaclePosition()
    {
        // Pools are filled and shuffled first; each of the 10 slots then takes the next collect
        // obstacle with 50 chances in 101, else the next avoid one, switching pools once one runs
        // out. With exactly 6 and 4 available, every obstacle is placed once.
        SettingObstaclesAvoidence();
        SettingObstaclesCollect();

        int obstaclesAvoidCount = 0;
        int obstaclesCollectCount = 0;

        for (int i = 0; i < (obstaclesAvoid.Length + obstaclesCollect.Length); i++)
        {  
            if (Random.Range(0, 101) < 50)
            {
                
                if (obstaclesCollectCount < obstaclesCollect.Length)
                {
                    Debug.Log(11);
                    obstaclesCollect[obstaclesCollectCount].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + i * obstacleDistance, 0);
                    obstacles[i] = obstaclesCollect[obstaclesCollectCount];
                    obstaclesCollectCount++;
                }
                else
                {
                    Debug.Log(12);
                    // Avoid obstacles get a wider x range, -11.3 to 11.3, and a random local x
                    // rotation.
                    obstaclesAvoid[obstaclesAvoidCount].transform.localPosition = new Vector3(Random.Range(-11.3f, 11.3f), beginObstacle + i * obstacleDistance, 0);
                    obstacles[i] = obstaclesAvoid[obstaclesAvoidCount];
                    float y = Random.Range(0f, 360f);
                    obstaclesAvoid[obstaclesAvoidCount].transform.localEulerAngles = new Vector3(y, 90, 90);
                    obstaclesAvoidCount++;
                }
            }
            else
            {
                if (obstaclesAvoidCount < obstaclesAvoid.Length)
                {
                    Debug.Log(21);
                    obstaclesAvoid[obstaclesAvoidCount].transform.localPosition = new Vector3(Random.Range(-11.3f, 11.3f), beginObstacle + i * obstacleDistance, 0);
                    obstacles[i] = obstaclesAvoid[obstaclesAvoidCount];
                    float y = Random.Range(0f, 360f);
                    obstaclesAvoid[obstaclesAvoidCount].transform.localEulerAngles = new Vector3(y, 90, 90);
                    obstaclesAvoidCount++;
                }
                else
                {
                    Debug.Log(22);
                    obstaclesCollect[obstaclesCollectCount].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + i * obstacleDistance, 0);
                    obstacles[i] = obstaclesCollect[obstaclesCollectCount];
                    obstaclesCollectCount++;
                }
            }
        }
    }

    void SettingObstaclesCollect()
    {
        // Collect pool is levelObstacles 0 to 5, filled from prefabs 0 to 2.
        for (int i = 0; i < obstaclesCollect.Length; i++)
        {
            obstaclesCollect[i] = levelObstacles[i];
        }

        Shuffle(obstaclesCollect);
    }

    void SettingObstaclesAvoidence()
    {
        // Avoid pool is levelObstacles 6 to 9, right after the collect slots.
        for (int i = 0; i < obstaclesAvoid.Length; i++)
        {
            obstaclesAvoid[i] = levelObstacles[i + obstaclesCollect.Length];
        }

        Shuffle(obstaclesAvoid);
    }

    void Shuffle(GameObject[] array)
    {
        // In-place shuffle: position i swaps with a random position from i to the end, as the int
        // Random.Range excludes its upper bound; arrays of length 0 or 1 stay as they are.
        for (int i = 0; i < array.Length; i++)
        {
            GameObject a = array[i];
            int b = Random.Range(i, array.Length);
            array[i] = array[b];
            array[b] = a;
        }
    }

    public void InstantiatePillar(Vector3 position, Transform road)
    {
        // Creates whichever pillar is missing, slot 0 from the right prefab and slot 1 from the
        // left, then moves both under road to the same local position.
        for (int i = 0; i < pillars.Length; i++)
        {
            if (!pillars[0])
            {
                pillars[0] = Instantiate(pillarRightPrefab, position, Quaternion.Euler(0f, 90f, 0f));
            }
            if (!pillars[1])
            {
                pillars[1] = Instantiate(pillarLeftPrefab, position, Quaternion.Euler(0f, 90f, 0f));
            }
            pillars[i].transform.SetParent(road);
            pillars[i].transform.localPosition = position;
        }
        beginPillar = 0;
    }

    void InstantiateTurn360()
    {
        turn360Prefab = levelSettings.turn360;
        // Parks the pickup at local y -100, behind the first road at 0, until RespawnTurn360 moves
        // it ahead.
        turn360 = Instantiate(turn360Prefab, new Vector3(0, -100, 1.25f), turn360Prefab.transform.rotation);
        turn360.transform.SetParent(roadPos);
        turn360.transform.localRotation = turn360Prefab.transform.rotation;
        turn360.transform.localPosition = new Vector3(0, -100, 1.25f);
        beginTurn360 = 0;
        // Bobs z from 1.25 to 2: PingPong(3 * Time.time, 0.75) rises from 0 to 0.75 and back.
        StartCoroutine(Shaking(turn360.transform, turn360.transform.localPosition.z, 2f));
    } 

    void InstantiateCoin()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            // Coins wait hidden at local y -100 until a source places them.
            coins[i] = Instantiate(coinPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
            coins[i].transform.SetParent(roadPos);
            coins[i].transform.localPosition = new Vector3(0f, -100f, 0f);
            coins[i].transform.localEulerAngles = new Vector3(70, 0, 0);
            coins[i].SetActive(false);

        }
    }

    void InstatiateSecretCarObstacle()
    {
        // Copies the prefab's rotation and position as local values after parenting; stays hidden
        // until the player is 10000 units in.
        secretCarObstacle = Instantiate(secretCarObstaclePrefab, new Vector3(0, 0, 0), Quaternion.identity);
        secretCarObstacle.transform.SetParent(roadPos);
        secretCarObstacle.transform.localRotation = secretCarObstaclePrefab.transform.rotation;    
        secretCarObstacle.transform.localPosition = secretCarObstaclePrefab.transform.position;
        secretCarObstacle.SetActive(false);
    }

    void InstantiatePowerUps()
    {
        // Avoidance levels get a shield in slot 0 and a hiding power-up in slot 1, fired in random
        // order, the first between 1700 and 3199 units and the second between 5000 and 6499.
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

            if (Random.value <=0.5f)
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
            // Collect levels get only the shield; marking the second as set keeps Update from
            // firing it.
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

    IEnumerator Shaking(Transform go, float minPosition, float maxPosition)
    {
        // Never ends on its own and only rewrites z, so other code can still move x and y.
        while (true)
        {
            go.localPosition = new Vector3(go.localPosition.x, go.localPosition.y, minPosition + Mathf.PingPong(3 * Time.time, maxPosition - minPosition));
            yield return null;
        }
    }

    void Update()
    {
        // Spins coins, recycles roads and obstacles, then reads the counters the recyclers bump to
        // place coins, pillars and the 360 pickup, and finally the distance-based power-ups and
        // one-off obstacle.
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

        if (beginCoin >= 20)
        {
            // At spacing 20 this is beginObstacle + 5 * 20 + 10 = +110, and RespawnCoin adds two
            // spacings, so the coin lands 150 past beginObstacle. Integer division applies:
            // spacing 15 gives 15 / 2 = 7.
            Vector3 position = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length/2 * obstacleDistance + obstacleDistance/2, 0);
            RespawnCoin(position, false, 4);
            beginCoin = 0;
        }

        if (levelSettings.hasJymkhana)
        {
            // Needs limitPillarCount recycles, no wall-tap road as current or next and no 360
            // phase. Each threshold either spawns or bumps the delay: with ballDelay 2 and the
            // counter at 0, the third threshold spawns the pillar.
            if (beginPillar >= limitPillarCount && !roads[currentRoad].road.CompareTag("Wall Tap Left") &&
                    !roads[currentRoad].road.CompareTag("Wall Tap Right") && !roads[nextRoad].road.CompareTag("Wall Tap Left") &&
                    !roads[nextRoad].road.CompareTag("Wall Tap Right") && !is360)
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
                    currentBallDelay++;
                    beginPillar = 0;
                }
            }
        }

        // Same gating at 15 recycles, blocked by a pillar phase instead of a 360 one.
        if (beginTurn360 >= 15f && !roads[currentRoad].road.CompareTag("Wall Tap Left") &&
                    !roads[currentRoad].road.CompareTag("Wall Tap Right") && !roads[nextRoad].road.CompareTag("Wall Tap Left") &&
                    !roads[nextRoad].road.CompareTag("Wall Tap Right") && !isPillar)
        {
            if (currentTurn360Delay == turn360Delay)
            {
                RespawnTurn360();

                // This local random shadows the field, so the stored pillar side is untouched.
                int random = Random.Range(0, 101);
                if (random < coinChance)
                {
                    RespawnCoin(turn360.transform.localPosition, false, 2);

                }

                Debug.Log("Turn 360 " + random);
                beginTurn360 = 0;
                is360 = true;
                currentTurn360Delay = 0;
            }
            else
            {
                currentTurn360Delay++;
                beginTurn360 = 0;
            }
        }
        
        // On a first game the pickup is forced ahead once after the start, and the second tutorial
        // shows when the car comes within 20 units of it; the shown flag is only updated in memory
        // here.
        if (isGameStartedFirstTime)
        {
            //360 Tutorial
            if (!isTutorial360 && GameManager.instance.IsGameStarted() && !isShowntutorial360)
            {
                RespawnTurn360();
                isTutorial360 = true;
                is360 = true;
            }

            if (!isShowntutorial360 && Vector3.Distance(currentCar.transform.position, turn360.transform.position) < 20f)
            {
                GameManager.instance.SetSecondTutorial();
                isShowntutorial360 = true;
            }
        }

        // Each power-up fires once when z passes GameManager's start road position plus its
        // offset. Without both power-ups the offsets stay 0 and no RespawnPowerUp handler is
        // subscribed here.
        if (!setFirstPowerUp)
        {
            if (roadPos.position.z > (GameManager.instance.GetStartRoadPosition() + firstPowerUpPosition))
            {
                setFirstPowerUp = true;
                GameManager.instance.ExecuteOnRespawnPowerUps(firstPowerUp);
            }
        }

        if (!setSecondPowerUp)
        {
            if (roadPos.position.z > (GameManager.instance.GetStartRoadPosition() + secondPowerUpPosition))
            {
                setSecondPowerUp = true;
                GameManager.instance.ExecuteOnRespawnPowerUps(secondPowerUp);
            }
        }

        if (!setSectetCarObstacle)
        {
            // The one-off obstacle appears once the player is 10000 units past the start road
            // position.
            if (roadPos.position.z > (GameManager.instance.GetStartRoadPosition() + 10000f))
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

    void Magnet()
    {
        // At 13 seconds of magnet time ratio is 0.1, closing a tenth of the gap each frame; from
        // 130 seconds Lerp clamps at 1 and pulled coins jump onto the car. Coins are pulled within
        // 50 units, power-ups within 60.
        ratio += Time.deltaTime / 130f;

        for (int i = 0; i < coins.Length; i++)
        {
            if (coins[i].activeInHierarchy && Vector3.Distance(currentCar.transform.position, coins[i].transform.position) < 50)
            {
                coins[i].transform.position = Vector3.Lerp(coins[i].transform.position, currentCar.transform.position, ratio);
            }
        }

        // powerUps stays null when the level lacks either power-up.
        if (powerUps == null)
        {
            return;
        }

        for (int j = 0; j < powerUps.Length; j++)
        {
            if (powerUps[j].activeInHierarchy && Vector3.Distance(currentCar.transform.position, powerUps[j].transform.position) < 60)
            {
                powerUps[j].transform.position = Vector3.Lerp(powerUps[j].transform.position, currentCar.transform.position, ratio);
            }
        }
    }

    void RespawnRoads()
    {
        // On a wall-tap road, GameManager reporting both finished and IsWallTap counts as a win;
        // otherwise passing 170 units in without a win or finish ends the stage as a loss.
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

        // At 205 of 230 units the next road is already visible, so the old one is hidden and a new
        // next placed 230 further. First switch: begin becomes 230, road 1 (already at 230) is
        // current, the new next goes to 460.
        if (roadPos.position.z > begin + 205)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") || roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                // Entering a wall-tap road opens its stage and clears the win flag and finished
                // state.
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

            // Remove takes the value: leaving the current road out of the pick means next can
            // never equal it, while the road just hidden stays eligible to be moved ahead.
            roadIndexes.Remove(currentRoad);

            if (isGameStartedFirstTime && !isFirstWallTap)
            {
                // Until the wall-tap tutorial is shown, a first game picks a wall-tap road as soon
                // as the game has started.
                nextRoad = FirstRandomWallTap();
            }
            else
            {
                nextRoad = RandomizeRoads(currentRoad);
            }
           
            // Both pickers return a position in roadIndexes, mapped to a road index here before
            // the current road is appended back.
            nextRoad = roadIndexes[nextRoad];

            roadIndexes.Add(currentRoad);

            // A wall-tap road gets up to two coins, each with coinChance in 101, at 20 and 120
            // units in, using coin slots 0 and 1.
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") || roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                roads[nextRoad].road.transform.localPosition = new Vector3(0, begin + 230, 0);
                for (int i = 0; i < 2; i++)
                {
                    int random = Random.Range(0, 101);
                    if (random < coinChance)
                    {
                        RespawnCoin(roads[nextRoad].road.transform.localPosition, true, i);
                    }

                    Debug.Log("Wall Tap Coin " + random);
                }
            }
            else
            {
                roads[nextRoad].road.transform.localPosition = new Vector3(0, begin + 230, 0);
            }

            roads[nextRoad].road.SetActive(true);       
        }
    }

    int RandomizeRoads(int currentRoad)
    {
        // Returns a position in roadIndexes. After a wall-tap road, or before the start, only
        // normal roads are accepted, so this picker never puts two wall taps in a row. Otherwise
        // wall-tap draws are rejected until the counter reaches wallTapRandomDelay: with delay 3
        // from 0, the fourth is taken. At least eight normal roads remain, so the loop ends.
        bool isRandomized = false;
        int random = -1;

        if (roads[currentRoad].road.CompareTag("Wall Tap Left") || roads[currentRoad].road.CompareTag("Wall Tap Right") || !GameManager.instance.IsGameStarted())
        {
            while (!isRandomized)
            {
                random = Random.Range(0, roadIndexes.Count);
                
                if (!roads[roadIndexes[random]].road.CompareTag("Wall Tap Left") && 
                    !roads[roadIndexes[random]].road.CompareTag("Wall Tap Right"))
                {
                    isRandomized = true;
                } 
            }
        }
        else
        {
            while (!isRandomized)
            {
                random = Random.Range(0, roadIndexes.Count);
                if (roads[roadIndexes[random]].road.CompareTag("Wall Tap Left") || 
                    roads[roadIndexes[random]].road.CompareTag("Wall Tap Right"))
                {
                    if (currentWallTapRandomDelay == wallTapRandomDelay)
                    {
                        isRandomized = true;
                        currentWallTapRandomDelay = 0;
                    }
                    else
                    {
                        currentWallTapRandomDelay++;
                    }
                }
                else
                {
                    isRandomized = true;
                }
            }
        }
        return random;
    }

    int FirstRandomWallTap()
    {
        // Before the start it returns a normal road; after, only a wall-tap road, at least three
        // of which stay in the list. Once a pick happens after the start, isFirstWallTap turns
        // true and later picks go through RandomizeRoads.
        bool isRandomized = false;
        int random = -1;

        while (!isRandomized)
        {
            random = Random.Range(0, roadIndexes.Count);
            if (!GameManager.instance.IsGameStarted())
            {
                if (!roads[roadIndexes[random]].road.CompareTag("Wall Tap Left") &&
                    !roads[roadIndexes[random]].road.CompareTag("Wall Tap Right"))
                {
                    isRandomized = true;
                }
            }
            else
            {
                if (roads[roadIndexes[random]].road.CompareTag("Wall Tap Left") ||
                    roads[roadIndexes[random]].road.CompareTag("Wall Tap Right"))
                {
                    isRandomized = true;
                }
            }
        }

        isFirstWallTap = GameManager.instance.IsGameStarted();
        return random;
    }

    void RespawnObstaclesCollect()
    {
        // Wall-tap window: from the current road's start when the next is a wall tap, until 50 + 5
        // spacings (150 at spacing 20) into a wall-tap road.
        startWallTapObstaclesOffset = begin;
        finishWallTapObstacleOffset = begin + 50f + 5f * obstacleDistance;

        // Each pass 10 units beyond beginObstacle recycles one obstacle obstacles.Length spacings
        // ahead: at spacing 20, once z passes 30 the obstacle at 20 moves to 220, right after the
        // one at 200.
        if (roadPos.position.z > beginObstacle + 10)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") && roadPos.position.z > startWallTapObstaclesOffset)
            {
                // Outside a 360 phase, avoid obstacles near a left wall-tap road stay in x -11.3
                // to -3; collect obstacles use -14 to 14.
                if (obstacles[currentObstacle].CompareTag("Obstacle"))
                {
                    CalculateObstaclePosition(1, 1, 11.3f, -3f);
                }
                else
                {
                    CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                }
            }
            else if (roads[nextRoad].road.CompareTag("Wall Tap Right") && roadPos.position.z > startWallTapObstaclesOffset)
            {
                if (obstacles[currentObstacle].CompareTag("Obstacle"))
                {
                    // Near a right wall-tap road avoid obstacles stay in x 3 to 11.3.
                    CalculateObstaclePosition(1, 1, -3f, 11.3f);
                }
                else
                {
                    CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                }
            }
            else if (roads[currentRoad].road.CompareTag("Wall Tap Left") && roadPos.position.z < finishWallTapObstacleOffset)
            {
                if (obstacles[currentObstacle].CompareTag("Obstacle"))
                {
                    CalculateObstaclePosition(1, 1, 11.3f, -3f);
                }
                else
                {
                    CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                }
            }
            else if (roads[currentRoad].road.CompareTag("Wall Tap Right") && roadPos.position.z < finishWallTapObstacleOffset)
            {
                if (obstacles[currentObstacle].CompareTag("Obstacle"))
                {
                    CalculateObstaclePosition(1, 1, -3f, 11.3f);
                }
                else
                {
                    CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                }
            }
            else if (is360)
            {
                // In a 360 phase the next five obstacles are pinned to x -14 or 14, then the phase
                // ends.
                CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                limitObstaclesCount++;

                if (limitObstaclesCount >= 5)
                {
                    is360 = false;
                    limitObstaclesCount = 0;
                }
            }
            else if (isPillar)
            {
                // The next four obstacles go opposite the pillar: pillar 0 sits at x -20.2, so
                // they use 0 to 14; pillar 1 at 8.7 sends them to -14 to 0.
                if (random == 0)
                {
                    CalculateObstaclePosition(0, 1, commonObstaclesBound, commonObstaclesBound);
                }
                else
                {
                    CalculateObstaclePosition(1, 0, commonObstaclesBound, commonObstaclesBound);
                }

                limitObstaclesCount++;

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

            // Wraps after the last slot; the feature counters count only advances onto an active
            // obstacle, not the wrap to 0.
            if (currentObstacle < obstacles.Length - 1)
            {
                currentObstacle++;
                if (obstacles[currentObstacle].activeInHierarchy)
                {
                    beginPillar++;
                    beginTurn360++;
                    beginCoin++;
                }
            }
            else
            {
                currentObstacle = 0;
            }

            // Restarts the walk animation on the obstacle that becomes next.
            if (obstacles[currentObstacle].CompareTag("Zombie") && obstacles[currentObstacle].activeInHierarchy)
            {
                obstacles[currentObstacle].GetComponent<Animator>().Play("Zombie_Walk");
            }

            beginObstacle += obstacleDistance;
        }
    }

    void RespawnObstacles()
    {
        if (obstacleDistance == 20)
        {
            // Same recycling as RespawnObstaclesCollect with a 5-unit trigger; at spacing 15 the
            // wall-tap window opens 40 units into the road.
            startWallTapObstaclesOffset = begin;
        }
        else
        {
            startWallTapObstaclesOffset = begin + 40f;
        }

        finishWallTapObstacleOffset = begin + 50f + 5f * obstacleDistance;

        if (roadPos.position.z > beginObstacle + 5)
        {
            // Before a left wall-tap road every obstacle goes to x -14 to 0, before a right one to
            // 0 to 14, regardless of tag.
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") && roadPos.position.z > startWallTapObstaclesOffset)
            {
                CalculateObstaclePosition(1, 0, commonObstaclesBound, commonObstaclesBound);
            }
            else if (roads[nextRoad].road.CompareTag("Wall Tap Right") && roadPos.position.z > startWallTapObstaclesOffset)
            {
                CalculateObstaclePosition(0, 1, commonObstaclesBound, commonObstaclesBound);
            }
            else if (roads[currentRoad].road.CompareTag("Wall Tap Left") && roadPos.position.z < finishWallTapObstacleOffset)
            {
                CalculateObstaclePosition(1, 0, commonObstaclesBound, commonObstaclesBound);
            }
            else if (roads[currentRoad].road.CompareTag("Wall Tap Right") && roadPos.position.z < finishWallTapObstacleOffset)
            {
                CalculateObstaclePosition(0, 1, commonObstaclesBound, commonObstaclesBound);
            }
            else if (is360)
            {
                CalculateObstaclePosition(1, 1, commonObstaclesBound, commonObstaclesBound);
                limitObstaclesCount++;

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

                limitObstaclesCount++;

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

            if (currentObstacle < obstacles.Length - 1)
            {
                currentObstacle++;
                if (obstacles[currentObstacle].activeInHierarchy)
                {
                    beginPillar++;
                    beginTurn360++;
                    beginCoin++;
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

    void CalculateObstaclePosition( int leftPosition, int rightPosition, float leftBound = commonObstaclesBound, float rightBound = commonObstaclesBound)
    {
        // leftPosition and rightPosition switch each side of the x range on (1) or off (0), scaled
        // by the bounds: (1, 0) gives -14 to 0. In a 360 phase one of two mirrored ranges is
        // picked, which for (1, 1) at 14 collapse to exactly -14 or 14.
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
        if (obstacles[currentObstacle].CompareTag("Obstacle"))
        {
            float y = Random.Range(0f, 360f);
            obstacles[currentObstacle].transform.localEulerAngles = new Vector3(y, 90, 90);
        }

        // Before the start obstacles move but keep their state, and while GameManager hides
        // obstacles they stay inactive; on avoidance levels each recycle after the start scores a
        // point.
        if (GameManager.instance.IsGameStarted())
        {
            if (!GameManager.instance.GetIsHideObstacles())
            {
                obstacles[currentObstacle].SetActive(true);
            }

            if (isAvoidanceLevel)
            {
                GameManager.instance.IncreaseScore();
            }
        }
    }

    void RespawnPowerUp(int powerUpIndex)
    {
        // Places the requested power-up half a spacing past the farthest obstacle (beginObstacle +
        // 210 at spacing 20) and bobs it between z 1.25 and 2; any index other than firstPowerUp
        // uses the second slot.
        if (powerUpIndex == firstPowerUp)
        {
            powerUps[firstPowerUp].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
            powerUps[firstPowerUp].gameObject.SetActive(true);
            StartCoroutine(Shaking(powerUps[firstPowerUp].transform, powerUps[firstPowerUp].transform.localPosition.z, 2f));
        }
        else
        {
            powerUps[secondPowerUp].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
            powerUps[secondPowerUp].gameObject.SetActive(true);
            StartCoroutine(Shaking(powerUps[secondPowerUp].transform, powerUps[secondPowerUp].transform.localPosition.z, 2f));
        }
    }

    void DisappearingObstacles()
    {
        // All ten go inactive; each comes back when recycled once GameManager stops hiding
        // obstacles.
        for (int i = 0; i < obstacles.Length; i++)
        {
            obstacles[i].SetActive(false);
        }
    }

    void RespawnPillar()
    {
        // Pillar 0 goes to x -20.2 with its coin chance at x -10, pillar 1 to x 8.7 with its coin
        // at x 10, both half a spacing past the farthest obstacle; the other pillar is hidden and
        // coin slot 3 reused.
        random = Random.Range(0, 2);
   
        if (random == 0)
        { 
            // A missing pillar is rebuilt through InstantiatePillar, which also places it.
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

            int random1 = Random.Range(0, 101);
            if (random1 < coinChance)
            {
                RespawnCoin(new Vector3(-10f, pillars[random].transform.localPosition.y, 0), false, 3);
            }

            Debug.Log("Pillars Coin " + random1);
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

            int random2 = Random.Range(0, 101);
            if (random2 < coinChance)
            {
                RespawnCoin(new Vector3(10f, pillars[random].transform.localPosition.y, 0), false, 3);
            }

            Debug.Log("Pillars Coin " + random2);
        }

    }

    void RespawnTurn360()
    {
        // Half a spacing past the farthest obstacle keeps the pickup between obstacle rows.
        turn360.transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance/2, 1.25f);
        turn360.gameObject.SetActive(true);
    }

    void RespawnCoin(Vector3 position, bool wallTap, int index)
    {
        // In wall-tap mode the coin goes to x 12 to 13 for a left-tagged next road or -12 to -11
        // for a right one, 20 + index * 100 past position.y, and nothing happens otherwise. Else
        // it lands within 1.5 of position.x, two spacings past position.y.
        if (wallTap)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left"))
            {
                coins[index].transform.localPosition = new Vector3(Random.Range(12f, 13f), position.y + 20 + index*100, 0f);
                coins[index].gameObject.SetActive(true);
            }
            else if (roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                coins[index].transform.localPosition = new Vector3(Random.Range(-12f, -11f), position.y + 20 + index * 100, 0f);
                coins[index].gameObject.SetActive(true);
            }
        }
        else
        {
            coins[index].transform.localPosition = new Vector3(Random.Range(position.x - 1.5f, position.x + 1.5f), position.y + 2*obstacleDistance, 0f);
            coins[index].gameObject.SetActive(true);
        }
    }

    void RespawnCoinsHiding()
    {
        // Places coin slots 5 to 8 ahead: avoidance levels space them two spacings apart, so at
        // spacing 20 they sit 310, 350, 390 and 430 past beginObstacle; collect levels use one
        // spacing, 210 to 270.
        for (int i = 5; i < coins.Length; i++)
        {
            if (isAvoidanceLevel)
            {
                coins[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length/2 * obstacleDistance + obstacleDistance/2 + i*2*obstacleDistance, 0f);
            }
            else
            {
                coins[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length / 2 * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0f);
            }
            coins[i].SetActive(true);
        }
    }

    void RotateCoin()
    {
        // 10 degrees per frame on every coin, active or not, not scaled by frame time.
        for (int i = 0; i < coins.Length; i++)
        {
            coins[i].transform.Rotate(new Vector3(0, 10f, 0));
        }
    }

    void RespawnSecretCarObstacle()
    {
        // Placed half a spacing past the farthest obstacle, at the same z as the power-ups.
        secretCarObstacle.transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
        secretCarObstacle.gameObject.SetActive(true);
    }

    void SettingWallTapStage()
    {
        GameManager.instance.WallTapZoneIn();

        // The wall-tap tutorial prompt shows only when tutorialWallTapCount is exactly 1.
        if (tutorialWallTapCount < 2 && tutorialWallTapCount > 0)
        {
            GameManager.instance.ShowWallTapTutorial();
        }
    }

    void TutorialWallTap()
    {
        int wallTapIndex;
        // Targets the current road if it is a wall tap, else the next; acts only while fewer than
        // two tutorial taps are done, for a left-tagged road when the car's x is above 0 and a
        // right-tagged road when it is below 0.
        if (roads[currentRoad].road.CompareTag("Wall Tap Left") || roads[currentRoad].road.CompareTag("Wall Tap Right"))
        {
            wallTapIndex = currentRoad;
        }
        else
        {
            wallTapIndex = nextRoad;
        }

        if (tutorialWallTapCount < 2)
        {
            if (roads[wallTapIndex].road.CompareTag("Wall Tap Left"))
            {
                if (currentCar.transform.position.x > 0f)
                {
                    // The keyboard controller is used whenever the mobile one is disabled; either
                    // side passes the same TranslateToWall arguments.
                    if (!currentCar.GetComponent<CarControllerMobile>().enabled)
                        StartCoroutine(currentCar.GetComponent<CarControllerKeyboard>().TranslateToWall(11.9f, -11.25f));
                    else
                        StartCoroutine(currentCar.GetComponent<CarControllerMobile>().TranslateToWall(11.9f, -11.25f));
                    GameManager.instance.WallTapStage(true);

                    // The count is saved at once so tutorial progress survives a restart.
                    tutorialWallTapCount++;
                    PlayerPrefs.SetInt("TutorialWallTapCount", tutorialWallTapCount);
                }
            }
            else if (roads[wallTapIndex].road.CompareTag("Wall Tap Right"))
            {
                if (currentCar.transform.position.x < 0f)
                {
                    if (!currentCar.GetComponent<CarControllerMobile>().enabled)
                        StartCoroutine(currentCar.GetComponent<CarControllerKeyboard>().TranslateToWall(11.9f, -11.25f));
                    else
                        StartCoroutine(currentCar.GetComponent<CarControllerMobile>().TranslateToWall(11.9f, -11.25f));
                    GameManager.instance.WallTapStage(true);

                    tutorialWallTapCount++;
                    PlayerPrefs.SetInt("TutorialWallTapCount", tutorialWallTapCount);
                }
            }
        }
    }

    void FinishedWallTapLose()
    {
        // The car is taken off the wall only while the stage is active; either way the same
        // message shows and the stage is marked finished.
        if (GameManager.instance.IsWallTap())
        {
            GameManager.instance.WallTapStage(false);
            if (!currentCar.GetComponent<CarControllerMobile>().enabled)
            StartCoroutine(currentCar.GetComponent<CarControllerKeyboard>().TranslateFromWall());
            else
            StartCoroutine(currentCar.GetComponent<CarControllerMobile>().TranslateFromWall());
            GameManager.instance.FinishWallTap("Try again later!");
            GameManager.instance.WallTapStageFinished(true);
        }
        else
        {
            GameManager.instance.FinishWallTap("Try again later!");
            GameManager.instance.WallTapStageFinished(true);
        }
    }

    void FinishedWallTapWin()
    {
        // Ends the stage, takes the car off the wall and counts a wall-tap quest step.
        GameManager.instance.WallTapStage(false);
        if (!currentCar.GetComponent<CarControllerMobile>().enabled)
        StartCoroutine(currentCar.GetComponent<CarControllerKeyboard>().TranslateFromWall());
        else
        StartCoroutine(currentCar.GetComponent<CarControllerMobile>().TranslateFromWall());
        GameManager.instance.IncreaseQuest(QuestInfo.Type.WallTap);
    }
}
