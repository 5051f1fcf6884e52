/*
 * Each test builds a Play, drives the game with typed commands, then checks the printed dump,
 * saved PlayerPrefs, components found by name, or static state such as Locale and SoundManager.
 * Timing comes only from the frames and seconds commands between assertions. The last test skips
 * Play and checks the sky parameter lists' interpolation arithmetic directly.
 */
using System.Linq;
using Tellafen.FarlandSkies.LowPoly.DotParams;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Boot, main menu, settings, the fader and Move, through the host's scenes and commands.
public class MenuTests
{
    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    [Fact]
    public void FirstLaunchShowsPrivacyPanelUntilAccepted()
    {
        // On a first launch PrivacyPolicy is left unset, so the menu stays hidden until the accept
        // button stores 1.
        var p = new Play(firstLaunch: true);
        string first = p.Show();
        Assert.Contains("privacyText:", first);
        Assert.DoesNotContain("startGame", first);
        p.Do("click privacyAcceptButton");
        string menu = p.Show();
        Assert.DoesNotContain("privacyText:", menu);
        Assert.Contains("startGame", menu);
        Assert.Contains("coinText: 0", menu);
        Assert.Equal(1, Play.Pref("PrivacyPolicy"));
        Assert.True(SoundManager.instance.IsMainMenuSound());
    }

    [Fact]
    public void EscapeOpensAndClosesTheQuitPanel()
    {
        var p = new Play();
        Assert.Contains("quitText:", p.Do("key Escape", "show"));
        string back = p.Do("key Escape", "show");
        Assert.DoesNotContain("quitText:", back);
        Assert.Contains("startGame", back);
        p.Do("key Escape", "click yesButton");
        Assert.True(p.session.Quit);
    }

    [Fact]
    public void HardnessButtonSavesTheSettingAndDisablesItself()
    {
        var p = new Play();
        string shown = p.Do("click Hard", "show");
        Assert.Equal((int)Hardness.Hard, Play.Pref("Hardness"));
        Assert.Contains("Hard (not interactable)", shown);
        // Only the chosen difficulty is disabled: once Easy is picked, Hard becomes clickable
        // again and Easy is the one listed as not interactable.
        Assert.Contains("Easy (not interactable), Normal, Hard,", p.Do("click Easy", "show"));
        Assert.Equal((int)Hardness.Easy, Play.Pref("Hardness"));
    }

    [Fact]
    public void BackFromTheQuitPanelKeepsThePrivacyPanelAndOfflineHidesTheLeaderboardButton()
    {
        var p = new Play(firstLaunch: true);
        // Two Escapes open and close the quit panel before acceptance, and the privacy panel must
        // still be up with the menu hidden.
        string s = p.Do("frames 2", "key Escape", "key Escape", "show");
        Assert.Contains("privacyText:", s);
        Assert.DoesNotContain("startGame", s);
        s = p.Do("click privacyAcceptButton", "key Escape", "click noButton", "show");
        Assert.Contains("startGame", s);
        Assert.DoesNotContain("gpsButton", s);
    }

