/*
 * Builds and recycles a scrolling track: on Start it spawns the car and level pieces chosen by the
 * saved car index, then pools road segments, obstacles, two pillars and one 360 piece under
 * roadPos. Each frame, Update compares roadPos world z against the running thresholds begin
 * (roads) and beginObstacle (obstacles). When z passes them, the piece left behind is moved to the
 * far end of its ring. Pillar and 360 pieces are placed only after enough active obstacles have
 * cycled, never during wall-tap roads, and never both at once. Wall-tap roads hand win or lose
 * control to GameManager and the car controllers. Start must run before Update, because Update
 * reads the roads and obstacles arrays that Start fills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpawnManager : MonoBehaviour
{
    private GameObject[] roadPrefabs;
    /// <summary>
    /// Pool of road instances. Only roads[currentRoad] and roads[nextRoad] are active at a time.
    /// </summary>
    private GameObject[] roads;
    /// <summary>
    /// Holds every road index. The new current road is removed during a draw, so it can't be picked
    /// as its own successor.
    /// </summary>
    private List<int> roadIndexes;
    
    private GameObject[] obstaclePrefabs;
    private GameObject[] obstacles;
    /// <summary>
    /// Every obstacle instance, in one block of obstacles.Length entries per obstacle prefab.
    /// </summary>
    private List<GameObject> levelObstacles;
    
    // Pillar
    private GameObject pillarLeftPrefab, pillarRightPrefab;
    private GameObject[] pillars;
    
    // Turn 360
    private GameObject turn360Prefab, turn360;

    public Transform roadPos;

    [SerializeField] 
    private LevelSettings[] soLevelSettings;

    private LevelSettings levelSettings;

    private const float commonObstaclesBound = 9f;

    private Vector3 carSpawnPosition = new Vector3(0, 0.3f, 0);

    /// <summary>
    /// Indices into roads, not into roadIndexes.
    /// </summary>
    private int currentRoad, nextRoad;
    /// <summary>
    /// Track position where the current road starts; a new road is taken once roadPos z passes
    /// begin + 187.
    /// </summary>
    private float begin;

    private int currentObstacle;
    /// <summary>
    /// Track position of the nearest obstacle slot; it advances by obstacleDistance each time an
    /// obstacle is recycled.
    /// </summary>
    private float beginObstacle;

    private int obstacleDistance;


    /// <summary>
    /// Counts recycles in which the next obstacle was already active. Update compares these counts
    /// with its pillar and 360 thresholds.
    /// </summary>
    private float beginPillar, beginTurn360;

    private GameObject currentCar;
    
    private bool isWallTapWin;

    /// <summary>
    /// While set, RespawnObstacles moves obstacles to 360 or pillar layouts until
    /// limitObstaclesCount ends the run.
    /// </summary>
    private bool is360, isPillar;

    private int limitObstaclesCount;
    /// <summary>
    /// Side chosen by the last RespawnPillar (0 or 1); it also picks which half obstacles use
    /// during the pillar run.
    /// </summary>
    private int random;

    /// <summary>
    /// When set, every obstacle activated after the game starts adds to the score.
    /// </summary>
    private bool isAvoidanceLevel;

    // Start is called before the first frame update
    private void Start()
    {
        begin = 0;
        limitObstaclesCount = 0;
        // PlayerPrefs.GetInt returns 0 when the key is missing, so the first LevelSettings entry
        // is used by default.
        levelSettings = soLevelSettings[PlayerPrefs.GetInt("Current Car")];
        
        currentCar = Instantiate(levelSettings.carPrefab, carSpawnPosition, Quaternion.identity);
        
        pillarLeftPrefab = levelSettings.pillarLeft;
        pillarRightPrefab = levelSettings.pillarRight;
        pillars = new GameObject[2];

        InitRoads();
        
        InitObstacles();
        
        // Spawn pillars
        InstantiatePillar(new Vector3(6,0,100), roadPos.transform);
        
        // Spawn Turn360
        InstantiateTurn360();
    }
  

    private void InitRoads()
    {
        roadPrefabs = levelSettings.roads;
        // Three passes over the prefabs, minus two. With 3 prefabs there are 7 roads, using
        // prefabs 0,1,2,0,1,2,0.
        roads = new GameObject[roadPrefabs.Length * 3 - 2];
        roadIndexes = new List<int>();
        
        int roadPrefabCounter = 0;
        for (int i = 0; i < roads.Length; i++)
        {
            if(roadPrefabCounter > roadPrefabs.Length - 1)
                roadPrefabCounter = 0;

            roads[i] = Instantiate(roadPrefabs[roadPrefabCounter],
                new Vector3(0, begin + i * 186, 0), Quaternion.identity);
            roads[i].transform.SetParent(roadPos);
            roads[i].SetActive(false);

            // The list has i entries at this point, so this appends, leaving roadIndexes =
            // 0..roads.Length-1.
            roadIndexes.Insert(i, i);
            
            roadPrefabCounter++;
        }
        
        // Only the two starting roads get local positions and are activated. The others are placed
        // later when RandomizeRoads picks them.
        roads[0].transform.localPosition = new Vector3(0, begin, 0);
        roads[0].SetActive(true);
        
        // Index roadPrefabs.Length is the second copy of prefab 0. With 3 prefabs this is
        // roads[3].
        roads[roadPrefabs.Length].transform.localPosition = new Vector3(0, begin + 186, 0);
        roads[roadPrefabs.Length].SetActive(true);

        currentRoad = 0;
        nextRoad = roadPrefabs.Length;
    }

    
    public void InitObstacles()
    {
        obstaclePrefabs = levelSettings.obstacles;
        // Hardness sets the spacing and the working set size: Easy 20 and 8, Normal 15 and 10,
        // Hard 10 and 13.
        switch (PlayerPrefs.GetInt("Hardness"))
        {
            case (int) Hardness.Easy:
                obstacleDistance = 20;
                obstacles = new GameObject[8];
                break;
            case (int) Hardness.Normal:
                obstacleDistance = 15;
                obstacles = new GameObject[10];
                break;
            case (int) Hardness.Hard:
                obstacleDistance = 10;
                obstacles = new GameObject[13];
                break;
        }
        beginObstacle = 20;

        levelObstacles = new List<GameObject>();
        
        // Obstacles spawn
        for (int i = 0; i < obstaclePrefabs.Length; i++)
        {
            // Block i covers indices i*obstacles.Length up to one less than
            // (i+1)*obstacles.Length. For Normal with 2 prefabs, indices 0..9 come from prefab 0
            // and 10..19 from prefab 1.
            for (int j = i * obstacles.Length; j < obstacles.Length + i * obstacles.Length; j++)
            {
                levelObstacles.Insert(j, Instantiate(obstaclePrefabs[i], new Vector3(0, 20, 0),
                    Quaternion.identity));
                levelObstacles[j].transform.SetParent(roadPos);
                levelObstacles[j].SetActive(false);
            }
        }
        
        // Offset 0 fills the working set from the first block, so only obstaclePrefabs[0]
        // instances are recycled.
        SettingObstacles(0);

        currentObstacle = 0;

        // Only the first prefab's tag decides whether this is an avoidance level.
        if(obstaclePrefabs[0].tag != "Zombie" && obstaclePrefabs[0].tag != "Snowman")
            isAvoidanceLevel = true;
    }

    public void InstantiatePillar(Vector3 position, Transform road)
    {
        for (int i = 0; i < pillars.Length; i++)
        {
            // Either pillar is instantiated only if it is missing. The loop then reparents both
            // and gives both the same local position.
            if(!pillars[0])
                pillars[0] = Instantiate(pillarRightPrefab, position, Quaternion.Euler(0, 90, 0));
            if(!pillars[1])
                pillars[1] = Instantiate(pillarLeftPrefab, position, Quaternion.Euler(0, 90, 0));
            pillars[i].transform.SetParent(road);
            pillars[i].transform.localPosition = position;
        }
        beginPillar = 0;
    }

    private void InstantiateTurn360()
    {
        turn360Prefab = levelSettings.turn360;
        // Spawned at local y -100 and left active until RespawnTurn360 moves it ahead.
        turn360 = Instantiate(turn360Prefab, new Vector3(0, - 100, 0.6f), Quaternion.identity);
        turn360.transform.SetParent(roadPos);
        beginTurn360 = 0;
    }
    #region Initialization obstacles
    // Setting obstacles using random + obstacleDistance position
    private void SettingObstacles(int obstaclePrefabIndex)
    {
        for (int i = 0; i < obstacles.Length; i++)
        {
            // Slot i takes levelObstacles[i + offset] and keeps it. Later recycling only moves
            // these same objects.
            obstacles[i] = levelObstacles[i + obstaclePrefabIndex];

            // Spaced by obstacleDistance from beginObstacle with a random x in [-9, 9]. For Normal
            // this gives y = 20, 35, …, 155.
            obstacles[i].transform.localPosition = new Vector3(Random.Range(-commonObstaclesBound, commonObstaclesBound),
                i * obstacleDistance + beginObstacle, 0);
        }
    }
    #endregion

    // Update is called once per frame
    private void Update()
    {
        RespawnRoads();

        RespawnObstacles();

        // The pillar threshold scales with difficulty: 2 × 10 = 20 active recycles on Normal. The
        // check runs before the 360 check and sets isPillar, so both can't trigger in one frame.
        if (beginPillar >= 2 * obstacles.Length && !(roads[currentRoad].CompareTag("Wall Tap Left") || roads[currentRoad].CompareTag("Wall Tap Right")) 
                                                && !(roads[nextRoad].CompareTag("Wall Tap Left") || roads[nextRoad].CompareTag("Wall Tap Right")) 
                                                && !is360)
        {
            RespawnPillar();
            beginPillar = 0;
            isPillar = true;
        }

        if (beginTurn360 >= 15 && !(roads[currentRoad].CompareTag("Wall Tap Left") || roads[currentRoad].CompareTag("Wall Tap Right")) 
                               && !(roads[nextRoad].CompareTag("Wall Tap Left") || roads[nextRoad].CompareTag("Wall Tap Right")) 
                               && !isPillar)
        {
            RespawnTurn360();
            beginTurn360 = 0;
            is360 = true;
        }
    }
    #region Spawn roads
    private void RespawnRoads()
    {
        if (roads[currentRoad].CompareTag("Wall Tap Left") || roads[currentRoad].CompareTag("Wall Tap Right"))
        {
            // This is checked every frame while the current road is a wall tap. Setting
            // isWallTapWin stops the lose branch below from running afterwards.
            if (GameManager.instance.IsWallTapFinished() && GameManager.instance.IsWallTap())
            {
                isWallTapWin = true;
                FinishedWallTapWin();
            }
            // Lose is reached when the car passes 170 units into the wall-tap road without a win.
            if (roadPos.position.z > begin + 170 && !isWallTapWin && !GameManager.instance.IsWallTapFinished())
            {
                GameManager.instance.WallTapStageFinished(false);
                FinishedWallTapLose();
            }
        }
        
        // The z test uses the threshold from before the wall-tap bump, so the road after a wall
        // tap is entered only once z passes the larger begin.
        if (roadPos.position.z > begin + 187)
        {
            if (roads[nextRoad].CompareTag("Wall Tap Left") || roads[nextRoad].CompareTag("Wall Tap Right"))
            {
                SettingWallTapStage();
                // A wall-tap road advances begin by 287.2 instead of 186. Example: from begin 0
                // with a wall tap next, entering it sets begin 287.2, and the road after it is
                // placed at 473.2.
                begin += 287.2f;

                isWallTapWin = false;
                GameManager.instance.WallTapStageFinished(false);
            }
            else
                begin += 186;


            roads[currentRoad].SetActive(false);
            currentRoad = nextRoad;
            // The list removal takes out the value currentRoad, not the position. Adding it back
            // two lines later restores the full set.
            roadIndexes.Remove(currentRoad);

            // RandomizeRoads returns a position in roadIndexes, which is mapped here to a road
            // index.
            nextRoad = RandomizeRoads(currentRoad);
            nextRoad = roadIndexes[nextRoad];
            roadIndexes.Add(currentRoad);

            // A wall-tap road is placed 95.2 ahead of begin instead of 186.
            if (roads[nextRoad].CompareTag("Wall Tap Left") || roads[nextRoad].CompareTag("Wall Tap Right"))
                roads[nextRoad].transform.localPosition = new Vector3(0, begin + 95.2f, 0);
            else
                roads[nextRoad].transform.localPosition = new Vector3(0, begin + 186, 0);
            
            roads[nextRoad].SetActive(true);
        }
    }

    private int RandomizeRoads(int currentRoad)
    {
        bool check = false;
        int rand = -1;
        // After a wall-tap road, or before the game starts, the loop redraws until it gets a
        // non-wall-tap road. This keeps two wall taps from following each other.
        if (roads[currentRoad].CompareTag("Wall Tap Left") || roads[currentRoad].CompareTag("Wall Tap Right") || !GameManager.instance.IsGameStarted())
        {
            while (!check)
            {
                rand = Random.Range(0, roadIndexes.Count);
                if (!(roads[roadIndexes[rand]].CompareTag("Wall Tap Left") || roads[roadIndexes[rand]].CompareTag("Wall Tap Right")))
                    check = true;
            }
        }
        else
        {
            rand = Random.Range(0, roadIndexes.Count);
        }

        return rand;
    }
    
    #endregion

    #region Spawn obstacles
    // Respawn obstacles
    private void RespawnObstacles()
    {
        // Fires once z is 5 past the nearest slot. Example on Normal: z passes 25, slot 0 moves
        // from 20 to 20 + 10×15 = 170, and beginObstacle becomes 35.
        if (roadPos.position.z > beginObstacle + 5 )
        {
            // Near wall-tap roads, (1,0) limits x to [-9, 0] and (0,1) limits it to [0, 9].
            if (roads[nextRoad].CompareTag("Wall Tap Left") && roadPos.position.z > begin + 40)
            {
                CalculateObstaclePosition(1, 0);
            } else if (roads[nextRoad].CompareTag("Wall Tap Right") && roadPos.position.z > begin + 40)
            {
                CalculateObstaclePosition(0, 1);
            } 
            else if (roads[currentRoad].CompareTag("Wall Tap Left") && roadPos.position.z < begin + 50)
            {
                CalculateObstaclePosition(1, 0);
            } else if (roads[currentRoad].CompareTag("Wall Tap Right") && roadPos.position.z < begin + 50)
            {
                CalculateObstaclePosition(0, 1);
            } 
            // 360 level conditions
            else if (is360)
            {
                // With bounds 9 and 8, each 360 obstacle lands in [-9, -8] or [8, 9], near an
                // edge. Three such recycles end the run.
                CalculateObstaclePosition(1,1, commonObstaclesBound, 8);

                limitObstaclesCount++;
                if (limitObstaclesCount >= 3)
                {
                    is360 = false;
                    limitObstaclesCount = 0;
                }
            }
            // Pillar level conditions
            else if (isPillar)
            {
                // Side 0 puts obstacles in the right half [0, 9] for four recycles. Pillar 0 sits
                // at x -16.4.
                if (random == 0)
                    CalculateObstaclePosition(0, 1);
                else
                    CalculateObstaclePosition(1, 0);

                limitObstaclesCount++;
                if (limitObstaclesCount >= 4)
                {
                    isPillar = false;
                    limitObstaclesCount = 0;
                }
            }
            // Other conditions
            else
            {
                CalculateObstaclePosition(1,1);
            }

            // The counters go up only when the slot just reached is already active. Wrapping to
            // slot 0 doesn't count.
            if (currentObstacle < obstacles.Length - 1)
            {
                currentObstacle++;
                if (obstacles[currentObstacle].activeInHierarchy)
                {
                    beginPillar += 1;
                    beginTurn360 += 1; 
                }
            }
            else
                currentObstacle = 0;

            beginObstacle += obstacleDistance;
        }
    }

    // Caluclating obstacle position by settings left, right bounds
    private void CalculateObstaclePosition(int leftPosition, int rightPosition, float leftBound = commonObstaclesBound, float rightBound = commonObstaclesBound)
    {
        // leftPosition and rightPosition are 0 or 1 multipliers on the bounds, so 0 collapses that
        // side of the range to x 0.
        if (is360)
        {
            if (Random.value < 0.5f)
                obstacles[currentObstacle].transform.localPosition = new Vector3(Random.Range(-leftBound * leftPosition, -rightBound * rightPosition),
                    beginObstacle + obstacles.Length * obstacleDistance, 0);
            else
                obstacles[currentObstacle].transform.localPosition = new Vector3(Random.Range(rightBound * leftPosition, leftBound * rightPosition),
                    beginObstacle + obstacles.Length * obstacleDistance, 0);
        }
        else
        {
            obstacles[currentObstacle].transform.localPosition = new Vector3(Random.Range(-leftBound * leftPosition, rightBound * rightPosition),
                beginObstacle + obstacles.Length * obstacleDistance, 0);
        }

        // Before the game starts, obstacles are moved but stay inactive, and no score is added.
        if (GameManager.instance.IsGameStarted())
        {
            obstacles[currentObstacle].SetActive(true);
            if (isAvoidanceLevel)
            {
                GameManager.instance.IncreaseScore();
            }
        }
    }
    #endregion

    #region Spawn Pillars
    private void RespawnPillar()
    {
        random = Random.Range(0, 2);
        if (random == 0)
        {
            // The y uses integer division: obstacleDistance 15 gives 15/2 = 7, past the farthest
            // obstacle slot.
            if(pillars[random] == null)
                InstantiatePillar(new Vector3(-16.4f, beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, -4.6f), roadPos.transform);
            else
                pillars[random].transform.localPosition = new Vector3(-16.4f, beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, -4.6f);
            
            pillars[random].SetActive(true);
            // random is 0 here, so random + 1 hides the other pillar. The else branch uses random
            // - 1 for the same purpose.
            pillars[random + 1].SetActive(false);
        }
        else
        {
            if(pillars[random] == null)
                InstantiatePillar(new Vector3(4.4f, beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, -4.6f), roadPos.transform);
            else
                pillars[random].transform.localPosition = new Vector3(4.4f, beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, -4.6f);
            
            
            pillars[random].SetActive(true);
            pillars[random - 1].SetActive(false);
        }
    }
    #endregion

    #region Spawn Turn360
    private void RespawnTurn360()
    {
        // Same y rule as the pillars, with x random in [-6, 6].
        turn360.transform.localPosition = new Vector3(Random.Range(-6f, 6f), beginObstacle + obstacles.Length * obstacleDistance + obstacleDistance / 2, 0.6f);
        turn360.gameObject.SetActive(true);
    }
    #endregion

    #region WallTap functionality
    private void SettingWallTapStage()
    {
        GameManager.instance.WallTapZoneIn();
    }

    private void FinishedWallTapLose()
    {
        if (GameManager.instance.IsWallTap())
        {
            GameManager.instance.WallTapStage(false);

            // The keyboard controller's coroutine is used whenever the mobile controller is
            // disabled.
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
        // A win ends the stage and credits the WallTap quest; no message is shown.
        GameManager.instance.IncreaseQuest(QuestInfo.Type.WallTap);
    }
    #endregion
}
