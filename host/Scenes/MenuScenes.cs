/*
 * Builds the main menu, settings and Move scenes from code. The main menu wires a
 * MainMenuController to dialog panels, hardness buttons and the session's car and quest data;
 * settings builds localized labels and buttons that call quality, language and reset components
 * directly; Move only creates the object and points session.status at it. Of the three, only Move
 * replaces session.status.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// MainMenu, Settings and Move, built the way their Unity scenes hold them.
public static class MenuScenes
{
    public static void MainMenu(Session session)
    {
        GameObject canvas = Kit.Canvas();
        Transform ui = canvas.transform;
        var go = new GameObject("MainMenuController");
        MainMenuController menu = go.AddComponent<MainMenuController>();

        GameObject privacy = Kit.Panel("privacyPolicyPanel", ui);
        Kit.Text("privacyText", privacy.transform, "Please read and accept our Privacy Policy and Terms of Service");
        GameObject quit = Kit.Panel("quitPanel", ui);
        Kit.Text("quitText", quit.transform, "Do you want to quit?");
        GameObject error = Kit.Panel("errorPanel", ui);
        Kit.Text("errorText", error.transform, "No internet connection");
        GameObject loading = Kit.Panel("loadingPanel", ui);
        Kit.Text("loadingText", loading.transform, "Loading...");
        // Alpha 0 with raycasts off leaves the offer panel hidden and letting taps through, and
        // the controller receives the CanvasGroup itself.
        GameObject offer = Kit.Node("specialOfferPanel", ui, true, typeof(CanvasGroup));
        CanvasGroup offerGroup = offer.GetComponent<CanvasGroup>();
        offerGroup.alpha = 0;
        offerGroup.blocksRaycasts = false;
        Kit.Text("offerText", offer.transform, "Special offer");

        // The three buttons pass 0, 1 and 2 to SetHardness, in the order Easy, Normal, Hard.
        Button[] hardness =
        {
            Kit.Button("Easy", ui, () => menu.SetHardness(0)),
            Kit.Button("Normal", ui, () => menu.SetHardness(1)),
            Kit.Button("Hard", ui, () => menu.SetHardness(2)),
        };
        Kit.Set(menu, "privacyPolicyPanel", privacy);
        Kit.Set(menu, "privacyAcceptButton", Kit.Button("privacyAcceptButton", privacy.transform));
        Kit.Set(menu, "privacyQuitButton", Kit.Button("privacyQuitButton", privacy.transform));
        Kit.Set(menu, "readPrivacyButton", Kit.Button("readPrivacyButton", privacy.transform));
        Kit.Set(menu, "readTermsButton", Kit.Button("readTermsButton", privacy.transform));
        Kit.Set(menu, "quitPanel", quit);
        Kit.Set(menu, "yesButton", Kit.Button("yesButton", quit.transform));
        Kit.Set(menu, "noButton", Kit.Button("noButton", quit.transform));
        Kit.Set(menu, "errorPanel", error);
        Kit.Set(menu, "okButton", Kit.Button("okButton", error.transform));
        Kit.Set(menu, "loadingPanel", loading);
        Kit.Set(menu, "specialOfferPanel", offerGroup);
        Kit.Set(menu, "hardnessButtons", hardness);
        Kit.Set(menu, "coinText", Kit.Text("coinText", ui));
        Kit.Set(menu, "gpsButton", Kit.Button("gpsButton", ui, menu.GPSLeaderboard, false));
        GameObject reward = Kit.Panel("rewardPanel", ui);
        Kit.Set(menu, "rewardPanel", reward);
        Kit.Set(menu, "okRewardButton", Kit.Button("okRewardButton", reward.transform));
        Kit.Set(menu, "checkGPSButton", Kit.Button("checkGPSButton", ui, null, false));
        Kit.Set(menu, "gsSprites", new[] { Kit.Placeholder<Sprite>("gsSprite") });
        Kit.Set(menu, "soLevelSettings", session.data.cars);
        Kit.Set(menu, "quests", session.data.quests);
        // As in the garage, only the first two car group counts are passed.
        Kit.Set(menu, "carGroupsCount", new[] { session.data.carGroups[0], session.data.carGroups[1] });
        Kit.FillBlanks(menu, ui);
    }

    public static void Settings(Session session)
    {
        GameObject canvas = Kit.Canvas();
        Transform ui = canvas.transform;
        // One font array is shared by the three FontChooser components below.
        Font[] fonts = { Kit.Placeholder<Font>("LatinFont"), Kit.Placeholder<Font>("DefaultFont") };
        // Each label gets a Localize with its key, settings, graphics or language, and a
        // FontChooser given both fonts.
        foreach (var (name, key) in new[] { ("settingsTitle", "settings"), ("graphicsLabel", "graphics"), ("languageLabel", "language") })
        {
            Text label = Kit.Text(name, ui);
            label.gameObject.AddComponent<Localize>().localizationKey = key;
            Kit.Add<FontChooser>(label.gameObject, ("fonts", fonts));
        }

        var quality = new GameObject("QualitySettingsLevel").AddComponent<QualitySettingsLevel>();
        // The quality buttons pass levels 0, 1 and 2 and are also handed to the component as its
        // button array.
        Kit.Set(quality, "graphicSettingsButtons", new[]
        {
            Kit.Button("qualityLow", ui, () => quality.SetQualitySettings(0)),
            Kit.Button("qualityMedium", ui, () => quality.SetQualitySettings(1)),
            Kit.Button("qualityHigh", ui, () => quality.SetQualitySettings(2)),
        });

        // The English button passes 0 and the Spanish button 1, matching the order of the
        // languages array.
        ChooseLanguage language = Kit.Add<ChooseLanguage>(new GameObject("ChooseLanguage"),
            ("languages", new[] { SystemLanguage.English, SystemLanguage.Spanish }));
        Kit.Button("English", ui, () => language.Apply(0));
        Kit.Button("Spanish", ui, () => language.Apply(1));

        // The reset component gets the car count, quests and cars; the reset button calls
        // SetFirstStart on it.
        FirstLaunchScript reset = Kit.Add<FirstLaunchScript>(new GameObject("FirstLaunchScript"),
            ("carsLength", session.data.cars.Length), ("quests", session.data.quests), ("cars", session.data.cars));
        Kit.Button("resetButton", ui, reset.SetFirstStart);
        // Back loads the main menu by the enum member's name, so the scene name must equal
        // Menus.MainMenu.ToString().
        Kit.Button("backButton", ui, () => SceneManager.LoadScene(Menus.MainMenu.ToString()));
    }

    // Move (001_part) is on no game scene: a one-object scene that carries it.
    public static void Move(Session session)
    {
        // Status prints the object's position and its pos field, read each time it runs.
        Move move = new GameObject("MoveObject").AddComponent<Move>();
        session.status = () => "MoveObject at " + move.transform.position + " target " + move.pos;
    }
}
