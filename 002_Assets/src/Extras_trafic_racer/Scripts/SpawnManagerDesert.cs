/*
 * Builds a looping road of pooled segments, obstacles, pillars, a 360 turn, coins, power-ups and
 * one secret car obstacle, then moves them ahead of the car as roadPos travels. Start instantiates
 * every pool once. After that, Update compares roadPos.position.z with thresholds kept as local y
 * offsets (begin for road segments, beginObstacle for obstacles) and repositions whatever has
 * fallen behind. Each obstacle recycle also advances the beginPillar, beginTurn360 and beginCoin
 * counters, which decide when the special pieces appear. Wall-tap segments are marked by tags, and
 * their start, win and loss are reported to GameManager.instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnManagerDesert : MonoBehaviour
{
    [SerializeField]
    private LevelSettings[] soLevelSettings;
    private LevelSettings levelSettings;

    /// <summary>
    /// Default half-width for obstacle x placement, so obstacles land between -11.5 and 11.5 unless
    /// narrower bounds are passed.
    /// </summary>
    private const float commonObstaclesBound = 11.5f;

    private Vector3 carSpawnPosition = new Vector3(0, 0.53f, 0);
    private GameObject[] roadPrefabs;
    /// <summary>
    /// Pool of 13 road segments spaced 230 units apart; only the current and the next segment are
    /// active at any time.
    /// </summary>
    private Roads[] roads;
    /// <summary>
    /// Positions of the segments that can be picked as the next road. The current segment is
    /// removed only while the pick is made, so the next segment always differs from it.
    /// </summary>
    private List<int> roadIndexes;
    private GameObject[] obstaclePrefabs;
    /// <summary>
    /// Ring of obstacles recycled in array order through currentObstacle; each one is moved one
    /// full ring ahead when the road passes it.
    /// </summary>
    private GameObject[] obstacles;
    /// <summary>
    /// Every obstacle instance created for the level; obstacles and the collect/avoid arrays hold
    /// references into this list.
    /// </summary>
    private List<GameObject> levelObstacles;
    private GameObject[] obstaclesCollect;
    private GameObject[] obstaclesAvoid;
    GameObject pillarLeftPrefab;
    GameObject pillarRightPrefab;
    /// <summary>
    /// Index 0 holds the right-pillar prefab instance and index 1 the left one; RespawnPillar shows
    /// one and hides the other.
    /// </summary>
    GameObject[] pillars;
    GameObject turn360Prefab;
    GameObject turn360;
    [SerializeField]
    private GameObject coinPrefab;
    /// <summary>
    /// Nine pooled coins with fixed roles: 0 and 1 for wall-tap segments, 2 for the 360 turn, 3 for
    /// pillars, 4 for the periodic coin, and 5 to 8 for the hide power-up.
    /// </summary>
    private GameObject[] coins;
    [SerializeField]
    private GameObject secretCarObstaclePrefab;
    private GameObject secretCarObstacle;
    bool setSectetCarObstacle;
    GameObject shieldPrefab;
    GameObject hidingPrefab;
    private GameObject[] powerUps;
    private int firstPowerUp;
    private int secondPowerUp;
    /// <summary>
    /// Distances past GameManager's start road position at which each power-up event is raised,
    /// drawn once in InstantiatePowerUps.
    /// </summary>
    private int firstPowerUpPosition;
    private int secondPowerUpPosition;
    private bool setFirstPowerUp;                   
    private bool setSecondPowerUp;
    [SerializeField]
    private int coinChance;         
    
    [Header("Elements Spawn Settings")]
    [Header("Wall Tap")]
    [SerializeField]
    private int wallTapRandomDelay;         
    [SerializeField]
    private int currentWallTapRandomDelay;

    public Transform roadPos;

    private int currentRoad;
    private int nextRoad;

    /// <summary>
    /// Local y of the segment now being driven on; it moves forward by 230 each time a segment is
    /// recycled.
    /// </summary>
    private float begin;

    private int currentObstacle;
    /// <summary>
    /// Local y threshold for the next obstacle recycle; it grows by obstacleDistance after each
    /// recycle.
    /// </summary>
    private float beginObstacle;

    private int obstacleDistance;

    private float startWallTapObstaclesOffset;
    private float finishWallTapObstacleOffset;

    /// <summary>
    /// These counters count recycled obstacles (when the next obstacle is active) since the last
    /// pillar, 360 turn or periodic coin.
    /// </summary>
    private float beginPillar;
    private float beginTurn360;
    private float beginCoin;

    private GameObject currentCar;

    private bool isWallTapWin;
    private bool is360;
    private bool isPillar;
    /// <summary>
    /// Shared by the 360 and pillar phases to count how many obstacles were placed in the
    /// restricted pattern before the phase ends.
    /// </summary>
    private int limitObstaclesCount;
    private int limitPillarCount;

    /// <summary>
    /// Side of the last pillar (0 or 1), read later by obstacle placement to keep obstacles on the
    /// opposite half.
    /// </summary>
    private int random;

    private bool isAvoidanceLevel;

    [Header("360")]
    [SerializeField]
    private int turn360Delay;
    [SerializeField]
    private int currentTurn360Delay;

    [Header("Ball")]
    [SerializeField]
    private int ballDelay;
    [SerializeField]
    private int currentBallDelay;

    bool isGameStartedFirstTime;
    bool isTutorial360;
    bool isShowntutorial360;
    bool isFirstWallTap;
    bool hasMagnet;

    /// <summary>
    /// Lerp factor used by Magnet. It grows every frame and is never reset here, so coins are
    /// pulled harder the longer the run lasts.
    /// </summary>
    private float ratio;

    /// <summary>
    /// levelSettings must be set here because Unity calls OnEnable after Awake and before Start,
    /// and OnEnable already reads levelSettings. TemporaryGift == 1 selects the temporary car's
    /// settings.
    /// </summary>
    private void Awake()
    {
        if (PlayerPrefs.GetInt("TemporaryGift") == 1)
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("TempCar")];
        } 
        else
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("Current Car")];
        }
    }

    /// <summary>
    /// Pools are created in this order before the first Update. RotateCoin and Magnet iterate
    /// coins, and the turn-360 and secret-car objects must exist before Update can reposition them.
    /// </summary>
    private void Start()
    {
        begin = 0;

        CheckMagnet();

        isGameStartedFirstTime = PlayerPrefs.GetInt("GameStartedFirstTime") == 1;
        isShowntutorial360 = PlayerPrefs.GetInt("Shown360Tutorial") == 1;
        isFirstWallTap = PlayerPrefs.GetInt("ShownWallTapTutorial") == 1;

        limitObstaclesCount = 0;

        if (PlayerPrefs.GetInt("TemporaryGift") == 1)
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("TempCar")];
        } 
        else
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("Current Car")];
        }

        currentCar = Instantiate(levelSettings.carPrefab, carSpawnPosition, Quaternion.identity);
        currentCar.transform.localScale = new Vector3(1f, 1f, 1f);

        InitRoads();
        InitObstacles();

        // Pillars exist only on levels with hasJymkhana; Update spawns pillars under the same
        // flag, so pillars stays null on other levels.
        if (levelSettings.hasJymkhana)
        {
            pillarLeftPrefab = levelSettings.pillarLeft;
            pillarRightPrefab = levelSettings.pillarRight;
            pillars = new GameObject[2];
            InstantiatePillar(new Vector3(6, 0f, 100), roadPos.transform);
        }
        InstantiateTurn360();
        InstatiateSecretCarObstacle();
        coins = new GameObject[9];
        InstantiateCoin();

        // Power-ups are created only when both flags are set, which matches the condition used for
        // the event subscriptions in OnEnable and OnDisable.
        if (levelSettings.hasShield && levelSettings.hasHiding)
        {
            InstantiatePowerUps();
        }
    }

    private void CheckMagnet()
    {
        hasMagnet = (PlayerPrefs.GetInt("Has Magnet") == 1) || (PlayerPrefs.GetInt("Temp Magnet") == 1);
    }

    /// <summary>
    /// The hide and power-up events are wired only for levels that created power-ups, so
    /// RespawnPowerUp never runs against a null powerUps array.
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
    /// Prefabs are assigned in a cycle. With 3 prefabs, segments 0 to 12 use prefabs 0,1,2,0,1,2
    /// and so on. All segments start inactive, and only segments 0 and 1 are switched on.
    /// </summary>
    private void InitRoads()
    {
        roadPrefabs = levelSettings.roads;

        int currentRoadPrefab = 0;

        roads = new Roads[13];
        roadIndexes = new List<int>();

        for (int i = 0; i < roads.Length; i++)
        {
            if (currentRoadPrefab > roadPrefabs.Length - 1)
            {
                currentRoadPrefab = 0;
            }

            // The segment is placed in world space here and moved again in local space when it is
            // chosen as the next road.
            GameObject road = Instantiate(roadPrefabs[currentRoadPrefab], new Vector3(0, begin + i * 230, 0), Quaternion.identity);
            roads[i] = new Roads(road);
            roads[i].road.transform.SetParent(roadPos);
            roads[i].road.SetActive(false);
            roads[i].leftArrow.SetActive(false);
            roads[i].rightArrow.SetActive(false);

            // The list is filled with 0 to 12 in order, so index and segment number match until
            // RespawnRoads starts reshuffling it.
            roadIndexes.Insert(i, i);

            currentRoadPrefab++;
        }

        roads[0].road.transform.localPosition = new Vector3(0, begin, 0);
        roads[0].road.SetActive(true);
        roads[1].road.transform.localPosition = new Vector3(0, begin + 230, 0);
        roads[1].road.SetActive(true);

        currentRoad = 0;
        nextRoad = 1;

        // Segments 3, 4, 8 and 9 become wall-tap segments. The road tag gives the side, the
        // matching border gets the "Wall Tap" tag, and the arrow on that side is shown.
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

    /// <summary>
    /// The level type comes from the tag on the first obstacle prefab: Zombie or Snowman means a
    /// collect level, and anything else means an avoidance level.
    /// </summary>
    private void InitObstacles()
    {
        obstaclePrefabs = levelSettings.obstacles;

        if (obstaclePrefabs[0].CompareTag("Zombie") || obstaclePrefabs[0].CompareTag("Snowman"))
        {
            isAvoidanceLevel = false;
        } 
        else
        {
            isAvoidanceLevel = true;
        }
      
        beginObstacle = 20;

        if (isAvoidanceLevel)
        {
            // Early races (race count 5 or less) get 5 obstacles 40 apart; later races get 6
            // obstacles only 25 apart, which makes the road denser.
            if (GameManager.instance.GetRaceCount() <= 5)
            {
                obstacleDistance = 40;
                obstacles = new GameObject[5];
            }
            else
            {
                obstacleDistance = 25;
                obstacles = new GameObject[6];
            }
            levelObstacles = new List<GameObject>();

            int obstaclePrefabIndex = 0;
            int count = 0;

            for (int i = 0; i < obstacles.Length; i++)
            {
                // Each avoidance obstacle uses its own prefab, so levelSettings.obstacles needs at
                // least as many entries as the ring has slots.
                levelObstacles.Insert(i, Instantiate(obstaclePrefabs[obstaclePrefabIndex], new Vector3(0, 20, 0), Quaternion.identity));
                levelObstacles[i].transform.SetParent(roadPos);
                levelObstacles[i].SetActive(false);

                count++;
                obstaclePrefabIndex++;

                levelObstacles[i].transform.localEulerAngles = new Vector3(270, 90, 90);
            }

            SettingObstacles(0);
            // A pillar becomes possible only after twice the ring size of obstacle recycles, for
            // example 10 recycles with 5 obstacles.
            limitPillarCount = 2 * obstacles.Length;
            currentObstacle = 0;
        } 
        else
        {
            obstacleDistance = 20;
            obstaclesCollect = new GameObject[6];
            obstaclesAvoid = new GameObject[4];
            obstacles = new GameObject[10];

            int obstaclePrefabIndex = 0;
            int count = 0;

            levelObstacles = new List<GameObject>();

            // Builds 10 instances. Prefabs 0 to 2 are used twice each, giving the first 6
            // instances (the collect set), and prefabs 3 to 6 once each, giving the last 4 (the
            // avoid set).
            for (int i = 0; i < obstaclesCollect.Length + obstaclesAvoid.Length; i++)
            {
                levelObstacles.Insert(i, Instantiate(obstaclePrefabs[obstaclePrefabIndex], new Vector3(0, 20, 0), Quaternion.identity));
                levelObstacles[i].transform.SetParent(roadPos);
                levelObstacles[i].SetActive(false);

                count++;

                if (obstaclePrefabIndex < 3)
                {
                    if (count == 2)
                    {
                        obstaclePrefabIndex++;
                        count = 0;
                    }
                }
                else
                {
                    if (count == 1)
                    {
                        obstaclePrefabIndex++;
                        count = 0;
                    }
                }
                
            }

            // On collect levels a pillar waits for 5 + 10 = 15 obstacle recycles.
            limitPillarCount = 5 + obstaclesCollect.Length + obstaclesAvoid.Length;

            SettingObstaclePosition();
        }

        currentObstacle = 0;
    }

    /// <summary>
    /// Takes obstacles from levelObstacles starting at the given offset and lays them out at y =
    /// 20, 20 + d, 20 + 2d and so on with random x. The shuffle afterwards changes only the recycle
    /// order, not these positions.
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
    /// Interleaves the two sets into the 10 ring slots. Each slot takes from a set chosen by a near
    /// coin flip, and falls back to the other set once the chosen one runs out, so all 6 collect
    /// and all 4 avoid obstacles are placed.
    /// </summary>
    private void SettingObstaclePosition()
    {
        SettingObstaclesAvoidence();
        SettingObstaclesCollect();

        int indexCollect = 0;
        int indexAvoid = 0;

        for (int i = 0; i < obstaclesAvoid.Length + obstaclesCollect.Length; i++)
        {
            if (Random.Range(0, 101) < 50)
            {
                if (indexCollect < obstaclesCollect.Length)
                {
                    Debug.Log(11);

                    // Collect items use x within ±9 and keep their rotation; avoid items below use
                    // the wider ±11.3 and get a random spin.
                    obstaclesCollect[indexCollect].transform.localPosition = new Vector3(Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesCollect[indexCollect];
                    indexCollect++;
                } 
                else
                {
                    Debug.Log(12);

                    obstaclesAvoid[indexAvoid].transform.localPosition = new Vector3(Random.Range(-11.3f, 11.3f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesAvoid[indexAvoid];

                    float rotateZ = Random.Range(0f, 360f);
                    obstaclesAvoid[indexAvoid].transform.localEulerAngles = new Vector3(rotateZ, 90, 90);

                    indexAvoid++;
                }
            }
            else
            {
                if (indexAvoid < obstaclesAvoid.Length)
                {
                    Debug.Log(21);

                    obstaclesAvoid[indexAvoid].transform.localPosition = new Vector3(Random.Range(-11.3f, 11.3f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesAvoid[indexAvoid];

                    float rotateZ = Random.Range(0f, 360f);
                    obstaclesAvoid[indexAvoid].transform.localEulerAngles = new Vector3(rotateZ, 90, 90);

                    indexAvoid++;
                }
                else
                {
                    Debug.Log(22);

                    obstaclesCollect[indexCollect].transform.localPosition = new Vector3(Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesCollect[indexCollect];
                    indexCollect++;
                }
            }
        }
    }

    /// <summary>
    /// Must run after SettingObstaclesAvoidence only in the sense that both read fixed slices of
    /// levelObstacles: collect takes indexes 0 to 5, and avoid takes 6 to 9.
    /// </summary>
    private void SettingObstaclesCollect()
    {
        for (int i = 0; i < obstaclesCollect.Length; i++)
        {
            obstaclesCollect[i] = levelObstacles[i];
        }

        Shuffle(obstaclesCollect);
    }

    private void SettingObstaclesAvoidence()
    {
        for (int i = 0; i < obstaclesAvoid.Length; i++)
        {
            obstaclesAvoid[i] = levelObstacles[i + obstaclesCollect.Length];
        }

        Shuffle(obstaclesAvoid);
    }

    /// <summary>
    /// Fisher–Yates shuffle in place. Random.Range with int arguments excludes its upper bound, so
    /// randomIndex runs from i to Length - 1.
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
    /// Creates whichever pillar slots are still empty, both at the same position, then parents and
    /// places both slots there. beginPillar is reset, so the pillar wait starts over.
    /// </summary>
    public void InstantiatePillar(Vector3 position, Transform road)
    {
        for (int i = 0; i < pillars.Length; i++)
        {
            if (!pillars[0])
            {
                pillars[0] = Instantiate(pillarRightPrefab, position, Quaternion.Euler(0, 90, 0));
            }

            if (!pillars[1])
            {
                pillars[1] = Instantiate(pillarLeftPrefab, position, Quaternion.Euler(0, 90, 0));
            }

            pillars[i].transform.SetParent(road);
            pillars[i].transform.localPosition = position;
        }
        beginPillar = 0;
    }

    private void InstantiateTurn360()
    {
        turn360Prefab = levelSettings.turn360;
        // The turn is parked at y -100, behind the start of the road, until RespawnTurn360 moves
        // it ahead.
        turn360 = Instantiate(turn360Prefab, new Vector3(0, -100, 1.25f), turn360Prefab.transform.rotation);
        turn360.transform.SetParent(roadPos);
        turn360.transform.localRotation = turn360Prefab.transform.rotation;
        turn360.transform.localPosition = new Vector3(0, -100, 1.25f);
        beginTurn360 = 0;
        // Starts an endless bob of the turn's z between its current z (1.25) and 2.
        StartCoroutine(Shaking(turn360.transform, turn360.transform.localPosition.z, 2f));
    }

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

    private void InstatiateSecretCarObstacle()
    {
        secretCarObstacle = Instantiate(secretCarObstaclePrefab, new Vector3(0, 0, 0), Quaternion.identity);
        secretCarObstacle.transform.SetParent(roadPos);
        secretCarObstacle.transform.localRotation = secretCarObstaclePrefab.transform.rotation;
        secretCarObstacle.transform.localPosition = secretCarObstaclePrefab.transform.position;
        secretCarObstacle.SetActive(false);
    }

    /// <summary>
    /// Avoidance levels get both power-ups in random order. The first fires 1700 to 3199 units into
    /// the run and the second 5000 to 6499. Collect levels get only the shield, and
    /// setSecondPowerUp is preset so the second event never fires.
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
    /// Moves z back and forth between minPosition and maxPosition at three times game-time speed,
    /// each frame, for as long as the object and this behaviour keep running.
    /// </summary>
    private IEnumerator Shaking(Transform go, float minPosition, float maxPosition)
    {
        while (true)
        {
            go.localPosition = new Vector3(go.localPosition.x, go.localPosition.y, minPosition + Mathf.PingPong(3 * Time.time, maxPosition - minPosition));
            yield return null;
        }
    }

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

        // Periodic coin after 20 counted recycles, placed about half a ring ahead. With 5
        // obstacles 40 apart, y = beginObstacle + 2*40 + 20 = beginObstacle + 100. The divisions
        // are integer, so 25 / 2 gives 12.
        if (beginCoin >= 20)
        {
            Vector3 position = new Vector3(Random.Range(-9f, 9f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2, 0);
            RespawnCoin(position, false, 4);
            beginCoin = 0;
        }

        // Pillars are kept off wall-tap segments (current or next) and away from an active 360
        // phase.
        if (levelSettings.hasJymkhana &&
            beginPillar >= limitPillarCount &&
            !roads[currentRoad].road.CompareTag("Wall Tap Left") &&
            !roads[currentRoad].road.CompareTag("Wall Tap Right") &&
            !roads[nextRoad].road.CompareTag("Wall Tap Left") &&
            !roads[nextRoad].road.CompareTag("Wall Tap Right") &&
            !is360)
            {
            
            // ballDelay eligible moments are skipped before a pillar is placed; for example, with
            // ballDelay 2 the third one spawns. Each skip also resets beginPillar, so another
            // limitPillarCount recycles must pass.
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

        // The 360 turn needs 15 counted recycles, no wall tap on the current or next segment, and
        // no pillar phase, then applies the same skip counter using turn360Delay.
        if (beginTurn360 >= 15 &&
            !roads[currentRoad].road.CompareTag("Wall Tap Left") &&
            !roads[currentRoad].road.CompareTag("Wall Tap Right") &&
            !roads[nextRoad].road.CompareTag("Wall Tap Left") &&
            !roads[nextRoad].road.CompareTag("Wall Tap Right") &&
            !isPillar)
        {
            
            if (currentTurn360Delay == turn360Delay)
            {
                RespawnTurn360();
                int chance = Random.Range(0, 101);
                if (chance < coinChance)
                {
                    RespawnCoin(turn360.transform.localPosition, false, 2);
                }
                Debug.Log("Turn 360 " + chance);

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

        // First-run tutorial. Once the game starts, a 360 turn is spawned one time. When the car
        // comes within 20 units of it, GameManager shows the second tutorial and this script stops
        // checking.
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

        // Power-ups are triggered through a GameManager event instead of directly; RespawnPowerUp
        // is subscribed only on levels that created power-ups.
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

        // The secret car obstacle appears once per run, 10000 units past the start road position.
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
    /// Coins within 50 units and power-ups within 60 units move a fraction ratio of the way to the
    /// car each frame. After 75 seconds ratio is 0.5, so they cover half the remaining gap per
    /// frame.
    /// </summary>
    private void Magnet()
    {
        ratio += Time.deltaTime / 150;

        for (int i = 0; i < coins.Length; i++)
        {
            if (coins[i].activeInHierarchy)
            {
                if (Vector3.Distance(currentCar.transform.position, coins[i].transform.position) < 50)
                {
                    coins[i].transform.position = Vector3.Lerp(coins[i].transform.position, currentCar.transform.position, ratio);
                }
            }
        }

        // powerUps stays null on levels without both shield and hiding.
        if (powerUps == null)
        {
            return;
        }

        for (int i = 0; i < powerUps.Length; i++)
        {
            if (powerUps[i].activeInHierarchy)
            {
                if (Vector3.Distance(currentCar.transform.position, powerUps[i].transform.position) < 60)
                {
                    powerUps[i].transform.position = Vector3.Lerp(powerUps[i].transform.position, currentCar.transform.position, ratio);
                }
            }
        }
    }

    /// <summary>
    /// Drives both the wall-tap outcome and segment recycling. While on a wall-tap segment it
    /// reports a win as soon as GameManager marks the stage finished, and a loss once 170 units in
    /// without a win. At 205 units in it moves to the next segment and places a new one 230 units
    /// ahead.
    /// </summary>
    private void RespawnRoads()
    {
        if (roads[currentRoad].road.CompareTag("Wall Tap Left") || roads[currentRoad].road.CompareTag("Wall Tap Right"))
        {
            if (GameManager.instance.IsWallTapFinished() && GameManager.instance.IsWallTap())
            {
                isWallTapWin = true;
                FinishedWallTapWin();
            }

            // The loss check stays on until GameManager reports the stage finished, which
            // FinishedWallTapLose sets so the loss is reported once.
            if (roadPos.position.z > begin + 170)
            {
                if (!isWallTapWin && !GameManager.instance.IsWallTapFinished())
                {
                    GameManager.instance.WallTapStageFinished(false);
                    FinishedWallTapLose();
                }
            }
        }

        if (roadPos.position.z > begin + 205)
        {
            // Entering a wall-tap segment opens the zone and clears the previous win so the new
            // stage starts undecided.
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") || roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                SettingWallTapStage();
                begin = begin + 230;
                isWallTapWin = false;
                GameManager.instance.WallTapStageFinished(false);
            }
            else
            {
                begin = begin + 230;
            }

            roads[currentRoad].road.SetActive(false);

            currentRoad = nextRoad;
            // The new current segment is left out of the pick and added back right after, so the
            // next segment can be any other segment, including the one just deactivated.
            roadIndexes.Remove(currentRoad);

            if (isGameStartedFirstTime && !isFirstWallTap)
            {
                nextRoad = FirstRandomWallTap();
            } 
            else
            {
                nextRoad = RandomizeRoads(currentRoad);
            }

            // The pickers return a position in roadIndexes, not a segment number, so it is
            // translated here before use.
            nextRoad = roadIndexes[nextRoad];
            roadIndexes.Add(currentRoad);

            if (roads[nextRoad].road.CompareTag("Wall Tap Left") || roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                roads[nextRoad].road.transform.localPosition = new Vector3(0, begin + 230, 0);

                // Each of the two wall-tap coins (indexes 0 and 1) is rolled on its own against
                // coinChance.
                for (int i = 0; i < 2; i++)
                {
                    int chance = Random.Range(0, 101);
                    if (chance < coinChance)
                    {
                        RespawnCoin(roads[nextRoad].road.transform.localPosition, true, i);
                    }
                    Debug.Log("Wall Tap Coin " + chance);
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
    /// Returns a position in roadIndexes. After a wall-tap segment, or before the game starts, only
    /// normal segments are accepted, so wall taps never come back to back. Otherwise a drawn
    /// wall-tap segment is accepted only when the rejection counter reaches wallTapRandomDelay; for
    /// example, with a delay of 3, three wall-tap draws are rejected and the fourth is kept. The
    /// loop ends because 9 of the 13 segments are normal.
    /// </summary>
    private int RandomizeRoads(int currentRoad)
    {
        bool finishLoop = false;
        int indexRandom = -1;

        if (roads[currentRoad].road.CompareTag("Wall Tap Left") ||
            roads[currentRoad].road.CompareTag("Wall Tap Right") ||
            !GameManager.instance.IsGameStarted())
        {
            while (!finishLoop)
            {
                indexRandom = Random.Range(0, roadIndexes.Count);

                if (!roads[roadIndexes[indexRandom]].road.CompareTag("Wall Tap Left") &&
                    !roads[roadIndexes[indexRandom]].road.CompareTag("Wall Tap Right"))
                {
                    finishLoop = true;
                }
            }
        } 
        else
        {
            while (!finishLoop)
            {
                indexRandom = Random.Range(0, roadIndexes.Count);

                if (roads[roadIndexes[indexRandom]].road.CompareTag("Wall Tap Left")
                || roads[roadIndexes[indexRandom]].road.CompareTag("Wall Tap Right"))
                {
                    if (currentWallTapRandomDelay == wallTapRandomDelay)
                    {
                        finishLoop = true;
                        currentWallTapRandomDelay = 0;
                    }
                    else 
                    {
                        currentWallTapRandomDelay++;
                    }
                } 
                else
                {
                    finishLoop = true;
                }
            }
        }

        return indexRandom;
    }

    /// <summary>
    /// Before the game starts this picks only normal segments; after it starts it forces a wall-tap
    /// segment. isFirstWallTap then becomes true, so later picks go through RandomizeRoads.
    /// </summary>
    private int FirstRandomWallTap()
    {
        bool finishLoop = false;
        int indexRandom = -1;

        while (!finishLoop)
        {
            indexRandom = Random.Range(0, roadIndexes.Count);

            if (!GameManager.instance.IsGameStarted())
            {
                if (!roads[roadIndexes[indexRandom]].road.CompareTag("Wall Tap Left") &&
                    !roads[roadIndexes[indexRandom]].road.CompareTag("Wall Tap Right"))
                {
                    finishLoop = true;
                }
            }
            else
            {
                if (roads[roadIndexes[indexRandom]].road.CompareTag("Wall Tap Left")
                    || roads[roadIndexes[indexRandom]].road.CompareTag("Wall Tap Right"))
                {
                    finishLoop = true;
                }
            }
        }

        isFirstWallTap = GameManager.instance.IsGameStarted();
        return indexRandom;
    }

    /// <summary>
    /// Collect-level recycling. On the approach to a wall tap (from begin) and up to begin + 150 on
    /// a wall-tap segment (with distance 20), items tagged Obstacle are kept on the wall side. For
    /// example, bounds (11.3, -3) give x from -11.3 to -3. Other items use the full width.
    /// </summary>
    private void RespawnObstaclesCollect()
    {
        startWallTapObstaclesOffset = begin;
        finishWallTapObstacleOffset = begin + 50 + 5 * obstacleDistance;

        if (roadPos.position.z > beginObstacle + 10)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") && roadPos.position.z > startWallTapObstaclesOffset)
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
            else if (roads[nextRoad].road.CompareTag("Wall Tap Right") && roadPos.position.z > startWallTapObstaclesOffset)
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
                // With the pillar on side 0, the range [0, 11.5] puts obstacles on the right half;
                // with side 1 they go on [-11.5, 0]. This lasts for four obstacles.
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

            // The ring index wraps to 0 after the last slot. The special-spawn counters move only
            // on a non-wrapping step when the next obstacle is active, so hidden or
            // not-yet-started obstacles do not count.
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

            // Zombie obstacles restart their walk animation when they become the next obstacle in
            // line.
            if (obstacles[currentObstacle].CompareTag("Zombie") && obstacles[currentObstacle].activeInHierarchy)
            {
                obstacles[currentObstacle].GetComponent<Animator>().Play("Zombie_Walk");
            }

            beginObstacle += obstacleDistance;
        }
    }

    /// <summary>
    /// Avoidance-level recycling, which works like the collect version. The wall-tap window starts
    /// 40 units into the approach and ends at begin + 250 with distance 40, or begin + 175 with
    /// distance 25. Obstacles are kept to x from -11.5 to -2.5 or from 2.5 to 11.5.
    /// </summary>
    private void RespawnObstacles()
    {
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
        
        // Recycling here waits until 15 units past the threshold, compared with 10 on collect
        // levels.
        if (roadPos.position.z > beginObstacle + 15)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") && roadPos.position.z > startWallTapObstaclesOffset)
            {
                CalculateObstaclePosition(1, 1, commonObstaclesBound, -2.5f);
            }
            else if (roads[nextRoad].road.CompareTag("Wall Tap Right") && roadPos.position.z > startWallTapObstaclesOffset)
            {
                CalculateObstaclePosition(1, 1, -2.5f, commonObstaclesBound);
            }
            else if (roads[currentRoad].road.CompareTag("Wall Tap Left") && roadPos.position.z < finishWallTapObstacleOffset)
            {
                CalculateObstaclePosition(1, 1, commonObstaclesBound, -2.5f);
            }
            else if (roads[currentRoad].road.CompareTag("Wall Tap Right") && roadPos.position.z < finishWallTapObstacleOffset)
            {
                CalculateObstaclePosition(1, 1, -2.5f, commonObstaclesBound);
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

    /// <summary>
    /// Moves the current obstacle one full ring ahead of beginObstacle. For example, beginObstacle
    /// 20 with 10 obstacles 20 apart gives y = 220. leftPosition or rightPosition set to 0
    /// collapses that side of the x range to the centre.
    /// </summary>
    private void CalculateObstaclePosition(int leftPosition, int rightPosition, float leftBound = commonObstaclesBound, float rightBound = commonObstaclesBound)
    {
        // In a 360 phase, full bounds make both ranges degenerate, so x is exactly -11.5 or 11.5
        // and the centre of the road stays open.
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

        // Obstacles are repositioned before the game starts but stay hidden until it does, and
        // they stay hidden while GameManager reports the hide effect. Only avoidance levels score
        // per recycled obstacle.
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

    /// <summary>
    /// Places the requested power-up half a spacing beyond one full ring ahead, then starts its bob
    /// between z 1.25 and 2.
    /// </summary>
    private void RespawnPowerUp(int powerUpIndex)
    {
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

    /// <summary>
    /// Hide event handler. Every obstacle is switched off, and CalculateObstaclePosition keeps them
    /// off while the hide flag is set.
    /// </summary>
    private void DisappearingObstacles()
    {
        for (int i = 0; i < obstacles.Length; i++)
        {
            obstacles[i].SetActive(false);
        }
    }

    /// <summary>
    /// Picks a side at random, puts that pillar half a spacing beyond one full ring ahead (slot 0
    /// at x -20.2, slot 1 at x 8.7), hides the other slot, and may add coin 3 at x -10 or 10 beside
    /// it. The chosen side is kept in random for obstacle placement.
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
            int chance = Random.Range(0, 101);
            if (chance < coinChance)
            {
                RespawnCoin(new Vector3(-10, pillars[random].transform.localPosition.y, 0), false, 3);
            }
            Debug.Log("Pillars Coin " + chance);
        }
        else if (random == 1)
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
            int chance = Random.Range(0, 101);
            if (chance < coinChance)
            {
                RespawnCoin(new Vector3(10, pillars[random].transform.localPosition.y, 0), false, 3);
            }
            Debug.Log("Pillars Coin " + chance);
        }
        
    }

    /// <summary>
    /// Same forward placement as the other special pieces, with x within ±7 and z at the bob base
    /// of 1.25.
    /// </summary>
    private void RespawnTurn360()
    {
        turn360.transform.localPosition = new Vector3(Random.Range(-7f, 7f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
        turn360.gameObject.SetActive(true);
    }

    /// <summary>
    /// Wall-tap coins go near the wall named by the next segment's tag: x 12 to 13 for left, -12 to
    /// -11 for right. Coin i goes 20 + i*100 units into that segment, so coin 0 lands at +20 and
    /// coin 1 at +120. Other coins land within ±1.5 of the given x, one spacing ahead; the integer
    /// math 2 * 25 / 2 gives 25.
    /// </summary>
    private void RespawnCoin(Vector3 position, bool wallTap, int index)
    {
        if (wallTap)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left"))
            {
                coins[index].transform.localPosition = new Vector3(Random.Range(12f, 13f), position.y + 20 + index* 100, 0);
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
    /// Hide event handler. Coins 5 to 8 are laid out one spacing apart, starting about half a ring
    /// ahead. With 5 obstacles 40 apart, coin 5 sits at beginObstacle + 80 + 20 + 200.
    /// </summary>
    private void RespawnCoinsHiding()
    {
        for (int i = 5; i < coins.Length; i++)
        {
            if (isAvoidanceLevel)
            {
                coins[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
            }
            else
            {
                coins[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
            }
            coins[i].SetActive(true);
        }
    }

    /// <summary>
    /// Turns every coin 10 degrees about its y axis each frame, whether the coin is active or not,
    /// so the spin speed follows the frame rate.
    /// </summary>
    private void RotateCoin()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            coins[i].transform.Rotate(new Vector3(0f, 10f, 0f));
        }
    }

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
    /// Loss path. If the wall-tap stage is still active, it is closed and the car is moved back off
    /// the wall by whichever controller is driving: keyboard when the mobile controller is
    /// disabled, otherwise mobile. Both paths show the retry message and mark the stage finished,
    /// which stops RespawnRoads from reporting the loss again.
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
    /// Win path. The stage is closed and the car is moved off the wall the same way as on a loss,
    /// and the wall-tap quest is advanced instead of showing a message.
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