    [Fact]
    public void SettingsQualityIsSavedAndMarksItsButton()
    {
        var p = new Play();
        p.Do("click settingsButton", "frames 10", "click qualityLow");
        // Level 0 is stored, applied to QualitySettings and marked by a blue, disabled qualityLow
        // while qualityHigh stays white.
        Assert.Equal(0, Play.Pref("Quality"));
        Assert.Equal(Color.blue, Find<Image>("qualityLow").color);
        Assert.Equal(Color.white, Find<Image>("qualityHigh").color);
        Assert.Contains("qualityLow (not interactable)", p.Show());
        Assert.Equal(0, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void ChoosingALanguageRelocalizesTextsAndMovesTheFont()
    {
        var p = new Play();
        p.Do("load Settings", "frames 1");
        Assert.Contains("settingsTitle: Settings", p.Show());
        Assert.Equal("DefaultFont", Find<Text>("settingsTitle").font.name);
        p.Do("click Spanish");
        Assert.Contains("settingsTitle: Ajustes", p.Show());
        Assert.Equal("LatinFont", Find<Text>("settingsTitle").font.name);
        Assert.Equal(SystemLanguage.Spanish, Locale.PlayerLanguage);
        // The title is kept by reference and switched off and on, so switching back to English
        // must still restore DefaultFont on an object that went through that cycle.
        GameObject title = GameObject.Find("settingsTitle");
        title.SetActive(false);
        title.SetActive(true);
        p.Do("click English");
        Assert.Equal("DefaultFont", title.GetComponent<Text>().font.name);
    }

    [Fact]
    public void ResetProgressClearsTheProgressKeys()
    {
        var p = new Play();
        PlayerPrefs.SetInt("Coins", 500);
        PlayerPrefs.SetInt("Car UnlockFrost", 1);
        PlayerPrefs.SetInt("Best ScoreCity", 42);
        PlayerPrefs.SetInt("Has Shield", 1);
        PlayerPrefs.SetInt("Current Car", 6);
        p.Do("load Settings", "click resetButton");
        // Reset zeroes coins, unlocks, best scores, the shield and the current car, yet leaves Car
        // UnlockRocket and GameStartedFirstTime at 1.
        Assert.Equal(0, Play.Pref("Coins"));
        Assert.Equal(0, Play.Pref("Car UnlockFrost"));
        Assert.Equal(1, Play.Pref("Car UnlockRocket"));
        Assert.Equal(0, Play.Pref("Best ScoreCity"));
        Assert.Equal(0, Play.Pref("Has Shield"));
        Assert.Equal(0, Play.Pref("Current Car"));
        Assert.Equal(1, Play.Pref("GameStartedFirstTime"));
        p.Do("click backButton", "frames 1");
        Assert.Contains("scene: MainMenu", p.Show());
    }

    [Fact]
    public void SceneFaderFadesInLoadsTheLevelAndFadesOut()
    {
        var p = new Play();
        Transform fadeCanvas = GameObject.Find("FadeCanvas").transform;
        p.Do("click startGame", "frames 1");
        Assert.Equal("FadeIn", fadeCanvas.GetChild(0).GetComponent<Animator>().currentState);
        Assert.Contains("scene: MainMenu", p.Show());
        p.Do("seconds 1.1");
        // The first dump line reads like "scene: City"; Substring(7) drops "scene: ", leaving the
        // level name, which must be one of the three levels.
        Assert.Contains(p.Show().Split('\n')[0].Trim().Substring(7), new[] { "City", "Bridge", "Farmland" });
        Assert.Equal("FadeOut", fadeCanvas.GetChild(0).GetComponent<Animator>().currentState);
        p.Do("seconds 1");
        Assert.Equal(0, fadeCanvas.childCount);
    }

    [Fact]
    public void MoveStepsItsTargetAndGlidesThere()
    {
        var p = new Play();
        p.Do("load Move", "key A");
        Move move = Find<Move>("MoveObject");
        Assert.Equal(1f, move.pos.x);
        p.Do("frames 6");
        // After the key press and six more frames x is expected at 1.5 * 7 / 60 = 0.175, compared
        // to three decimals.
        Assert.Equal(1.5f * 7 / 60f, move.transform.position.x, 3);
        p.Do("seconds 1");
        Assert.Equal(1f, move.transform.position.x);
        p.Do("key D", "key D", "seconds 2");
        // Each D steps the target by -1, so from 1 it goes to 0 and then -1, and after two seconds
        // position and target meet.
        Assert.Contains("MoveObject at (-1.00, 0.00, 0.00) target (-1.00, 0.00, 0.00)", p.Show());
    }

    [Fact]
    public void SkyParamsInterpolateBetweenNeighboursAndWrapPastTheLast()
    {
        var sun = new SunParamsList(2);
        sun.Add(10f, new SunParam { TintColor = Color.black, LightIntencity = 0f });
        sun.Add(60f, new SunParam { TintColor = Color.white, LightIntencity = 5f });
        // 35 lies halfway from 10 to 60, so (35 - 10) / 50 = 0.5 gives red 0.5 and intensity 0.5 *
        // 5 = 2.5.
        Assert.Equal(0.5f, sun.GetParamPerTime(35f).TintColor.r, 4);
        Assert.Equal(2.5f, sun.GetParamPerTime(35f).LightIntencity, 4);
        // The wrap values fit a 100-unit cycle: 80 is 20 of the 50 units from 60 round to 110, so
        // red is 1 - 0.4 = 0.6; 5 is 45 units past 60, giving 0.1.
        Assert.Equal(0.6f, sun.GetParamPerTime(80f).TintColor.r, 4);
        Assert.Equal(0.1f, sun.GetParamPerTime(5f).TintColor.r, 4);

        var sky = new SkyParamsList();
        sky.Params.Add(new SkyParam { Time = 0f, TopColor = Color.black });
        sky.Params.Add(new SkyParam { Time = 50f, TopColor = Color.white });
        sky.Init();
        Assert.Equal(0.5f, sky.GetParamPerTime(25f).TopColor.g, 4);
        Assert.Equal(0.5f, sky.GetParamPerTime(75f).TopColor.g, 4);
    }
}
