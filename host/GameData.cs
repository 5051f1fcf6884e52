using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The game's assets, built in code the way the Unity project's assets would be: one LevelSettings per
// car (its prefab, roads, obstacles, pick-ups, fade panel, flags, price, levels), the quests, and the
// prefabs the levels instantiate. Blank placeholders stand for art. Built once; they live across scenes.
public class GameData
{
    // Car groups: [0, 3) common, [3, 6) rare, [6, 9) epic.
    public readonly int[] carGroups = { 3, 6, 9 };
    public readonly LevelSettings[] cars;
    public readonly QuestInfo[] quests;
    public readonly GameObject coin, secretCar, crashFx, playerDeath, shieldExplode, zombieDeath;
    public readonly bool touch;

    public GameData(bool touch)
    {
        this.touch = touch;
        Engine.creatingAssets = true;
        try
        {
            coin = Pickup("Coin", "Coin");
            secretCar = Obstacle("SecretCar");
            crashFx = new GameObject("CarCrashFx");
            playerDeath = new GameObject("PlayerDeath");
            playerDeath.AddComponent<Animator>();
            shieldExplode = new GameObject("ShieldExplode");
            zombieDeath = new GameObject("ZombieDeathFx");
            cars = new[]
            {
                Car("Rocket", 0.99f, false, Levels.City, Levels.Bridge, Levels.Farmland),
                Car("Drifter", 1.99f, false, Levels.Touge),
                Car("Bulldog", 1.99f, false, Levels.Wardesert),
                Car("Reaper", 2.99f, false, Levels.Zombieland),
                Car("Dune", 2.99f, false, Levels.Desert, Levels.Port, Levels.AuBeach),
                Car("Mudder", 2.99f, false, Levels.Rally),
                Car("Frost", 4.99f, true, Levels.RusWinter),
                Car("Wave", 4.99f, true, Levels.SurfSpot),
                Car("Comet", 4.99f, true, Levels.Formula1, Levels.SkyRocks),
            };
            quests = new[]
            {
                Quest("Score100", QuestInfo.Type.Scores, QuestDuration.Single, QuestText.Get_AAA_scores, 100, 50),
                Quest("WallTaps3", QuestInfo.Type.WallTap, QuestDuration.Sum, QuestText.Make_AAA_walltaps, 3, 100),
                Quest("Turns5", QuestInfo.Type.Turn360, QuestDuration.Sum, QuestText.Make_AAA_three_sixty_turns, 5, 100),
                Quest("Balls3", QuestInfo.Type.Ball, QuestDuration.Sum, QuestText.Hit_AAA_balls, 3, 100),
                Quest("Ads2", QuestInfo.Type.Ads, QuestDuration.Sum, QuestText.Watch_AAA_Ads, 2, 150),
                Quest("Ad1", QuestInfo.Type.Ads, QuestDuration.Single, QuestText.Watch_an_ad, 1, 50),
            };
        }
        finally
        {
            Engine.creatingAssets = false;
        }
    }

    QuestInfo Quest(string name, QuestInfo.Type type, QuestDuration duration, QuestText text, int target, int reward)
    {
        QuestInfo q = ScriptableObject.CreateInstance<QuestInfo>();
        q.name = name;
        q.type = type;
        q.questDuration = duration;
        q.questText = text;
        q.targetAmount = target;
        q.reward = reward;
        q.carRefers = new bool[9];
        for (int i = 0; i < q.carRefers.Length; i++) q.carRefers[i] = true;
        return q;
    }

    LevelSettings Car(string name, float price, bool epic, params Levels[] levels)
    {
        LevelSettings s = ScriptableObject.CreateInstance<LevelSettings>();
        s.name = name;
        s.carName = name;
        s.price = price;
        s.level = levels;
        bool generic = levels[0] == Levels.Touge || levels[0] == Levels.Wardesert || levels[0] == Levels.Zombieland;
        bool rally = levels[0] == Levels.Rally;
        // Stretches of road each tile covers, measured along the road from its pivot, so that the tiles the spawn
        // managers place meet: 230-long tiles switched at +205 (also when turned round in Rally); the generic
        // SpawnManager's 186-long tiles and its 287.2-long wall-tap tiles placed at +95.2, which carry their tags.
        s.roads = generic
            ? new[] { Road(name + "Road", 0f, 186f, null), Road(name + "RoadWallTapLeft", 90.8f, 378f, "Wall Tap Left"), Road(name + "RoadWallTapRight", 90.8f, 378f, "Wall Tap Right") }
            : new[] { Road(name + "Road", -34.32f, 195.68f, null), Road(name + "Road2", -34.32f, 195.68f, null), Road(name + "Road3", -34.32f, 195.68f, null) };
        var obstacles = new List<GameObject>();
        if (levels[0] == Levels.Zombieland)
        {
            for (int i = 0; i < 3; i++) obstacles.Add(Zombie("Zombie" + i));
            for (int i = 0; i < 4; i++) obstacles.Add(Obstacle(name + "Obstacle" + i));
        }
        else
        {
            for (int i = 0; i < 7; i++) obstacles.Add(Obstacle(name + "Obstacle" + i));
        }
        s.obstacles = obstacles.ToArray();
        s.pillarLeft = Pillar("PillarLeft", 1.3f);
        s.pillarRight = Pillar("PillarRight", 10f);
        s.turn360 = Pickup("Turn360", "Turn360");
        s.shield = Pickup("Shield", "Shield");
        s.hideObstaclesPowerUp = Pickup("Hiding", "Hiding");
        s.hasJymkhana = true;
        s.has360 = rally;
        s.hasShield = !rally;
        s.hasHiding = !rally;
        s.fadePanel = FadePanel(name + "FadePanel");
        s.carPrefab = CarPrefab(name);
        return s;
    }

