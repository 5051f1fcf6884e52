/*
 * Plays the driving levels through Play's text commands: the start from the menu, steering by axis
 * and by touch, pausing, crashing, the finish panel's buttons, ads and gift cars, and every level
 * with its car. Returning seeds prefs so that no tutorial interrupts a run. Car, Number and RoadZ
 * read live state: the scene's car object, the last number matched in shown text, and the road's
 * z. Drive steers the car a frame pair at a time by comparing the scene's obstacles, wall-tap
 * zones and pick-ups and choosing the cheapest lane.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Jobs 2 and 4-7: play from the menu, drive the levels, pause, crash and the finish panel's actions.
public class LevelTests
{
    // A returning player (tutorials seen) in the car whose level it is.
    static Play Returning(int car = 0, bool touch = false)
    {
        // The prefs are written after the Play is made, so they are in place before the first load
        // reads them.
        var p = new Play(touch);
        PlayerPrefs.SetInt("GameStartedFirstTime", 0);
        PlayerPrefs.SetInt("ShownZombieTutorial", 1);
        PlayerPrefs.SetInt("Current Car", car);
        return p;
    }

    /// <summary>
    /// First throws if no scene object has a CarControllerKeyboard, so callers use this only once a
    /// level is loaded.
    /// </summary>
    static GameObject Car() => Engine.SceneObjects().First(go => go.GetComponent<CarControllerKeyboard>() != null);

    /// <summary>
    /// Last() takes the final match, so in text built from many Show calls it reads the latest
    /// value, for example the last coinText.
    /// </summary>
    static float Number(string output, string pattern) =>
        float.Parse(Regex.Matches(output, pattern).Last().Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

    static float RoadZ(Play p) => Number(p.Show(), @"road z=(-?[\d.]+)");

    /// <summary>
    /// The car drives through z near 0, so a span such as 3 to -40 means objects just ahead of it.
    /// Objects more than 10 units off the road height, or inactive, are ignored.
    /// </summary>
    static bool Near(GameObject go, float from, float to) => go.activeInHierarchy && go.transform.position.z < from && go.transform.position.z > to && Math.Abs(go.transform.position.y) < 10f;

    // Steers like a player watching the road: never across an obstacle close ahead, away from those further
    // on, toward the wall of a wall-tap zone not yet won, else toward the next coin or pick-up.
    static void Drive(Play p, float seconds)
    {
        // Each pass advances two frames, so the counter steps by 2 up to seconds*60. The loop
        // stops early once the car is no longer active in the hierarchy.
        for (int frame = 0; frame < seconds * 60 && Car().activeInHierarchy; frame += 2)
        {
            // drift turns the car's yaw into a lateral lead, so the steering aims where the
            // heading is taking the car rather than where it is now.
            float x = Car().transform.position.x, drift = Car().transform.localRotation.y * 10f;
            var ahead = Engine.SceneObjects().Where(go => go.CompareTag("Obstacle") && Near(go, 3f, -40f))
                .Select(go => (x: go.transform.position.x, near: go.transform.position.z > -20f)).ToList();
            // A wall-tap zone counts only while the car is at least 20 units inside its box along
            // z, and only until GameManager reports the wall tap as finished.
            GameObject wall = GameManager.instance.IsWallTapFinished() ? null : Engine.SceneObjects().FirstOrDefault(go => go.CompareTag("Wall Tap")
                && go.activeInHierarchy && Math.Abs(go.transform.position.z) < go.GetComponent<BoxCollider>().size.z / 2f - 20f);
            GameObject good = Engine.SceneObjects().Where(go => (go.CompareTag("Coin") || go.CompareTag("Turn360") || go.CompareTag("Shield") || go.CompareTag("Hiding"))
                && Near(go, 0f, -60f)).OrderByDescending(go => go.transform.position.z).FirstOrDefault();
            // The aim is the wall's x, else the closest pick-up (the highest z in 0 to -60), else
            // the road centre, 0.
            float want = wall != null ? wall.transform.position.x : good != null ? good.transform.position.x : 0f;
            // A lane is blocked when it lies within 5 of an obstacle. For a near obstacle more
            // than 2 units to one side, every lane on the far side is also blocked, because
            // reaching it would cross in front of that obstacle.
            bool Blocked(float c, (float x, bool near) o) => Math.Abs(c - o.x) < 5f || (o.near && Math.Abs(x - o.x) > 2f && Math.Sign(c - o.x) != Math.Sign(x - o.x));
            // Candidates are the integer lanes -9 to 9 plus the aim; lanes blocked by near
            // obstacles are dropped, and the car keeps x if none remain. Each lane costs its
            // distance to the aim, plus 0.3 per unit moved, plus 30 per obstacle blocking it.
            // Example: x 0, aim 6, near obstacle at 3. Lanes -1 to 9 are blocked, and -2 wins with
            // cost 8 + 0.6.
            float target = Enumerable.Range(-9, 19).Select(c => (float)c).Append(want).Where(c => !ahead.Any(o => o.near && Blocked(c, o)))
                .DefaultIfEmpty(x).OrderBy(c => Math.Abs(c - want) + 0.3f * Math.Abs(c - x) + 30f * ahead.Count(o => Blocked(c, o))).First();
            float error = target - (x + drift);
            // The axis sign is inverted because a negative Horizontal axis raises x, as
            // SteeringMovesTheCarLeftAndRight shows. A 0.5 dead zone stops the car from hunting
            // around its target.
            p.Do("axis Horizontal " + (error > 0.5f ? -1 : error < -0.5f ? 1 : 0), "frames 2");
        }
    }

    [Fact]
    public void PlayFromTheMainMenuAssignsAQuestAndLoadsTheCarsLevelAfterTheFade()
    {
        var p = new Play();
        // 30 frames into the fade the menu is still showing; two more seconds reach one of car 0's
        // three levels.
        Assert.Contains("scene: MainMenu", p.Do("click startGame", "frames 30", "show"));
        string s = p.Do("seconds 2", "show");
        Assert.Matches("scene: (City|Bridge|Farmland)", s);
        Assert.Equal(1, Play.Pref("Car0Has Quest"));
        Assert.Contains("questStartScoreText: 0/100", s);
    }

    [Fact]
    public void TheStartButtonStartsTheRaceAndTheScoreRisesAsObstaclesArePassed()
    {
        var p = Returning();
        p.Do("load City", "seconds 1");
        // Before the start button, the road sits between 5 and 15; after it, the road must move
        // more than 100 in 4 s.
        float idle = RoadZ(p);
        Assert.InRange(idle, 5f, 15f);
        string s = p.Do("click startButton", "seconds 4", "show");
        Assert.DoesNotContain("startButton", s);
        Assert.True(RoadZ(p) > idle + 100f);
        Assert.True(Number(s, @"scoreText: (\d+)") >= 3);
        Assert.Contains("ahead: Obstacle", s);
    }

    [Theory]
    [InlineData(false, "axis Horizontal -1", "axis Horizontal 1")]
    [InlineData(true, "press LeftButton", "press RightButton")]
    public void SteeringMovesTheCarLeftAndRight(bool touch, string left, string right)
    {
        var p = Returning(0, touch);
        // The theory runs the same check for keyboard axis and touch buttons. Steering left raises
        // x past 2, and twice the time to the right must bring it below that x minus 2.
        p.Do("load City", "click startButton", left, "seconds 0.4");
        float x = Car().transform.position.x;
        Assert.True(x > 2f);
        p.Do(touch ? "release LeftButton" : "axis Horizontal 0", right, "seconds 0.8");
        Assert.True(Car().transform.position.x < x - 2f);
    }

    [Fact]
    public void ADrivingPlayerDodgesObstaclesCollectsCoinsAndPickUpsAndWinsAWallTap()
    {
        var p = Returning();
        p.Do("load City", "click startButton");
        string seen = "";
        // Thirty one-second drives, with the shown text gathered after each, because the wall-tap
        // and score pop-ups only appear now and then.
        for (int i = 0; i < 30; i++)
        {
            Drive(p, 1);
            seen += p.Show();
        }
        Assert.Contains("wallTapText: Perfect!", seen);
        Assert.Contains("incScoreText: +5", seen);
        Assert.DoesNotContain("(crashed)", seen);
        int coins = (int)Number(seen, @"coinText: (\d+)");
        Assert.True(coins >= 1);
        // Holding one steering direction for five seconds ends the run. The saved Coins must then
        // equal the last coin count seen.
        Assert.Contains("finishScoreText", p.Do("axis Horizontal 1", "seconds 5", "show"));
        Assert.Equal(coins, Play.Pref("Coins"));
    }

    [Fact]
    public void FirstRunTutorialsHoldTheRoadUntilOk()
    {
        var p = new Play();
        // The Play is made without Returning's prefs, so the first tutorial appears and the road z
        // must not change until its OK button is clicked.
        Assert.Contains("tutorialText: Tap left or right to avoid obstacles and fences", p.Do("load City", "click startButton", "seconds 1", "show"));
        float z = RoadZ(p);
        p.Do("seconds 1");
        Assert.Equal(z, RoadZ(p));
        p.Do("click okTutorialButton", "seconds 1");
        Assert.True(RoadZ(p) > z + 20f);
        Assert.Contains("tutorialText: Collect 360 power-ups to gain more scores", p.Do("seconds 6", "show"));
    }

    [Fact]
    public void PauseAndEscapeHoldTheRoadResumeMovesItAndMenuLeaves()
    {
        var p = Returning();
        p.Do("load City", "click startButton", "seconds 1", "click pauseButton");
        float z = RoadZ(p);
        Assert.Contains("pauseText: Paused", p.Do("seconds 2", "show"));
        Assert.Equal(z, RoadZ(p));
        p.Do("click resumeButton", "seconds 0.5");
        Assert.True(RoadZ(p) > z + 10f);
        z = RoadZ(p);
        p.Do("key Escape", "seconds 1");
        // Escape must pause as well: in the second after the key, the road may move at most 2.
        Assert.InRange(RoadZ(p), z, z + 2f);
        Assert.Contains("scene: MainMenu", p.Do("click pauseMenuButton", "frames 1", "show"));
    }

    [Fact]
    public void ACrashShowsTheFinishPanelAndSavesBestScoreAndRaceCount()
    {
        var p = Returning();
        // Fifteen seconds without steering ends in a crash. On this first race the score becomes
        // Best ScoreCity, RaceCount becomes 1 and no interstitial is shown.
        string s = p.Do("load City", "click startButton", "seconds 15", "show");
        Assert.Contains("(crashed)", s);
        int score = (int)Number(s, @"finishScoreText: (\d+)");
        Assert.True(score > 5);
        Assert.Contains("newHighscoreText: New high score!", s);
        Assert.Equal(score, Play.Pref("Best ScoreCity"));
        Assert.Equal(1, Play.Pref("RaceCount"));
        Assert.DoesNotContain("interstitial", s);
        // The second run steers one way for 6 s. Its score must not beat the first one, so the
        // best score stays and no new high score line is shown.
        s = p.Do("load City", "click startButton", "axis Horizontal 1", "seconds 6", "show");
        Assert.Contains("bestScoreText: " + score, s);
        Assert.DoesNotContain("newHighscoreText", s);
        Assert.Equal(score, Play.Pref("Best ScoreCity"));
        Assert.Equal(2, Play.Pref("RaceCount"));
    }

    [Fact]
    public void TheFinishPanelOffersTheQuestAnAdAndTheFreeGiftWhichLeadsToTheRoulette()
    {
        var p = new Play();
        PlayerPrefs.SetInt("GameStartedFirstTime", 0);
        PlayerPrefs.SetInt("ShownWallTapTutorial", 1);
        string s = p.Do("click startGame", "seconds 2", "click startButton", "seconds 15", "show");
        Assert.Contains("finishQuestType: Get 100 scores", s);
        Assert.Matches(@"finishQuestScoreText: \d+/100", s);
        Assert.Contains("adsText: Watch an ad for 20 coins", s);
        Assert.Contains("freeGiftButton", s);
        Assert.Contains("scene: Roulette", p.Do("click freeGiftButton", "seconds 3", "show"));
        // The Coins pref reads 100 after the gift leads to the Roulette.
        Assert.Equal(100, Play.Pref("Coins"));
    }

    [Theory]
    [InlineData("restartButton", "City|Bridge|Farmland")]
    [InlineData("randomButton", "Touge|Wardesert|Zombieland")]
    [InlineData("carsButton", "Cars")]
    [InlineData("settingsButton", "Settings")]
    [InlineData("menuButton", "MainMenu")]
    [InlineData("winNewCarButton", "Roulette")]
    public void FinishButtonsLeadOn(string button, string scene)
    {
        var p = Returning();
        // Drifter, Bulldog and Reaper are cars 1 to 3, whose levels are Touge, Wardesert and
        // Zombieland, the set that randomButton is expected to load.
        foreach (string car in new[] { "Drifter", "Bulldog", "Reaper" }) PlayerPrefs.SetInt("Car Unlock" + car, 1);
        PlayerPrefs.SetInt("Gift Count", 2);
        PlayerPrefs.SetInt("Coins", 150);
        p.Do("load City", "click startButton", "seconds 15", "click " + button, "seconds 2");
        Assert.Matches("scene: (" + scene + ")", p.Show());
    }

    [Fact]
    public void TheAdsPanelGivesTwentyCoinsForAnAd()
    {
        var p = Returning();
        p.Do("load City", "click startButton", "seconds 15");
        Assert.DoesNotContain("adsButton", p.Do("click adsButton", "seconds 2", "show"));
        Assert.Equal(20, Play.Pref("Coins"));
        // Watching the ad hides adsButton, pays 20 coins and counts the ad in AdsShownCount.
        Assert.Equal(1, Play.Pref("AdsShownCount"));
    }

    [Fact]
    public void AShieldForAnAdBeforeTheStartTakesTheFirstHit()
    {
        var p = Returning();
        p.Do("load City", "click shield4AdButton", "click startButton", "seconds 12");
        Assert.Equal(1, Play.Pref("Temp Shield"));
        Assert.DoesNotContain("(crashed)", p.Show());
        // The undriven car survives 12 s with no crash, and a ShieldExplode instance in the scene
        // shows that the shield was spent on a hit.
        Assert.Contains(Engine.SceneObjects(), go => go.name == "ShieldExplode(Clone)");
    }

    [Fact]
    public void EveryFifthRaceEndsWithAnInterstitial()
    {
        var p = Returning();
        // RaceCount 4 makes this run the fifth race.
        PlayerPrefs.SetInt("RaceCount", 4);
        Assert.Contains("showing interstitial", p.Do("load City", "click startButton", "seconds 15"));
    }

    [Fact]
    public void TheSixthRaceOffersATemporaryEpicCarThatDrivesItsLevel()
    {
        var p = Returning();
        PlayerPrefs.SetInt("RaceCount", 5);
        // With RaceCount 5 the sixth race offers Frost, car index 6, and accepting it loads
        // RusWinter, index 6's level in the table below.
        Assert.Contains("tempGiftCarText: Frost", p.Do("load City", "click startButton", "seconds 15", "show"));
        Assert.Contains("scene: RusWinter", p.Do("click okGiftCarButton", "seconds 3", "show"));
        Assert.Contains(Engine.SceneObjects(), go => go.name == "Frost(Clone)");
    }

    [Theory]
    [InlineData("City", 0)]
    [InlineData("Bridge", 0)]
    [InlineData("Farmland", 0)]
    [InlineData("Touge", 1)]
    [InlineData("Wardesert", 2)]
    [InlineData("Zombieland", 3)]
    [InlineData("Desert", 4)]
    [InlineData("Port", 4)]
    [InlineData("AuBeach", 4)]
    [InlineData("Rally", 5)]
    [InlineData("RusWinter", 6)]
    [InlineData("SurfSpot", 7)]
    [InlineData("Formula1", 8)]
    [InlineData("SkyRocks", 8)]
    public void EveryLevelLoadsAndDrivesWithoutAnException(string level, int car)
    {
        // Each level is paired with the car index it belongs to, and that car is unlocked. A run
        // of 20 s must leave no "Exception" in the shown text and must move the road past 150.
        var p = Returning(car);
        PlayerPrefs.SetInt("Car Unlock" + p.session.data.cars[car].carName, 1);
        string s = p.Do("load " + level, "click startButton", "seconds 20", "show");
        Assert.DoesNotContain("Exception", s);
        Assert.Contains("scene: " + level, s);
        Assert.Contains(Engine.SceneObjects(), go => go.name == p.session.data.cars[car].carName + "(Clone)");
        Assert.True(RoadZ(p) > 150f);
    }

    // A car that owns the magnet, on a level whose settings lack the hiding power-up (so no power-ups are made).
    [Theory]
    [InlineData("City", 0)]
    [InlineData("Bridge", 0)]
    [InlineData("Farmland", 0)]
    [InlineData("Port", 4)]
    [InlineData("AuBeach", 4)]
    [InlineData("RusWinter", 6)]
    [InlineData("SurfSpot", 7)]
    [InlineData("Formula1", 8)]
    [InlineData("SkyRocks", 8)]
    public void TheMagnetDrivesALevelWithoutPowerUps(string level, int car)
    {
        var p = Returning(car);
        PlayerPrefs.SetInt("Car Unlock" + p.session.data.cars[car].carName, 1);
        PlayerPrefs.SetInt("Has Magnet", 1);
        // hasHiding is cleared on this session's car data, so the level's settings lack the hiding
        // power-up while the magnet is owned.
        p.session.data.cars[car].hasHiding = false;
        string s = p.Do("load " + level, "click startButton", "seconds 3", "show");
        Assert.DoesNotContain("Exception", s);
        Assert.True(RoadZ(p) > 50f);
    }

    [Theory]
    [InlineData("SurfSpot", 7)]
    [InlineData("RusWinter", 6)]
    public void ALevelBuildsItsRoadsFromEachRoadPrefabOfItsCar(string level, int car)
    {
        var p = Returning(car);
        p.Do("load " + level, "frames 2");
        // Two frames after the load, every road prefab listed for the car must have a clone in the
        // scene.
        foreach (GameObject road in p.session.data.cars[car].roads)
            Assert.Contains(Engine.SceneObjects(), go => go.name == road.name + "(Clone)");
    }
}
