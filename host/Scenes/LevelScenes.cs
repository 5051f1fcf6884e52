/*
 * Assembles one playable level scene from code: a tagged camera and road, a canvas of HUD, pause,
 * finish and pop-up panels, a GameManager whose fields are filled from a name and value table, and
 * a spawn manager chosen by level. The spawn manager is given the road's RoadPos child, and Status
 * later counts only objects under that same node. Status, Under and Num turn the live scene into
 * one line of text; HalfButton and Localized are small builders for repeated node shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// The 14 level scenes: camera, the road the car moves, GameManager with its UI, and the level's spawn manager.
public static class LevelScenes
{
    /// <summary>
    /// The level picks the music placeholder name, which GameManager fields get the Zombieland and
    /// Rally extras, and the spawn manager type; everything else is the same for every level.
    /// </summary>
    public static void Build(Session session, Levels level)
    {
        GameData data = session.data;

        // The camera sits 11.76 up and 8.48 along z, pitched 30 degrees down and turned 180 so it
        // looks toward negative z, the direction Status treats as ahead.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 11.76f, 8.48f);
        camera.transform.rotation = Quaternion.Euler(30f, 180f, 0f);
        // The confetti camera and confetti object start inactive; both are passed to GameManager
        // below.
        var confettiCamera = new GameObject("ConfettiCamera");
        confettiCamera.AddComponent<Camera>();
        confettiCamera.SetActive(false);
        var confetti = new GameObject("HighScoreConfetti");
        confetti.SetActive(false);

        var road = new GameObject("MainRoad") { tag = "MainRoad" };
        var roadPos = new GameObject("RoadPos");
        roadPos.transform.SetParent(road.transform, false);
        // RoadPos is rotated -90 on x relative to the road; it is the parent the spawn manager
        // receives and the node Status filters by.
        roadPos.transform.localEulerAngles = new Vector3(-90f, 0f, 0f);

        GameObject canvas = Kit.Canvas();
        Transform ui = canvas.transform;
        GameManager gm = new GameObject("GameManager").AddComponent<GameManager>();

        Button[] halves = { HalfButton("LeftButton", ui), HalfButton("RightButton", ui) };
        Image startPanel = Kit.Image("startPanel", ui);
        Kit.Text("startText", startPanel.transform, "Tap to start");
        Button startButton = Kit.Button("startButton", ui, gm.StartGame);
        Button shield4Ad = Kit.Button("shield4AdButton", ui, null, false);
        Button replayKit = Kit.Button("replayKitButton", ui);
        Button previewReplayKit = Kit.Button("previewReplayKitButton", ui, null, false);

        GameObject coinsPanel = Kit.Node("coinsPanel", ui);
        Text coinText = Kit.Text("coinText", coinsPanel.transform, "0");
        Text scoreText = Kit.Text("scoreText", ui, "0");
        GameObject questPanel = Kit.Panel("questPanel", ui);
        Text questStartScore = Kit.Text("questStartScoreText", questPanel.transform);
        Localize questType = Localized("currentQuestType", questPanel.transform);
        Text questTarget = Kit.Text("questTargetScoreText", questPanel.transform, "", false);
        Text questCurrent = Kit.Text("currentQuestScoreText", questPanel.transform, "", false);

        Button pauseButton = Kit.Button("pauseButton", ui, gm.Pause, false);
        GameObject pausePanel = Kit.Panel("pausePanel", ui);
        Kit.Text("pauseText", pausePanel.transform, "Paused");
        Kit.Button("resumeButton", pausePanel.transform, gm.Resume);
        Kit.Button("pauseMenuButton", pausePanel.transform, gm.BackToMenu);

        GameObject finish = Kit.Panel("finishPanel", ui);
        Transform f = finish.transform;
        Text finishScore = Kit.Text("finishScoreText", f);
        Text newHighscore = Kit.Text("newHighscoreText", f, "New high score!", false);
        GameObject top = Kit.Node("top", f, false);
        Text bestScore = Kit.Text("bestScoreText", top.transform);
        Button[] finishButtons =
        {
            Kit.Button("restartButton", f, gm.RestartLevel),
            Kit.Button("carsButton", f, gm.CarsLevel),
            Kit.Button("settingsButton", f, gm.SettingsLevel),
            Kit.Button("menuButton", f, gm.BackToMenu),
        };
        Button randomButton = Kit.Button("randomButton", f, null, false);

        GameObject questFinish = Kit.Panel("questFinishPanel", f);
        Localize finishQuestType = Localized("finishQuestType", questFinish.transform);
        Text finishQuestScore = Kit.Text("finishQuestScoreText", questFinish.transform);
        Text finishQuestCurrent = Kit.Text("finishCurrentQuestScore", questFinish.transform, "", false);
        Text finishQuestTarget = Kit.Text("finishTargetQuestScore", questFinish.transform, "", false);
        Button questReward = Kit.Button("completeQuestRewardButton", questFinish.transform, null, false);
        Text questRewardCoins = Kit.Text("questRewardCoinsText", questReward.transform);
        GameObject ads = Kit.Panel("adsPanel", f);
        Kit.Text("adsText", ads.transform, "Watch an ad for 20 coins");
        Kit.Button("adsButton", ads.transform, gm.ShowAds);
        GameObject gift = Kit.Panel("freeGiftPanel", f);
        Kit.Text("freeGiftText", gift.transform, "Free gift: 100 coins");
        Button giftButton = Kit.Button("freeGiftButton", gift.transform);
        Kit.Add<ButtonFlick>(giftButton.gameObject, ("buttonColors", new[] { Color.white, Color.yellow }));
        Text giftTimer = Kit.Text("freeGiftTimerText", gift.transform, "", false);
        GameObject winCar = Kit.Panel("winNewCarPanel", f);
        Kit.Text("winNewCarText", winCar.transform, "Win a new car!");
        Button winCarButton = Kit.Button("winNewCarButton", winCar.transform);
        GameObject rateUs = Kit.Panel("RateUsPanel", f);
        Kit.Text("rateUsText", rateUs.transform, "Do you like the game?");
        Kit.Button("rateUsButton", rateUs.transform, gm.RateUs);

        // A CanvasGroup at alpha 0 with raycasts off keeps the offer panel invisible and from
        // catching taps until something changes the group.
        GameObject offer = Kit.Node("offerPanel", ui, true, typeof(CanvasGroup));
        CanvasGroup offerGroup = offer.GetComponent<CanvasGroup>();
        offerGroup.alpha = 0;
        offerGroup.blocksRaycasts = false;
        Kit.Text("offerText", offer.transform, "Special offer");

        GameObject tutorial = Kit.Panel("tutorialPanel", ui);
        Localize tutorialText = Localized("tutorialText", tutorial.transform);
        Button okTutorial = Kit.Button("okTutorialButton", tutorial.transform);

        GameObject tempGift = Kit.Panel("tempGiftCarPanel", ui);
        Text tempGiftText = Kit.Text("tempGiftCarText", tempGift.transform);
        Image tempGiftImage = Kit.Image("tempGiftCarImage", tempGift.transform);
        Button okGiftCar = Kit.Button("okGiftCarButton", tempGift.transform);
        Localize okGiftCarText = Localized("okGiftCarText", okGiftCar.transform);
        Button later = Kit.Button("laterButton", tempGift.transform);

        GameObject wallTap = Kit.Node("wallTapPanel", ui, false, typeof(Image), typeof(Animator));
        Localize wallTapText = Localized("wallTapText", wallTap.transform, "Wall Tap Zone!");
        Image wallTapMask = Kit.Image("wallTapMask", ui, false);
        Image wallTapTimer = Kit.Image("wallTapTimer", wallTapMask.transform);
        wallTapTimer.fillAmount = 0;
        Text wallTapTimerText = Kit.Text("wallTapTimerText", wallTapMask.transform, "0");
        GameObject incScore = Kit.Node("incScorePanel", ui, false, typeof(Image), typeof(Animator));
        Text incScoreText = Kit.Text("incScoreText", incScore.transform);

        RawImage confettiImage = Kit.Node("confettiImage", ui, false, typeof(RawImage)).GetComponent<RawImage>();
        GameObject crack = Kit.Image("cameraCrackImage", ui, false).gameObject;
        GameObject loading = Kit.Panel("loadingPanel", ui);
        Kit.Text("loadingText", loading.transform, "Loading...");

        // Each pair names a GameManager field and its value; the loop below applies them in order
        // with Kit.Set. Panels made by Kit.Panel are passed either as the GameObject or as their
        // Image, depending on the field, and every Localize is matched with its Text through
        // GetComponent.
        var fields = new (string, object)[]
        {
            ("road", road.transform), ("uiCanvas", canvas.GetComponent<Canvas>()), ("buttons", halves),
            ("startButton", startButton), ("startPanel", startPanel), ("shield4AdButton", shield4Ad), ("replayKitButton", replayKit),
            ("coinsPanel", coinsPanel), ("coinText", coinText), ("scoreText", scoreText),
            ("questPanel", questPanel), ("questStartScoreText", questStartScore), ("localizeCurrentQuestType", questType),
            ("currentQuestTypeText", questType.GetComponent<Text>()), ("questTargetScoreText", questTarget),
            ("currentQuestScoreText", questCurrent), ("previewReplayKitButton", previewReplayKit),
            ("finishCurrentQuestScore", finishQuestCurrent), ("finishTargetQuestScore", finishQuestTarget),
            ("pauseButton", pauseButton), ("pausePanel", pausePanel.GetComponent<Image>()),
            ("finishPanel", finish.GetComponent<Image>()), ("finishScoreText", finishScore), ("newHighscoreText", newHighscore),
            ("top", top), ("bestScoreText", bestScore), ("finishButtons", finishButtons), ("randomButton", randomButton),
            ("questFinishPanel", questFinish.GetComponent<Image>()), ("finishQuestType", finishQuestType.GetComponent<Text>()),
            ("localizeFinishQuestType", finishQuestType), ("finishQuestScoreText", finishQuestScore),
            ("completeQuestRewardButton", questReward), ("questRewardCoinsText", questRewardCoins),
            ("adsPanel", ads.GetComponent<Image>()), ("freeGiftPanel", gift.GetComponent<Image>()), ("freeGiftButton", giftButton),
            ("freeGiftTimerText", giftTimer), ("winNewCarPanel", winCar.GetComponent<Image>()), ("winNewCarButton", winCarButton),
            ("RateUsPanel", rateUs.GetComponent<Image>()), ("offerPanel", offerGroup),
            ("tutorialPanel", tutorial), ("tutorialText", tutorialText.GetComponent<Text>()), ("localizeTutorial", tutorialText),
            ("okTutorialButton", okTutorial),
            ("tempGiftCarPanel", tempGift), ("tempGiftCarText", tempGiftText), ("tempGiftCarImage", tempGiftImage),
            ("okGiftCarButton", okGiftCar), ("okGiftCarText", okGiftCarText.GetComponent<Text>()),
            ("localizeOkGiftCarText", okGiftCarText), ("laterButton", later),
            ("tempGiftCarSprites", data.cars.Select(c => Kit.Placeholder<Sprite>(c.carName)).ToArray()),
            ("wallTapPanel", wallTap.GetComponent<Image>()), ("wallTapText", wallTapText.GetComponent<Text>()),
            ("localizeWallTapText", wallTapText), ("wallTapMask", wallTapMask), ("wallTapTimer", wallTapTimer),
            ("wallTapTimerText", wallTapTimerText), ("wallTapAnim", wallTap.GetComponent<Animator>()),
            ("incScorePanel", incScore.GetComponent<Image>()), ("incScoreText", incScoreText), ("incScoreAnimator", incScore.GetComponent<Animator>()),
            ("highScoreConfetti", confetti), ("renderTexture", Kit.Placeholder<RenderTexture>("ConfettiTexture")),
            ("confettiCamera", confettiCamera.GetComponent<Camera>()), ("confettiImage", confettiImage),
            ("cameraCrackImage", crack), ("loadingPanel", loading),
            ("finishPanelsPosition", new[] { new Vector2(-300f, 0f), new Vector2(0f, 0f), new Vector2(300f, 0f) }),
            ("carsSO", data.cars), ("quests", data.quests), ("carGroupCount", data.carGroups),
            ("levelSounds", new[] { Kit.Placeholder<AudioClip>(level + "Music") }),
            ("carCrashFxPrefab", data.crashFx), ("playerDeath", data.playerDeath), ("shieldExplode", data.shieldExplode),
            ("wallTapScore", 10), ("turn360Score", 5), ("ballScore", 3),
        };
        foreach (var (field, value) in fields) Kit.Set(gm, field, value);
        // The multiplier icon and the rally coin image are made for every level, and their texts
        // always go to GameManager, but the images themselves are assigned only on Zombieland and
        // Rally.
        Image multiplier = Kit.Image("multiplierIcon", ui, false);
        Kit.Set(gm, "collectMultiplierText", Kit.Text("collectMultiplierText", multiplier.transform));
        Image rallyCoins = Kit.Image("rallyScoreforCoinsImage", ui, false);
        Kit.Set(gm, "collectScoreForCoinsText", Kit.Text("collectScoreForCoinsText", rallyCoins.transform, "x 0"));
        if (level == Levels.Zombieland)
        {
            Kit.Set(gm, "multiplierIcon", multiplier);
            // Zombieland also gets the zombie-death prefab's transform rather than the object.
            Kit.Set(gm, "zombieDeathPrefab", data.zombieDeath.transform);
        }
        if (level == Levels.Rally) Kit.Set(gm, "rallyScoreforCoinsImage", rallyCoins);
        Kit.FillBlanks(gm, ui);

        // These three levels use the base SpawnManager; every other level needs a type named
        // SpawnManager plus the enum name in the GameManager assembly, so Levels.Rally looks up
        // SpawnManagerRally. A name with no such type makes GetType return null, and type.Name
        // then throws.
        bool generic = level == Levels.Touge || level == Levels.Wardesert || level == Levels.Zombieland;
        Type type = generic ? typeof(SpawnManager) : typeof(GameManager).Assembly.GetType("SpawnManager" + level);
        var spawner = new GameObject(type.Name);
        Component spawn = spawner.AddComponent(type);
        // Both kinds get the road node and the car settings; the level-specific ones also get coin
        // and secret-car prefabs and a coin chance of 50.
        Kit.Set(spawn, "roadPos", roadPos.transform);
        Kit.Set(spawn, "soLevelSettings", data.cars);
        if (!generic)
        {
            Kit.Set(spawn, "coinPrefab", data.coin);
            Kit.Set(spawn, "secretCarObstaclePrefab", data.secretCar);
            Kit.Set(spawn, "coinChance", 50);
        }

        // The status closure joins the line from Status with the sky's own description on a second
        // line, each recomputed whenever it runs.
        SkyCycle sky = new GameObject("SkyCycle").AddComponent<SkyCycle>();
        session.status = () => Status(gm, road.transform, roadPos.transform) + "\n" + sky.Describe();
    }

    // Where the car is, and the tagged things on the road within 100 units ahead (a wall-tap border from where
    // it begins), nearest first.
    static string Status(GameManager gm, Transform road, Transform roadPos)
    {
        // Takes the first scene object with a CarControllerKeyboard; if that object is inactive it
        // is reported as crashed.
        GameObject car = Engine.SceneObjects().FirstOrDefault(go => go.GetComponent<CarControllerKeyboard>() != null);
        string where = car == null ? "no car" : "car x=" + Num(car.transform.position.x) + (car.activeInHierarchy ? "" : " (crashed)");
        var ahead = new List<(float distance, string what)>();
        // Objects are skipped when inactive, untagged, tagged Revert, tagged with Wall Tap
        // followed by a space, more than 10 units from y 0, or not below RoadPos; a plain Wall Tap
        // tag passes, since the prefix check needs the trailing space.
        foreach (GameObject go in Engine.SceneObjects())
        {
            if (!go.activeInHierarchy || go.tag == "Untagged" || go.tag == "Revert" || go.tag.StartsWith("Wall Tap ")
                || Math.Abs(go.transform.position.y) > 10f || !Under(go.transform, roadPos)) continue;
            // Ahead is negative z, so distance is -z; a Wall Tap spans half its box depth either
            // side. For a wall tap at z -20 with depth 10, near is 15 and far 25.
            float near = -go.transform.position.z, far = near;
            if (go.tag == "Wall Tap")
            {
                near -= go.GetComponent<BoxCollider>().size.z / 2f;
                far += go.GetComponent<BoxCollider>().size.z / 2f;
            }
            // Kept if any part lies between 3 units behind and 100 ahead, and the shown distance
            // is clamped to 0: a wall tap at z 2 with depth 10 spans -7 to 3 and shows +0.0.
            if (far > -3f && near < 100f) ahead.Add((Math.Max(near, 0f), go.tag + " x=" + Num(go.transform.position.x) + " +" + Num(Math.Max(near, 0f))));
        }
        // Only the five nearest are listed; with none the ahead part is left out.
        string things = string.Join(", ", ahead.OrderBy(a => a.distance).Take(5).Select(a => a.what));
        return where + ", road z=" + Num(road.position.z) + ", score " + gm.GetScore() + (things == "" ? "" : "; ahead: " + things);
    }

    /// <summary>
    /// Starts at t's parent, so t itself never counts as under; it walks up until it meets parent
    /// or runs out.
    /// </summary>
    static bool Under(Transform t, Transform parent)
    {
        for (t = t.parent; t != null; t = t.parent)
            if (t == parent) return true;
        return false;
    }

    /// <summary>
    /// One decimal with the invariant culture, so 3.14159 prints as 3.1 with a dot in every locale.
    /// </summary>
    static string Num(float v) => v.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Tags the button with its own name and gives it a PlayerMovementScript; the two halves differ
    /// only by name and tag.
    /// </summary>
    static Button HalfButton(string name, Transform ui)
    {
        Button b = Kit.Button(name, ui);
        b.gameObject.tag = name;
        b.gameObject.AddComponent<PlayerMovementScript>();
        return b;
    }

    /// <summary>
    /// Returns the Localize rather than the Text, so callers reach the text through
    /// GetComponent&lt;Text&gt; when GameManager needs both.
    /// </summary>
    static Localize Localized(string name, Transform parent, string text = "")
    {
        Text t = Kit.Text(name, parent, text);
        return t.gameObject.AddComponent<Localize>();
    }
}