    static BoxCollider Box(GameObject go, Vector3 size, bool trigger, Vector3 center = default)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.center = center;
        box.isTrigger = trigger;
        return box;
    }

    static GameObject Child(string name, GameObject parent, Vector3 localPosition, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        go.SetActive(active);
        return go;
    }

    // Pick-ups are turned with the road (RoadPos): x across (+x is screen-left), y along the road, z up.
    // Obstacles, zombies, pillars and road tiles keep the world's axes: x across, y up, z along.
    static GameObject Obstacle(string name)
    {
        var go = new GameObject(name) { tag = "Obstacle" };
        Box(go, new Vector3(2.5f, 2.5f, 2.5f), true);
        return go;
    }

    static GameObject Zombie(string name)
    {
        var go = new GameObject(name) { tag = "Zombie" };
        go.AddComponent<Animator>();
        Box(go, new Vector3(2f, 2f, 3f), true);
        return go;
    }

    static GameObject Pickup(string name, string tag)
    {
        var go = new GameObject(name) { tag = tag };
        Box(go, new Vector3(2f, 2f, 4f), true);
        return go;
    }

    // A pillar beside the road with its ball hanging over the lane; the car knocks the ball.
    // The spawn managers turn pillars (0, 90, 0): the ball's local (0, up, across) is (across, along, up) on the road.
    static GameObject Pillar(string name, float ballAcross)
    {
        var pillar = new GameObject(name);
        GameObject ball = Child("Ball", pillar, new Vector3(0f, 5.5f, ballAcross));
        ball.tag = "Ball";
        Box(ball, new Vector3(2f, 2f, 2f), false);
        ball.AddComponent<Rigidbody>();
        return pillar;
    }

    // Road tiles keep the world's axes (the spawn managers instantiate them unrotated): x across, y up, and the
    // road runs along -z, from -from to -to.
    static GameObject Road(string name, float from, float to, string wallTapTag)
    {
        var road = new GameObject(name);
        if (wallTapTag != null) road.tag = wallTapTag;
        float middle = -(from + to) / 2f, length = to - from;
        foreach (string arrow in new[] { "LeftArrow", "RightArrow" })
        {
            GameObject a = Child(arrow, road, new Vector3(arrow == "LeftArrow" ? 8f : -8f, 0.1f, middle));
            MeshRenderer r = a.AddComponent<MeshRenderer>();
            r.materials = new[] { new Material { name = "ArrowOn" }, new Material { name = "ArrowOff" } };
            a.AddComponent<ArrowMaterialChanger>();
        }
        GameObject left = Child("LeftBorder", road, new Vector3(13.6f, 1f, middle));
        Box(left, new Vector3(1f, 4f, length), true);
        GameObject right = Child("RightBorder", road, new Vector3(-12.9f, 1f, middle));
        Box(right, new Vector3(1f, 4f, length), true);
        if (wallTapTag == "Wall Tap Left") left.tag = "Wall Tap";
        if (wallTapTag == "Wall Tap Right") right.tag = "Wall Tap";
        return road;
    }

    static GameObject FadePanel(string name)
    {
        var panel = new GameObject(name, typeof(RectTransform));
        panel.AddComponent<Image>();
        panel.AddComponent<Animator>();
        return panel;
    }

    GameObject CarPrefab(string name)
    {
        var car = new GameObject(name);
        Box(car, new Vector3(2.5f, 1.5f, 5f), false, new Vector3(0f, 0.75f, 0f));
        car.AddComponent<Rigidbody>().isKinematic = true;
        GameObject body = Child("Body", car, Vector3.zero);
        GameObject shieldEffect = Child("ShieldEffect", car, Vector3.zero, false);
        GameObject fx = Child("Fx", car, Vector3.zero);
        GameObject smoke = Child("Smoke", fx, new Vector3(0f, 0f, 2.5f), false);
        GameObject flame = Child("ExhaustFlame", fx, new Vector3(0f, 0.5f, 2.6f), false);
        var wheels = new List<Transform>();
        var frontWheels = new List<Transform>();
        foreach (var (wheel, pos) in new[] { ("FrontWheelLeft", new Vector3(1f, 0.4f, -1.6f)), ("FrontWheelRight", new Vector3(-1f, 0.4f, -1.6f)), ("RearWheelLeft", new Vector3(1f, 0.4f, 1.6f)), ("RearWheelRight", new Vector3(-1f, 0.4f, 1.6f)) })
        {
            GameObject w = Child(wheel, body, pos);
            wheels.Add(w.transform);
            if (wheel.StartsWith("Front"))
            {
                w.AddComponent<FrontWheel>();
                frontWheels.Add(w.transform);
            }
        }
        var turbo = new AudioClip { name = "turboBlow" };
        var fields = new (string, object)[]
        {
            ("frontWheels", frontWheels.ToArray()), ("wheels", wheels.ToArray()), ("smokes", new[] { smoke.transform }),
            ("shieldEffect", shieldEffect), ("exhaustFlameFx", new[] { flame }), ("turboBlow", turbo),
            ("propeller", body.transform), ("chassis", body.transform),
        };
        CarControllerKeyboard keyboard = Kit.Add<CarControllerKeyboard>(car, fields);
        CarControllerMobile mobile = Kit.Add<CarControllerMobile>(car, fields);
        keyboard.enabled = !touch;
        mobile.enabled = touch;
        return car;
    }
}

