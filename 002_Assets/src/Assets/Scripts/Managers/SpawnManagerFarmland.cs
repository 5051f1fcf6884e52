/*
 * Runs an endless track by recycling fixed pools of road pieces, obstacles, coins, pillars, a
 * 360-turn pickup, power-ups and one secret obstacle, all parented to roadPos. Start chooses a
 * LevelSettings asset for the selected car, spawns the car and fills every pool. After that,
 * Update compares roadPos.position.z with running offsets (begin for roads, beginObstacle for
 * obstacles) and moves whatever has fallen behind to a slot ahead. Counters that grow as obstacles
 * are recycled decide when pillars, 360 turns and coins appear, and the is360 and isPillar flags
 * then limit where the next few obstacles may land. Wall-tap road pieces drive a tutorial and a
 * win/lose stage through GameManager calls and events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnManagerFarmland : MonoBehaviour
{
    /// <summary>
    /// Default half-width of the obstacle x range: with both lane flags set, an obstacle lands in
    /// [-14, 14]. While is360 is set, it is also the exact edge x that obstacles are pushed to.
    /// </summary>
    private const float commonObstaclesBound = 14f;
    
    private GameObject[] roadPrefabs;
    /// <summary>
    /// Pool of 13 pieces spaced 230 units apart along roadPos's local y. Only roads[currentRoad]
    /// and roads[nextRoad] are switched on; RespawnRoads deactivates the old current piece before
    /// it activates a new next one.
    /// </summary>
    private Roads[] roads;
    /// <summary>
    /// Indexed by the car number stored in PlayerPrefs, so it needs an entry for every selectable
    /// car index.
    /// </summary>
    [SerializeField] private LevelSettings[] soLevelSettings;
    private LevelSettings levelSettings;

    /// <summary>
    /// Road numbers that may be picked as the next piece. The piece now being driven is taken out
    /// while the pick is made and added back right after, so a piece is never chosen to follow
    /// itself.
    /// </summary>
    private List<int> roadIndexes;
    private int currentRoad;
    private int nextRoad;
    /// <summary>
    /// Local y where the current road piece starts. It grows by 230 on each advance and is the
    /// reference for the wall-tap win/lose distances and the obstacle lane windows.
    /// </summary>
    private float begin;

    private GameObject[] obstaclePrefabs;
    /// <summary>
    /// Ring of ten obstacles in track order; currentObstacle is the next one to be moved ahead.
    /// </summary>
    private GameObject[] obstacles;
    /// <summary>
    /// Owns every obstacle instance; obstacles, obstaclesCollect and obstaclesAvoid only hold
    /// references into this list.
    /// </summary>
    private List<GameObject> levelObstacles;
    private GameObject[] obstaclesCollect;
    private GameObject[] obstaclesAvoid;
    private int currentObstacle;
    /// <summary>
    /// Local y of the recycle point. Once roadPos z passes it plus a margin,
    /// obstacles[currentObstacle] goes to beginObstacle + 10 * obstacleDistance, and this value
    /// grows by one obstacleDistance.
    /// </summary>
    private float beginObstacle;
    /// <summary>
    /// Gap between consecutive obstacles. It is 20, except on avoidance levels after more than five
    /// races, where it is 15.
    /// </summary>
    private int obstacleDistance;
    /// <summary>
    /// Together with finishWallTapObstacleOffset, this sets the stretch of roadPos z around a
    /// wall-tap piece in which obstacles are kept to one side. Both are recomputed from begin every
    /// frame.
    /// </summary>
    private float startWallTapObstaclesOffset;
    private float finishWallTapObstacleOffset;

    public Transform roadPos;

    private GameObject pillarLeftPrefab;
    private GameObject pillarRightPrefab;
    private GameObject[] pillars;
    /// <summary>
    /// Number of active obstacles recycled since the last pillar check passed; it is compared with
    /// limitPillarCount. beginTurn360 (threshold 15) and beginCoin (threshold 20) count the same
    /// way.
    /// </summary>
    private float beginPillar;

    private GameObject turn360Prefab;
    private GameObject turn360;
    private float beginTurn360;

    [SerializeField] private GameObject coinPrefab;
    /// <summary>
    /// A percentage tested against Random.Range(0, 101), which returns 0 to 100. A value of 50
    /// therefore passes for 50 of the 101 possible results.
    /// </summary>
    [SerializeField] private int coinChance;
    /// <summary>
    /// Nine coins whose roles are fixed by index: 0 and 1 on wall-tap roads, 2 beside a 360 turn, 3
    /// beside a pillar, 4 periodic, and 5 to 8 laid out when obstacles are hidden.
    /// </summary>
    private GameObject[] coins;
    private float beginCoin;

    [SerializeField] private GameObject secretCarObstaclePrefab;
    private GameObject secretCarObstacle;
    private bool setSectetCarObstacle;

    private GameObject shieldPrefab;
    private GameObject hidingPrefab;
    private GameObject[] powerUps;
    /// <summary>
    /// Indices into powerUps, giving the order in which the two power-ups appear.
    /// </summary>
    private int firstPowerUp, secondPowerUp;
    /// <summary>
    /// Distances past GameManager's start road position at which each power-up is spawned. The
    /// matching set flags stop a second spawn.
    /// </summary>
    private int firstPowerUpPosition, secondPowerUpPosition;
    private bool setFirstPowerUp, setSecondPowerUp;

    private bool hasMagnet;
    /// <summary>
    /// Lerp factor for the magnet. It grows by deltaTime / 130 and is never reset, so it reaches 1
    /// after about 130 seconds of magnet play.
    /// </summary>
    private float ratio;

    private GameObject currentCar;
    private Vector3 carSpawnPosition = new Vector3(0f, 0.53f, 0f);

    private bool isWallTapWin;

    private bool is360;
    private bool isPillar;

    /// <summary>
    /// Number of obstacles placed since is360 or isPillar was raised; the flag is cleared when this
    /// reaches 5 (turn) or 4 (pillar).
    /// </summary>
    private int limitObstaclesCount;
    /// <summary>
    /// Pillar threshold for beginPillar: 2 * 10 = 20 on avoidance levels, and 5 + 6 + 4 = 15
    /// otherwise.
    /// </summary>
    private int limitPillarCount;
    /// <summary>
    /// Side of the last pillar, 0 or 1. Obstacle placement reads it to keep the following obstacles
    /// on the opposite half of the road.
    /// </summary>
    private int random;

    private bool isAvoidanceLevel;
    private bool isTractorLevel;

    [Header("Elements Spawn Settings")]
    [Header("Wall Tap")]
    [SerializeField] private int wallTapRandomDelay;
    /// <summary>
    /// The delay pairs count how often a spawn check passes without spawning. With a delay of 2,
    /// the first two passing checks only raise the current value, and the third spawns and resets
    /// it to 0.
    /// </summary>
    [SerializeField] private int currentWallTapRandomDelay;

    [Header("360")] 
    [SerializeField] private int turn360Delay;
    [SerializeField] private int currentTurn360Delay;

    [Header("Ball")]
    [SerializeField] private int ballDelay;
    [SerializeField] private int currentBallDelay;
    
    private bool isGameStartedFirstTime;

    private bool isTutorial360;
    private bool isShowntutorial360;
    private bool isFirstWallTap;

    private int tutorialWallTapCount;

    /// <summary>
    /// Selecting levelSettings here as well as in Start is required: OnEnable runs before Start and
    /// reads hasShield and hasHiding from it.
    /// </summary>
    private void Awake()
    {
        if(PlayerPrefs.GetInt("TemporaryGift") == 1)
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("TempCar")];
        }
        else
        {
            levelSettings = soLevelSettings[PlayerPrefs.GetInt("Current Car")];
        }
    }

    private void Start()
    {
        // begin has to be 0 before InitRoads, which places the pieces relative to it.
        begin = 0f;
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

        // Both pillars are created up front at local (6, 0, 100). RespawnPillar later moves one
        // and hides the other.
        if (levelSettings.hasJymkhana)
        {
            pillarLeftPrefab = levelSettings.pillarLeft;
            pillarRightPrefab = levelSettings.pillarRight;
            pillars = new GameObject[2];
            InstantiatePillar(new Vector3(6f, 0f, 100f), roadPos.transform);
        }

        InstantiateTurn360();
        InstatiateSecretCarObstacle();

        // Nine slots, matching the fixed coin indices 0 to 8 used by the respawn methods.
        coins = new GameObject[9];
        InstantiateCoin();

        // Uses the same condition as the event subscriptions in OnEnable, so RespawnPowerUp is
        // only wired up when powerUps exists.
        if (levelSettings.hasShield && levelSettings.hasHiding)
        {
            InstantiatePowerUps();
        }

        // The count persists across sessions; a missing key starts the wall-tap tutorial from
        // zero.
        if (!PlayerPrefs.HasKey("TutorialWallTapCount"))
        {
            tutorialWallTapCount = 0;
        }
        else
        {
            tutorialWallTapCount = PlayerPrefs.GetInt("TutorialWallTapCount");
        }
    }

    private void CheckMagnet()
    {
        // Either the owned magnet or a temporary one turns on Magnet() in Update.
        hasMagnet = PlayerPrefs.GetInt("Has Magnet") == 1 || PlayerPrefs.GetInt("Temp Magnet") == 1;
    }

    private void OnEnable()
    {
        // GameManager.instance must already exist when this component is enabled.
        GameManager.instance.OnTutorialWallTap += TutorialWallTap;

        // Hide and power-up events are only subscribed when a level has both shield and hiding,
        // the same condition under which InstantiatePowerUps runs. OnDisable mirrors this check so
        // that unsubscribes match.
        if (!levelSettings.hasShield || !levelSettings.hasHiding)
        {
            return;
        }
        GameManager.instance.OnHide += DisappearingObstacles;
        GameManager.instance.OnHide += RespawnCoinsHiding;
        GameManager.instance.OnRespawnPowerUps += RespawnPowerUp;
    }

    private void OnDisable()
    {
        GameManager.instance.OnTutorialWallTap -= TutorialWallTap;

        if (!levelSettings.hasShield || !levelSettings.hasHiding)
        {
            return;
        }
        GameManager.instance.OnHide -= DisappearingObstacles;
        GameManager.instance.OnHide -= RespawnCoinsHiding;
        GameManager.instance.OnRespawnPowerUps -= RespawnPowerUp;
    }

    private void InitRoads()
    {
        roadPrefabs = levelSettings.roads;
        int additionalIndex = 0;
        // Every piece uses a single prefab: index 2 when the level lists more than one road
        // prefab, otherwise index 0.
        if (roadPrefabs.Length > 1)
        {
            additionalIndex = 2;
        }
        roads = new Roads[13];
        roadIndexes = new List<int>();

        int roadPrefabIndex = 0;
        for (int i = 0; i < roads.Length; i++)
        {
            if (roadPrefabIndex > roadPrefabs.Length - 1)
            {
                roadPrefabIndex = 0;
            }
            // Pieces are spaced 230 units apart and all start inactive with their arrows hidden.
            // roadIndexes ends up holding 0 to 12.
            GameObject road = Instantiate(roadPrefabs[additionalIndex], new Vector3(0f, begin + i * 230f, 0f), Quaternion.identity);
            roads[i] = new Roads(road);
            roads[i].road.transform.SetParent(roadPos);
            roads[i].road.SetActive(false);
            roads[i].leftArrow.SetActive(false);
            roads[i].rightArrow.SetActive(false);
            roadIndexes.Insert(i, i);
            roadPrefabIndex++;
        }
        // Only pieces 0 and 1 start visible, at begin and begin + 230, as the current and next
        // pieces.
        roads[0].road.transform.localPosition = new Vector3(0f, begin, 0f);
        roads[0].road.SetActive(true);

        roads[1].road.transform.localPosition = new Vector3(0f, begin + 230f, 0f);
        roads[1].road.SetActive(true);

        currentRoad = 0;
        nextRoad = 1;

        // Pieces 3, 4, 8 and 9 are the wall-tap roads: two tagged left and two tagged right, with
        // the matching arrow shown and border tagged. All later logic recognises them only by
        // these road tags.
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

    private void InitObstacles()
    {
        obstaclePrefabs = levelSettings.obstacles;
        int additionalIndex = 0;
        if (obstaclePrefabs.Length > 1)
        {
            additionalIndex = 2;
        }
        else
        {
            isTractorLevel = true;
        }

        // A first obstacle prefab tagged anything other than Zombie or Snowman marks an avoidance
        // level. Zombie or Snowman levels use the collect/avoid mix.
        if (!obstaclePrefabs[0].CompareTag("Zombie") && !obstaclePrefabs[0].CompareTag("Snowman"))
        {
            isAvoidanceLevel = true;
        }

        beginObstacle = 20f;
        if (isAvoidanceLevel)
        {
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
            
            int prefabCounter = 0;
            levelObstacles = new List<GameObject>();

            // prefabCounter is 0, so this creates exactly ten copies of one prefab, at indices 0
            // to 9.
            for (int i = prefabCounter * obstacles.Length; i < obstacles.Length + (prefabCounter) * obstacles.Length; i++)
            {
                levelObstacles.Insert(i, Instantiate(obstaclePrefabs[additionalIndex], new Vector3(0f, 20f, 0f), Quaternion.identity));
                levelObstacles[i].transform.SetParent(roadPos);
                levelObstacles[i].SetActive(false);
            }
            // Lays the ten copies out in order at random x positions.
            SettingObstacles(0);
            limitPillarCount = 2 * obstacles.Length;
            currentObstacle = 0;
        }
        else
        {
            obstacleDistance = 20;
            obstaclesCollect = new GameObject[6];
            obstaclesAvoid = new GameObject[4];
            obstacles = new GameObject[10];
            int prefabIndex = 0;
            int count = 0;
            levelObstacles = new List<GameObject>();
            // Prefab use steps up after two copies while prefabIndex < 3, and after one copy from
            // then on. The ten instances come from prefabs 0,0,1,1,2,2,3,4,5,6, so the level needs
            // at least seven obstacle prefabs.
            for (int i = 0; i < obstaclesCollect.Length + obstaclesAvoid.Length; i++)
            {
                levelObstacles.Insert(i, Instantiate(obstaclePrefabs[prefabIndex], new Vector3(0f, 20f, 0f), Quaternion.identity));
                levelObstacles[i].transform.SetParent(roadPos);
                levelObstacles[i].SetActive(false);
                count++;
                if (prefabIndex < 3)
                {
                    if (count == 2)
                    {
                        prefabIndex++;
                        count = 0;
                    }
                }
                else
                {
                    if (count == 1)
                    {
                        prefabIndex++;
                        count = 0;
                    }
                }
            }
            // 5 + 6 + 4 = 15 recycled obstacles between pillars on these levels.
            limitPillarCount = 5 + obstaclesCollect.Length + obstaclesAvoid.Length;
            SettingObstaclePosition();
        }
        currentObstacle = 0;
    }

    /// <summary>
    /// Copies ten consecutive instances starting at the given offset into the ring. For example,
    /// with distance 20 and beginObstacle 20, obstacle i sits at y = 20 + 20i, that is 20, 40, ...
    /// 200.
    /// </summary>
    private void SettingObstacles(int obstaclePrefabIndex)
    {
        for (int i = 0; i < obstacles.Length; i++)
        {
            obstacles[i] = levelObstacles[i + obstaclePrefabIndex];
            obstacles[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0f);
        }
    }

    /// <summary>
    /// The first six instances become collectibles and the last four become obstacles to avoid.
    /// Both groups are shuffled and then merged into the ring in random order.
    /// </summary>
    private void SettingObstaclePosition()
    {
        SettingObstaclesAvoidence();
        SettingObstaclesCollect();
        int iteratorAvoid = 0;
        int iteratorCollect = 0;
        for (int i = 0; i < obstaclesAvoid.Length + obstaclesCollect.Length; i++)
        {
            // Each slot flips a 50-in-101 coin between the two groups and falls back to the other
            // group once one is used up. Because the slots exactly equal 6 + 4, neither iterator
            // runs past its array.
            if (Random.Range(0, 101) < 50)
            {
                if (iteratorCollect < obstaclesCollect.Length)
                {
                    Debug.Log(11);
                    obstaclesCollect[iteratorCollect].transform.localPosition = new Vector3(Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0f);
                    obstacles[i] = obstaclesCollect[iteratorCollect];
                    iteratorCollect++;
                }
                else
                {
                    Debug.Log(12);
                    // Avoid items may spread wider (±11.3) than collectibles (±9) and get a random
                    // spin around local x.
                    obstaclesAvoid[iteratorAvoid].transform.localPosition = new Vector3(Random.Range(-11.3f, 11.3f), i * obstacleDistance + beginObstacle, 0f);
                    obstacles[i] = obstaclesAvoid[iteratorAvoid];
                    float randomRotateX = Random.Range(0f, 360f);
                    obstaclesAvoid[iteratorAvoid].transform.localEulerAngles = new Vector3(randomRotateX, 90f, 90f);
                    iteratorAvoid++;
                }
            }
            else
            {
                if (iteratorAvoid < obstaclesAvoid.Length)
                {
                    Debug.Log(21);
                    obstaclesAvoid[iteratorAvoid].transform.localPosition = new Vector3(Random.Range(-11.3f, 11.3f), i * obstacleDistance + beginObstacle, 0f);
                    obstacles[i] = obstaclesAvoid[iteratorAvoid];
                    float randomRotateX = Random.Range(0f, 360f);
                    obstaclesAvoid[iteratorAvoid].transform.localEulerAngles = new Vector3(randomRotateX, 90f, 90f);
                    iteratorAvoid++;
                }
                else
                {
                    Debug.Log(22);
                    obstaclesCollect[iteratorCollect].transform.localPosition = new Vector3(Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0f);
                    obstacles[i] = obstaclesCollect[iteratorCollect];
                    iteratorCollect++;
                }
            }
        }
    }

    /// <summary>
    /// Takes levelObstacles 0 to 5, the instances built from prefabs 0 to 2.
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
    /// Takes levelObstacles 6 to 9, the instances built from prefabs 3 to 6.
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
    /// Fisher–Yates shuffle. The integer Random.Range excludes its upper bound, so each swap
    /// partner comes from i to Length - 1, and every order is equally likely.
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
    /// Creates any missing pillar ([0] from the right prefab, [1] from the left) and then moves
    /// both to the same local position under the given transform. Callers show one and hide the
    /// other afterwards.
    /// </summary>
    public void InstantiatePillar(Vector3 position, Transform road)
    {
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
        beginPillar = 0f;
    }

    private void InstantiateTurn360()
    {
        turn360Prefab = levelSettings.turn360;
        // Parked at local y -100, behind the track, until RespawnTurn360 moves it ahead.
        turn360 = Instantiate(turn360Prefab, new Vector3(0f, -100f, 1.25f), turn360Prefab.transform.rotation);
        turn360.transform.SetParent(roadPos);
        turn360.transform.localRotation = turn360Prefab.transform.rotation;
        turn360.transform.localPosition = new Vector3(0f, -100f, 1.25f);
        beginTurn360 = 0f;
        // z bobs between its own z (1.25) and 2 for as long as this object lives.
        StartCoroutine(Shaking(turn360.transform, turn360.transform.localPosition.z, 2f));

    }

    private void InstantiateCoin()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            // Coins wait inactive at local y -100 until a respawn method moves and shows them.
            coins[i] = Instantiate(coinPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
            coins[i].transform.SetParent(roadPos);
            coins[i].transform.localPosition = new Vector3(0f, -100f, 0f);
            coins[i].transform.localEulerAngles = new Vector3(70f, 0f, 0f);
            coins[i].SetActive(false);
        }
    }

    private void InstatiateSecretCarObstacle()
    {
        secretCarObstacle = Instantiate(secretCarObstaclePrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
        secretCarObstacle.transform.SetParent(roadPos);
        secretCarObstacle.transform.localRotation = secretCarObstaclePrefab.transform.rotation;
        // The instance takes the prefab's world rotation and position as its local pose under
        // roadPos, and stays hidden until RespawnSecretCarObstacle.
        secretCarObstacle.transform.localPosition = secretCarObstaclePrefab.transform.position;
        secretCarObstacle.SetActive(false);
    }

    private void InstantiatePowerUps()
    {
        if (isAvoidanceLevel)
        {
            powerUps = new GameObject[2];

            if (levelSettings.hasShield)
            {
                shieldPrefab = levelSettings.shield;
                powerUps[0] = Instantiate(shieldPrefab, new Vector3(0f, -100f, 1.25f), shieldPrefab.transform.rotation);
                powerUps[0].transform.SetParent(roadPos);
                powerUps[0].transform.localRotation = shieldPrefab.transform.rotation;
            }

            if (levelSettings.hasHiding)
            {
                hidingPrefab = levelSettings.hideObstaclesPowerUp;
                powerUps[1] = Instantiate(hidingPrefab, new Vector3(0f, -100f, 1.25f), hidingPrefab.transform.rotation);
                powerUps[1].transform.SetParent(roadPos);
                powerUps[1].transform.localRotation = hidingPrefab.transform.rotation;
            }

            // Randomly decides which power-up appears first.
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
            // The integer ranges exclude the maximum, giving a first spawn 1700–3199 and a second
            // 5000–6499 units past the start.
            firstPowerUpPosition = Random.Range(1700, 3200);
            secondPowerUpPosition = Random.Range(5000, 6500);
        }
        else
        {
            // Only the shield is created here. Setting setSecondPowerUp blocks the second trigger
            // in Update, and firstPowerUp 0 points at the shield.
            powerUps = new GameObject[1];
            
            if (levelSettings.hasShield)
            {
                shieldPrefab = levelSettings.shield;
                powerUps[0] = Instantiate(shieldPrefab, new Vector3(0f, -100f, 1.25f), shieldPrefab.transform.rotation);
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
    /// z = min + PingPong(3t, max - min). With min 1.25 and max 2, z sweeps across 0.75 units at 3
    /// units per second, so one round trip takes 0.5 seconds. The loop never ends on its own.
    /// </summary>
    private IEnumerator Shaking(Transform go, float minPosition, float maxPosition)
    {
        while (true)
        {
            go.localPosition = new Vector3(go.localPosition.x, go.localPosition.y, minPosition + Mathf.PingPong(3f * Time.time, maxPosition - minPosition));
            yield return null;
        }
    }

    private void Update()
    {
        // Roads advance before obstacles, so the obstacle lane checks in the same frame see the
        // updated current and next pieces.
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

        if (beginCoin >= 20f)
        {
            // Coin 4 goes between the middle obstacles of the ring. With distance 20 this is
            // beginObstacle + 5*20 + 10 = beginObstacle + 110. With 15, integer division gives +
            // 75 + 7.
            var position = new Vector3(Random.Range(-9f, 9f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2, 0f);
            RespawnCoin(position, false, 4);
            beginCoin = 0f;
        }

        if (levelSettings.hasJymkhana)
        {
            // A pillar check needs enough recycled obstacles, no wall-tap piece in the current or
            // next slot, and no active 360 turn. Passing resets the counter whether or not the
            // ball delay lets the pillar spawn.
            if (beginPillar >= limitPillarCount
                                     && !roads[currentRoad].road.CompareTag("Wall Tap Left") && !roads[currentRoad].road.CompareTag("Wall Tap Right")
                                     && !roads[nextRoad].road.CompareTag("Wall Tap Left") && !roads[nextRoad].road.CompareTag("Wall Tap Right")
                                     && !is360)
            {
                if (currentBallDelay == ballDelay)
                {
                    RespawnPillar();
                    beginPillar = 0f;
                    isPillar = true;
                    currentBallDelay = 0;
                }
                else
                {
                    currentBallDelay++;
                    beginPillar = 0f;
                }
            }
        }
        // Same pattern for the 360 turn, blocked while a pillar run is active. A spawned turn may
        // also bring coin 2, placed two obstacle gaps past it.
        if (beginTurn360 >= 15f
                    && !roads[currentRoad].road.CompareTag("Wall Tap Left") && !roads[currentRoad].road.CompareTag("Wall Tap Right")
                    && !roads[nextRoad].road.CompareTag("Wall Tap Left") && !roads[nextRoad].road.CompareTag("Wall Tap Right")
                    && !isPillar)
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
                beginTurn360 = 0f;
                is360 = true;
                currentTurn360Delay = 0;
            }
            else
            {
                currentTurn360Delay++;
                beginTurn360 = 0f;
            }
        }

        // On the first-time run, the 360 turn is forced once as soon as the game starts. The
        // second tutorial opens once the car gets within 20 units of it.
        if (isGameStartedFirstTime)
        {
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

        if (!setFirstPowerUp)
        {
            // The power-up index is handed to GameManager. RespawnPowerUp is the handler this
            // component subscribes to OnRespawnPowerUps. The set flag ensures each trigger fires
            // once.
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

        if (!setSectetCarObstacle)
        {
            // The secret obstacle appears once, 10000 units past the start.
            if (roadPos.position.z > GameManager.instance.GetStartRoadPosition() + 10000f)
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
    /// Pulls active coins within 50 units, and power-ups within 60, toward the car. After 13
    /// seconds ratio is 0.1, so each frame closes 10% of the remaining gap. At ratio 1, Lerp snaps
    /// them onto the car. The null check covers levels without power-ups.
    /// </summary>
    private void Magnet()
    {
        ratio += Time.deltaTime / 130f;

        for (int i = 0; i < coins.Length; i++)
        {
            if (coins[i].activeInHierarchy && Vector3.Distance(currentCar.transform.position, coins[i].transform.position) < 50f)
            {
                coins[i].transform.position = Vector3.Lerp(coins[i].transform.position, currentCar.transform.position, ratio);
            }
        }

        if (powerUps == null)
        {
            return;
        }

        for (int i = 0; i < powerUps.Length; i++)
        {
            if (powerUps[i].activeInHierarchy && Vector3.Distance(currentCar.transform.position, powerUps[i].transform.position) < 60f)
            {
                powerUps[i].transform.position = Vector3.Lerp(powerUps[i].transform.position, currentCar.transform.position, ratio);
            }
        }
    }

    private void RespawnRoads()
    {
        // While on a wall-tap piece, a finished wall tap that is still flagged by GameManager
        // counts as a win. Passing begin + 170 without a win or a finish counts as a loss.
        if (roads[currentRoad].road.CompareTag("Wall Tap Left") || roads[currentRoad].road.CompareTag("Wall Tap Right"))
        {
            if (GameManager.instance.IsWallTapFinished() && GameManager.instance.IsWallTap())
            {
                isWallTapWin = true;
                FinishedWallTapWin();
            }

            if (roadPos.position.z > (begin + 170f) && !isWallTapWin && !GameManager.instance.IsWallTapFinished())
            {
                GameManager.instance.WallTapStageFinished(false);
                FinishedWallTapLose();
            }
        }
        // The track advances 25 units before the current 230-unit piece ends, so the next-but-one
        // piece is in place before it comes into view.
        if (roadPos.position.z > begin + 205f)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") || roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                // Entering a wall-tap piece opens the wall-tap zone and clears the win flag and
                // the finished state for the new stage.
                SettingWallTapStage();
                begin += 230f;
                isWallTapWin = false;
                GameManager.instance.WallTapStageFinished(false);
            }
            else
            {
                begin += 230f;
            }
            roads[currentRoad].road.SetActive(false);
            currentRoad = nextRoad;
            // Removes by value, not by position, so the piece now being driven cannot be drawn as
            // its own successor.
            roadIndexes.Remove(currentRoad);
            if (isGameStartedFirstTime && !isFirstWallTap)
            {
                nextRoad = FirstRandomWallTap();
            }
            else
            {
                nextRoad = RandomizeRoads(currentRoad);
            }

            // The pick is a position in roadIndexes, which is mapped here to an actual road
            // number. After the current piece is added back, the list again holds all 13 numbers.
            nextRoad = roadIndexes[nextRoad];
            roadIndexes.Add(currentRoad);
            // A wall-tap piece gets two independent coinChance rolls, for coins 0 and 1.
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") || roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                roads[nextRoad].road.transform.localPosition = new Vector3(0f, begin + 230f, 0f);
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
                roads[nextRoad].road.transform.localPosition = new Vector3(0f, begin + 230f, 0f);
            }
            roads[nextRoad].road.SetActive(true);
        }
    }

    /// <summary>
    /// Returns a position in roadIndexes, not a road number. After a wall-tap piece, or before the
    /// game starts, only plain pieces are accepted. Otherwise plain pieces are accepted at once,
    /// and wall-tap pieces only when the delay counter has reached wallTapRandomDelay.
    /// </summary>
    private int RandomizeRoads(int currentRoad)
    {
        int indexRand = -1;
        bool isFind = false;
        if (roads[currentRoad].road.CompareTag("Wall Tap Left") || roads[currentRoad].road.CompareTag("Wall Tap Right") || GameManager.instance.IsGameStarted() == false)
        {
            while (!isFind)
            {
                indexRand = Random.Range(0, roadIndexes.Count);
                if (!roads[roadIndexes[indexRand]].road.CompareTag("Wall Tap Left") && !roads[roadIndexes[indexRand]].road.CompareTag("Wall Tap Right"))
                {
                    isFind = true;
                }
            }

        }
        else
        {
            // With wallTapRandomDelay 3, the first three wall-tap draws are rejected (counter
            // 0→3), and the fourth is accepted and resets the counter. The loop always ends,
            // because at least eight plain pieces stay in the list.
            while (!isFind)
            {
                indexRand = Random.Range(0, roadIndexes.Count);
                if (roads[roadIndexes[indexRand]].road.CompareTag("Wall Tap Left") || roads[roadIndexes[indexRand]].road.CompareTag("Wall Tap Right"))
                {
                    if (currentWallTapRandomDelay == wallTapRandomDelay)
                    {
                        isFind = true;
                        currentWallTapRandomDelay = 0;
                    }
                    else
                    {
                        currentWallTapRandomDelay++;
                    }
                }
                else
                {
                    isFind = true;
                }
            }
        }
        return indexRand;
    }

    /// <summary>
    /// Before the game starts it picks a plain piece. Afterwards it forces a wall-tap piece, and
    /// isFirstWallTap then becomes true, so RespawnRoads goes back to RandomizeRoads from the next
    /// advance.
    /// </summary>
    private int FirstRandomWallTap()
    {
        int indexRand = -1;
        bool isFind = false;

        while (!isFind)
        {
            indexRand = Random.Range(0, roadIndexes.Count);

            if (!GameManager.instance.IsGameStarted())
            {
                if (!roads[roadIndexes[indexRand]].road.CompareTag("Wall Tap Left") && !roads[roadIndexes[indexRand]].road.CompareTag("Wall Tap Right"))
                {
                    isFind = true;
                }
            }
            else
            {
                if (roads[roadIndexes[indexRand]].road.CompareTag("Wall Tap Left") || roads[roadIndexes[indexRand]].road.CompareTag("Wall Tap Right"))
                {
                    isFind = true;
                }
            }
        }
        isFirstWallTap = GameManager.instance.IsGameStarted();

        return indexRand;
    }

    private void RespawnObstaclesCollect()
    {
        startWallTapObstaclesOffset = begin;
        // With distance 20 the window closes at begin + 50 + 100 = begin + 150. It opens once
        // roadPos z is past begin while a wall-tap piece is next, and stays open until that point
        // once it is current.
        finishWallTapObstacleOffset = (begin + 50f) + (5f * obstacleDistance);
        if (roadPos.position.z > beginObstacle + 10f)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left") && roadPos.position.z > startWallTapObstaclesOffset)
            {
                // Hard obstacles are kept on one side of a wall-tap road. Bounds (11.3, -3) give x
                // in [-11.3, -3], and (-3, 11.3) give x in [3, 11.3]. Other items use the full
                // ±14.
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
            else
            {
                // After a 360 turn, the next five obstacles are pushed to the edges. After a
                // pillar, the next four go to the half away from it: side 0 gives x in [0, 14] and
                // side 1 gives x in [-14, 0].
                if (is360)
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
            }
            // Moving past the last slot wraps to 0 without raising the pillar, turn and coin
            // counters. Those counters also only grow when the new slot's obstacle is active, so
            // they stay still before the game starts.
            if (currentObstacle < obstacles.Length - 1)
            {
                currentObstacle++;
                if (obstacles[currentObstacle].activeInHierarchy)
                {
                    beginPillar += 1;
                    beginTurn360 += 1;
                    beginCoin += 1;
                }
            }
            else
            {
                currentObstacle = 0;
            }
            // A reused zombie restarts its walk animation.
            if (obstacles[currentObstacle].CompareTag("Zombie") && obstacles[currentObstacle].activeInHierarchy)
            {
                obstacles[currentObstacle].GetComponent<Animator>().Play("Zombie_Walk");
            }
            // Example: with distance 20 and beginObstacle 20, once z passes 30, obstacle 0 moves
            // to y 220 and beginObstacle becomes 40.
            beginObstacle += obstacleDistance;
        }
    }

    private void RespawnObstacles()
    {
        // At distance 20 the one-side window is begin to begin + 150. At distance 15 it is begin +
        // 40 to begin + 50 + 75 = begin + 125.
        if (obstacleDistance == 20)
        {
            startWallTapObstaclesOffset = begin;
            finishWallTapObstacleOffset = (begin + 50f) + (5f * obstacleDistance);
        }
        else
        {
            startWallTapObstaclesOffset = begin + 40f;
            finishWallTapObstacleOffset = (begin + 50f) + (5f * obstacleDistance);
        }
        
        // Avoidance levels recycle 5 units past the slot, rather than 10.
        if (roadPos.position.z > beginObstacle + 5f)
        {
            // Around wall-tap pieces, a left wall tap keeps obstacles in [-14, 0] and a right wall
            // tap in [0, 14], with no per-tag bounds.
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
            else
            {
                if (is360)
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
            }
            if (currentObstacle < obstacles.Length - 1)
            {
                currentObstacle++;
                if (obstacles[currentObstacle].activeInHierarchy)
                {
                    beginPillar += 1;
                    beginTurn360 += 1;
                    beginCoin += 1;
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
    /// Puts obstacles[currentObstacle] one full ring ahead, at beginObstacle + 10 *
    /// obstacleDistance. The two position flags scale the bounds so that either side can be
    /// collapsed to x = 0.
    /// </summary>
    private void CalculateObstaclePosition(int leftPosition, int rightPosition, float leftBound = commonObstaclesBound, float rightBound = commonObstaclesBound)
    {
        if (is360)
        {
            if (Random.value < 0.5f)
            {
                // During a 360 turn, each call picks one half at random. With bounds 14 and both
                // flags set, both ranges collapse to a single value, so x is exactly -14 or 14.
                obstacles[currentObstacle].transform.localPosition = new Vector3(Random.Range(-leftBound * leftPosition, -rightBound * rightPosition), beginObstacle + obstacles.Length * obstacleDistance, 0f);
            }
            else
            {
                obstacles[currentObstacle].transform.localPosition = new Vector3(Random.Range(rightBound * leftPosition, leftBound * rightPosition), beginObstacle + obstacles.Length * obstacleDistance, 0f);
            }
        }
        else
        {
            obstacles[currentObstacle].transform.localPosition = new Vector3(Random.Range(-leftBound * leftPosition, rightBound * rightPosition), beginObstacle + obstacles.Length * obstacleDistance, 0f);
        }


        // Hard obstacles get a random spin: around z on tractor levels, otherwise around x with
        // fixed y and z.
        if (obstacles[currentObstacle].CompareTag("Obstacle"))
        {
            float randomRotateX = Random.Range(0f, 360f);
            if (isTractorLevel)
            {
                obstacles[currentObstacle].transform.localEulerAngles = new Vector3(0f, 0f, randomRotateX);
            }
            else
            {
                obstacles[currentObstacle].transform.localEulerAngles = new Vector3(randomRotateX, 90f, 90f);
            }
        }

        // Before the game starts, obstacles are moved but not shown. While obstacles are hidden,
        // they keep moving ahead but stay off. Avoidance levels score each recycled obstacle once
        // the game has started.
        if (GameManager.instance.IsGameStarted())
        {
            if (!GameManager.instance.GetIsHideObstacles())
            {
                obstacles[currentObstacle].SetActive(true);
            }
            if (isAvoidanceLevel) GameManager.instance.IncreaseScore();
        }
    }

    /// <summary>
    /// Hides every obstacle in the ring. They come back one at a time as they are recycled, once
    /// GetIsHideObstacles is false.
    /// </summary>
    private void DisappearingObstacles()
    {
        for (int i = 0; i < obstacles.Length; i++)
        {
            obstacles[i].SetActive(false);
        }
    }

    /// <summary>
    /// Picks a side and places that pillar half a gap past the farthest obstacle slot: x -20.2 for
    /// side 0 and 8.7 for side 1. It hides the other pillar and may put coin 3 on the same side at
    /// x ±10.
    /// </summary>
    private void RespawnPillar()
    {
        random = Random.Range(0, 2);

        if (random == 0)
        {
            if (pillars[random] == null)
            {
                // Example: with beginObstacle 100 and distance 20, y = 100 + 200 + 10 = 310.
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
                RespawnCoin(new Vector3(-10f, pillars[random].transform.localPosition.y, 0f), false, 3);
            }
            Debug.Log("Pillars Coin " + chance);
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
            int chance = Random.Range(0, 101);
            if (chance < coinChance)
            {
                RespawnCoin(new Vector3(10f, pillars[random].transform.localPosition.y, 0f), false, 3);
            }
            Debug.Log("Pillars Coin " + chance);
        }
    }

    private void RespawnTurn360()
    {
        // Placed half a gap past the farthest obstacle slot so that it sits between two obstacles.
        turn360.transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
        turn360.gameObject.SetActive(true);
    }

    /// <summary>
    /// For a wall tap, coins sit near the wall at x 12–13 (left) or -12 to -11 (right), at y = road
    /// start + 20 + index * 100. For a road at 460 with index 1, that gives y 580. Other coins land
    /// within ±1.5 of the given x and two obstacle gaps past its y.
    /// </summary>
    private void RespawnCoin(Vector3 position, bool wallTap, int index)
    {
        if (wallTap)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left"))
            {
                coins[index].transform.localPosition = new Vector3(Random.Range(12f, 13f), position.y + 20f + index * 100f, 0f);
                coins[index].gameObject.SetActive(true);
            }
            else if (roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                coins[index].transform.localPosition = new Vector3(Random.Range(-12f, -11f), position.y + 20f + index * 100f, 0f);
                coins[index].gameObject.SetActive(true);
            }
        }
        else
        {
            coins[index].transform.localPosition = new Vector3(Random.Range(position.x - 1.5f, position.x + 1.5f), position.y + 2 * obstacleDistance, 0f);
            coins[index].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Lays out coins 5 to 8 ahead while obstacles are hidden. With distance 20, avoidance levels
    /// space them 40 apart, from beginObstacle + 310 to + 430. Other levels space them 20 apart,
    /// from + 210.
    /// </summary>
    private void RespawnCoinsHiding()
    {
        for (int i = 5; i < coins.Length; i++)
        {
            if (isAvoidanceLevel)
            {
                coins[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length / 2 * obstacleDistance + obstacleDistance / 2 + i * 2 * obstacleDistance, 0f);
            }
            else
            {
                coins[i].transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length / 2 * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0f);
            }
            coins[i].SetActive(true);
        }
    }

    private void RotateCoin()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            // A fixed 10 degrees per frame about each coin's own y axis, so the spin speed follows
            // the frame rate.
            coins[i].transform.Rotate(new Vector3(0f, 10f, 0f));
        }
    }

    private void RespawnSecretCarObstacle()
    {
        secretCarObstacle.transform.localPosition = new Vector3(Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
        secretCarObstacle.gameObject.SetActive(true);
    }

    /// <summary>
    /// Any index other than firstPowerUp is treated as the second power-up. Each call starts a new
    /// bobbing coroutine on the object it shows.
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

    private void SettingWallTapStage()
    {
        GameManager.instance.WallTapZoneIn();
        // Integer counts make this true only when the count is exactly 1.
        if (tutorialWallTapCount < 2 && tutorialWallTapCount > 0)
        {
            GameManager.instance.ShowWallTapTutorial();
        }
    }

    /// <summary>
    /// Moves the car to the wall of the current wall-tap piece, or the next one if the current
    /// piece is plain. This happens only during the first two tutorial taps. A left wall tap
    /// requires the car at x &gt; 0, and a right wall tap requires x &lt; 0. It uses whichever car
    /// controller is active and saves the new count.
    /// </summary>
    private void TutorialWallTap()
    {
        int wallTapIndex;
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
            if (roads[wallTapIndex].road.CompareTag("Wall Tap Left") && currentCar.transform.position.x > 0)
            {
                if (!currentCar.GetComponent<CarControllerMobile>().enabled)
                    StartCoroutine(currentCar.GetComponent<CarControllerKeyboard>().TranslateToWall(11.9f, -11.25f));
                else
                    StartCoroutine(currentCar.GetComponent<CarControllerMobile>().TranslateToWall(11.9f, -11.25f));
                GameManager.instance.WallTapStage(true);
                tutorialWallTapCount++;
                PlayerPrefs.SetInt("TutorialWallTapCount", tutorialWallTapCount);
            }
            else if (roads[wallTapIndex].road.CompareTag("Wall Tap Right"))
            {
                if (currentCar.transform.position.x < 0)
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

    /// <summary>
    /// Ends a missed wall tap. If the car was on the wall, it is first moved off. Either way, the
    /// message is shown and the stage is marked finished.
    /// </summary>
    private void FinishedWallTapLose()
    {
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

    /// <summary>
    /// Called from RespawnRoads on every frame in which the win condition holds. It ends the stage,
    /// moves the car off the wall and raises the WallTap quest.
    /// </summary>
    private void FinishedWallTapWin()
    {
        GameManager.instance.WallTapStage(false);
        if (!currentCar.GetComponent<CarControllerMobile>().enabled)
            StartCoroutine(currentCar.GetComponent<CarControllerKeyboard>().TranslateFromWall());
        else
            StartCoroutine(currentCar.GetComponent<CarControllerMobile>().TranslateFromWall());
        GameManager.instance.IncreaseQuest(QuestInfo.Type.WallTap);
    }
}
