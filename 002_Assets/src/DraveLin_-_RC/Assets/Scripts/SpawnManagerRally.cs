/*
 * Builds and keeps recycling a rally track for the selected car: road pieces, a ring of obstacles,
 * pillars, a 360 turn marker, coins, power-ups and a one-off secret car obstacle. All of these are
 * parented to roadPos. Start picks LevelSettings from PlayerPrefs, creates every object once, and
 * parks or hides it. Update then compares roadPos.position.z with two running offsets, begin for
 * roads and beginObstacle for obstacles. Whenever one is passed, the object behind is moved to the
 * far end instead of creating new ones. Avoidance levels take the lateral spawn window from
 * 35-unit bands of the current road piece, while Zombie/Snowman levels narrow placement around
 * Wall Tap roads; GameManager events and wall tap results connect the spawner to the rest of the
 * game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnManagerRally : MonoBehaviour
{
    // Components
    private const float commonObstaclesBound = 14f;
    private GameObject[] roadPrefabs;
    /// <summary>
    /// Pool of road pieces, 13 copies per prefab in levelSettings.roads; only the current and the
    /// next piece are active at a time.
    /// </summary>
    private Roads[] roads;
    /// <summary>
    /// Road indexes that may be drawn as the next piece; RespawnRoads takes the current piece out
    /// while it draws, so a piece cannot follow itself, then adds it back.
    /// </summary>
    private List<int> roadIndexes;
    private GameObject[] obstaclePrefabs;
    /// <summary>
    /// Ring of obstacles in play; slot currentObstacle is the next one moved to the far end when
    /// roadPos passes its threshold.
    /// </summary>
    private GameObject[] obstacles;
    /// <summary>
    /// Every obstacle instance created for the level; obstacles, obstaclesCollect and
    /// obstaclesAvoid all hold references into this list.
    /// </summary>
    private List<GameObject> levelObstacles;
    /// <summary>
    /// Zombie/Snowman mode only: the first six instances form the collect group and the last four
    /// the avoid group, both shuffled before being interleaved into obstacles.
    /// </summary>
    private GameObject[] obstaclesCollect;
    private GameObject[] obstaclesAvoid;
    private Vector3 carSpawnPosition = new Vector3(-11, 0.53f, 0);
    private GameObject pillarLeftPrefab;
    private GameObject pillarRightPrefab;
    /// <summary>
    /// Two pillars: index 0 comes from pillarRightPrefab and index 1 from pillarLeftPrefab;
    /// RespawnPillar shows one and hides the other.
    /// </summary>
    private GameObject[] pillars;
    private GameObject turn360Prefab;
    private GameObject turn360;
    [SerializeField] private GameObject coinPrefab;
    /// <summary>
    /// Eight coins; in this code indexes 0 and 1 serve Revert roads, 3 serves pillars, and 4 to 7
    /// are set by RespawnCoinsHiding.
    /// </summary>
    private GameObject[] coins;
    [SerializeField] private GameObject secretCarObstaclePrefab;
    private GameObject secretCarObstacle;
    /// <summary>
    /// Set once the secret car obstacle has been placed, so Update places it only one time.
    /// </summary>
    private bool setSectetCarObstacle;
    private GameObject shieldPrefab;
    private GameObject hidingPrefab;
    /// <summary>
    /// Power-up instances, shield at 0 and hiding at 1 when present; firstPowerUp and secondPowerUp
    /// hold their randomized order.
    /// </summary>
    private GameObject[] powerUps;
    private int firstPowerUp;
    private int secondPowerUp;
    private int firstPowerUpPosition;
    private int secondPowerUpPosition;
    private bool setFirstPowerUp;
    private bool setSecondPowerUp;
    /// <summary>
    /// Parent of every spawned track object; its world z is compared against the local y layout
    /// offsets below to decide when to recycle.
    /// </summary>
    public Transform roadPos;
    [SerializeField] private LevelSettings[] soLevelSettings;
    private LevelSettings levelSettings;
    /// <summary>
    /// Indexes into roads: the active piece at begin and the piece placed one spacing after it.
    /// </summary>
    private int currentRoad;
    private int nextRoad;
    /// <summary>
    /// Local y where the current road piece starts; it grows by 230, the piece spacing, each time
    /// roadPos passes begin + 205. The 35-unit bands that choose lateral ranges are also measured
    /// from it.
    /// </summary>
    private float begin;
    private int currentObstacle;
    /// <summary>
    /// Recycling threshold for the next obstacle; it grows by obstacleDistance per recycled
    /// obstacle, so the ring's far end is at beginObstacle + obstacles.Length * obstacleDistance.
    /// </summary>
    private float beginObstacle;
    /// <summary>
    /// Gap along the road between obstacle slots: 20 or 40 in avoidance mode, 20 otherwise.
    /// </summary>
    private int obstacleDistance;
    /// <summary>
    /// Wall Tap window used in Zombie/Snowman mode, from begin to begin + 50 + 5 *
    /// obstacleDistance, which is begin + 150 when the gap is 20.
    /// </summary>
    private float startWallTapObstaclesOffset;
    private float finishWallTapObstacleOffset;
    /// <summary>
    /// Counts active obstacles recycled since the pillar was last placed; beginTurn360 and
    /// beginCoin count the same way for their objects.
    /// </summary>
    private float beginPillar;
    private float beginTurn360;
    private int beginCoin;
    private GameObject currentCar;
    private bool isWallTapWin;
    /// <summary>
    /// While is360 or isPillar is set, the next 5 or 4 recycled obstacles use the special
    /// placement; limitObstaclesCount counts them and resets with the flag.
    /// </summary>
    private bool is360;
    private bool isPillar;
    private int limitObstaclesCount;
    private int limitPillarCount;
    /// <summary>
    /// Side chosen by the last RespawnPillar. A value of 0 puts the pillar at x -20.2 and the
    /// pillar-pattern obstacles at x in [0, 14]; a value of 1 puts it at 8.7 and obstacles in [-14,
    /// 0].
    /// </summary>
    private int random;
    /// <summary>
    /// True unless the first obstacle prefab is tagged Zombie or Snowman. It selects the obstacle
    /// layout, the respawn method Update calls, scoring, and the power-up setup.
    /// </summary>
    private bool isAvoidanceLevel;
    /// <summary>
    /// Threshold compared with Random.Range(0, 101), which yields 0 to 100; a value of 30 gives 30
    /// chances in 101.
    /// </summary>
    [SerializeField] private int coinChance;
    // Elements Spawn Settings

    [Header("Elements Spawn Settings")]
    [Header("Wall Tap")]
    [SerializeField] private int wallTapRandomDelay;
    /// <summary>
    /// Counts wall-tap draws rejected by RandomizeRoads; a wall-tap piece is accepted only on the
    /// draw where this equals wallTapRandomDelay, which then resets it to 0.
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

    /// <summary>
    /// Chooses the level settings in Awake so OnEnable, which runs after Awake and before Start,
    /// can read hasShield and hasHiding. A temporary gift car takes priority over the saved current
    /// car, and missing keys read as 0.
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


    // Start is called before the first frame update
    void Start()
    {
        // begin must be 0 before InitRoads, because the pieces are laid out from it.
        begin = 0;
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
        // The car is created at a fixed world position and is not parented to roadPos, unlike the
        // track objects.
        currentCar = Instantiate(levelSettings.carPrefab, carSpawnPosition, Quaternion.identity);
        currentCar.transform.localScale = new Vector3(1, 1, 1);

        InitRoads();

        // InitObstacles must run before InstantiatePowerUps, which reads the isAvoidanceLevel
        // value set here.
        InitObstacles();


        // Pillar prefabs must be assigned before InstantiatePillar, which creates the pair at
        // local (6, 0, 100).
        if (levelSettings.hasJymkhana)
        {
            pillarLeftPrefab = levelSettings.pillarLeft;
            pillarRightPrefab = levelSettings.pillarRight;

            pillars = new GameObject[2];
            InstantiatePillar(new Vector3(6f, 0, 100), roadPos.transform);
        }

        if (levelSettings.has360)
        {
            InstantiateTurn360();
        }
        InstatiateSecretCarObstacle();

        // The array must exist before InstantiateCoin fills it; eight slots cover every coin index
        // used below.
        coins = new GameObject[8];
        InstantiateCoin();

        // Power-ups are created only when both shield and hiding are enabled, the same condition
        // OnEnable uses to subscribe the handlers that respawn them.
        if (levelSettings.hasShield && levelSettings.hasHiding)
        {
            InstantiatePowerUps();
        }
    }

    /// <summary>
    /// Returns early under the same both-enabled condition as Start. OnDisable mirrors the check
    /// exactly so every handler added here is removed again.
    /// </summary>
    private void OnEnable()
    {
        if (!levelSettings.hasShield || !levelSettings.hasHiding)
            return;
        GameManager.instance.OnHide += DisappearingObstacles;
        GameManager.instance.OnHide += RespawnCoinsHiding;
        GameManager.instance.OnRespawnPowerUps += RespawnPowerUp;
    }

    private void OnDisable()
    {
        if (!levelSettings.hasShield || !levelSettings.hasHiding)
            return;
        GameManager.instance.OnHide -= DisappearingObstacles;
        GameManager.instance.OnHide -= RespawnCoinsHiding;
        GameManager.instance.OnRespawnPowerUps -= RespawnPowerUp;
    }

    /// <summary>
    /// Creates 13 copies of each road prefab, cycling through the prefabs, at y = i * 230 under
    /// roadPos, all inactive with both arrows hidden. With 2 prefabs this gives 26 pieces, and even
    /// indexes are copies of prefab 0.
    /// </summary>
    private void InitRoads()
    {
        roadPrefabs = levelSettings.roads;

        roads = new Roads[13 * roadPrefabs.Length];


        roadIndexes = new List<int>();

        int prefabIndex = 0;

        for (int i = 0; i < roads.Length; i++)
        {
            // Wraps the prefab index, so piece i is a copy of prefab i % roadPrefabs.Length.
            if(prefabIndex > roadPrefabs.Length - 1)
            {
                prefabIndex = 0;
            }

            GameObject road = Instantiate(roadPrefabs[prefabIndex], new Vector3(0, begin + i * 230, 0), Quaternion.identity);
            roads[i] = new Roads(road);
            roads[i].road.transform.SetParent(roadPos);
            roads[i].road.SetActive(false);
            roads[i].leftArrow.SetActive(false);
            roads[i].rightArrow.SetActive(false);

            // The list holds exactly i entries at this point, so Insert appends; roadIndexes ends
            // as 0 to roads.Length - 1.
            roadIndexes.Insert(i, i);

            // Pieces from index 7 on are turned around and retagged Revert, which replaces any tag
            // the prefab carried. RespawnRoads places Revert pieces 161.36 further along.
            if (i >= 7)
            {
                roads[i].road.transform.localEulerAngles = new Vector3(-90, 0, 180);
                roads[i].road.tag = "Revert";
            }
            prefabIndex++;
        }

        // The first two visible pieces are index 0 at begin and index roadPrefabs.Length, another
        // copy of prefab 0, at begin + 230.
        roads[0].road.transform.localPosition = new Vector3(0, begin, 0);
        roads[0].road.SetActive(true);

        roads[roadPrefabs.Length].road.transform.localPosition = new Vector3(0, begin + 230, 0);
        roads[roadPrefabs.Length].road.SetActive(true);

        currentRoad = 0;
        nextRoad = roadPrefabs.Length;
    }

    /// <summary>
    /// Builds the obstacle instances and the initial ring in one of two layouts, chosen by the
    /// first prefab's tag, and leaves currentObstacle at slot 0.
    /// </summary>
    private void InitObstacles()
    {
        obstaclePrefabs = levelSettings.obstacles;
        if (!obstaclePrefabs[0].CompareTag("Zombie") && !obstaclePrefabs[0].CompareTag("Snowman"))
        {
            isAvoidanceLevel = true;    
        }

        beginObstacle = 20;

        if (isAvoidanceLevel)
        {
            // Up to five races gives 10 obstacles 20 apart; later races give 5 obstacles 40 apart,
            // so the ring spans 200 either way.
            if (GameManager.instance.GetRaceCount() <= 5)
            {
                obstacleDistance = 20;
                obstacles = new GameObject[10];
            }
            else
            {
                obstacleDistance = 40;
                obstacles = new GameObject[5];
            }
            
            levelObstacles = new List<GameObject>();
            
            for (int i = 0; i < obstaclePrefabs.Length; i++)
            {
                // Prefab i fills indexes i * obstacles.Length to (i + 1) * obstacles.Length - 1.
                // With 3 prefabs and 10 slots, prefab 1 owns 10 to 19. Each Insert appends,
                // because j equals the list's count.
                for (int j = i * obstacles.Length; j < obstacles.Length + i * obstacles.Length; j++)
                {
                    levelObstacles.Insert(j, Instantiate(obstaclePrefabs[i], new Vector3(0, 20, 0), Quaternion.identity));
                    levelObstacles[j].transform.SetParent(roadPos);
                    levelObstacles[j].transform.localRotation = Quaternion.identity;
            
                    levelObstacles[j].SetActive(false);
                }
            }

            // Only the block at offset 0, the copies of the first prefab, goes into the ring.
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

            // Creates ten instances. Prefabs 0, 1 and 2 are made twice each (indexes 0-5) and
            // prefabs 3 to 6 once each (indexes 6-9), so levelSettings.obstacles needs at least
            // seven entries here.
            for (int i = 0; i < obstaclesCollect.Length + obstaclesAvoid.Length; i++)
            {
                levelObstacles.Insert(i, Instantiate(obstaclePrefabs[prefabIndex], new Vector3(0, 20, 0), Quaternion.identity));
                levelObstacles[i].transform.SetParent(roadPos);
                levelObstacles[i].SetActive(false);

                count++;

                // The copy counter resets after two copies while prefabIndex is below 3, and after
                // every copy from then on.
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

            limitPillarCount = 5 + obstaclesCollect.Length + obstaclesAvoid.Length;

            // Must follow the loop above, since it reads the first ten entries of levelObstacles.
            SettingObstaclePosition();
        }
        currentObstacle = 0;
    }

    /// <summary>
    /// Treats its argument as an offset into levelObstacles: 0 selects the first prefab's block,
    /// and obstacles.Length selects the second's. Slots are spaced obstacleDistance apart from
    /// beginObstacle, with x in [-9, 9].
    /// </summary>
    private void SettingObstacles(int obstaclePrefabIndex)
    {
        for(int i = 0; i < obstacles.Length; i++)
        {
            obstacles[i] = levelObstacles[i + obstaclePrefabIndex];
            obstacles[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0); 
        }
    }

    /// <summary>
    /// Interleaves the shuffled collect and avoid groups into the ten ring slots at y = i *
    /// obstacleDistance + beginObstacle. Each slot draws 0 to 100 and prefers collect below 50,
    /// which is 50 chances in 101. When the preferred group is used up, the other is taken. Because
    /// the slots equal the two groups' total, neither index runs past its array.
    /// </summary>
    private void SettingObstaclePosition()
    {
        // Both groups are refilled from levelObstacles and reshuffled on every call.
        SettingObstaclesAvoidence();
        SettingObstaclesCollect();

        int iAvoid = 0;
        int iCollect = 0;

        for (int i = 0; i < obstaclesAvoid.Length + obstaclesCollect.Length; i++)
        {
            if (UnityEngine.Random.Range(0, 101) < 50)
            {
                if(iCollect < obstaclesCollect.Length)
                {
                    Debug.Log(11);
                    obstaclesCollect[iCollect].transform.localPosition = new Vector3(UnityEngine.Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesCollect[iCollect];
                    iCollect++;
                }
                else
                {
                    Debug.Log(12);
                    // Avoid obstacles get a wider x range of ±11.3 and a random first Euler angle
                    // in [0, 360).
                    obstaclesAvoid[iAvoid].transform.localPosition = new Vector3(UnityEngine.Random.Range(-11.3f, 11.3f), i * obstacleDistance + beginObstacle, 0);
                    obstacles[i] = obstaclesAvoid[iAvoid];

                    float zRotation = UnityEngine.Random.Range(0f, 360f);
                    obstaclesAvoid[iAvoid].transform.localEulerAngles = new Vector3(zRotation, 90, 90);

                    iAvoid++;
                }
            }
            else if(iAvoid < obstaclesAvoid.Length)
            {
                Debug.Log(21);
                obstaclesAvoid[iAvoid].transform.localPosition = new Vector3(UnityEngine.Random.Range(-11.3f, 11.3f), i * obstacleDistance + beginObstacle, 0);
                obstacles[i] = obstaclesAvoid[iAvoid];

                float zRotation = UnityEngine.Random.Range(0f, 360f);
                obstaclesAvoid[iAvoid].transform.localEulerAngles = new Vector3(zRotation, 90, 90);

                iAvoid++;
            }
            else
            {
                Debug.Log(22);
                obstaclesCollect[iCollect].transform.localPosition = new Vector3(UnityEngine.Random.Range(-9f, 9f), i * obstacleDistance + beginObstacle, 0);
                obstacles[i] = obstaclesCollect[iCollect];
                iCollect++;
            }
        }
    }

    private void SettingObstaclesCollect()
    {
        for(int i = 0;i < obstaclesCollect.Length; i++)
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
    /// In-place Fisher–Yates shuffle: slot t swaps with a random slot from t to the end, because
    /// the int Range excludes its upper bound.
    /// </summary>
    private void Shuffle(GameObject[] array)
    {
        for (int t = 0; t < array.Length; t++)
        {
            GameObject tmp = array[t];
            int r = UnityEngine.Random.Range(t, array.Length);
            array[t] = array[r];
            array[r] = tmp;
        }
    }

    /// <summary>
    /// Creates whichever of the two pillars is missing, then parents both to road and moves both to
    /// the same local position; RespawnPillar later hides one of them. Also resets beginPillar.
    /// </summary>
    public void InstantiatePillar(Vector3 position, Transform road)
    {
        for (int i = 0; i < pillars.Length; i++)
        {
            // The null checks sit inside the loop but create objects only on the first pass; the
            // second pass just reparents and repositions.
            if(pillars[0] == null)
            {
                pillars[0] = Instantiate(pillarRightPrefab, position, Quaternion.Euler(0, 90, 0));
            }

            if (pillars[1] == null)
            {
                pillars[1] = Instantiate(pillarLeftPrefab, position, Quaternion.Euler(0, 90, 0));
            }

            pillars[i].transform.SetParent(road);
            pillars[i].transform.localPosition = position;
        }
        beginPillar = 0;
    }

    /// <summary>
    /// Parks the 360 marker at local y -100 with the prefab's rotation as its local rotation, then
    /// starts its bob between z 1.25 and 2.
    /// </summary>
    private void InstantiateTurn360()
    {
        turn360Prefab = levelSettings.turn360;
        turn360 = Instantiate(turn360Prefab, new Vector3(0, -100f, 1.25f), turn360Prefab.transform.rotation);
        turn360.transform.SetParent(roadPos);
        turn360.transform.localRotation = turn360Prefab.transform.rotation;
        turn360.transform.localPosition = new Vector3(0, -100f, 1.25f);
        beginTurn360 = 0;
        StartCoroutine(Shaking(turn360.transform, turn360.transform.localPosition.z, 2f));
    }

    /// <summary>
    /// Coins are parked at local y -100, tilted 70 degrees, and left active.
    /// </summary>
    private void InstantiateCoin()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            coins[i] = Instantiate(coinPrefab, new Vector3(0, 0, 0), Quaternion.identity);
            coins[i].transform.SetParent(roadPos);
            coins[i].transform.localPosition = new Vector3(0, -100, 0);
            coins[i].transform.localEulerAngles = new Vector3(70, 0, 0);
        }
    }

    /// <summary>
    /// The prefab's world rotation and position are reused as local values under roadPos. The
    /// object stays inactive until Update calls RespawnSecretCarObstacle.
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
    /// Avoidance mode gets a shield in slot 0 and a hiding power-up in slot 1, in random order. The
    /// first distance is drawn from 1700-3199 and the second from 5000-6499, since the int Range
    /// excludes its top. The other mode has a single shield slot, marks the second power-up as
    /// already set, and uses slot 0 first.
    /// </summary>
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

            if (UnityEngine.Random.value <= 0.5f)
            {
                firstPowerUp = 0;
                secondPowerUp = 1;
            }   
            else
            {
                firstPowerUp = 1;
                secondPowerUp = 0;
            }

            firstPowerUpPosition = UnityEngine.Random.Range(1700, 3200);
            secondPowerUpPosition = UnityEngine.Random.Range(5000, 6500);
        }
        else
        {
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
            firstPowerUpPosition = UnityEngine.Random.Range(1700, 3200);
        }

        Debug.Log(firstPowerUp + " " + firstPowerUpPosition + " " + secondPowerUpPosition);
    }

    /// <summary>
    /// Runs each frame until stopped, setting local z to minPosition + PingPong(Time.time * 3,
    /// maxPosition - minPosition). With 1.25 and 2, z swings over 0.75 units and a full
    /// back-and-forth takes 0.5 s. x and y are re-read each frame, so respawns can move the object
    /// while it bobs.
    /// </summary>
    IEnumerator Shaking(Transform go, float minPosition, float maxPosition)
    {
        while (true)
        {
            go.localPosition = new Vector3(go.localPosition.x, go.localPosition.y, minPosition + Mathf.PingPong(Time.time * 3f, maxPosition - minPosition));

            yield return null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Roads advance first, so the obstacle methods in the same frame see the updated begin and
        // nextRoad.
        RespawnRoads();

        if (isAvoidanceLevel)
        {
            RespawnObstacles();
        }
        else
        {
            RespawnObstaclesCollect();
        }

        if(!setSectetCarObstacle)
        {
            // The secret car obstacle appears once, after roadPos has moved 10000 past
            // GameManager's start road position.
            if(roadPos.position.z> GameManager.instance.GetStartRoadPosition() + 10000f)
            {
                setSectetCarObstacle = true;
                RespawnSecretCarObstacle();
            }
        }
    }

    /// <summary>
    /// Once roadPos passes 205 into the current piece, hides it, promotes the next piece, and draws
    /// a new next piece one spacing further on. With begin 0, the swap happens past z 205: begin
    /// becomes 230 and the new piece goes to 460, or to 621.36 if it is Revert.
    /// </summary>
    void RespawnRoads()
    {
        if (roadPos.position.z > begin + 205)
        {
            
            begin += 230;
            
            roads[currentRoad].road.SetActive(false);
            
            currentRoad = nextRoad;

            // Removes by value, taking the new current piece out of the draw.
            roadIndexes.Remove(currentRoad);

            // RandomizeRoads returns a position in roadIndexes, which the next line maps to a road
            // index.
            nextRoad = RandomizeRoads(currentRoad);
            nextRoad = roadIndexes[nextRoad];

            // Returned after the draw, so the list again holds every piece, including the one just
            // hidden.
            roadIndexes.Add(currentRoad);

            if (roads[nextRoad].road.CompareTag("Revert"))
            {
                // Revert pieces sit 161.36 further on; two coin rolls then try coins 0 and 1
                // relative to that position.
                roads[nextRoad].road.transform.localPosition = new Vector3(0, begin + 230 + 161.36f, 0);

                for(int i = 0; i < 2; i++)
                {
                    int coinRandom = UnityEngine.Random.Range(0, 101);

                    if(coinRandom < coinChance)
                    {
                        RespawnCoin(roads[nextRoad].road.transform.localPosition, true, i);
                    }

                    Debug.Log("Wall Tap Coin " + coinRandom);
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
    /// Repeats random draws from roadIndexes until one is accepted and returns that list position,
    /// not a road index.
    /// </summary>
    int RandomizeRoads(int currentRoad)
    {
        bool isCorrectRoad = false;

        int nextRoad = -1;

        // While the current piece is a Wall Tap or the game has not started, only non-wall-tap
        // pieces are accepted.
        if (roads[currentRoad].road.CompareTag("Wall Tap Left") || roads[currentRoad].road.CompareTag("Wall Tap Right") || !GameManager.instance.IsGameStarted())
        {
            while (!isCorrectRoad)
            {
                nextRoad = UnityEngine.Random.Range(0, roadIndexes.Count);
               
                if (!roads[roadIndexes[nextRoad]].road.CompareTag("Wall Tap Left") && !roads[roadIndexes[nextRoad]].road.CompareTag("Wall Tap Right"))
                    isCorrectRoad = true;
            }
        }
        else
        {
            // Otherwise non-wall-tap pieces are accepted at once, but a wall-tap draw passes only
            // when the counter equals wallTapRandomDelay. With a delay of 3, the first three
            // wall-tap draws raise the counter from 0 to 3, and the fourth is taken and resets it.
            // The counter persists across calls.
            while (!isCorrectRoad)
            {
                nextRoad = UnityEngine.Random.Range(0, roadIndexes.Count);
               
                if (roads[roadIndexes[nextRoad]].road.CompareTag("Wall Tap Left") || roads[roadIndexes[nextRoad]].road.CompareTag("Wall Tap Right"))
                {
                    if (currentWallTapRandomDelay == wallTapRandomDelay)
                    {
                        isCorrectRoad = true;
                        currentWallTapRandomDelay = 0;
                    }
                    else
                    {
                        currentWallTapRandomDelay++;
                    }

                }
                else
                    isCorrectRoad = true;
            }
        }

        return nextRoad;
    }

    /// <summary>
    /// Draws like RandomizeRoads, but accepts only non-wall-tap pieces before the game starts and
    /// only wall-tap pieces after. Returns a position in roadIndexes and sets isFirstWallTap.
    /// </summary>
    int FirstRandomWallTap()
    {
        bool isCorrectRoad = false;

        int nextRoad = -1;

        while (!isCorrectRoad)
        {
            nextRoad = UnityEngine.Random.Range(0, roadIndexes.Count);

            if (!GameManager.instance.IsGameStarted())
            {
                if (!roads[roadIndexes[nextRoad]].road.CompareTag("Wall Tap Left") && !roads[roadIndexes[nextRoad]].road.CompareTag("Wall Tap Right"))
                    isCorrectRoad = true;
            }
            else
            {
                if (roads[roadIndexes[nextRoad]].road.CompareTag("Wall Tap Left") || roads[roadIndexes[nextRoad]].road.CompareTag("Wall Tap Right"))
                    isCorrectRoad = true;
            }
                
        }

        isFirstWallTap = true;

        return nextRoad;
    }

    /// <summary>
    /// Zombie/Snowman mode: once roadPos passes beginObstacle + 10, moves
    /// obstacles[currentObstacle] to the ring's far end and advances the ring. The Wall Tap window
    /// offsets are recomputed from begin every frame.
    /// </summary>
    void RespawnObstaclesCollect()
    {
       
        startWallTapObstaclesOffset = begin;
        finishWallTapObstacleOffset = begin + 50 + 5 * obstacleDistance;
     
        if (roadPos.position.z > beginObstacle + 10f)
        {
            // With the next road Wall Tap Left, Obstacle-tagged objects get x from -11.3 to -3
            // (multipliers 1, not in 360 mode); Wall Tap Right gives 3 to 11.3. Other tags use
            // ±14. The current-road checks keep the same sides until the finish offset.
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
            else
            {
                // In 360 mode, CalculateObstaclePosition puts x exactly at -14 or 14 for the next
                // five obstacles.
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

            // Advances the ring; the counters grow only when the new current obstacle is active,
            // and not on the wrap back to slot 0.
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

            // An active Zombie now at currentObstacle restarts its walk animation.
            if (obstacles[currentObstacle].CompareTag("Zombie") && obstacles[currentObstacle].activeInHierarchy)
            {
                obstacles[currentObstacle].GetComponent<Animator>().Play("Zombie_Walk");
            }

            // The next threshold is one gap further. With gap 20 and beginObstacle 20, the first
            // recycle here happens past z 30 and the next past 50.
            beginObstacle += obstacleDistance;
        }
    }

    /// <summary>
    /// Avoidance mode: once roadPos passes beginObstacle + 5, moves obstacles[currentObstacle] to
    /// beginObstacle + obstacles.Length * obstacleDistance. With 10 obstacles 20 apart and
    /// beginObstacle 20, slot 0 moves from 20 to 220 once z passes 25.
    /// </summary>
    void RespawnObstacles()
    {
        // With obstacles 40 apart, the wall tap start offset begins 40 later.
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
       
        if (roadPos.position.z > beginObstacle + 5)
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
                // Outside the 360 and pillar patterns, the x range follows 35-unit bands of
                // roadPos.z around begin, with leftBound negated. The first band draws from -3 to
                // 10.8, the third from -20 to -1.6, and anything past begin + 175 from 1.2 to 7.7.
                if (roadPos.position.z >= begin - 35 && roadPos.position.z < begin)
                {
                    CalculateObstaclePosition(1, 1, 3f, 10.8f);
                }
                else if (roadPos.position.z >= begin && roadPos.position.z < begin + 35)
                {
                    CalculateObstaclePosition(1, 1, 10f, 0.9f);
                }
                else if (roadPos.position.z >= begin + 35 && roadPos.position.z < begin + 70)
                {
                    CalculateObstaclePosition(1, 1, 20f, -1.6f);
                }
                else if (roadPos.position.z >= begin + 70 && roadPos.position.z < begin + 105)
                {
                    CalculateObstaclePosition(1, 1, commonObstaclesBound, -0.7f);
                }
                else if (roadPos.position.z >= begin + 105 && roadPos.position.z < begin + 140)
                {
                    CalculateObstaclePosition(1, 1, 3.3f, 7f);
                }
                else if (roadPos.position.z >= begin + 140 && roadPos.position.z < begin + 175)
                {
                    CalculateObstaclePosition(1, 1, -1.4f, 17.9f);
                }
                else
                {
                    CalculateObstaclePosition(1, 1, -1.2f, 7.7f);
                }
            }

            if (currentObstacle < obstacles.Length - 1)
            {
                currentObstacle++;

                if (obstacles[currentObstacle].activeInHierarchy)
                {
                    beginPillar++;
                    beginTurn360++;
                }

                // Here beginCoin grows on every non-wrapping step, active or not, unlike in the
                // Zombie/Snowman method.
                beginCoin++;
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
    /// Sets x for obstacles[currentObstacle] and puts it at the ring's far end. Normally x runs
    /// from -leftBound * leftPosition to rightBound * rightPosition, so a 0 multiplier collapses
    /// that side to 0: (0, 1, 14, 14) gives [0, 14]. In 360 mode one side is picked at random; with
    /// (1, 1, 14, 14) both limits coincide, so x is exactly -14 or 14.
    /// </summary>
    void CalculateObstaclePosition(int leftPosition, int rightPosition, float leftBound = commonObstaclesBound, float rightBound = commonObstaclesBound)
    {
        if (is360)
        {
            if (UnityEngine.Random.value < 0.5f)
            {
                obstacles[currentObstacle].transform.localPosition = new Vector3(UnityEngine.Random.Range(-leftBound * leftPosition, -rightBound * rightPosition), beginObstacle + obstacles.Length * obstacleDistance, 0);
            }
            else
            {
                obstacles[currentObstacle].transform.localPosition = new Vector3(UnityEngine.Random.Range(rightBound * leftPosition, leftBound * rightPosition), beginObstacle + obstacles.Length * obstacleDistance, 0);
            }
        }
        else
        {
            obstacles[currentObstacle].transform.localPosition = new Vector3(UnityEngine.Random.Range(-leftBound * leftPosition, rightBound * rightPosition), beginObstacle + obstacles.Length * obstacleDistance, 0);
        }

        // In avoidance mode, each obstacle recycled after the game starts adds a point.
        if (GameManager.instance.IsGameStarted())
        {
            if (isAvoidanceLevel)
            {
                GameManager.instance.IncreaseScore();
            }
        }
    }

    /// <summary>
    /// The index resolves to powerUpIndex when it matches firstPowerUp, otherwise to secondPowerUp;
    /// in single-shield mode both are 0, so slot 0 is used. The power-up goes half a gap past the
    /// ring's end with x from 35-unit bands, and each call starts another Shaking coroutine.
    /// </summary>
    void RespawnPowerUp(int powerUpIndex)
    {
        int index = powerUpIndex == firstPowerUp ? firstPowerUp : secondPowerUp;
        // obstacleDistance / 2 is integer division, which is exact for both 20 and 40.
        float positionY = beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2;
        float positionX;

        if (roadPos.position.z >= begin - 35 && roadPos.position.z < begin)
        {
            positionX = UnityEngine.Random.Range(-19.5f, -2.2f);
        }
        else if (roadPos.position.z >= begin && roadPos.position.z < begin + 35)
        {
            positionX = UnityEngine.Random.Range(-13f, -3f);
        }
        else if (roadPos.position.z >= begin + 35 && roadPos.position.z < begin + 70)
        {
            positionX = UnityEngine.Random.Range(-4f, 3.3f);
        }
        else if (roadPos.position.z >= begin + 70 && roadPos.position.z < begin + 105)
        {
            positionX = UnityEngine.Random.Range(2.4f, commonObstaclesBound);
        }
        else if (roadPos.position.z >= begin + 105 && roadPos.position.z < begin + 140)
        {
            positionX = UnityEngine.Random.Range(2f, 17f);
        }
        else if (roadPos.position.z >= begin + 140 && roadPos.position.z < begin + 175)
        {
            positionX = UnityEngine.Random.Range(-1f, 7f);
        }
        else
        {
            positionX = UnityEngine.Random.Range(-11.5f, -0.9f);
        }

        powerUps[index].transform.localPosition = new Vector3(positionX, positionY, 1.25f);
        powerUps[index].gameObject.SetActive(true);
        StartCoroutine(Shaking(powerUps[index].transform, powerUps[index].transform.localPosition.z, 2f));
    }

    /// <summary>
    /// Hides every ring obstacle. Recycling still moves the hidden ones, but they no longer add to
    /// the pillar and 360 counters.
    /// </summary>
    void DisappearingObstacles()
    {
        for (int i = 0; i < obstacles.Length; i++)
        {
            obstacles[i].SetActive(false);
        }
    }

    /// <summary>
    /// Shows one pillar half a gap past the ring's end and hides the other: random 0 uses
    /// pillars[0] at x -20.2, random 1 uses pillars[1] at x 8.7, both at z -4.6. If the chosen
    /// pillar is null, InstantiatePillar first recreates the pair there. A roll below coinChance
    /// then places coin 3.
    /// </summary>
    void RespawnPillar()
    {
        random = UnityEngine.Random.Range(0, 2);

        switch (random)
        {
            case 0:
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
                int coinRandom = UnityEngine.Random.Range(0, 101);

                if (coinRandom < coinChance)
                {
                    // RespawnCoin's non-wall-tap branch does not read this position; it picks x
                    // and y itself.
                    RespawnCoin(new Vector3(-10f, pillars[random].transform.localPosition.y, 0), false, 3);
                }

                Debug.Log("Pillars Coin " + coinRandom);
                break;
            case 1:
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
                int coinRandom1 = UnityEngine.Random.Range(0, 101);

                if (coinRandom1 < coinChance)
                {
                    RespawnCoin(new Vector3(10f, pillars[random].transform.localPosition.y, 0), false, 3);
                }

                Debug.Log("Pillars Coin " + coinRandom1);
                break;
        }
    }

    /// <summary>
    /// Puts the 360 marker half a gap past the ring's end with x in [-9, 9]; the running Shaking
    /// coroutine keeps moving z from 1.25.
    /// </summary>
    void RespawnTurn360()
    {
        turn360.transform.localPosition = new Vector3(UnityEngine.Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
        turn360.gameObject.SetActive(true);
    }

    /// <summary>
    /// With wallTap set, y is position.y + 20 + index * 100, so coin 1 on a piece at 621.36 lands
    /// at 741.36. x sits at 12 to 13 for a next road tagged Wall Tap Left, or -12 to -11 for Wall
    /// Tap Right; any other tag leaves the coin untouched. Otherwise the coin goes half a gap past
    /// the ring's end, with x from the 35-unit bands.
    /// </summary>
    void RespawnCoin(Vector3 position, bool wallTap, int index)
    {
        if (wallTap)
        {
            if (roads[nextRoad].road.CompareTag("Wall Tap Left"))
            {
                coins[index].transform.localPosition = new Vector3(UnityEngine.Random.Range(12f, 13f), position.y + 20 + index * 100, 0);
                coins[index].gameObject.SetActive(true);
            }
            else if (roads[nextRoad].road.CompareTag("Wall Tap Right"))
            {
                coins[index].transform.localPosition = new Vector3(UnityEngine.Random.Range(-12f, -11f), position.y + 20 + index * 100, 0);
                coins[index].gameObject.SetActive(true);
            }
        }
        else
        {
            if (roadPos.position.z >= begin - 35 && roadPos.position.z < begin)
            {
                coins[index].transform.localPosition = new Vector3(UnityEngine.Random.Range(-19.5f, -2.2f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 0);
            }
            else if (roadPos.position.z >= begin && roadPos.position.z < begin + 35)
            {
                coins[index].transform.localPosition = new Vector3(UnityEngine.Random.Range(-13f, -3f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 0);
            }
            else if (roadPos.position.z >= begin + 35 && roadPos.position.z < begin + 70)
            {
                coins[index].transform.localPosition = new Vector3(UnityEngine.Random.Range(-4f, 3.3f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 0);
            }
            else if (roadPos.position.z >= begin + 70 && roadPos.position.z < begin + 105)
            {
                coins[index].transform.localPosition = new Vector3(UnityEngine.Random.Range(2.4f, commonObstaclesBound), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 0);
            }
            else if (roadPos.position.z >= begin + 105 && roadPos.position.z < begin + 140)
            {
                coins[index].transform.localPosition = new Vector3(UnityEngine.Random.Range(2f, 17f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 0);
            }
            else if (roadPos.position.z >= begin + 140 && roadPos.position.z < begin + 175)
            {
                coins[index].transform.localPosition = new Vector3(UnityEngine.Random.Range(-1f, 7f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 0);
            }
            else
            {
                coins[index].transform.localPosition = new Vector3(UnityEngine.Random.Range(-11.5f, -0.9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 0);
            }
            Debug.Log(coins[index].transform.localPosition);
            coins[index].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Handles OnHide by placing coins 4 to 7 one gap apart, starting at beginObstacle +
    /// (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + 4 * obstacleDistance.
    /// With 10 obstacles, gap 20 and beginObstacle 100, that gives y 290, 310, 330 and 350.
    /// </summary>
    void RespawnCoinsHiding()
    {
        for (int i = 4 ; i < coins.Length; i++)
        {
            // Avoidance mode takes x from the 35-unit bands, and roadPos does not move within this
            // call, so all four coins use the same band; the other mode uses [-9, 9].
            if (isAvoidanceLevel)
            {
                if (roadPos.position.z >= begin - 35 && roadPos.position.z < begin)
                {
                    coins[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-19.5f, -2.2f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
                }
                else if (roadPos.position.z >= begin && roadPos.position.z < begin + 35)
                {
                    coins[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-13f, -3f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
                }
                else if (roadPos.position.z >= begin + 35 && roadPos.position.z < begin + 70)
                {
                    coins[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-4f, 3.3f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
                }
                else if (roadPos.position.z >= begin + 70 && roadPos.position.z < begin + 105)
                {
                    coins[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(2.4f, commonObstaclesBound), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
                }
                else if (roadPos.position.z >= begin + 105 && roadPos.position.z < begin + 140)
                {
                    coins[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(2f, 17f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
                }
                else if (roadPos.position.z >= begin + 140 && roadPos.position.z < begin + 175)
                {
                    coins[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-1f, 7f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
                }
                else
                {
                    coins[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-11.5f, -0.9f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
                }

            }
            else
            {
                coins[i].transform.localPosition = new Vector3(UnityEngine.Random.Range(-9f, 9f), beginObstacle + (obstacles.Length / 2) * obstacleDistance + obstacleDistance / 2 + i * obstacleDistance, 0);
            }
       
            coins[i].SetActive(true);
        }
    }

    /// <summary>
    /// Turns every coin 10 degrees about its local y per call, so the speed depends on how often it
    /// is called.
    /// </summary>
    void RotateCoin()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            coins[i].transform.Rotate(new Vector3(0f, 10f, 0f));
        }
    }

    void RespawnSecretCarObstacle()
    {
        // Placed half a gap past the ring's end with x in [-9, 9] and z 1.25.
        secretCarObstacle.transform.localPosition = new Vector3(UnityEngine.Random.Range(-9f, 9f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 1.25f);
        secretCarObstacle.gameObject.SetActive(true);
    }

    void SettingWallTapStage()
    {
        GameManager.instance.WallTapZoneIn();
    }    

    /// <summary>
    /// If GameManager still reports the wall tap stage, ends it and starts TranslateFromWall on
    /// this component, using the keyboard controller when the mobile one is disabled. In both
    /// branches, the lose message is shown and the stage is marked finished.
    /// </summary>
    void FinishedWallTapLose()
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
    /// Ends the stage without checking IsWallTap, moves the car off the wall the same way as on a
    /// loss, and advances the WallTap quest; no message is shown here.
    /// </summary>
    void FinishedWallTapWin()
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
