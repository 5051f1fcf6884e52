/*
 * Builds the garage, roulette and new-car screens in one pattern: a canvas, one controller
 * component, UI nodes made through Kit, each wired into a named controller field by Kit.Set, and
 * finally Kit.FillBlanks on the controller. All three draw on the session's car list, quests and
 * car group counts. Cars and Roulette also replace session.status with a closure that reports what
 * is on screen, read from the live transforms each time it runs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Cars, Roulette and RouletteNewCar, built the way their Unity scenes hold them.
public static class GarageScenes
{
    // Cars: a scrolling strip of car panels, then the magnet and shield panels, 1100 apart.
    public static void Cars(Session session)
    {
        LevelSettings[] cars = session.data.cars;
        int[] groups = session.data.carGroups;
        GameObject canvas = Kit.Canvas();
        Transform ui = canvas.transform;
        var go = new GameObject("ScrollRectSelection");
        ScrollRectSelection garage = go.AddComponent<ScrollRectSelection>();

        RectTransform panel = (RectTransform)Kit.Node("panel", ui).transform;
        // One name per car, then Magnet and Shield, so there are two more panels than cars; with
        // 10 cars the twelfth panel sits at x 12100.
        string[] names = cars.Select(c => c.carName).Concat(new[] { "Magnet", "Shield" }).ToArray();
        var carPanels = new Image[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            carPanels[i] = Kit.Image(names[i] + "Panel", panel);
            ((RectTransform)carPanels[i].transform).anchoredPosition = new Vector2(i * 1100, 0);
            Kit.Node(names[i] + "Model", carPanels[i].transform);
        }

        Text coins = Kit.Text("coinText", ui);
        Text current = Kit.Text("currentCarText", ui);
        Text count = Kit.Text("allCarsCountText", ui);
        Text carName = Kit.Text("carNameText", ui);
        Text rarity = Kit.Text("rarityText", ui);
        Button purchase = Kit.Button("purchaseButton", ui);
        Text price = Kit.Text("priceText", purchase.transform);
        Button adsPurchase = Kit.Button("adsPurchaseButton", ui, garage.ShowAds);
        GameObject error = Kit.Panel("errorPanel", ui);
        Kit.Text("errorText", error.transform, "No internet connection");
        GameObject loading = Kit.Panel("loadingPanel", ui);
        Kit.Text("loadingText", loading.transform, "Loading...");
        Image magnet = Kit.Image("magnetImage", ui);
        magnet.sprite = Kit.Placeholder<Sprite>("magnetOff");
        Image shield = Kit.Image("shieldImage", ui);
        shield.sprite = Kit.Placeholder<Sprite>("shieldOff");
        // Both arrays are sized to the car count and stay false and 0 except for one entry.
        var adsCars = new bool[cars.Length];
        var adsTargets = new int[cars.Length];
        // Marks the car at index groups[1] - 1 for ad purchase with a target of 3; if groups[1] is
        // 6, index 5 is set. groups[1] must be from 1 to the car count or the index is out of
        // range.
        adsCars[groups[1] - 1] = true;
        adsTargets[groups[1] - 1] = 3;

        Kit.Set(garage, "panel", panel);
        Kit.Set(garage, "carPanels", carPanels);
        Kit.Set(garage, "carsSO", cars);
        Kit.Set(garage, "quests", session.data.quests);
        // Only the first two group counts are passed, the same as in RouletteNewCar and the main
        // menu.
        Kit.Set(garage, "carGroupsCount", new[] { groups[0], groups[1] });
        Kit.Set(garage, "adsPurchaseCarNumbers", adsCars);
        Kit.Set(garage, "adsPurchaseTarget", adsTargets);
        Kit.Set(garage, "coinText", coins);
        Kit.Set(garage, "currentCarText", current);
        Kit.Set(garage, "allCarsCountText", count);
        Kit.Set(garage, "carNameText", carName);
        Kit.Set(garage, "localizeCarName", carName.gameObject.AddComponent<Localize>());
        Kit.Set(garage, "localizeRarity", rarity.gameObject.AddComponent<Localize>());
        Kit.Set(garage, "carGroupText", Kit.Text("carGroupText", ui, "", false));
        Kit.Set(garage, "currencyText", Kit.Text("currencyText", ui, "", false));
        // The group buttons jump to index 0, groups[0] and groups[1]; with groups 5 and 8 the rare
        // button goes to 5 and the epic button to 8.
        Kit.Set(garage, "commonButton", Kit.Button("commonButton", ui, () => garage.GoToButton(0)));
        Kit.Set(garage, "rareButton", Kit.Button("rareButton", ui, () => garage.GoToButton(groups[0])));
        Kit.Set(garage, "epicButton", Kit.Button("epicButton", ui, () => garage.GoToButton(groups[1])));
        Kit.Set(garage, "leftButton", Kit.Button("leftButton", ui));
        Kit.Set(garage, "rightButton", Kit.Button("rightButton", ui));
        Kit.Set(garage, "playButton", Kit.Button("playButton", ui, garage.StartGame));
        Kit.Set(garage, "purchaseButton", purchase);
        Kit.Set(garage, "priceText", price);
        Kit.Set(garage, "priceLocalization", price.gameObject.AddComponent<Localize>());
        Kit.Set(garage, "adsPurchaseButton", adsPurchase);
        Kit.Set(garage, "adsPurchaseCurrent", Kit.Text("adsPurchaseCurrent", adsPurchase.transform));
        Kit.Set(garage, "adsPurchaseAmount", Kit.Text("adsPurchaseAmount", adsPurchase.transform));
        Kit.Set(garage, "infinityImage", Kit.Image("infinityImage", ui));
        Kit.Set(garage, "magnetImage", magnet);
        Kit.Set(garage, "enabledMagnetSprite", Kit.Placeholder<Sprite>("magnetOn"));
        Kit.Set(garage, "shieldImage", shield);
        Kit.Set(garage, "enabledShieldSprite", Kit.Placeholder<Sprite>("shieldOn"));
        Kit.Set(garage, "errorPanel", error);
        Kit.Set(garage, "errorOkButton", Kit.Button("errorOkButton", error.transform));
        Kit.Set(garage, "loadingPanel", loading);
        // The back button is wired only through its click handler; no controller field holds it.
        Kit.Button("backButton", ui, garage.BackToMenuButton);
        // Runs last, after every explicit Set, on the canvas the nodes hang under.
        Kit.FillBlanks(garage, ui);

        // The panel nearest the screen centre, and the power-up icons.
        session.status = () => "centre: " + carPanels.OrderBy(p => Mathf.Abs(p.transform.localPosition.x + panel.anchoredPosition.x)).First().name
            + ", magnet: " + magnet.sprite.name + ", shield: " + shield.sprite.name;
    }

    // Roulette: a reel of the three car types, 189 apart, under a fixed centre mark. The wrap-around
    // in RouletteController.Update works in world units (4 above, 6 below the centre), so the canvas
    // is a camera canvas scaled 0.01: the reel (3 x 189) wraps inside that 1000-unit window.
    public static void Roulette(Session session)
    {
        GameObject canvas = Kit.Canvas();
        // At this scale the whole reel, 3 x 189 = 567 canvas units, is 5.67 world units against
        // the 4 + 6 = 10-unit window.
        canvas.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        Transform ui = canvas.transform;
        var go = new GameObject("RouletteController");
        RouletteController roulette = go.AddComponent<RouletteController>();

        RectTransform center = (RectTransform)Kit.Node("center", ui).transform;
        RectTransform panel = (RectTransform)Kit.Node("panel", ui).transform;
        // The panel at y 378, 189 and 567 centres common, rare and epic (Awake and CreateSpin).
        panel.anchoredPosition = new Vector2(0, 189);
        Text[] types =
        {
            Kit.Text("commonType", panel, "Common"),
            Kit.Text("rareType", panel, "Rare"),
            Kit.Text("epicType", panel, "Epic"),
        };
        // Each text's y plus the panel's y gives its height from the panel's parent origin; at the
        // starting 189 the rare text lands at 0 (-189 + 189), common at -189 and epic at -378.
        float[] typeY = { -378, -189, -567 };
        for (int i = 0; i < types.Length; i++) ((RectTransform)types[i].transform).anchoredPosition = new Vector2(0, typeY[i]);

        // The spin button calls CreateSpin directly and carries a PressTween on the same object.
        Button spin = Kit.Button("spinButton", ui, roulette.CreateSpin);
        spin.gameObject.AddComponent<PressTween>();
        GameObject loading = Kit.Panel("loadingPanel", ui);
        Kit.Text("loadingText", loading.transform, "Loading...");

        Kit.Set(roulette, "center", center);
        Kit.Set(roulette, "panel", panel);
        Kit.Set(roulette, "carTypes", types);
        Kit.Set(roulette, "spinButton", spin);
        Kit.Set(roulette, "allUnlockedText", Kit.Text("allUnlockedText", ui, "All cars are unlocked", false));
        Kit.Set(roulette, "coinText", Kit.Text("coinText", ui));
        Kit.Set(roulette, "loadingPanel", loading);
        Kit.Set(roulette, "carsSO", session.data.cars);
        // All three group counts go in as separate fields here, unlike the two-element array the
        // garage gets.
        Kit.Set(roulette, "commonCount", session.data.carGroups[0]);
        Kit.Set(roulette, "rareCount", session.data.carGroups[1]);
        Kit.Set(roulette, "epicCount", session.data.carGroups[2]);
        // Fixed tuning values for the controller, set here rather than read from the session data.
        Kit.Set(roulette, "adsCarCount", new[] { 0, 1, 0 });
        Kit.Set(roulette, "commonNum", 70);
        Kit.Set(roulette, "rareNum", 95);
        Kit.Set(roulette, "repeatCarNumber", 20);
        Kit.Set(roulette, "lockEpicCarnumber", 3);
        Kit.Button("backButton", ui, roulette.BackToMenu);
        Kit.FillBlanks(roulette, ui);

        // Compares world y rather than local y because the texts hang under the panel while the
        // centre mark hangs under the canvas; the text whose world y is nearest the centre's is
        // reported.
        session.status = () => "wheel: " + types.OrderBy(t => Mathf.Abs(t.transform.position.y - center.position.y)).First().text;
    }

    /// <summary>
    /// Builds the screen shown after a roulette win: a NEW badge, coin and car-name texts, a play
    /// button and a back button to the roulette; it leaves session.status unchanged.
    /// </summary>
    public static void RouletteNewCar(Session session)
    {
        GameObject canvas = Kit.Canvas();
        Transform ui = canvas.transform;
        var go = new GameObject("NewCarMenuController");
        NewCarMenuController newCar = go.AddComponent<NewCarMenuController>();

        GameObject badge = Kit.Panel("newImage", ui);
        Kit.Text("newText", badge.transform, "NEW");

        Kit.Set(newCar, "coinText", Kit.Text("coinText", ui));
        Kit.Set(newCar, "carNameText", Kit.Text("carNameText", ui));
        Kit.Set(newCar, "newImage", badge);
        Kit.Set(newCar, "playButton", Kit.Button("playButton", ui, newCar.StartGame));
        Kit.Set(newCar, "carsSO", session.data.cars);
        Kit.Set(newCar, "quests", session.data.quests);
        Kit.Set(newCar, "carGroupsCount", new[] { session.data.carGroups[0], session.data.carGroups[1] });
        Kit.Button("backButton", ui, newCar.BackToRoulette);
        Kit.FillBlanks(newCar, ui);
    }
}
