/*
 * Drives the Cars garage, the Roulette and the RouletteNewCar screens through Play's text commands
 * and checks the shown UI text and the saved PlayerPrefs. Each test makes a new Play, seeds prefs
 * before the first load, then sends commands such as load, click, seconds and frames through Do,
 * whose returned text is searched for a field's line. Online tests hold a Play.Online that is
 * disposed when the test ends. The paying store is switched on with StoreStandIn.SetPaying and
 * switched off again in a finally block.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Jobs 8-10: the Cars menu, the roulette and the new-car screen.
public class GarageTests
{
    [Fact]
    public void NextPreviousAndGroupButtonsShowNumberNameAndRarity()
    {
        var p = new Play();
        string s = p.Do("load Cars", "click rightButton", "show");
        Assert.Contains("currentCarText: 2", s);
        Assert.Contains("carNameText: Drifter", s);
        Assert.Contains("rarityText: Common", s);
        // One second lets the slide to the second car run before the panel's anchoredPosition.x is
        // checked at -1100.
        p.Do("seconds 1");
        Assert.Equal(-1100f, ((RectTransform)GameObject.Find("panel").transform).anchoredPosition.x);
        // From car 2, epicButton jumps to Frost, number 7, and leftButton then steps back one car
        // to Mudder, the last rare car.
        s = p.Do("click epicButton", "show");
        Assert.Contains("currentCarText: 7", s);
        Assert.Contains("carNameText: Frost", s);
        Assert.Contains("rarityText: Epic", s);
        s = p.Do("click leftButton", "show");
        Assert.Contains("carNameText: Mudder", s);
        Assert.Contains("rarityText: Rare", s);
    }

    [Fact]
    public void UnlockedCarPlaysItsLevel()
    {
        var p = new Play();
        // Drifter is unlocked beforehand, so playButton is offered instead of purchaseButton.
        // After the 1.5 s fade, Current Car is 1, which is Drifter's index.
        PlayerPrefs.SetInt("Car UnlockDrifter", 1);
        p.Do("load Cars", "click rightButton", "seconds 1", "click playButton", "seconds 1.5");
        Assert.Contains("scene: Touge", p.Show());
        Assert.Equal(1, Play.Pref("Current Car"));
    }

    [Fact]
    public void OfflinePurchaseOpensErrorPanelAndOkRestoresTheScreen()
    {
        var p = new Play();
        // With no Play.Online, the price line reads the plain "Buy"; the online tests expect
        // "$1.99" here instead.
        string s = p.Do("load Cars", "click rightButton", "seconds 1", "show");
        Assert.Contains("priceText: Buy", s);
        s = p.Do("click purchaseButton", "show");
        Assert.Contains("errorText: No internet connection", s);
        Assert.DoesNotContain("purchaseButton", s);
        s = p.Do("click errorOkButton", "show");
        Assert.DoesNotContain("errorText", s);
        Assert.Contains("currentCarText: 2", s);
        Assert.Contains("purchaseButton", s);
    }

    [Fact]
    public void DeclinedPurchaseLeavesTheCarLocked()
    {
        // The using declaration keeps the online mode only until this test ends. "frames 2" gives
        // the scene two frames before the first click.
        using var online = new Play.Online();
        var p = new Play();
        string s = p.Do("load Cars", "frames 2", "click rightButton", "seconds 1", "click purchaseButton", "show");
        Assert.Contains("priceText: $1.99", s);
        Assert.Contains("car_drifter declined", s);
        Assert.Equal(0, Play.Pref("Car UnlockDrifter"));
        Assert.DoesNotContain("playButton", s);
    }

    [Fact]
    public void PaidPurchaseUnlocksTheCarAndRefreshesTheGarage()
    {
        using var online = new Play.Online();
        var p = new Play();
        // SetPaying is called on the type, not on this Play, so the finally block turns it off
        // again for the tests that follow.
        StoreStandIn.SetPaying(true);
        try
        {
            string s = p.Do("load Cars", "frames 2", "click rightButton", "seconds 1", "click purchaseButton", "show");
            Assert.Equal(1, Play.Pref("Car UnlockDrifter"));
            Assert.Contains("playButton", s);
            Assert.DoesNotContain("purchaseButton", s);
        }
        finally
        {
            StoreStandIn.SetPaying(false);
        }
    }

    [Fact]
    public void PaidMagnetLightsItsIcon()
    {
        using var online = new Play.Online();
        var p = new Play();
        StoreStandIn.SetPaying(true);
        try
        {
            // From Frost, number 7, three rightButton clicks pass two more cars and land on
            // Magnet. Magnet is a power-up and shows no currentCarText. Two seconds cover the
            // three slides.
            string s = p.Do("load Cars", "frames 2", "click epicButton", "click rightButton", "click rightButton", "click rightButton", "seconds 2", "show");
            Assert.Contains("carNameText: Magnet", s);
            Assert.Contains("rarityText: Power-ups", s);
            Assert.DoesNotContain("currentCarText", s);
            s = p.Do("click purchaseButton", "show");
            Assert.Equal(1, Play.Pref("Has Magnet"));
            Assert.Contains("magnet: magnetOn", s);
            Assert.DoesNotContain("purchaseButton", s);
        }
        finally
        {
            StoreStandIn.SetPaying(false);
        }
    }

    [Fact]
    public void AdsCarUnlocksAtItsTarget()
    {
        using var online = new Play.Online();
        var p = new Play();
        // epicButton then leftButton reaches Mudder, as in the first test. The ads unlock needs 3
        // views: after two clicks the counter reads 2/3 and the car is still locked, and the third
        // click unlocks it.
        string s = p.Do("load Cars", "frames 2", "click epicButton", "click leftButton", "seconds 1",
            "click adsPurchaseButton", "click adsPurchaseButton", "show");
        Assert.Contains("adsPurchaseCurrent: 2", s);
        Assert.Contains("adsPurchaseAmount: 3", s);
        Assert.Equal(0, Play.Pref("Car UnlockMudder"));
        s = p.Do("click adsPurchaseButton", "show");
        Assert.Equal(1, Play.Pref("Car UnlockMudder"));
        Assert.Contains("playButton", s);
    }

    [Fact]
    public void BackGoesToTheMainMenu()
    {
        var p = new Play();
        Assert.Contains("scene: MainMenu", p.Do("load Cars", "click backButton", "frames 1", "show"));
    }

    [Fact]
    public void SpinUnlocksACarAndTheNewCarScreenShowsIt()
    {
        var p = new Play();
        // GameStartedFirstTime 0 skips the epic gift spin that FirstGameSpinIsTheEpicGift gets
        // with the pref unset. The car is already unlocked when the click returns, before the
        // wheel's animation ends.
        PlayerPrefs.SetInt("Coins", 250);
        PlayerPrefs.SetInt("GameStartedFirstTime", 0);
        p.Do("load Roulette", "click spinButton");
        string name = p.session.data.cars[Play.Pref("Roll Car")].carName;
        Assert.Equal(1, Play.Pref("Car Unlock" + name));
        // At 6 s the screen is still the Roulette; by 8 s in total it has moved to RouletteNewCar.
        Assert.Contains("scene: Roulette", p.Do("seconds 6", "show"));
        string s = p.Do("seconds 2", "show");
        Assert.Contains("scene: RouletteNewCar", s);
        Assert.Contains("carNameText: " + name, s);
        Assert.Contains("newText: NEW", s);
    }

    [Fact]
    public void SpinCosts100CoinsAndIsDisabledBelow100()
    {
        var p = new Play();
        // With exactly 100 coins, one spin leaves 0. Back on the Roulette, the spin button is then
        // shown but not interactable.
        PlayerPrefs.SetInt("Coins", 100);
        PlayerPrefs.SetInt("GameStartedFirstTime", 0);
        p.Do("load Roulette", "click spinButton");
        Assert.Equal(0, Play.Pref("Coins"));
        string s = p.Do("seconds 8", "click backButton", "frames 1", "show");
        Assert.Contains("scene: Roulette", s);
        Assert.Contains("coinText: 0", s);
        Assert.Contains("spinButton (not interactable)", s);
    }

    [Fact]
    public void FirstGameSpinIsTheEpicGift()
    {
        var p = new Play();
        PlayerPrefs.SetInt("Coins", 100);
        Assert.Contains("Gift Spin", p.Do("load Roulette", "click spinButton"));
        // Indices 6 to 8 are the epic cars; Frost, shown as number 7, is index 6. The gift clears
        // GameStartedFirstTime, so later spins cost coins.
        Assert.InRange(Play.Pref("Roll Car"), 6, 8);
        Assert.Equal(0, Play.Pref("GameStartedFirstTime"));
    }

    // Locked: Bulldog (common), Dune, Mudder (rare, unlocked by ads) and the epics (gift only).
    [Fact]
    public void RollPicksOnlyLockedCommonAndRareCars()
    {
        var p = new Play();
        PlayerPrefs.SetInt("Coins", 200);
        PlayerPrefs.SetInt("GameStartedFirstTime", 0);
        PlayerPrefs.SetInt("Car UnlockDrifter", 1);
        PlayerPrefs.SetInt("Car UnlockReaper", 1);
        p.Do("load Roulette", "click spinButton");
        int first = Play.Pref("Roll Car");
        p.Do("seconds 8", "click backButton", "frames 1", "click spinButton");
        // With Drifter (1) and Reaper (3) unlocked, the rollable cars are Bulldog (2) and Dune
        // (4). A spin unlocks its car, so the second spin must pick the other one, and 2 + 4 = 6
        // proves both were rolled.
        Assert.Equal(6, first + Play.Pref("Roll Car"));
        Assert.Contains(first, new[] { 2, 4 });
        string s = p.Do("load Roulette", "show");
        Assert.Contains("allUnlockedText: All cars are unlocked", s);
        Assert.DoesNotContain("spinButton", s);
    }

    [Fact]
    public void NewCarPlaysItsLevel()
    {
        var p = new Play();
        PlayerPrefs.SetInt("Roll Car", 3);
        // Roll Car 3 is Reaper, whose level is Zombieland. The 1.5 s covers the fade before the
        // scene check.
        p.Do("load RouletteNewCar", "click playButton", "seconds 1.5");
        Assert.Contains("scene: Zombieland", p.Show());
        Assert.Equal(3, Play.Pref("Current Car"));
    }
}
