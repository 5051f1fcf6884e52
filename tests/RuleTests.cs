/*
 * Each test starts from a Play, usually through Returning, presets PlayerPrefs, drives a race or
 * menu by commands and checks prefs, printed text or component state. Score parses the printed
 * score and Music exposes the sound manager's music source for pause and play checks. The last two
 * tests run inside Play.Online.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the jobs rest on: difficulty, quest keys, music state, the gift button's flicker,
// rate-us and the leaderboard.
public class RuleTests
{
    /// <summary>
    /// Marks the game as already started and selects and unlocks the given car index, its name
    /// taken from session data.
    /// </summary>
    static Play Returning(int car = 0)
    {
        var p = new Play();
        PlayerPrefs.SetInt("GameStartedFirstTime", 0);
        PlayerPrefs.SetInt("Current Car", car);
        PlayerPrefs.SetInt("Car Unlock" + p.session.data.cars[car].carName, 1);
        return p;
    }

    /// <summary>
    /// Takes the first "score N" in the dump; with no match the empty group makes int.Parse throw.
    /// </summary>
    static int Score(string shown) => int.Parse(Regex.Match(shown, @"score (\d+)").Groups[1].Value);

    static AudioSource Music() => (AudioSource)Kit.Get(SoundManager.instance, "musicSource");

    [Fact]
    public void HarderSettingsSpaceTheGenericLevelsObstaclesCloser()
    {
        int[] scores = new int[2];
        foreach (int hardness in new[] { 0, 1 })
        {
            var p = Returning(1);
            p.Do("click " + (hardness == 0 ? "Easy" : "Hard"), "load Touge", "click startButton", "seconds 3");
            scores[hardness] = Score(p.Show());
        }
        // Index 0 holds the Easy run and 1 the Hard run; Hard must beat Easy by more than 2 within
        // the same three seconds.
        Assert.True(scores[1] > scores[0] + 2, scores[0] + " vs " + scores[1]);
    }

    [Fact]
    public void TheQuestProgressKeyResetOnAssignmentIsTheOneGameManagerReads()
    {
        var p = new Play();
        QuestInfo first = p.session.data.quests[0];
        // The key is built from the first quest's string form; starting a race must reset it from
        // 150 to 0 and show 0/100.
        PlayerPrefs.SetInt("Car0Quest" + first + "Current", 150);
        string s = p.Do("click startGame", "seconds 2", "show");
        Assert.Equal(0, Play.Pref("Car0Quest" + first + "Current"));
        Assert.Contains("questStartScoreText: 0/100", s);
    }

    [Fact]
    public void LevelMusicPausesAndResumesWithTheGameAndTheInterstitialAndGivesWayToTheMenuTrack()
    {
        var p = Returning();
        PlayerPrefs.SetInt("RaceCount", 4);
        p.Do("load City", "click startButton", "click pauseButton");
        Assert.True(SoundManager.instance.IsLevelSound());
        Assert.True(Music().isPaused);
        p.Do("click resumeButton");
        Assert.True(Music().isPlaying);
        // With RaceCount preset to 4, the race ending within 15 seconds is expected to print an
        // interstitial while the music keeps playing.
        Assert.Contains("interstitial", p.Do("seconds 15"));
        Assert.True(Music().isPlaying);
        p.Do("click menuButton", "frames 1");
        Assert.False(SoundManager.instance.IsLevelSound());
        Assert.True(SoundManager.instance.IsMainMenuSound());
    }

    [Fact]
    public void TheFreeGiftButtonFlickersOnRealTimeWhileTheGameIsStopped()
    {
        var p = Returning();
        PlayerPrefs.SetInt("ShownWallTapTutorial", 1);
        PlayerPrefs.SetInt("Best ScoreCity", 1000);
        p.Do("load City", "click startButton", "seconds 15");
        Assert.Equal(0f, Time.timeScale);
        Image gift = GameObject.Find("freeGiftButton").GetComponent<Image>();
        Color before = gift.color;
        p.Do("seconds 0.8");
        // Time.timeScale is 0, yet the colour differs after 0.8 s and is back after 1.5 s in
        // total, so the flicker runs on unscaled time.
        Assert.NotEqual(before, gift.color);
        p.Do("seconds 0.7");
        Assert.Equal(before, gift.color);
    }

    [Fact]
    public void RoadArrowsAndTheSpinButtonAnimateWhileActive()
    {
        var p = Returning(1);
        p.Do("load Touge", "frames 2");
        Renderer arrow = System.Linq.Enumerable.First(Engine.SceneObjects(), go => go.activeInHierarchy && go.GetComponent<ArrowMaterialChanger>() != null).GetComponent<Renderer>();
        string first = arrow.materials[0].name;
        p.Do("seconds 0.35");
        Assert.NotEqual(first, arrow.materials[0].name);

        PlayerPrefs.SetInt("Coins", 200);
        p.Do("load Roulette", "frames 10");
        Transform spin = GameObject.Find("spinButton").transform;
        Vector3 scale = spin.localScale;
        p.Do("seconds 0.25");
        Assert.NotEqual(scale, spin.localScale);
        p.Do("click spinButton", "seconds 2.5");
        Assert.Equal(Vector3.one, spin.localScale);
        // Spinning from 200 coins leaves 100, so one spin costs 100, and the pulsing scale settles
        // back to one.
        Assert.Equal(100, Play.Pref("Coins"));
    }

    [Fact]
    public void RateUsIsOfferedOnlineEveryThirdRaceFromTheFifteenthAndRemembered()
    {
        // Online is created before Play so http_proxy is already set when the session boots.
        using var online = new Play.Online();
        var p = Returning();
        PlayerPrefs.SetInt("RaceCount", 14);
        PlayerPrefs.SetInt("Gift Count", 2);
        Assert.Contains("rateUsText:", p.Do("load City", "click startButton", "seconds 15", "show"));
        string rated = p.Do("click rateUsButton", "show");
        Assert.Contains("Application.OpenURL: market://details?id=YOUR_PACKAGE_NAME", rated);
        Assert.DoesNotContain("rateUsText:", rated);
        Assert.Equal(1, Play.Pref("Rate"));
    }

    [Fact]
    public void ANewBestIsReportedToTheLeaderboardOnceSignedIn()
    {
        using var online = new Play.Online();
        var p = Returning();
        Assert.Contains("Leaderboard: no scores", p.Do("frames 2", "click gpsButton"));
        p.Do("load City", "click startButton", "seconds 15", "click menuButton", "frames 2");
        // Before any race the board is empty; after a City race and return to the menu, the City
        // board holds a numeric score.
        Assert.Matches(@"Leaderboard: YOUR_LEADERBOARD_ID_CITY = \d+", p.Do("click gpsButton"));
    }
}
